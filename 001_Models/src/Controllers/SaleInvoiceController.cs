/*
 * Serves sales invoices to a client and records the approval, voiding and payment results sent
 * back, all through stored procedures on a SQL Server connection built from the "MSSQL" connection
 * string. The two list actions first read every invoice header into a list and close that reader.
 * They then run per-invoice queries on the same connection: items for both lists, and documents as
 * well for the main list. The two PUT actions validate the model, run a single procedure keyed by
 * InvoiceNo, and reply 200 with a reason phrase. Each action closes and disposes its connection in
 * a finally block.
 */
using lorraTix.Models;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Net;
using System.Net.Http;
using System.Web.Http;

namespace lorraTix.Controllers
{
    public class SaleInvoiceController : ApiController
    {
        /// <summary>
        /// http://localhost:4690/api/saleInvoice
        /// </summary>
        [HttpGet]
        public List<SaleInvoice> Get()
        {
            // Returned as an empty list, not null, when the procedure yields no invoices.
            List<SaleInvoice> list = new List<SaleInvoice>();

            SqlConnection connection = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
            connection.Open();

            try
            {
#region Get invoice records

                SqlCommand readCommand = connection.CreateCommand();
                readCommand.CommandType = System.Data.CommandType.StoredProcedure;
                readCommand.CommandText = "WebService_List_SalesInvoice";

                // All headers are read and this reader is closed before any per-invoice command
                // runs, so at most one reader is open on the connection at a time.
                SqlDataReader reader = readCommand.ExecuteReader();
                             
                while (reader.Read())
                {
                    SaleInvoice invoice = new SaleInvoice();
                    invoice.SaleInvoiceID = Convert.ToInt32(reader["SaleInvoiceID"]);
                    // The SaleInvoiceTypeID and TaxCodeLinkID columns are mapped into
                    // SaleInvoiceType and TaxCode. DebtorID is kept as text, and the date and
                    // amount columns must be non-null or the Convert calls throw.
                    invoice.SaleInvoiceType = Convert.ToInt32(reader["SaleInvoiceTypeID"]);
                    invoice.InvoiceNo = reader["InvoiceNo"].ToString();
                    invoice.InvoiceDate = Convert.ToDateTime(reader["InvoiceDate"]);
                    invoice.DueDate = Convert.ToDateTime(reader["DueDate"]);
                    invoice.DebtorID = reader["DebtorID"].ToString();
                    invoice.TotalIncGST = Convert.ToDecimal(reader["TotalIncGST"]);
                    invoice.TaxCode = reader["TaxCodeLinkID"].ToString();
                    // Every listed invoice is marked approved; no column is read for this flag.
                    invoice.Approved = true;
                    list.Add(invoice);
                }

                reader.Close();

#endregion

#region Get Invoice Items & Documents

                // Each invoice costs two more procedure calls, one for its items and one for its
                // documents; for example, 10 invoices make 1 + 10 + 10 = 21 calls.
                foreach (SaleInvoice i in list)
                {
                    // Assigned before the query, so an invoice with no item rows carries an empty
                    // list rather than null.
                    i.InvoiceItems = new List<SaleInvoiceItem>();

                    SqlCommand getItemsCommand = connection.CreateCommand();
                    getItemsCommand.CommandType = System.Data.CommandType.StoredProcedure;
                    getItemsCommand.CommandText = "WebService_SalesInvoice_GetItemBySaleInvoiceID";

                    SqlParameter saleInvoiceID = new SqlParameter("@SaleInvoiceID", SqlDbType.Int);
                    saleInvoiceID.Value = i.SaleInvoiceID;
                    getItemsCommand.Parameters.Add(saleInvoiceID);

                    SqlDataReader itemReader = getItemsCommand.ExecuteReader();

                    while (itemReader.Read())
                    {
                        SaleInvoiceItem item = new SaleInvoiceItem();
                        item.SaleInvoiceItemID = Convert.ToInt32(itemReader["SaleInvoiceItemID"]);
                        item.Description = itemReader["Description"].ToString();
                        item.AccountCode = itemReader["AccountCode"].ToString();
                        // Items carry TotalExcGST while the header carries TotalIncGST; this code
                        // does not sum or compare the two.
                        item.TaxCode = itemReader["TaxCodeLinkID"].ToString();
                        item.TotalExcGST = Convert.ToDecimal(itemReader["TotalExcGST"]);
                        i.InvoiceItems.Add(item);
                    }

                    // Closed before docCommand runs, so the document reader is the only one open
                    // on the connection.
                    itemReader.Close();
                    
                    SqlCommand docCommand = connection.CreateCommand();
                    docCommand.CommandType = System.Data.CommandType.StoredProcedure;
                    docCommand.CommandText = "WebService_SalesInvoice_GetDocument";
                    SqlParameter docSaleInvoiceID = new SqlParameter("@SaleInvoiceID", SqlDbType.Int);
                    docSaleInvoiceID.Value = i.SaleInvoiceID;
                    docCommand.Parameters.Add(docSaleInvoiceID);

                    SqlDataReader docReader = docCommand.ExecuteReader();

                    // Only ID and name are loaded (the DocumentName column fills Filename); no
                    // file content is read.
                    i.Documents = new List<Document>();

                    while (docReader.Read())
                    {
                        Document doc = new Document();
                        doc.DocumentID = Convert.ToInt32(docReader["DocumentID"]);
                        doc.Filename = docReader["DocumentName"].ToString();

                        i.Documents.Add(doc);
                    }

                    docReader.Close();
                }

#endregion
            }
            finally
            {
                connection.Close();
                connection.Dispose();
            }

            return list;
        }

