/*
 * Serves purchase invoices from a SQL Server database through Web API actions that call stored
 * procedures only. The three GET actions first read invoice headers into a list and close that
 * reader. Then, on the same open connection, they run further procedures for each invoice to
 * attach cost and labour line items, and in the recommended list also supporting document names.
 * The two PUT actions write back: one voids or approves an invoice found by invoice number and
 * vendor code, the other records a payment against it. Every action opens its own connection from
 * the "MSSQL" connection string and closes it in a finally block, so no connection is shared
 * between requests.
 */
using lorraTix.Models;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Web;
using System.Web.Http;
using System.Net;
using System.Net.Http;
using System.Data.SqlClient;

namespace lorraTix.Controllers
{
    /// <summary>
    /// Routes are told apart by verb and ActionName: the unnamed Get, "Recommended" and "Approved"
    /// for reads, and "PurchaseInvoice" and "Payment" for the two PUT updates.
    /// </summary>
    public class PurchaseInvoiceController : ApiController
    {
        /// <summary>
        /// Lists invoices from WebService_List_PurchaseInvoice with their cost and labour items.
        /// Each invoice costs two extra round trips, so 10 invoices mean 1 + 2 × 10 = 21 stored
        /// procedure calls on one connection.
        /// </summary>
        [HttpGet]
        public List<PurchaseInvoice> Get()
        {
            List<PurchaseInvoice> invoiceList = new List<PurchaseInvoice>();

            // If the config has no "MSSQL" entry, the indexer returns null and this line throws
            // before any connection exists.
            SqlConnection connection = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
            // Open sits outside the try, so a failed open skips the finally; there is nothing to
            // close in that case.
            connection.Open();
            try
            {
                // fetch approved invoices first
                SqlCommand command = connection.CreateCommand();
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "WebService_List_PurchaseInvoice";

                // The header reader has to be fully read and closed before any per-invoice command
                // runs. One connection carries only one open reader unless multiple active result
                // sets are enabled in the connection string.
                SqlDataReader reader = command.ExecuteReader();

                while (reader.Read())
                {
                    PurchaseInvoice invoice = new PurchaseInvoice();
                    // Convert.ToInt32 throws on DBNull, so PurchaseInvoiceID and
                    // PurchaseInvoiceTypeID must never be null in the procedure's result.
                    invoice.PurchaseInvoiceID = Convert.ToInt32(reader["PurchaseInvoiceID"]);
                    invoice.PurchaseInvoiceType = Convert.ToInt32(reader["PurchaseInvoiceTypeID"]);
                    // A DBNull converts to an empty string through ToString, so a null InvoiceNo,
                    // VendorID or SupplierTaxCode comes back as "" rather than failing.
                    invoice.InvoiceNo = reader["InvoiceNo"].ToString();
                    invoice.InvoiceDate = Convert.ToDateTime(reader["InvoiceDate"]);
                    // PaymentDueDate is the only header column checked for DBNull; when it is null
                    // the property keeps whatever default the model gives it.
                    if (reader["PaymentDueDate"] != DBNull.Value)
                    {
                        invoice.PaymentDueDate = Convert.ToDateTime(reader["PaymentDueDate"]);
                    }
                    invoice.VendorID = reader["VendorID"].ToString();
                    // The header's Amount column is stored as the GST-inclusive total, while the
                    // line items below carry amounts excluding GST.
                    invoice.TotalIncGST = Convert.ToDecimal(reader["Amount"]);
                    invoice.TaxCode = reader["SupplierTaxCode"].ToString();
                    // This list reads no Approved column, so every invoice it returns is flagged
                    // approved.
                    invoice.Approved = true;

                    invoiceList.Add(invoice);
                }
                // Closing here frees the connection for the per-invoice commands in the loop
                // below.
                reader.Close();

                foreach (var invoice in invoiceList)
                {
                    // Cost and labour rows share one list, with all cost items added before any
                    // labour items for the same invoice.
                    invoice.InvoiceItems = new List<PurchaseInvoiceItem>();
                    // retrieve cost item
                    SqlCommand cmdCost = connection.CreateCommand();
                    cmdCost.CommandType = CommandType.StoredProcedure;
                    cmdCost.CommandText = "WebService_PurchaseInvoice_GetCostByPurchaseInvoiceID";
                    SqlParameter paramPurchaseCost = new SqlParameter("@PurchaseInvoiceID", SqlDbType.Int);
                    paramPurchaseCost.Value = invoice.PurchaseInvoiceID;

                    cmdCost.Parameters.Add(paramPurchaseCost);

                    SqlDataReader readerCost = cmdCost.ExecuteReader();
                    while (readerCost.Read())
                    {
                        PurchaseInvoiceItem item = new PurchaseInvoiceItem();
                        // CostID takes the additional-cost key here but the labour key in the
                        // labour block. The field alone does not say which table an item came
                        // from.
                        item.CostID = Convert.ToInt32(readerCost["JobAdditionalCostID"]);
                        item.Description = readerCost["Description"].ToString();
                        item.AccountCode = readerCost["AccountCode"].ToString();
                        // The tax code is the link ID column turned into a string, not a code
                        // looked up from another table.
                        item.TaxCode = readerCost["CostTaxCodeLinkID"].ToString();
                        // Cost items take their amount from NetCost, and labour items from
                        // CostExTax.
                        item.TotalExcGST = Convert.ToDecimal(readerCost["NetCost"]);

                        invoice.InvoiceItems.Add(item);
                    }
                    // Must close before the labour command executes on the same connection.
                    readerCost.Close();

                    // retrieve labour item
                    SqlCommand cmdLabour = connection.CreateCommand();
                    cmdLabour.CommandType = CommandType.StoredProcedure;
                    cmdLabour.CommandText = "WebService_PurchaseInvoice_GetLabourItemByPurchaseInvoiceID";
                    SqlParameter paramLabour = new SqlParameter("@PurchaseInvoiceID", SqlDbType.Int);
                    paramLabour.Value = invoice.PurchaseInvoiceID;

                    cmdLabour.Parameters.Add(paramLabour);

                    // Labour rows for the same PurchaseInvoiceID are appended after the cost rows
                    // already in InvoiceItems.
                    SqlDataReader readerLabour = cmdLabour.ExecuteReader();

                    while (readerLabour.Read())
                    {
                        PurchaseInvoiceItem item = new PurchaseInvoiceItem();
                        item.CostID = Convert.ToInt32(readerLabour["JobLabourID"]);
                        item.Description = readerLabour["Description"].ToString();
                        item.AccountCode = readerLabour["AccountCode"].ToString();
                        item.TaxCode = readerLabour["CostTaxCodeLinkID"].ToString();
                        item.TotalExcGST = Convert.ToDecimal(readerLabour["CostExTax"]);

                        invoice.InvoiceItems.Add(item);
                    }

                    // Closing here lets the next invoice's cost command reuse the connection.
                    readerLabour.Close();
                }

            }
            finally {
                // Runs whether the reads succeed or throw, so a failed conversion midway still
                // releases the connection; partial results are then lost along with the exception.
                connection.Close();
                connection.Dispose();
            }
            

            return invoiceList;
        }

