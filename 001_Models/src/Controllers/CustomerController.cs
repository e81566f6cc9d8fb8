/*
 * Serves customer (debtor) records from SQL Server through two GET actions. One lists every row
 * from a listing procedure, and the other passes an integer @Version to a get-by-version
 * procedure. Both open a connection from the "MSSQL" connection string, copy each row field by
 * field into a Customer and close the connection in a finally block. Both return the List
 * directly, so Web API serializes it with status 200. The two row mappings are identical, so a
 * column change has to be made in both places.
 */
using System;
using System.Collections.Generic;
using System.Web.Http;
using System.Data;
using System.Data.SqlClient;
using System.Configuration;
using lorraTix.Models;

namespace lorraTix.Controllers
{
    public class CustomerController : ApiController
    {
        /// <summary>
        /// Takes no parameters and returns every row the listing procedure yields; an empty result
        /// gives an empty list.
        /// </summary>
        [HttpGet]
        public List<Customer> Get()
        {
            List<Customer> res = new List<Customer>();
            SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
            conn.Open();
            try {
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "WebService_List_Debtor";
                SqlDataReader rdr = cmd.ExecuteReader();
                while (rdr.Read())
                {
                    Customer newRes = new Customer();
                    // CompanyTenantID must be non-NULL, because Convert.ToInt32 throws on DBNull.
                    // Every other field goes through ToString, so NULL columns arrive as "".
                    newRes.CompanyTenantID = Convert.ToInt32(rdr["CompanyTenantID"]);
                    newRes.CompanyName = rdr["CompanyName"].ToString();
                    newRes.ABN = rdr["ABN"].ToString();
                    // Some property names differ from their columns: DebtorCode reads DebtorID,
                    // Email reads EmailAddress and TaxCode reads TaxCodeLinkID.
                    newRes.DebtorCode = rdr["DebtorID"].ToString();
                    newRes.CompanyTenant = rdr["CompanyTenant"].ToString();
                    newRes.Address = rdr["Address"].ToString();
                    newRes.Suburb = rdr["Suburb"].ToString();
                    newRes.State = rdr["State"].ToString();
                    newRes.PostCode = rdr["PostCode"].ToString();
                    newRes.Country = rdr["Country"].ToString();
                    newRes.ContactName = rdr["ContactName"].ToString();
                    newRes.FirstName = rdr["FirstName"].ToString();
                    newRes.LastName = rdr["LastName"].ToString();
                    newRes.PhoneNo = rdr["PhoneNo"].ToString();
                    newRes.MobileNo = rdr["MobileNo"].ToString();
                    newRes.FaxNo = rdr["FaxNo"].ToString();
                    newRes.Email = rdr["EmailAddress"].ToString();
                    newRes.TaxCode = rdr["TaxCodeLinkID"].ToString();

                    res.Add(newRes);
                }
                rdr.Close();
            }
            finally {
                // The connection is closed even when a row conversion throws; the exception then
                // propagates out of the action.
                conn.Close();
                conn.Dispose();
            }
            return res;
        }

        [HttpGet]
        [ActionName("SyncCustomer")]
        public List<Customer> GetCustomerByVersion(int id)
        {
            List<Customer> res = new List<Customer>();
            SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
            conn.Open();
            try
            {
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "WebService_Debtor_GetByVersion";
                SqlParameter version = new SqlParameter("@Version", SqlDbType.Int);
                version.Value = id;
                cmd.Parameters.Add(version);
                SqlDataReader rdr = cmd.ExecuteReader();
                while (rdr.Read())
                {
                    Customer newRes = new Customer();
                    // This mapping mirrors the one in Get, including the renamed DebtorID,
                    // EmailAddress and TaxCodeLinkID columns.
                    newRes.CompanyTenantID = Convert.ToInt32(rdr["CompanyTenantID"]);
                    newRes.CompanyName = rdr["CompanyName"].ToString();
                    newRes.ABN = rdr["ABN"].ToString();
                    newRes.DebtorCode = rdr["DebtorID"].ToString();
                    newRes.CompanyTenant = rdr["CompanyTenant"].ToString();
                    newRes.Address = rdr["Address"].ToString();
                    newRes.Suburb = rdr["Suburb"].ToString();
                    newRes.State = rdr["State"].ToString();
                    newRes.PostCode = rdr["PostCode"].ToString();
                    newRes.Country = rdr["Country"].ToString();
                    newRes.ContactName = rdr["ContactName"].ToString();
                    newRes.FirstName = rdr["FirstName"].ToString();
                    newRes.LastName = rdr["LastName"].ToString();
                    newRes.PhoneNo = rdr["PhoneNo"].ToString();
                    newRes.MobileNo = rdr["MobileNo"].ToString();
                    newRes.FaxNo = rdr["FaxNo"].ToString();
                    newRes.Email = rdr["EmailAddress"].ToString();
                    newRes.TaxCode = rdr["TaxCodeLinkID"].ToString();

                    res.Add(newRes);
                }
                rdr.Close();
            }
            finally
            {
                conn.Close();
                conn.Dispose();
            }
            // The list is returned after the finally has already closed and disposed the
            // connection.
            return res;
        }
    }
}