        /// <summary>
        /// http://localhost:4690/api/saleInvoice/deleted
        /// </summary>
        [HttpGet]
        [ActionName("Deleted")]
        public List<SaleInvoice> GetDeleted()
        {
            // Uses the same header and item mapping as Get, but headers come from the
            // deleted-invoice procedure and no documents are loaded, so Documents is never
            // assigned.
            List<SaleInvoice> list = new List<SaleInvoice>();

            SqlConnection connection = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
            connection.Open();

            try
            {
                SqlCommand readCommand = connection.CreateCommand();
                readCommand.CommandType = System.Data.CommandType.StoredProcedure;
                readCommand.CommandText = "WebService_SaleInvoice_GetDeleted";

                SqlDataReader reader = readCommand.ExecuteReader();

                while (reader.Read())
                {
                    SaleInvoice invoice = new SaleInvoice();
                    invoice.SaleInvoiceID = Convert.ToInt32(reader["SaleInvoiceID"]);
                    invoice.SaleInvoiceType = Convert.ToInt32(reader["SaleInvoiceTypeID"]);
                    invoice.InvoiceNo = reader["InvoiceNo"].ToString();
                    invoice.InvoiceDate = Convert.ToDateTime(reader["InvoiceDate"]);
                    invoice.DueDate = Convert.ToDateTime(reader["DueDate"]);
                    invoice.DebtorID = reader["DebtorID"].ToString();
                    invoice.TotalIncGST = Convert.ToDecimal(reader["TotalIncGST"]);
                    invoice.TaxCode = reader["TaxCodeLinkID"].ToString();
                    invoice.Approved = true;
                    list.Add(invoice);
                }

                reader.Close();

                // Only one item query per invoice here; for example, 5 deleted invoices make 1 + 5
                // = 6 calls.
                foreach (SaleInvoice i in list)
                {
                    i.InvoiceItems = new List<SaleInvoiceItem>();

                    SqlCommand getItemsCommand = connection.CreateCommand();
                    getItemsCommand.CommandType = System.Data.CommandType.StoredProcedure;
                    getItemsCommand.CommandText = "WebService_SalesInvoice_GetItemBySaleInvoiceID";

                    SqlParameter saleInvoiceID = new SqlParameter("@SaleInvoiceID", SqlDbType.Int);
                    saleInvoiceID.Value = i.SaleInvoiceID;
                    getItemsCommand.Parameters.Add(saleInvoiceID);

                    SqlDataReader itemReader = getItemsCommand.ExecuteReader();

                    while (itemReader.Read())
                    {
                        SaleInvoiceItem item = new SaleInvoiceItem();
                        item.SaleInvoiceItemID = Convert.ToInt32(itemReader["SaleInvoiceItemID"]);
                        item.Description = itemReader["Description"].ToString();
                        item.AccountCode = itemReader["AccountCode"].ToString();
                        item.TaxCode = itemReader["TaxCodeLinkID"].ToString();
                        item.TotalExcGST = Convert.ToDecimal(itemReader["TotalExcGST"]);
                        i.InvoiceItems.Add(item);
                    }

                    itemReader.Close();
                }
            }
            finally
            {
                connection.Close();
                connection.Dispose();
            }

            return list;
        }
        