        /// <summary>
        /// Works like Get, but with two differences: the Approved flag is read from each row, and
        /// supporting document names are attached. That makes it three extra calls per invoice, so
        /// 10 invoices take 1 + 3 × 10 = 31 calls.
        /// </summary>
        [HttpGet]
        [ActionName("Recommended")]
        public List<PurchaseInvoice> GetRecommended()
        {
            List<PurchaseInvoice> invoiceList = new List<PurchaseInvoice>();

            SqlConnection connection = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
            connection.Open();
            try
            {
                // fetch invoices first
                SqlCommand command = connection.CreateCommand();
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "WebService_PurchaseInvoice_GetRecommended";

                SqlDataReader reader = command.ExecuteReader();

                while (reader.Read())
                {
                    PurchaseInvoice invoice = new PurchaseInvoice();
                    invoice.PurchaseInvoiceID = Convert.ToInt32(reader["PurchaseInvoiceID"]);
                    invoice.PurchaseInvoiceType = Convert.ToInt32(reader["PurchaseInvoiceTypeID"]);
                    invoice.InvoiceNo = reader["InvoiceNo"].ToString();
                    invoice.InvoiceDate = Convert.ToDateTime(reader["InvoiceDate"]);
                    if (reader["PaymentDueDate"] != DBNull.Value)
                    {
                        invoice.PaymentDueDate = Convert.ToDateTime(reader["PaymentDueDate"]);
                    }
                    invoice.VendorID = reader["VendorID"].ToString();
                    invoice.TotalIncGST = Convert.ToDecimal(reader["Amount"]);
                    invoice.TaxCode = reader["SupplierTaxCode"].ToString();
                    // Approved comes from the row here; Convert.ToBoolean throws if the column is
                    // DBNull.
                    invoice.Approved = Convert.ToBoolean(reader["Approved"]);

                    invoiceList.Add(invoice);
                }
                reader.Close();

                foreach (var invoice in invoiceList)
                {
                    // Items are rebuilt per invoice exactly as in Get: cost rows first, then
                    // labour rows.
                    invoice.InvoiceItems = new List<PurchaseInvoiceItem>();
                    // retrieve cost item
                    SqlCommand cmdCost = connection.CreateCommand();
                    cmdCost.CommandType = CommandType.StoredProcedure;
                    cmdCost.CommandText = "WebService_PurchaseInvoice_GetCostByPurchaseInvoiceID";
                    SqlParameter paramPurchaseCost = new SqlParameter("@PurchaseInvoiceID", SqlDbType.Int);
                    paramPurchaseCost.Value = invoice.PurchaseInvoiceID;

                    cmdCost.Parameters.Add(paramPurchaseCost);

                    SqlDataReader readerCost = cmdCost.ExecuteReader();
                    while (readerCost.Read())
                    {
                        PurchaseInvoiceItem item = new PurchaseInvoiceItem();
                        item.CostID = Convert.ToInt32(readerCost["JobAdditionalCostID"]);
                        item.Description = readerCost["Description"].ToString();
                        item.AccountCode = readerCost["AccountCode"].ToString();
                        item.TaxCode = readerCost["CostTaxCodeLinkID"].ToString();
                        item.TotalExcGST = Convert.ToDecimal(readerCost["NetCost"]);

                        invoice.InvoiceItems.Add(item);
                    }
                    // Closed before the labour reader opens, for the same single-reader reason as
                    // the header.
                    readerCost.Close();

                    // retrieve labour item
                    SqlCommand cmdLabour = connection.CreateCommand();
                    cmdLabour.CommandType = CommandType.StoredProcedure;
                    cmdLabour.CommandText = "WebService_PurchaseInvoice_GetLabourItemByPurchaseInvoiceID";
                    SqlParameter paramLabour = new SqlParameter("@PurchaseInvoiceID", SqlDbType.Int);
                    paramLabour.Value = invoice.PurchaseInvoiceID;

                    cmdLabour.Parameters.Add(paramLabour);

                    SqlDataReader readerLabour = cmdLabour.ExecuteReader();

                    while (readerLabour.Read())
                    {
                        PurchaseInvoiceItem item = new PurchaseInvoiceItem();
                        item.CostID = Convert.ToInt32(readerLabour["JobLabourID"]);
                        item.Description = readerLabour["Description"].ToString();
                        item.AccountCode = readerLabour["AccountCode"].ToString();
                        item.TaxCode = readerLabour["CostTaxCodeLinkID"].ToString();
                        item.TotalExcGST = Convert.ToDecimal(readerLabour["CostExTax"]);

                        invoice.InvoiceItems.Add(item);
                    }

                    // Closing the labour reader frees the connection for the document query that
                    // follows.
                    readerLabour.Close();

                    // retrieve supporting doc
                    SqlCommand cmdDoc = connection.CreateCommand();
                    cmdDoc.CommandType = CommandType.StoredProcedure;
                    cmdDoc.CommandText = "WebService_PurchaseInvoice_GetDocument";
                    SqlParameter paramDocument = new SqlParameter("@PurchaseInvoiceID", SqlDbType.Int);
                    paramDocument.Value = invoice.PurchaseInvoiceID;

                    cmdDoc.Parameters.Add(paramDocument);

                    // Only this action fills Documents; invoices from Get and GetApproved leave it
                    // as the model sets it.
                    SqlDataReader readerDoc = cmdDoc.ExecuteReader();

                    // The list is created even when the procedure returns no rows, so callers of
                    // this action always get a non-null, possibly empty, Documents list.
                    invoice.Documents = new List<Document>();

                    while (readerDoc.Read())
                    {
                        Document doc = new Document();
                        // Only the document ID and file name are loaded; no file content is read
                        // here.
                        doc.DocumentID = Convert.ToInt32(readerDoc["DocumentID"]);
                        doc.Filename = readerDoc["DocumentName"].ToString();

                        invoice.Documents.Add(doc);
                    }

                    // Must close before the next invoice's cost command runs on this connection.
                    readerDoc.Close();
                }

            }
            finally
            {
                connection.Close();
                connection.Dispose();
            }


            return invoiceList;
        }

