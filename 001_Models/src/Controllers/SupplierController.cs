/*
 * Returns supplier companies with their invoice contacts as HTTP GET lists: either all suppliers,
 * or those the procedure selects for a given version number. Both actions work in two passes over
 * one connection. First they read every supplier row into the list and close the reader. Then, for
 * each supplier, they run a contact procedure by CompanyID and keep only invoice contacts that are
 * not the main contact. The list is returned directly, so Web API serializes it with status 200,
 * and no rows give an empty list.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Data.SqlClient;
using System.Data;
using System.Configuration;
using System.Web.Http;
using lorraTix.Models;
namespace lorraTix.Controllers
{
    public class SupplierController : ApiController
    {
        /// <summary>
        /// Default GET action with no parameters, returning every supplier the invoice-supplier
        /// procedure yields.
        /// </summary>
        [HttpGet]
        public List<Supplier> Get()
        {
            List<Supplier> list = new List<Supplier>();


            string connectionString = ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString;
            SqlConnection conn = new SqlConnection(connectionString);
            // Opened outside the try, so the finally block only runs for a connection that
            // actually opened.
            conn.Open();
            try
            {
                #region Supplier

                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "WebService_List_InvoiceSupplier";


                SqlDataReader reader = cmd.ExecuteReader();


                while (reader.Read())
                {
                    Supplier x = new Supplier();
                    x.CompanyID = Convert.ToInt32(reader["CompanyID"]);
                    x.CompanyName = reader["CompanyName"].ToString();
                    // Column and property names differ here and below: VendorID feeds VendorCode,
                    // EmailAddress feeds Email and TaxCodeLinkID feeds TaxCode, all as strings,
                    // with NULL columns becoming empty strings.
                    x.VendorCode = reader["VendorID"].ToString();
                    x.ABN = reader["ABN"].ToString();
                    x.Address = reader["Address"].ToString();
                    x.Suburb = reader["Suburb"].ToString();
                    x.State = reader["State"].ToString();
                    x.PostCode = reader["PostCode"].ToString();
                    x.Country = reader["Country"].ToString();
                    x.ContactName = reader["ContactName"].ToString();
                    x.Firstname = reader["FirstName"].ToString();
                    x.LastName = reader["LastName"].ToString();
                    x.PhoneNo = reader["PhoneNo"].ToString();
                    x.MobileNo = reader["MobileNo"].ToString();
                    x.FaxNo = reader["FaxNo"].ToString();
                    x.Email = reader["EmailAddress"].ToString();
                    x.TaxCode = reader["TaxCodeLinkID"].ToString();

                    list.Add(x);
                }
                // The supplier reader must be closed before any contact command executes, because
                // a connection allows only one open data reader at a time unless multiple active
                // result sets are enabled.
                reader.Close();

                #endregion

                #region Contact Person

                // One contact query runs per supplier, so 50 suppliers mean 50 further
                // stored-procedure calls on this same connection.
                foreach (Supplier s in list)
                {
                    // Contacts is set to an empty list before querying, so a supplier with no
                    // qualifying contacts serializes with an empty list rather than null.
                    s.Contacts = new List<CompanyContact>();
                    SqlCommand cmdContact = conn.CreateCommand();
                    cmdContact.CommandType = CommandType.StoredProcedure;
                    cmdContact.CommandText = "WebService_Company_GetContactByCompanyID";

                    SqlParameter parCompanyID = new SqlParameter("@CompanyID",SqlDbType.Int);
                    parCompanyID.Value = s.CompanyID;
                    cmdContact.Parameters.Add(parCompanyID);

                    SqlDataReader rdrContact = cmdContact.ExecuteReader();
                    // A row is kept only if MainContact is false and Invoice is true. For example,
                    // MainContact 0 with Invoice 1 is added, while MainContact 1 with Invoice 1,
                    // or any row with Invoice 0, is skipped. Both columns must be non-NULL, since
                    // Convert.ToBoolean throws on DBNull.
                    while (rdrContact.Read())
                    {
                        //Additional Invoice Contact
                        if (Convert.ToBoolean(rdrContact["MainContact"]) == false && Convert.ToBoolean(rdrContact["Invoice"]))
                        {
                            CompanyContact cc = new CompanyContact();
                            cc.CompanyContactID = Convert.ToInt32(rdrContact["CompanyContactID"]);
                            cc.FirstName = rdrContact["FirstName"].ToString();
                            cc.LastName = rdrContact["LastName"].ToString();
                            cc.Email = rdrContact["EmailAddress"].ToString();
                            s.Contacts.Add(cc);
                        }
                    }
                    // Closed before the next supplier's command executes, for the same
                    // one-open-reader rule.
                    rdrContact.Close();
                }

                #endregion
            }
            finally
            {
                // Runs whether the queries succeed or throw, releasing the connection; the list is
                // returned only after this point.
                conn.Close();
                conn.Dispose();
            }

            return list;
        }

        [HttpGet]
        [ActionName("SyncSupplier")]
        public List<Supplier> GetSupplierByVersion(int id)
        {
           
            List<Supplier> list = new List<Supplier>();
            
            string connectionString = ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString;
            SqlConnection conn = new SqlConnection(connectionString);
            conn.Open();
            try
            {
                #region Supplier

                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "WebService_Supplier_GetByVersion";

                SqlParameter par = new SqlParameter("@Version",SqlDbType.Int);
                par.Value = id;
                cmd.Parameters .Add(par);

                SqlDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    Supplier x = new Supplier();
                    x.CompanyID = Convert.ToInt32(reader["CompanyID"]);
                    x.CompanyName = reader["CompanyName"].ToString();
                    x.VendorCode = reader["VendorID"].ToString();
                    x.ABN = reader["ABN"].ToString();
                    x.Address = reader["Address"].ToString();
                    x.Suburb = reader["Suburb"].ToString();
                    x.State = reader["State"].ToString();
                    x.PostCode = reader["PostCode"].ToString();
                    x.Country = reader["Country"].ToString();
                    x.ContactName = reader["ContactName"].ToString();
                    x.Firstname = reader["FirstName"].ToString();
                    x.LastName = reader["LastName"].ToString();
                    x.PhoneNo = reader["PhoneNo"].ToString();
                    x.MobileNo = reader["MobileNo"].ToString();
                    x.FaxNo = reader["FaxNo"].ToString();
                    x.Email = reader["EmailAddress"].ToString();
                    x.TaxCode = reader["TaxCodeLinkID"].ToString();

                    list.Add(x);
                }

                // As in Get, this close must come before the per-supplier contact commands below,
                // or executing them on the same connection fails.
                reader.Close();
                #endregion

                #region Contact Person

                foreach (Supplier s in list)
                {
                    s.Contacts = new List<CompanyContact>();
                    SqlCommand cmdContact = conn.CreateCommand();


                    cmdContact.CommandType = CommandType.StoredProcedure;
                    cmdContact.CommandText = "WebService_Company_GetContactByCompanyID";

                    SqlParameter parCompanyID = new SqlParameter("@CompanyID", SqlDbType.Int);
                    parCompanyID.Value = s.CompanyID;
                    cmdContact.Parameters.Add(parCompanyID);

                    SqlDataReader rdrContact = cmdContact.ExecuteReader();
                    // Same filter as in Get: only contacts with MainContact false and Invoice true
                    // are added; the explicit == true here behaves the same as the bare flag
                    // there.
                    while (rdrContact.Read())
                    {
                        //Additional invoice contact
                        if (Convert.ToBoolean(rdrContact["MainContact"]) == false && Convert.ToBoolean(rdrContact["Invoice"]) == true)
                        {
                            CompanyContact cc = new CompanyContact();
                            cc.CompanyContactID = Convert.ToInt32(rdrContact["CompanyContactID"]);
                            cc.FirstName = rdrContact["FirstName"].ToString();
                            cc.LastName = rdrContact["LastName"].ToString();
                            cc.Email = rdrContact["EmailAddress"].ToString();
                            s.Contacts.Add(cc);
                        }
                    }
                    // Closed before the loop moves on, so the next supplier's contact command can
                    // open its own reader.
                    rdrContact.Close();
                }

                #endregion

            }
            finally
            {
                conn.Close();
                conn.Dispose();
            }

            // Returned after the connection is closed; every value has already been copied into
            // Supplier and CompanyContact objects, so serialization needs no database access.
            return list;
        }

    }
}