        /// <summary>
        /// http://localhost:4690/api/saleInvoice/saleInvoice
        /// </summary>
        [HttpPut]
        [ActionName("SaleInvoice")]
        public HttpResponseMessage UpdateSaleInvoice(SaleInvoice invoice)
        {
            // An invalid model gets 400 Bad Request with the model-state errors serialized by
            // CreateErrorResponse.
            if (!ModelState.IsValid)
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, ModelState);

            SqlConnection connection = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
            connection.Open();

            try
            {
                // Voided is tested first, so an invoice sent with both Voided and Approved true is
                // deleted, not approved. If neither flag is set, no procedure runs, yet the same
                // 200 reply is returned.
                if (invoice.Voided)
                {
                    SqlCommand command = connection.CreateCommand();
                    command.CommandType = System.Data.CommandType.StoredProcedure;
                    command.CommandText = "WebService_SalesInvoice_Delete";

                    // The invoice is identified by its InvoiceNo string, sent as VarChar of size
                    // 20, not by SaleInvoiceID.
                    SqlParameter invoiceNo = new SqlParameter("@InvoiceNo", SqlDbType.VarChar, 20);
                    invoiceNo.Value = invoice.InvoiceNo;
                    command.Parameters.Add(invoiceNo);

                    command.ExecuteNonQuery();
                }
                else if (invoice.Approved)
                {
                    SqlCommand command = connection.CreateCommand();
                    command.CommandType = System.Data.CommandType.StoredProcedure;
                    command.CommandText = "WebService_SalesInvoice_Approve";

                    SqlParameter invoiceNo = new SqlParameter("@InvoiceNo", SqlDbType.VarChar, 20);
                    invoiceNo.Value = invoice.InvoiceNo;
                    command.Parameters.Add(invoiceNo);

                    command.ExecuteNonQuery();
                }
            }
            finally
            {
                connection.Close();
                connection.Dispose();
            }

            // The reason phrase replaces the status-line text; the body itself is an empty string.
            HttpResponseMessage response = Request.CreateResponse(HttpStatusCode.OK, string.Empty);
            response.ReasonPhrase = "Sales invoice updated";

            return response;
        }

        /// <summary>
        /// http://localhost:4690/api/saleInvoice/payment
        /// {
        ///    "InvoiceNo": "INV141213-1",
        ///    "PaidAmount": "200.72",
        ///    "PaidDate": "2014/03/01",
        /// }
        /// 
        /// </summary>
        [HttpPut]
        [ActionName("Payment")]
        public HttpResponseMessage UpdatePayment(SaleInvoicePayment payment)
        {
            // Same 400 Bad Request with model-state errors as UpdateSaleInvoice.
            if (!ModelState.IsValid)
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, ModelState);

            SqlConnection connection = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
            connection.Open();

            try
            {
                SqlCommand command = connection.CreateCommand();
                command.CommandType = System.Data.CommandType.StoredProcedure;
                command.CommandText = "WebService_SalesInvoice_UpdatePayment";

                SqlParameter invoiceNo = new SqlParameter("@InvoiceNo", SqlDbType.VarChar, 20);
                invoiceNo.Value = payment.InvoiceNo;


                // Decimal(18,2) gives two decimal places, matching amounts such as 200.72 in the
                // example payload.
                SqlParameter amount = new SqlParameter("@AmountPaid", SqlDbType.Decimal);
                amount.Precision = 18;
                amount.Scale = 2;
                amount.Value = payment.PaidAmount;

                SqlParameter date = new SqlParameter("@PaidDate", SqlDbType.DateTime);
                date.Value = payment.PaidDate;

                command.Parameters.Add(invoiceNo);
                command.Parameters.Add(amount);
                command.Parameters.Add(date);
                // The reply does not depend on how many rows the procedure changed; only an
                // exception stops the 200 response.
                command.ExecuteNonQuery();
            }
            finally
            {
                connection.Close();
                connection.Dispose();
            }

            HttpResponseMessage response = Request.CreateResponse(HttpStatusCode.OK, string.Empty);
            response.ReasonPhrase = "Sales invoice payment updated";

            return response;
        }
    }
}