        /// <summary>
        /// Same steps as Get, but the headers come from WebService_PurchaseInvoice_GetApproved and
        /// Approved is read from each row instead of being forced to true. No documents are loaded.
        /// </summary>
        [HttpGet]
        [ActionName("Approved")]
        public List<PurchaseInvoice> GetApproved()
        {
            List<PurchaseInvoice> invoiceList = new List<PurchaseInvoice>();

            SqlConnection connection = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
            connection.Open();
            try
            {
                // fetch invoices first
                SqlCommand command = connection.CreateCommand();
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "WebService_PurchaseInvoice_GetApproved";

                SqlDataReader reader = command.ExecuteReader();

                while (reader.Read())
                {
                    PurchaseInvoice invoice = new PurchaseInvoice();
                    invoice.PurchaseInvoiceID = Convert.ToInt32(reader["PurchaseInvoiceID"]);
                    invoice.PurchaseInvoiceType = Convert.ToInt32(reader["PurchaseInvoiceTypeID"]);
                    invoice.InvoiceNo = reader["InvoiceNo"].ToString();
                    invoice.InvoiceDate = Convert.ToDateTime(reader["InvoiceDate"]);
                    if (reader["PaymentDueDate"] != DBNull.Value)
                    {
                        invoice.PaymentDueDate = Convert.ToDateTime(reader["PaymentDueDate"]);
                    }
                    invoice.VendorID = reader["VendorID"].ToString();
                    invoice.TotalIncGST = Convert.ToDecimal(reader["Amount"]);
                    invoice.TaxCode = reader["SupplierTaxCode"].ToString();
                    // The value comes from the row as returned by the procedure, not from the
                    // procedure's name.
                    invoice.Approved = Convert.ToBoolean(reader["Approved"]);

                    invoiceList.Add(invoice);
                }
                reader.Close();

                // Two extra calls per invoice, as in Get: cost items, then labour items.
                foreach (var invoice in invoiceList)
                {
                    invoice.InvoiceItems = new List<PurchaseInvoiceItem>();
                    // retrieve cost item
                    SqlCommand cmdCost = connection.CreateCommand();
                    cmdCost.CommandType = CommandType.StoredProcedure;
                    cmdCost.CommandText = "WebService_PurchaseInvoice_GetCostByPurchaseInvoiceID";
                    SqlParameter paramPurchaseCost = new SqlParameter("@PurchaseInvoiceID", SqlDbType.Int);
                    paramPurchaseCost.Value = invoice.PurchaseInvoiceID;

                    cmdCost.Parameters.Add(paramPurchaseCost);

                    SqlDataReader readerCost = cmdCost.ExecuteReader();
                    while (readerCost.Read())
                    {
                        PurchaseInvoiceItem item = new PurchaseInvoiceItem();
                        item.CostID = Convert.ToInt32(readerCost["JobAdditionalCostID"]);
                        item.Description = readerCost["Description"].ToString();
                        item.AccountCode = readerCost["AccountCode"].ToString();
                        item.TaxCode = readerCost["CostTaxCodeLinkID"].ToString();
                        item.TotalExcGST = Convert.ToDecimal(readerCost["NetCost"]);

                        invoice.InvoiceItems.Add(item);
                    }
                    readerCost.Close();

                    // retrieve labour item
                    SqlCommand cmdLabour = connection.CreateCommand();
                    cmdLabour.CommandType = CommandType.StoredProcedure;
                    cmdLabour.CommandText = "WebService_PurchaseInvoice_GetLabourItemByPurchaseInvoiceID";
                    SqlParameter paramLabour = new SqlParameter("@PurchaseInvoiceID", SqlDbType.Int);
                    paramLabour.Value = invoice.PurchaseInvoiceID;

                    cmdLabour.Parameters.Add(paramLabour);

                    SqlDataReader readerLabour = cmdLabour.ExecuteReader();

                    while (readerLabour.Read())
                    {
                        PurchaseInvoiceItem item = new PurchaseInvoiceItem();
                        item.CostID = Convert.ToInt32(readerLabour["JobLabourID"]);
                        item.Description = readerLabour["Description"].ToString();
                        item.AccountCode = readerLabour["AccountCode"].ToString();
                        item.TaxCode = readerLabour["CostTaxCodeLinkID"].ToString();
                        item.TotalExcGST = Convert.ToDecimal(readerLabour["CostExTax"]);

                        invoice.InvoiceItems.Add(item);
                    }

                    readerLabour.Close();
                }

            }
            finally
            {
                connection.Close();
                connection.Dispose();
            }


            return invoiceList;
        }

