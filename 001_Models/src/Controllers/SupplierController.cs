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
        [HttpGet]
        public List<Supplier> Get()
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
                cmd.CommandText = "WebService_List_InvoiceSupplier";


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
                reader.Close();

                #endregion

                #region Contact Person

                foreach (Supplier s in list)
                {
                    s.Contacts = new List<CompanyContact>();
                    SqlCommand cmd3 = conn.CreateCommand();
                    cmd3.CommandType = CommandType.StoredProcedure;
                    cmd3.CommandText = "WebService_Company_GetContactByCompanyID";

                    SqlParameter par3 = new SqlParameter("@CompanyID",SqlDbType.Int);
                    par3.Value = s.CompanyID;
                    cmd3.Parameters.Add(par3);

                    SqlDataReader rdr2 = cmd3.ExecuteReader();
                    while (rdr2.Read())
                    {
                        //Additional Invoice Contact
                        if (Convert.ToBoolean(rdr2["MainContact"]) == false && Convert.ToBoolean(rdr2["Invoice"]))
                        {
                            CompanyContact cc = new CompanyContact();
                            cc.CompanyContactID = Convert.ToInt32(rdr2["CompanyContactID"]);
                            cc.FirstName = rdr2["FirstName"].ToString();
                            cc.LastName = rdr2["LastName"].ToString();
                            cc.Email = rdr2["EmailAddress"].ToString();
                            s.Contacts.Add(cc);
                        }
                    }
                    rdr2.Close();
                }

                #endregion
            }
            finally
            {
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

                reader.Close();
                #endregion

                #region Contact Person

                foreach (Supplier s in list)
                {
                    s.Contacts = new List<CompanyContact>();
                    SqlCommand cmd3 = conn.CreateCommand();


                    cmd3.CommandType = CommandType.StoredProcedure;
                    cmd3.CommandText = "WebService_Company_GetContactByCompanyID";

                    SqlParameter par3 = new SqlParameter("@CompanyID", SqlDbType.Int);
                    par3.Value = s.CompanyID;
                    cmd3.Parameters.Add(par3);

                    SqlDataReader rdr2 = cmd3.ExecuteReader();
                    while (rdr2.Read())
                    {
                        //Additional invoice contact
                        if (Convert.ToBoolean(rdr2["MainContact"]) == false && Convert.ToBoolean(rdr2["Invoice"]) == true)
                        {
                            CompanyContact cc = new CompanyContact();
                            cc.CompanyContactID = Convert.ToInt32(rdr2["CompanyContactID"]);
                            cc.FirstName = rdr2["FirstName"].ToString();
                            cc.LastName = rdr2["LastName"].ToString();
                            cc.Email = rdr2["EmailAddress"].ToString();
                            s.Contacts.Add(cc);
                        }
                    }
                    rdr2.Close();
                }

                #endregion

            }
            finally
            {
                conn.Close();
                conn.Dispose();
            }

            return list;
        }

    }
}
