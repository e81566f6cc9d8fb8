/*
 * Exposes web service operations that update the status of sales invoices, sales credit notes and
 * creditor credit and debit notes, and that return sales invoices and accounts as XML. Every
 * operation follows the same steps: start the trace listener, log the inputs with the password
 * masked, call CheckLogin, validate the inputs, run a stored procedure on a fresh connection built
 * from the "MSSQL" connection string, and return a bool with a message. The two creditor methods
 * share the purchase-invoice status procedure, and the sales invoice and sales credit note methods
 * share the sales-invoice one. Any exception becomes a false result carrying its Message text.
 */
using System;
using System.Configuration;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml;

namespace QuavaDex
{
    public partial class QuavaDex : System.Web.Services.WebService
    {
        /// <summary>
        /// This method update the creditor credit note status.
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="creditNoteID">Credit Note ID or Invoice Number must be specified</param>
        /// <param name="creditNoteNumber">Credit Note ID or Invoice Number must be specified</param>
        /// <param name="statusID"></param>
        /// <param name="amountPaid">the amount paid in cash if successful payment received</param>
        /// <param name="message">warning or error message</param>
        /// <returns>false means error or warning happened see output message parameter</returns>
        [WebMethod(Description = "This method update the creditor credit note status.")]
        public bool UpdateCreditorCreditNoteStatus(string username, string password, int creditNoteID, string creditNoteNumber, int statusID, decimal amountPaid, out string message)
        {
            // Updates a creditor credit note through the purchase-invoice status procedure. The
            // note's ID and number are sent as the purchase invoice ID and invoice number, so the
            // note is addressed exactly like a purchase invoice.
            InitialiseListener();
            // The password argument is replaced by four asterisks before logging, so the trace
            // holds the username and the other inputs but never the supplied password.
            Trace.WriteLine(string.Format("Input Parameter[Username = {0}, Password = {1}, CreditNoteID = {2}, CreditNoteNumber = {3}, StatusID = {4}, AmountPaid = {5}]", username, "****", creditNoteID, creditNoteNumber, statusID, amountPaid));
            // This indent is balanced by the Unindent in the outer finally block. That block runs
            // on every path, including validation failures and caught exceptions, so the trace
            // indentation stays level across calls.
            Trace.Indent();
            // This stays false unless the procedure runs and hands back an empty output message.
            // The validation branch and the catch block both leave it false.
            bool returnValue = false;
            // The out parameter must be assigned before any return. It starts empty so that the
            // success path and the failure paths can each overwrite it.
            message = "";
            try
            {
                // Login is checked before validation and before any database work. An exception
                // from it lands in the catch below, so a refused login comes back as false with
                // that exception's text.
                CheckLogin(username, password);
                string errorMessage = "";
                // Only the exact pair of ID 0 and an empty string is refused. For example, ID 0
                // with "CN100" passes, as does ID 57 with "". A null number is not equal to "", so
                // ID 0 with null also passes this check. The error text ends with a newline.
                errorMessage += (creditNoteID == 0 && creditNoteNumber == "") ? "Credit Note ID and Credit Note Number can not both be empty" + Environment.NewLine : "";
                // On a validation failure the method returns false with the text above and never
                // opens a connection.
                if (errorMessage.Length > 0)
                    message = errorMessage;
                else
                {
                    // A new connection is created for this call only. If the "MSSQL" entry is
                    // missing, the lookup returns null, reading ConnectionString throws, and the
                    // outer catch reports the failure.
                    SqlConnection mssqlConnection = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
                    mssqlConnection.Open();
                    // The inner finally block closes the connection even when the procedure call
                    // throws. The exception still propagates to the outer catch, which turns it
                    // into the message.
                    try
                    {
                        SqlCommand sqlCommand = mssqlConnection.CreateCommand();
                        // The same procedure is called by the creditor debit-note method below.
                        // Only the logged names and the success text differ between the two
                        // methods.
                        sqlCommand.CommandText = "WebService_PurchaseInvoice_UpdateStatus";
                        sqlCommand.CommandType = System.Data.CommandType.StoredProcedure;

                        // Both identifiers are always sent, including a zero ID or an empty
                        // number. Nothing in this method picks one identifier over the other.
                        SqlParameter purchaseInvoiceIDParameter = new SqlParameter("@PurchaseInvoiceID", System.Data.SqlDbType.Int); purchaseInvoiceIDParameter.Value = creditNoteID;
                        SqlParameter invoiceNoParameter = new SqlParameter("@InvoiceNo", System.Data.SqlDbType.VarChar, 20); invoiceNoParameter.Value = creditNoteNumber;
                        SqlParameter statusIDParameter = new SqlParameter("@StatusID", System.Data.SqlDbType.Int); statusIDParameter.Value = statusID;
                        // The decimal is declared with precision 18 and scale 2, which suits a
                        // value such as 1250.50. The caller's amount is assigned here without any
                        // rounding, including zero when nothing was paid.
                        SqlParameter amountPaidParameter = new SqlParameter("@AmountPaid", System.Data.SqlDbType.Decimal); amountPaidParameter.Precision = 18; amountPaidParameter.Scale = 2; amountPaidParameter.Value = amountPaid;
                        // This is an output-only parameter of up to 4000 characters. The procedure
                        // fills it with any warning or error, and its content alone decides
                        // whether the call counts as a success.
                        SqlParameter messageParameter = new SqlParameter("@Message", System.Data.SqlDbType.VarChar, 4000); messageParameter.Direction = System.Data.ParameterDirection.Output;

                        sqlCommand.Parameters.Add(purchaseInvoiceIDParameter);
                        sqlCommand.Parameters.Add(invoiceNoParameter);
                        sqlCommand.Parameters.Add(statusIDParameter);
                        sqlCommand.Parameters.Add(amountPaidParameter);
                        sqlCommand.Parameters.Add(messageParameter);

                        // The affected-row count that ExecuteNonQuery returns is discarded. Only
                        // the output message is inspected.
                        sqlCommand.ExecuteNonQuery();

                        // An empty output counts as success. If the procedure leaves @Message as
                        // NULL, the value is DBNull, whose ToString is empty, so that case is also
                        // a success. Any non-empty text is passed back to the caller with a false
                        // result.
                        if (messageParameter.Value.ToString().Length == 0)
                        {
                            message = "Creditor credit note status updated.";
                            returnValue = true;
                        }
                        else
                            message = messageParameter.Value.ToString();
                    }
                    finally
                    {
                        // Close and then Dispose run whether or not the procedure call threw, so
                        // every opened connection is released before the method returns.
                        mssqlConnection.Close();
                        mssqlConnection.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures from login, the configuration lookup, opening the connection or running
                // the procedure all end here. Only the exception's Message text reaches the
                // caller, not its type or stack trace.
                message = ex.Message;
                returnValue = false;
            }
            finally
            {
                Trace.Unindent();
                // The result is logged after unindenting, so it appears at the same level as the
                // input line written at the start.
                Trace.WriteLine(string.Format("Return {0}, Output Parameter[Message = \"{1}\"]", returnValue, message));
            }
            return returnValue;
        }

        /// <summary>
        /// This method update the creditor debit note status.
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="debitNoteID">Debit Note ID or Invoice Number must be specified</param>
        /// <param name="debiteNoteNumber">Debit Note ID or Invoice Number must be specified</param>
        /// <param name="statusID"></param>
        /// <param name="amountPaid">the amount paid in cash if successful payment received</param>
        /// <param name="message">warning or error message</param>
        /// <returns>false means error or warning happened see output message parameter</returns>
        [WebMethod(Description = "This method update the creditor debit note status.")]
        public bool UpdateCreditorDebitNoteStatus(string username, string password, int debitNoteID, string debiteNoteNumber, int statusID, decimal amountPaid, out string message)
        {
            // Performs the same steps as the creditor credit-note method above, for a creditor
            // debit note. It calls the same purchase-invoice procedure with the debit note's ID
            // and number.
            InitialiseListener();
            // As above, the password is logged only as four asterisks.
            Trace.WriteLine(string.Format("Input Parameter[Username = {0}, Password = {1}, DebitNoteID = {2}, DebitNoteNumber = {3}, StatusID = {4}, AmountPaid = {5}]", username, "****", debitNoteID, debiteNoteNumber, statusID, amountPaid));
            Trace.Indent();
            bool returnValue = false;
            message = "";
            try
            {
                // A login exception skips validation and the database call, and reaches the catch
                // below.
                CheckLogin(username, password);
                string errorMessage = "";
                // This is the same check with debit-note wording. Only ID 0 combined with an empty
                // number is refused, so a null number is not caught here.
                errorMessage += (debitNoteID == 0 && debiteNoteNumber == "") ? "Debit Note ID and Debit Note Number can not both be empty" + Environment.NewLine : "";
                if (errorMessage.Length > 0)
                    message = errorMessage;
                else
                {
                    // The connection is opened per call from the same "MSSQL" entry and is closed
                    // in the finally block below.
                    SqlConnection mssqlConnection = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
                    mssqlConnection.Open();
                    try
                    {
                        SqlCommand sqlCommand = mssqlConnection.CreateCommand();
                        sqlCommand.CommandText = "WebService_PurchaseInvoice_UpdateStatus";
                        sqlCommand.CommandType = System.Data.CommandType.StoredProcedure;

                        // The debit note's ID and number are placed in the purchase-invoice
                        // parameters, exactly as the credit-note method does.
                        SqlParameter purchaseInvoiceIDParameter = new SqlParameter("@PurchaseInvoiceID", System.Data.SqlDbType.Int); purchaseInvoiceIDParameter.Value = debitNoteID;
                        SqlParameter invoiceNoParameter = new SqlParameter("@InvoiceNo", System.Data.SqlDbType.VarChar, 20); invoiceNoParameter.Value = debiteNoteNumber;
                        SqlParameter statusIDParameter = new SqlParameter("@StatusID", System.Data.SqlDbType.Int); statusIDParameter.Value = statusID;
                        SqlParameter amountPaidParameter = new SqlParameter("@AmountPaid", System.Data.SqlDbType.Decimal); amountPaidParameter.Precision = 18; amountPaidParameter.Scale = 2; amountPaidParameter.Value = amountPaid;
                        // As in the other update methods, the procedure reports problems only
                        // through this output parameter.
                        SqlParameter messageParameter = new SqlParameter("@Message", System.Data.SqlDbType.VarChar, 4000); messageParameter.Direction = System.Data.ParameterDirection.Output;

                        sqlCommand.Parameters.Add(purchaseInvoiceIDParameter);
                        sqlCommand.Parameters.Add(invoiceNoParameter);
                        sqlCommand.Parameters.Add(statusIDParameter);
                        sqlCommand.Parameters.Add(amountPaidParameter);
                        sqlCommand.Parameters.Add(messageParameter);

                        sqlCommand.ExecuteNonQuery();

                        // Empty or NULL output means success. Otherwise the procedure's text
                        // becomes the message and the result stays false.
                        if (messageParameter.Value.ToString().Length == 0)
                        {
                            message = "Credtir Debit note status updated.";
                            returnValue = true;
                        }
                        else
                            message = messageParameter.Value.ToString();
                    }
                    finally
                    {
                        mssqlConnection.Close();
                        mssqlConnection.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception is reduced to its Message text with a false result.
                message = ex.Message;
                returnValue = false;
            }
            finally
            {
                Trace.Unindent();
                Trace.WriteLine(string.Format("Return {0}, Output Parameter[Message = \"{1}\"]", returnValue, message));
            }
            return returnValue;
        }

        /// <summary>
        /// This method returns a list of all sales invoices in the system.
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="startDate">an inclusive date</param>
        /// <param name="endDate">an inclusive date</param>
        /// <param name="statusID">sales invoice status id (optional, set to -1 to ignore this)</param>
        /// <param name="salesInvoiceList"></param>
        /// <param name="message">warning or error message</param>
        /// <returns>false means error or warning happened see output message parameter</returns>
        [WebMethod(Description = "This method returns a list of all sales invoices in the system.")]
        public bool ListSalesInvoice(string username, string password, DateTime? startDate, DateTime? endDate, int? statusID, out XmlNode salesInvoiceList, out string message)
        {
            // Returns sales invoices as an XML document with one salesinvoice element per row from
            // the list procedure. The optional dates and status are passed to that procedure.
            InitialiseListener();
            Trace.WriteLine(string.Format("Input Parameter[Username = {0}, Password = {1}, StartDate = {2}, EndDate = {3}, StatusID = {4}]", username, "****", startDate, endDate, statusID));
            Trace.Indent();
            bool returnValue = false;
            // The list stays null unless the whole document is built and the connection closed.
            // Every failure path returns null together with false.
            salesInvoiceList = null;
            message = "";
            try
            {
                CheckLogin(username, password);
                // The document is built before the connection opens. If the procedure returns no
                // rows, the root salesinvoices stays empty and the method still returns true.
                XmlDocument outDoc = new XmlDocument();
                outDoc.AppendChild(outDoc.CreateXmlDeclaration("1.0", "utf-8", null));
                XmlElement salesInvoices = outDoc.CreateElement("salesinvoices");
                outDoc.AppendChild(salesInvoices);

                SqlConnection mssqlConnection = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
                mssqlConnection.Open();
                try
                {
                    SqlCommand sqlCommand = mssqlConnection.CreateCommand();
                    sqlCommand.CommandText = "WebService_SalesInvoice_List";
                    sqlCommand.CommandType = System.Data.CommandType.StoredProcedure;
                    // A null start date, end date or status is passed straight through as the
                    // parameter value. This method applies no defaults or range checks, so an end
                    // date before the start date is sent as given.
                    SqlParameter startDateParameter = new SqlParameter("@StartDate", System.Data.SqlDbType.DateTime); startDateParameter.Value = startDate;
                    SqlParameter endDateParameter = new SqlParameter("@EndDate", System.Data.SqlDbType.DateTime); endDateParameter.Value = endDate;
                    SqlParameter statusIDParameter = new SqlParameter("@StatusID", System.Data.SqlDbType.Int); statusIDParameter.Value = statusID;
                    sqlCommand.Parameters.Add(startDateParameter);
                    sqlCommand.Parameters.Add(endDateParameter);
                    sqlCommand.Parameters.Add(statusIDParameter);
                    // Each row becomes one salesinvoice element in the order the procedure returns
                    // them. This method does no sorting or de-duplication.
                    SqlDataReader reader = sqlCommand.ExecuteReader();
                    while (reader.Read())
                    {
                        // The invoice element is attached to the root first, and its children are
                        // added below. The order of the child elements fixes the layout that
                        // callers read.
                        XmlElement salesInvoice = outDoc.CreateElement("salesinvoice");
                        salesInvoices.AppendChild(salesInvoice);

                        XmlElement salesInvoiceID = outDoc.CreateElement("saleinvoiceid");
                        // ToString turns a NULL column (DBNull) into empty text, so the element is
                        // still written, just empty, rather than left out.
                        salesInvoiceID.InnerText = reader["SaleInvoiceID"].ToString();
                        salesInvoice.AppendChild(salesInvoiceID);

                        XmlElement invoiceNumber = outDoc.CreateElement("invoiceno");
                        invoiceNumber.InnerText = reader["InvoiceNo"].ToString();
                        salesInvoice.AppendChild(invoiceNumber);

                        XmlElement invoiceDate = outDoc.CreateElement("invoicedate");
                        // Dates and amounts are converted with ToString, so their text follows the
                        // server thread's culture rather than a fixed XML date or number format.
                        invoiceDate.InnerText = reader["InvoiceDate"].ToString();
                        salesInvoice.AppendChild(invoiceDate);

                        XmlElement salesInvoiceStatus = outDoc.CreateElement("status");
                        salesInvoiceStatus.InnerText = reader["SaleInvoiceStatusDesc"].ToString();
                        // The status carries its description as text and its numeric ID as the id
                        // attribute, for example <status id="2">description</status>.
                        salesInvoiceStatus.SetAttribute("id", reader["SaleInvoiceStatusID"].ToString());
                        salesInvoice.AppendChild(salesInvoiceStatus);

                        XmlElement salesInvoiceTotal = outDoc.CreateElement("total");
                        salesInvoiceTotal.InnerText = reader["TotalAmount"].ToString();
                        salesInvoice.AppendChild(salesInvoiceTotal);

                        XmlElement salesInvoiceDatabase = outDoc.CreateElement("database");
                        // DatabaseName and EntityID are copied as plain text, with no lookup or
                        // conversion.
                        salesInvoiceDatabase.InnerText = reader["DatabaseName"].ToString();
                        salesInvoice.AppendChild(salesInvoiceDatabase);

                        XmlElement salesInvoiceEntity = outDoc.CreateElement("entity");
                        salesInvoiceEntity.InnerText = reader["EntityID"].ToString();
                        salesInvoice.AppendChild(salesInvoiceEntity);

                        XmlElement salesInvoiceDebtor = outDoc.CreateElement("debtorcode");
                        // The debtorcode element carries the DebtorID column value.
                        salesInvoiceDebtor.InnerText = reader["DebtorID"].ToString();
                        salesInvoice.AppendChild(salesInvoiceDebtor);
                    }
                    // The reader is closed on the normal path. If reading throws, the connection
                    // close in the finally block ends the reader as well.
                    reader.Close();
                }
                finally
                {
                    mssqlConnection.Close();
                    mssqlConnection.Dispose();
                }

                // The document is handed out only after the connection is closed, so an exception
                // anywhere before this line leaves the output null.
                salesInvoiceList = outDoc;
                returnValue = true;
            }
            catch (Exception ex)
            {
                message = ex.Message;
                returnValue = false;
            }
            finally
            {
                Trace.Unindent();
                // Only the return value and the message are logged, not the XML that was produced.
                Trace.WriteLine(string.Format("Return {0}, Output Parameter[Message = \"{1}\"]", returnValue, message));
            }
            return returnValue;
        }

        /// <summary>
        /// This method returns the sales invoice details.
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="salesInvoiceID">Sales Invoice ID or Invoice Number must be specified</param>
        /// <param name="invoiceNumber">Sales Invoice ID or Invoice Number must be specified</param>
        /// <param name="salesInvoice"></param>
        /// <param name="message">warning or error message</param>
        /// <returns>false means error or warning happened see output message parameter</returns>
        [WebMethod(Description = "This method returns the sales invoice details.")]
        public bool GetSalesInvoice(string username, string password, int salesInvoiceID, string invoiceNumber, out XmlNode salesInvoice, out string message)
        {
            // Builds one salesinvoice document from two queries. The header procedure looks up the
            // invoice by ID or number, and the item procedure is then keyed on the ID that the
            // header lookup resolved.
            InitialiseListener();
            Trace.WriteLine(string.Format("Input Parameter[Username = {0}, Password = {1}, SalesInvoiceID = {2}, InvoiceNumber = {3}]", username, "****", salesInvoiceID, invoiceNumber));
            Trace.Indent();
            bool returnValue = false;
            // This stays null on a validation failure or an exception. It is set only after both
            // queries finish and the connection closes.
            salesInvoice = null;
            message = "";
            try
            {
                CheckLogin(username, password);
                string errorMessage = "";
                // As in the update methods, only ID 0 combined with "" is refused.
                errorMessage += (salesInvoiceID == 0 && invoiceNumber == "") ? "Sales Invoice ID and Invoice Number can not both be empty" + Environment.NewLine : "";
                if (errorMessage.Length > 0)
                    message = errorMessage;
                else
                {
                    // The root element is created before any query runs. If the header procedure
                    // finds nothing, the caller still gets true and a root with no header fields.
                    XmlDocument outDoc = new XmlDocument();
                    outDoc.AppendChild(outDoc.CreateXmlDeclaration("1.0", "utf-8", null));
                    XmlElement salesInvoiceDetail = outDoc.CreateElement("salesinvoice");
                    outDoc.AppendChild(salesInvoiceDetail);

                    SqlConnection mssqlConnection = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
                    mssqlConnection.Open();
                    try
                    {
                        SqlCommand sqlCommand = mssqlConnection.CreateCommand();
                        sqlCommand.CommandText = "WebService_SalesInvoice_GetDetail";
                        sqlCommand.CommandType = System.Data.CommandType.StoredProcedure;
                        // Both lookup keys are sent to the header procedure exactly as the caller
                        // gave them.
                        SqlParameter saleInvoiceIDParameter = new SqlParameter("@SaleInvoiceID", System.Data.SqlDbType.Int); saleInvoiceIDParameter.Value = salesInvoiceID;
                        SqlParameter invoiceNumberParameter = new SqlParameter("@InvoiceNo", System.Data.SqlDbType.VarChar, 20); invoiceNumberParameter.Value = invoiceNumber;
                        sqlCommand.Parameters.Add(saleInvoiceIDParameter);
                        sqlCommand.Parameters.Add(invoiceNumberParameter);
                        SqlDataReader reader = sqlCommand.ExecuteReader();
                        // This starts as the caller's ID so that the item query has a key when the
                        // invoice was looked up by ID. When it was looked up by number, for
                        // example ID 0 with "INV123", the header row's SaleInvoiceID replaces it.
                        int foundSalesInvoiceID = salesInvoiceID;
                        while (reader.Read())
                        {
                            // A NULL ID column keeps the previous value, and a non-null one
                            // overwrites it. If several rows come back, the last row's ID is the
                            // one used for items.
                            if (!(reader["SaleInvoiceID"] is DBNull))
                                foundSalesInvoiceID = Convert.ToInt32(reader["SaleInvoiceID"]);
                            // Header fields are appended directly under the root. If the procedure
                            // returns more than one row, each row appends another full set of
                            // these elements to the same root.
                            XmlElement sID = outDoc.CreateElement("saleinvoiceid"); sID.InnerText = reader["SaleInvoiceID"].ToString(); salesInvoiceDetail.AppendChild(sID);
                            XmlElement inNo = outDoc.CreateElement("invoiceno"); inNo.InnerText = reader["InvoiceNo"].ToString(); salesInvoiceDetail.AppendChild(inNo);
                            XmlElement invDate = outDoc.CreateElement("invoicedate"); invDate.InnerText = reader["InvoiceDate"].ToString(); salesInvoiceDetail.AppendChild(invDate);
                            XmlElement cID = outDoc.CreateElement("companyid"); cID.InnerText = reader["CompanyID"].ToString(); salesInvoiceDetail.AppendChild(cID);
                            // The CompanyTenantID column is exposed under the element name
                            // companydebtorid.
                            XmlElement tID = outDoc.CreateElement("companydebtorid"); tID.InnerText = reader["CompanyTenantID"].ToString(); salesInvoiceDetail.AppendChild(tID);
                            XmlElement desc = outDoc.CreateElement("description"); desc.InnerText = reader["Description"].ToString(); salesInvoiceDetail.AppendChild(desc);
                            // The total excluding GST, the GST amount and the total including GST
                            // are copied as stored. Nothing here recomputes them or checks that
                            // they add up.
                            XmlElement totalExcGST = outDoc.CreateElement("totalexcgst"); totalExcGST.InnerText = reader["TotalExcGST"].ToString(); salesInvoiceDetail.AppendChild(totalExcGST);
                            XmlElement gst = outDoc.CreateElement("gst"); gst.InnerText = reader["GSTAmount"].ToString(); salesInvoiceDetail.AppendChild(gst);
                            XmlElement totalIncGST = outDoc.CreateElement("totalincgst"); totalIncGST.InnerText = reader["TotalIncGST"].ToString(); salesInvoiceDetail.AppendChild(totalIncGST);
                            XmlElement amountPaid = outDoc.CreateElement("amountpaid"); amountPaid.InnerText = reader["PaidAmount"].ToString(); salesInvoiceDetail.AppendChild(amountPaid);
                            XmlElement batchNo = outDoc.CreateElement("batchno"); batchNo.InnerText = reader["BatchNo"].ToString(); salesInvoiceDetail.AppendChild(batchNo);
                            XmlElement note = outDoc.CreateElement("note"); note.InnerText = reader["Note"].ToString(); salesInvoiceDetail.AppendChild(note);
                            // The status description becomes the element text and its ID becomes
                            // the id attribute, the same shape as the list method's status
                            // element.
                            XmlElement saleInvoiceStatus = outDoc.CreateElement("saleinvoicestatus"); saleInvoiceStatus.InnerText = reader["SaleInvoiceStatusDesc"].ToString(); saleInvoiceStatus.SetAttribute("id", reader["SaleInvoiceStatusID"].ToString()); salesInvoiceDetail.AppendChild(saleInvoiceStatus);
                        }
                        // The first reader must be closed before the second command runs, because
                        // a SqlConnection allows only one open data reader at a time unless
                        // multiple active result sets are enabled.
                        reader.Close();

                        SqlCommand sqlCommand2 = mssqlConnection.CreateCommand();
                        sqlCommand2.CommandText = "WebService_SalesInvoice_GetItemBySaleInvoiceID";
                        sqlCommand2.CommandType = System.Data.CommandType.StoredProcedure;
                        // The resolved ID is used here, so an invoice found by number still gets
                        // its own items. If no header row came back, the caller's original ID,
                        // possibly 0, is sent instead.
                        SqlParameter saleInvoiceIDParameter2 = new SqlParameter("@SaleInvoiceID", System.Data.SqlDbType.Int); saleInvoiceIDParameter2.Value = foundSalesInvoiceID;
                        sqlCommand2.Parameters.Add(saleInvoiceIDParameter2);
                        reader = sqlCommand2.ExecuteReader();
                        // The items element is added only when the procedure returns rows. An
                        // invoice with no items therefore has no items element at all, not an
                        // empty one.
                        if (reader.HasRows)
                        {
                            XmlElement items = outDoc.CreateElement("items"); salesInvoiceDetail.AppendChild(items);
                            while (reader.Read())
                            {
                                XmlElement item = outDoc.CreateElement("item"); items.AppendChild(item);
                                XmlElement sItemID = outDoc.CreateElement("saleinvoiceitemid"); sItemID.InnerText = reader["SaleInvoiceItemID"].ToString(); item.AppendChild(sItemID);
                                // The charge type description is the element text, and its ID is
                                // the id attribute.
                                XmlElement chargeType = outDoc.CreateElement("chargetype"); chargeType.InnerText = reader["ChargeTypeDesc"].ToString(); chargeType.SetAttribute("id", reader["ChargeTypeID"].ToString()); item.AppendChild(chargeType);
                                // Each item repeats the tenant column under the companydebtorid
                                // name, as the header does.
                                XmlElement tID = outDoc.CreateElement("companydebtorid"); tID.InnerText = reader["CompanyTenantID"].ToString(); item.AppendChild(tID);
                                XmlElement startdate = outDoc.CreateElement("startdate"); startdate.InnerText = reader["StartDate"].ToString(); item.AppendChild(startdate);
                                XmlElement enddate = outDoc.CreateElement("enddate"); enddate.InnerText = reader["EndDate"].ToString(); item.AppendChild(enddate);
                                XmlElement desc = outDoc.CreateElement("description"); desc.InnerText = reader["Description"].ToString(); item.AppendChild(desc);
                                XmlElement labourHours = outDoc.CreateElement("labourhours"); labourHours.InnerText = reader["LabourHours"].ToString(); item.AppendChild(labourHours);
                                XmlElement totalExcGST = outDoc.CreateElement("totalexcgst"); totalExcGST.InnerText = reader["TotalExcGST"].ToString(); item.AppendChild(totalExcGST);
                                XmlElement gst = outDoc.CreateElement("gst"); gst.InnerText = reader["GSTAmount"].ToString(); item.AppendChild(gst);
                                XmlElement totalIncGST = outDoc.CreateElement("totalincgst"); totalIncGST.InnerText = reader["TotalIncGST"].ToString(); item.AppendChild(totalIncGST);
                                // The service type packs three values together: its description as
                                // text, plus id and itemid attributes.
                                XmlElement serviceType = outDoc.CreateElement("servicetype"); serviceType.InnerText = reader["ServiceTypeDesc"].ToString(); serviceType.SetAttribute("id", reader["ServiceTypeID"].ToString()); serviceType.SetAttribute("itemid", reader["ServiceTypeItemID"].ToString()); item.AppendChild(serviceType);
                                // The account is written with its description as text and its ID
                                // and code as attributes. This matches the three fields that
                                // ListAccount returns as separate elements.
                                XmlElement account = outDoc.CreateElement("account"); account.InnerText = reader["AccountDescription"].ToString(); account.SetAttribute("id", reader["AccountID"].ToString()); account.SetAttribute("code", reader["AccountCode"].ToString()); item.AppendChild(account);
                                XmlElement paid = outDoc.CreateElement("paid"); paid.InnerText = reader["Paid"].ToString(); item.AppendChild(paid);
                                XmlElement siteID = outDoc.CreateElement("siteid"); siteID.InnerText = reader["SiteID"].ToString(); item.AppendChild(siteID);
                                // The sitebuildingid element is filled from the BuildingSiteID
                                // column.
                                XmlElement sitebuildingID = outDoc.CreateElement("sitebuildingid"); sitebuildingID.InnerText = reader["BuildingSiteID"].ToString(); item.AppendChild(sitebuildingID);
                                XmlElement department = outDoc.CreateElement("department"); department.InnerText = reader["DepartmentDesc"].ToString(); department.SetAttribute("id", reader["CompanyDepartmentID"].ToString()); item.AppendChild(department);
                                // The jobnumber element carries the JobID column value.
                                XmlElement job = outDoc.CreateElement("jobnumber"); job.InnerText = reader["JobID"].ToString(); item.AppendChild(job);
                                XmlElement clientpo = outDoc.CreateElement("clientponumber"); clientpo.InnerText = reader["ClientPurchaseOrderNo"].ToString(); item.AppendChild(clientpo);
                                XmlElement jobdesc = outDoc.CreateElement("jobdescription"); jobdesc.InnerText = reader["JobDesc"].ToString(); item.AppendChild(jobdesc);
                                XmlElement fixedprice = outDoc.CreateElement("fixedprice"); fixedprice.InnerText = reader["FixedCharge"].ToString(); item.AppendChild(fixedprice);
                                XmlElement contractoptions = outDoc.CreateElement("contractoptions"); contractoptions.InnerText = reader["ContractOptions"].ToString(); item.AppendChild(contractoptions);
                                XmlElement itemtype = outDoc.CreateElement("itemtype"); itemtype.InnerText = reader["ItemType"].ToString(); item.AppendChild(itemtype);
                                // The tax code carries its description as text, plus three
                                // attributes: id, rate and linkid. The rate is copied as text and
                                // is not used in any calculation here.
                                XmlElement taxcode = outDoc.CreateElement("taxcode"); taxcode.InnerText = reader["TaxCodeDesc"].ToString(); taxcode.SetAttribute("id", reader["TaxCodeID"].ToString()); taxcode.SetAttribute("rate", reader["TaxRate"].ToString()); taxcode.SetAttribute("linkid", reader["TaxCodeLinkID"].ToString()); item.AppendChild(taxcode);
                                // The building class id attribute comes from BuildingClassLinkID.
                                XmlElement buildingclasscode = outDoc.CreateElement("buildingclass"); buildingclasscode.InnerText = reader["BuildingClassDesc"].ToString(); buildingclasscode.SetAttribute("id", reader["BuildingClassLinkID"].ToString()); item.AppendChild(buildingclasscode);
                            }
                        }
                        // This closes the item reader, including when it returned no rows.
                        reader.Close();
                    }
                    finally
                    {
                        mssqlConnection.Close();
                        mssqlConnection.Dispose();
                    }
                    // The document is assigned only after the connection has closed. Any exception
                    // before this point leaves the output null with a false result.
                    salesInvoice = outDoc;
                    returnValue = true;
                }
            }
            catch (Exception ex)
            {
                message = ex.Message;
                returnValue = false;
            }
            finally
            {
                Trace.Unindent();
                Trace.WriteLine(string.Format("Return {0}, Output Parameter[Message = \"{1}\"]", returnValue, message));
            }
            return returnValue;
        }

        /// <summary>
        /// This method update the sales invoice status.
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="salesInvoiceID">Sales Invoice ID or Invoice Number must be specified</param>
        /// <param name="invoiceNumber">Sales Invoice ID or Invoice Number must be specified</param>
        /// <param name="statusID"></param>
        /// <param name="amountPaid">the amount paid in cash if successful payment received</param>
        /// <param name="message">warning or error message</param>
        /// <returns>false means error or warning happened see output message parameter</returns>
        [WebMethod(Description = "This method update the sales invoice status.")]
        public bool UpdateSalesInvoiceStatus(string username, string password, int salesInvoiceID, string invoiceNumber, int statusID, decimal amountPaid, out string message)
        {
            // Updates a sales invoice's status and paid amount through the sales-invoice status
            // procedure. It follows the same validate, call and read-output steps as the creditor
            // methods.
            InitialiseListener();
            Trace.WriteLine(string.Format("Input Parameter[Username = {0}, Password = {1}, SalesInvoiceID = {2}, InvoiceNumber = {3}, StatusID = {4}, AmountPaid = {5}]", username, "****", salesInvoiceID, invoiceNumber, statusID, amountPaid));
            Trace.Indent();
            bool returnValue = false;
            message = "";
            try
            {
                CheckLogin(username, password);
                string errorMessage = "";
                // Only ID 0 combined with "" is refused. Any other combination reaches the
                // procedure unchanged.
                errorMessage += (salesInvoiceID == 0 && invoiceNumber == "") ? "Sales Invoice ID and Invoice Number can not both be empty" + Environment.NewLine : "";
                if (errorMessage.Length > 0)
                    message = errorMessage;
                else
                {
                    SqlConnection mssqlConnection = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
                    mssqlConnection.Open();
                    try
                    {
                        SqlCommand sqlCommand = mssqlConnection.CreateCommand();
                        // This procedure is also called by UpdateSalesCreditNoteStatus below,
                        // which passes the credit note as a sale invoice ID and number.
                        sqlCommand.CommandText = "WebService_SalesInvoice_UpdateStatus";
                        sqlCommand.CommandType = System.Data.CommandType.StoredProcedure;

                        SqlParameter saleInvoiceIDParameter = new SqlParameter("@SaleInvoiceID", System.Data.SqlDbType.Int); saleInvoiceIDParameter.Value = salesInvoiceID;
                        SqlParameter invoiceNoParameter = new SqlParameter("@InvoiceNo", System.Data.SqlDbType.VarChar, 20); invoiceNoParameter.Value = invoiceNumber;
                        SqlParameter statusIDParameter = new SqlParameter("@StatusID", System.Data.SqlDbType.Int); statusIDParameter.Value = statusID;
                        // The amount is declared with precision 18 and scale 2, as in the
                        // purchase-side updates.
                        SqlParameter amountPaidParameter = new SqlParameter("@AmountPaid", System.Data.SqlDbType.Decimal); amountPaidParameter.Precision = 18; amountPaidParameter.Scale = 2; amountPaidParameter.Value = amountPaid;
                        SqlParameter messageParameter = new SqlParameter("@Message", System.Data.SqlDbType.VarChar, 4000); messageParameter.Direction = System.Data.ParameterDirection.Output;

                        sqlCommand.Parameters.Add(saleInvoiceIDParameter);
                        sqlCommand.Parameters.Add(invoiceNoParameter);
                        sqlCommand.Parameters.Add(statusIDParameter);
                        sqlCommand.Parameters.Add(amountPaidParameter);
                        sqlCommand.Parameters.Add(messageParameter);

                        sqlCommand.ExecuteNonQuery();

                        // Success requires an empty or NULL output message. Any text from the
                        // procedure is returned with false.
                        if (messageParameter.Value.ToString().Length == 0)
                        {
                            message = "Sales invoice status updated.";
                            returnValue = true;
                        }
                        else
                            message = messageParameter.Value.ToString();
                    }
                    finally
                    {
                        // The connection is released here whether or not the procedure call threw.
                        mssqlConnection.Close();
                        mssqlConnection.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                message = ex.Message;
                returnValue = false;
            }
            finally
            {
                Trace.Unindent();
                Trace.WriteLine(string.Format("Return {0}, Output Parameter[Message = \"{1}\"]", returnValue, message));
            }
            return returnValue;
        }

        /// <summary>
        /// This method update the credit note status.
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="creditNoteID">Credit Note ID or Invoice Number must be specified</param>
        /// <param name="creditNoteNumber">Credit Note ID or Invoice Number must be specified</param>
        /// <param name="statusID"></param>
        /// <param name="amountPaid">the amount paid in cash if successful payment received</param>
        /// <param name="message">warning or error message</param>
        /// <returns>false means error or warning happened see output message parameter</returns>
        [WebMethod(Description = "This method update the credit note status.")]
        public bool UpdateSalesCreditNoteStatus(string username, string password,  int creditNoteID, string creditNoteNumber, int statusID, decimal amountPaid, out string message)
        {
            // Updates a sales credit note by calling the sales-invoice status procedure, with the
            // note's ID and number in the invoice parameters.
            InitialiseListener();
            Trace.WriteLine(string.Format("Input Parameter[Username = {0}, Password = {1}, CreditNoteID = {2}, CreditNoteNumber = {3}, StatusID = {4}, AmountPaid = {5}]", username, "****", creditNoteID, creditNoteNumber, statusID, amountPaid));
            Trace.Indent();
            bool returnValue = false;
            message = "";
            try
            {
                CheckLogin(username, password);
                string errorMessage = "";
                // The same rule as the other update methods applies: only ID 0 together with an
                // empty number is refused.
                errorMessage += (creditNoteID == 0 && creditNoteNumber == "") ? "Credit Note ID and Credit Note Number can not both be empty" + Environment.NewLine : "";
                if (errorMessage.Length > 0)
                    message = errorMessage;
                else
                {
                    SqlConnection mssqlConnection = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
                    mssqlConnection.Open();
                    try
                    {
                        SqlCommand sqlCommand = mssqlConnection.CreateCommand();
                        // This is the same procedure and parameter set as
                        // UpdateSalesInvoiceStatus. Only the logged names and the success text
                        // differ.
                        sqlCommand.CommandText = "WebService_SalesInvoice_UpdateStatus";
                        sqlCommand.CommandType = System.Data.CommandType.StoredProcedure;

                        // The credit note ID goes into @SaleInvoiceID, and its number goes into
                        // @InvoiceNo.
                        SqlParameter saleInvoiceIDParameter = new SqlParameter("@SaleInvoiceID", System.Data.SqlDbType.Int); saleInvoiceIDParameter.Value = creditNoteID;
                        SqlParameter invoiceNoParameter = new SqlParameter("@InvoiceNo", System.Data.SqlDbType.VarChar, 20); invoiceNoParameter.Value = creditNoteNumber;
                        SqlParameter statusIDParameter = new SqlParameter("@StatusID", System.Data.SqlDbType.Int); statusIDParameter.Value = statusID;
                        SqlParameter amountPaidParameter = new SqlParameter("@AmountPaid", System.Data.SqlDbType.Decimal); amountPaidParameter.Precision = 18; amountPaidParameter.Scale = 2; amountPaidParameter.Value = amountPaid;
                        SqlParameter messageParameter = new SqlParameter("@Message", System.Data.SqlDbType.VarChar, 4000); messageParameter.Direction = System.Data.ParameterDirection.Output;

                        sqlCommand.Parameters.Add(saleInvoiceIDParameter);
                        sqlCommand.Parameters.Add(invoiceNoParameter);
                        sqlCommand.Parameters.Add(statusIDParameter);
                        sqlCommand.Parameters.Add(amountPaidParameter);
                        sqlCommand.Parameters.Add(messageParameter);

                        sqlCommand.ExecuteNonQuery();

                        // Empty or NULL output is treated as success. Any procedure text is
                        // returned as a warning or error with false.
                        if (messageParameter.Value.ToString().Length == 0)
                        {
                            message = "Sales credit note status updated.";
                            returnValue = true;
                        }
                        else
                            message = messageParameter.Value.ToString();
                    }
                    finally
                    {
                        mssqlConnection.Close();
                        mssqlConnection.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                // As elsewhere, only the exception's Message text is kept.
                message = ex.Message;
                returnValue = false;
            }
            finally
            {
                Trace.Unindent();
                Trace.WriteLine(string.Format("Return {0}, Output Parameter[Message = \"{1}\"]", returnValue, message));
            }
            return returnValue;
        }

        /// <summary>
        /// This method returns a list of all accounts in the system.
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="accountList"></param>
        /// <param name="message">warning or error message</param>
        /// <returns>false means error or warning happened see output message parameter</returns>
        [WebMethod(Description = "This method returns a list of all accounts in the system.")]
        public bool ListAccount(string username, string password, out XmlNode accountList, out string message)
        {
            // Returns every row of the account list procedure as an accounts document. It takes no
            // filters and needs only a successful login.
            InitialiseListener();
            Trace.WriteLine(string.Format("Input Parameter[Username = {0}, Password = {1}]", username, "****"));
            Trace.Indent();
            bool returnValue = false;
            accountList = null;
            message = "";
            try
            {
                CheckLogin(username, password);
                // The root accounts element is created before the query runs, so an empty result
                // still returns true with an empty root.
                XmlDocument outDoc = new XmlDocument();
                outDoc.AppendChild(outDoc.CreateXmlDeclaration("1.0", "utf-8", null));
                XmlElement accounts = outDoc.CreateElement("accounts");
                outDoc.AppendChild(accounts);

                SqlConnection mssqlConnection = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
                mssqlConnection.Open();
                try
                {
                    SqlCommand sqlCommand = mssqlConnection.CreateCommand();
                    sqlCommand.CommandText = "WebService_Account_ListAll";
                    sqlCommand.CommandType = System.Data.CommandType.StoredProcedure;
                    // No parameters are sent to this procedure. Each row it returns becomes one
                    // account element.
                    SqlDataReader reader = sqlCommand.ExecuteReader();
                    while (reader.Read())
                    {
                        XmlElement account = outDoc.CreateElement("account");
                        // The account element is attached to the root before its fields are read.
                        // If a column read throws, an empty account element is already in the
                        // document, but the document is never returned in that case.
                        accounts.AppendChild(account);

                        XmlElement accountID = outDoc.CreateElement("accountid");
                        accountID.InnerText = reader["AccountID"].ToString(); 
                       
                        XmlElement accountCode = outDoc.CreateElement("accountcode");
                        accountCode.InnerText = reader["AccountCode"].ToString(); 
                        
                        XmlElement accountDescription = outDoc.CreateElement("accountdescription");
                        accountDescription.InnerText = reader["AccountDescription"].ToString();

                        // The children are appended only after all three texts are read, always in
                        // the order accountid, accountcode, accountdescription.
                        account.AppendChild(accountID);
                        account.AppendChild(accountCode);
                        account.AppendChild(accountDescription);
                    }
                    reader.Close();
                }
                finally
                {
                    mssqlConnection.Close();
                    mssqlConnection.Dispose();
                }

                // The document is assigned only after the connection has closed. Any earlier
                // exception leaves the output null with a false result.
                accountList = outDoc;
                returnValue = true;
            }
            catch (Exception ex)
            {
                // Login, configuration and database failures all come back as false with the
                // exception's Message text.
                message = ex.Message;
                returnValue = false;
            }
            finally
            {
                Trace.Unindent();
                Trace.WriteLine(string.Format("Return {0}, Output Parameter[Message = \"{1}\"]", returnValue, message));
            }
            return returnValue;
        }
    }
}