        /// <summary>
        /// Voided is checked before Approved, so an invoice sent with both true is only deleted.
        /// When both are false no procedure runs, yet the caller still gets 200 OK with the same
        /// reason phrase.
        /// </summary>
        [HttpPut]
        [ActionName("PurchaseInvoice")]
        public HttpResponseMessage UpdatePurchaseInvoice(PurchaseInvoice invoice)
        {
            // Invalid model state returns 400 before any connection is opened.
            if (!ModelState.IsValid)
            {
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, ModelState);
            }

            SqlConnection connection = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
            connection.Open();
            try
            {
                if (invoice.Voided)
                {
                    SqlCommand command = connection.CreateCommand();
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "WebService_PurchaseInvoice_Delete";

                    // Declaring VarChar(20) means an input value longer than 20 characters is cut
                    // to that size when the parameter is sent.
                    SqlParameter param_invoiceNo = new SqlParameter("@InvoiceNo", System.Data.SqlDbType.VarChar, 20);
                    param_invoiceNo.Value = invoice.InvoiceNo;

                    SqlParameter param_vendorCode = new SqlParameter("@VendorCode", System.Data.SqlDbType.VarChar, 50);
                    // The model's VendorID is sent as @VendorCode. Both update procedures find the
                    // invoice by invoice number plus vendor code, not by PurchaseInvoiceID.
                    param_vendorCode.Value = invoice.VendorID;

                    command.Parameters.Add(param_invoiceNo);
                    command.Parameters.Add(param_vendorCode);

                    // The affected-row count is ignored, so a number and vendor pair that matches
                    // nothing still yields a success response.
                    command.ExecuteNonQuery();
                }
                else if(invoice.Approved)
                {
                    SqlCommand command = connection.CreateCommand();
                    command.CommandType = CommandType.StoredProcedure;
                    // Approval uses the same two identifying parameters and size limits as the
                    // delete branch above.
                    command.CommandText = "WebService_PurchaseInvoice_Approve";

                    SqlParameter param_invoiceNo = new SqlParameter("@InvoiceNo", System.Data.SqlDbType.VarChar, 20);
                    param_invoiceNo.Value = invoice.InvoiceNo;

                    SqlParameter param_vendorCode = new SqlParameter("@VendorCode", System.Data.SqlDbType.VarChar, 50);
                    param_vendorCode.Value = invoice.VendorID;

                    command.Parameters.Add(param_invoiceNo);
                    command.Parameters.Add(param_vendorCode);
                    command.ExecuteNonQuery();
                }
            }
            finally
            {
                connection.Close();
                connection.Dispose();
            }

            // The body is an empty string; the outcome text travels only in the HTTP reason
            // phrase.
            HttpResponseMessage response = Request.CreateResponse(HttpStatusCode.OK, string.Empty);
            response.ReasonPhrase = "Purchase invoice updated";

            return response;
        }

        /// <summary>
        /// Records a payment against an invoice found by invoice number and vendor code. The amount
        /// and date are passed straight to WebService_PurchaseInvoice_UpdatePayment, and the row
        /// count is not checked.
        /// </summary>
        [HttpPut]
        [ActionName("Payment")]
        public HttpResponseMessage UpdatePayment(PurchaseInvoicePayment payment)
        {
            if (!ModelState.IsValid)
            {
                // As in the invoice update, a bad model returns 400 before the database is
                // touched.
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, ModelState);
            }

            SqlConnection connection = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
            connection.Open();
            try
            {
                
                SqlCommand command = connection.CreateCommand();
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "WebService_PurchaseInvoice_UpdatePayment";

                // Same identifying pair and VarChar sizes as the approve and delete calls, so
                // longer values are cut the same way.
                SqlParameter param_invoiceNo = new SqlParameter("@InvoiceNo", System.Data.SqlDbType.VarChar, 20);
                param_invoiceNo.Value = payment.InvoiceNo;

                SqlParameter param_vendorCode = new SqlParameter("@VendorCode", System.Data.SqlDbType.VarChar, 50);
                param_vendorCode.Value = payment.VendorCode;

                // Precision 18 with scale 2 matches a decimal(18,2) value: up to 16 digits before
                // the point and 2 after, as in 1234.50.
                SqlParameter param_paidAmount = new SqlParameter("@AmountPaid", System.Data.SqlDbType.Decimal);
                param_paidAmount.Precision = 18;
                param_paidAmount.Scale = 2;
                param_paidAmount.Value = payment.PaidAmount;

                // SqlDbType.DateTime accepts only dates from the year 1753 onward, so an earlier
                // PaidDate, such as an unset DateTime, makes the call fail.
                SqlParameter param_paidDate = new SqlParameter("@PaidDate", System.Data.SqlDbType.DateTime);
                param_paidDate.Value = payment.PaidDate;


                command.Parameters.Add(param_invoiceNo);
                command.Parameters.Add(param_vendorCode);
                command.Parameters.Add(param_paidAmount);
                command.Parameters.Add(param_paidDate);

                // Any SQL error propagates out of the action after the finally closes the
                // connection, so no success response is built.
                command.ExecuteNonQuery();
                
            }
            finally
            {
                connection.Close();
                connection.Dispose();
            }

            // Success is reported the same way as in UpdatePurchaseInvoice: empty body, 200 status
            // and a custom reason phrase.
            HttpResponseMessage response = Request.CreateResponse(HttpStatusCode.OK, string.Empty);
            response.ReasonPhrase = "Purchase invoice payment updated";

            return response;
        }
        
    }
}
