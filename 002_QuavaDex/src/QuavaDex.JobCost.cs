/*
 * Exposes job-costing operations as web methods that read and write a SQL Server database through
 * stored procedures and raw command text. Each method calls InitialiseListener, traces its inputs
 * with the password masked, calls CheckLogin, validates its arguments, and only then opens a
 * connection built from the "MSSQL" connection string. Validation failures skip the database
 * entirely and come back as newline-separated text in the message out parameter. Any exception
 * from login, the connection or the command is caught and its Message is returned with a false
 * result. Read methods turn the reader rows into an XmlDocument that is handed back through an
 * XmlNode out parameter.
 */
using System;
using System.Xml;
using System.ComponentModel;
using System.Data;
using System.Configuration;
using System.Diagnostics;
using System.Web;
using System.Web.Services;

using System.Data.SqlClient;

namespace QuavaDex
{
    public partial class QuavaDex : System.Web.Services.WebService
    {
        /// <summary>
        /// Returns every row of the WebService_ServiceType_ListAll procedure as a servicetypes
        /// document. Each servicetype element holds servicetypeid, servicetypedescription and
        /// itemid. Returns true with the document, or false with a null list and the exception
        /// message.
        /// </summary>
        [WebMethod(Description = "This method returns a list of all service type in the system.")]
        public bool ListServiceType(string username, string password, out XmlNode serviceTypeList, out string message)
        {
            InitialiseListener();

            // Only the username is logged as given; the password is always written as a fixed run
            // of asterisks.
            Trace.WriteLine(String.Format("Input Parameter[Username = {0}, Password = {1}]", username, "********"));
            // Paired with the Unindent after the catch. The catch handles every exception, so the
            // Unindent is always reached and the trace indentation stays balanced.
            Trace.Indent();

            bool success = false;

            // Out parameters must be set before any return. A null list is what the caller sees
            // whenever the method fails.
            serviceTypeList = null;
            message = "";

            try
            {
                // Runs before the document or connection is created. If it throws, the catch turns
                // the exception text into the message, and no database work is done.
                CheckLogin(username, password);
                XmlDocument doc = new XmlDocument();
                // The declaration node is appended first, so the root added next becomes the
                // document element.
                doc.AppendChild(doc.CreateXmlDeclaration("1.0", "utf-8", null));

                XmlElement root = doc.CreateElement("servicetypes");
                doc.AppendChild(root);

                // A missing "MSSQL" entry makes the indexer return null, so reading
                // ConnectionString throws, and the catch reports the failure.
                SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
                conn.Open();

                // The try starts only after Open succeeds. A failed Open goes straight to the
                // outer catch, with no Close call needed.
                try
                {
                    SqlCommand cmd = conn.CreateCommand();
                    cmd.CommandText = "WebService_ServiceType_ListAll";
                    cmd.CommandType = CommandType.StoredProcedure;

                    // Every row read adds one servicetype element under the root. Three rows from
                    // the procedure therefore give three servicetype children, in reader order.
                    SqlDataReader rdr = cmd.ExecuteReader();
                    while (rdr.Read())
                    {
                        XmlElement ele = doc.CreateElement("servicetype");
                        root.AppendChild(ele);

                        XmlElement id = doc.CreateElement("servicetypeid");
                        // A DBNull column converts to an empty string here, so a NULL
                        // ServiceTypeID gives an empty servicetypeid element instead of an error.
                        id.InnerText = rdr["ServiceTypeID"].ToString();

                        XmlElement desc = doc.CreateElement("servicetypedescription");
                        desc.InnerText = rdr["ServiceTypeDesc"].ToString();

                        XmlElement itemid = doc.CreateElement("itemid");
                        itemid.InnerText = rdr["ItemID"].ToString();

                        // The children are appended in a fixed order: id, description, then item
                        // id. Callers reading by position depend on that order.
                        ele.AppendChild(id);
                        ele.AppendChild(desc);
                        ele.AppendChild(itemid);
                    }

                    rdr.Close();
                }
                finally
                {
                    // Runs whether or not the reader loop threw, so the connection is released
                    // before the outer catch sees any error.
                    conn.Close();
                    conn.Dispose();
                }

                // This is reached only after the loop finishes. A procedure that returns no rows
                // still succeeds, with an empty servicetypes root.
                serviceTypeList = doc;
                success = true;
            }
            catch (Exception ex)
            {
                message = ex.Message;
                success = false;
            }

            Trace.Unindent();
            Trace.WriteLine(String.Format("Return {0}, Output Parameter[Message = \"{1}\"]", success, message));

            return success;
        }
        
        [WebMethod(Description = "This method create a new service type")]
        public bool CreateServiceType(string username, string password, string itemID, string serviceTypeDesc, string expenseCode,
                                      string revenueCode, bool inactive, out string message)
        {
            InitialiseListener();

            Trace.WriteLine(String.Format("Input Parameter[Username = {0}, Password = {1}, ItemID = {2}, ServiceTypeDesc = {3}, " +
                "ExpenseCode = {4}, RevenueCode = {5}, InActive = {6}]", username, "********", itemID, serviceTypeDesc, expenseCode,
                revenueCode, inactive));
            Trace.Indent();

            bool success = false;

            message = "";

            try
            {
                CheckLogin(username, password);
                string msg = "";

                // The checks append to one string rather than returning early, so all problems are
                // reported together. With a blank item id and a blank description the message is
                // "Item id is empty" and "Service type is empty", each followed by a newline.
                msg += itemID.Trim() == "" ? "Item id is empty" + Environment.NewLine : "";
                msg += serviceTypeDesc.Trim() == "" ? "Service type is empty" + Environment.NewLine : "";

                // Any validation text means the database is never contacted, and success stays
                // false.
                if (msg.Length > 0)
                {
                    message = msg;
                }
                else
                {
                    SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
                    conn.Open();

                    try
                    {
                        SqlCommand cmd = conn.CreateCommand();
                        cmd.CommandText = "WebService_ServiceType_Create";
                        cmd.CommandType = CommandType.StoredProcedure;

                        // The declared sizes are the VarChar lengths sent to the procedure: 500
                        // for the codes and item id, 200 for the description.
                        SqlParameter param1 = new SqlParameter("@ItemID", System.Data.SqlDbType.VarChar, 500);
                        param1.Value = itemID;

                        SqlParameter param2 = new SqlParameter("@ServiceTypeDesc", System.Data.SqlDbType.VarChar, 200);
                        param2.Value = serviceTypeDesc;

                        SqlParameter param3 = new SqlParameter("@ExpenseCode", System.Data.SqlDbType.VarChar, 500);
                        param3.Value = expenseCode;

                        SqlParameter param4 = new SqlParameter("@RevenueCode", System.Data.SqlDbType.VarChar, 500);
                        param4.Value = revenueCode;

                        SqlParameter param5 = new SqlParameter("@InActive", System.Data.SqlDbType.Bit);
                        param5.Value = inactive;

                        // The output parameter gets a 4000-character size so the procedure can
                        // write a rejection reason back into it.
                        SqlParameter param6 = new SqlParameter("@Message", System.Data.SqlDbType.VarChar, 4000);
                        param6.Direction = ParameterDirection.Output;

                        cmd.Parameters.Add(param1);
                        cmd.Parameters.Add(param2);
                        cmd.Parameters.Add(param3);
                        cmd.Parameters.Add(param4);
                        cmd.Parameters.Add(param5);
                        cmd.Parameters.Add(param6);

                        cmd.ExecuteNonQuery();

                        // If the procedure leaves @Message NULL, the value is DBNull, whose
                        // ToString is empty, so that case also counts as created.
                        if (param6.Value.ToString().Length == 0)
                        {
                            message = "Service type created.";
                            success = true;
                        }
                        else
                        {
                            // A non-empty procedure message is passed back as-is, and success
                            // stays false.
                            message = param6.Value.ToString();
                        }
                    }
                    finally
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                message = ex.Message;
                success = false;
            }

            Trace.Unindent();
            Trace.WriteLine(String.Format("Return {0}, Output Parameter[Message = \"{1}\"]", success, message));

            return success;
        }
        
        [WebMethod(Description = "This method update service type details")]
        public bool UpdateServiceType(string username, string password, int serviceTypeID, string itemID, string serviceTypeDesc, string expenseCode,
                                      string revenueCode, bool inactive, out string message)
        {
            InitialiseListener();

            Trace.WriteLine(String.Format("Input Parameter[Username = {0}, Password = {1}, ServiceTypeID = {2}, ItemID = {3}, ServiceTypeDesc = {4}, " +
                "ExpenseCode = {5}, RevenueCode = {6}, InActive = {7}]", username, "********", serviceTypeID, itemID, serviceTypeDesc, expenseCode,
                revenueCode, inactive));
            Trace.Indent();

            bool success = false;

            message = "";

            try
            {
                CheckLogin(username, password);
                string msg = "";

                // An id of 0 counts as missing. Unlike create, itemID is not checked here, so a
                // blank item id reaches the procedure.
                msg += serviceTypeID == 0 ? "Service type id is empty" + Environment.NewLine : "";
                msg += serviceTypeDesc.Trim() == "" ? "Service type is empty" + Environment.NewLine : "";

                if (msg.Length > 0)
                {
                    message = msg;
                }
                else
                {
                    SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
                    conn.Open();

                    try
                    {
                        SqlCommand cmd = conn.CreateCommand();
                        cmd.CommandText = "WebService_ServiceType_Update";
                        cmd.CommandType = CommandType.StoredProcedure;

                        // The id is sent first, as an Int, ahead of the same column parameters
                        // that create uses.
                        SqlParameter param1 = new SqlParameter("@ServiceTypeID", System.Data.SqlDbType.Int);
                        param1.Value = serviceTypeID;

                        SqlParameter param2 = new SqlParameter("@ItemID", System.Data.SqlDbType.VarChar, 500);
                        param2.Value = itemID;

                        SqlParameter param3 = new SqlParameter("@ServiceTypeDesc", System.Data.SqlDbType.VarChar, 200);
                        param3.Value = serviceTypeDesc;

                        SqlParameter param4 = new SqlParameter("@ExpenseCode", System.Data.SqlDbType.VarChar, 500);
                        param4.Value = expenseCode;

                        SqlParameter param5 = new SqlParameter("@RevenueCode", System.Data.SqlDbType.VarChar, 500);
                        param5.Value = revenueCode;

                        SqlParameter param6 = new SqlParameter("@InActive", System.Data.SqlDbType.Bit);
                        param6.Value = inactive;

                        SqlParameter param7 = new SqlParameter("@Message", System.Data.SqlDbType.VarChar, 4000);
                        param7.Direction = ParameterDirection.Output;

                        cmd.Parameters.Add(param1);
                        cmd.Parameters.Add(param2);
                        cmd.Parameters.Add(param3);
                        cmd.Parameters.Add(param4);
                        cmd.Parameters.Add(param5);
                        cmd.Parameters.Add(param6);
                        cmd.Parameters.Add(param7);

                        cmd.ExecuteNonQuery();

                        // An empty or NULL @Message from the procedure means the update is
                        // accepted. Any text is returned with a false result.
                        if (param7.Value.ToString().Length == 0)
                        {
                            message = "Service type updated.";
                            success = true;
                        }
                        else
                        {
                            message = param7.Value.ToString();
                        }
                    }
                    finally
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                message = ex.Message;
                success = false;
            }

            Trace.Unindent();
            Trace.WriteLine(String.Format("Return {0}, Output Parameter[Message = \"{1}\"]", success, message));

            return success;
        }
        
        /// <summary>
        /// Sends one job cost line to WebService_Job_MergeCost, which decides whether to create or
        /// update it. Returns true with a fixed message whenever the procedure runs without
        /// throwing.
        /// </summary>
        [WebMethod(Description = "This method create/update job cost")]
        public bool MergeJobCost(string username, string password, int jobID, DateTime date, string description, string accountCode,
                             string serviceItemCode, decimal totalExTax, decimal totalIncTax, string taxCodeLinkID, int refID, string itemRefCode,
                             string creditorCode, string invoiceNo, string purchaseOrderNo, out string message)
        {
            InitialiseListener();

            Trace.WriteLine(String.Format("Input Parameter[Username = {0}, Password = {1}, JobID = {2}, Date = {3}, Description = {4}, " +
                "AccountCode = {5}, ItemCode = {6}, TotalExTax = {7}, TotalIncTax = {8}, TaxCodeLinkID = {9}, RefID = {10}, ItemRefCode = {11}, " +
                "CreditorCode = {12}, InvoiceNo = {13}, PurchaseOrderNo = {14}]", username, "********", jobID, date, description, accountCode,
                serviceItemCode, totalExTax, totalIncTax, taxCodeLinkID, refID, itemRefCode, creditorCode, invoiceNo, purchaseOrderNo));
            Trace.Indent();

            bool success = false;

            message = "";

            try
            {
                CheckLogin(username, password);
                string msg = "";

                // Job id 0 and a blank description are rejected. The amounts and codes are passed
                // on unchecked.
                msg += jobID == 0 ? "Job id is empty" + Environment.NewLine : "";
                msg += description.Trim() == "" ? "Description is empty" + Environment.NewLine : "";
                // Either reference is enough: refID 5 with an empty itemRefCode passes, and refID
                // 0 with "ABC" passes. itemRefCode is compared without Trim, so "  " with refID 0
                // also passes.
                msg += refID == 0 && itemRefCode == "" ? "Ref id and item ref code can not both be empty" + Environment.NewLine : "";

                if (msg.Length > 0)
                {
                    message = msg;
                }
                else
                {
                    SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
                    conn.Open();

                    try
                    {
                        SqlCommand cmd = conn.CreateCommand();
                        cmd.CommandText = "WebService_Job_MergeCost";
                        cmd.CommandType = CommandType.StoredProcedure;

                        SqlParameter param1 = new SqlParameter("@JobID", System.Data.SqlDbType.Int);
                        param1.Value = jobID;

                        SqlParameter param2 = new SqlParameter("@Date", System.Data.SqlDbType.DateTime);
                        param2.Value = date;

                        SqlParameter param3 = new SqlParameter("@Description", System.Data.SqlDbType.VarChar, 100);
                        param3.Value = description;

                        // Both totals are declared as decimal(18,2) parameters. The ex-tax and
                        // inc-tax values are sent as given, with no check that they agree.
                        SqlParameter param4 = new SqlParameter("@CostExTax", System.Data.SqlDbType.Decimal);
                        param4.Precision = 18;
                        param4.Scale = 2;
                        param4.Value = totalExTax;

                        SqlParameter param5 = new SqlParameter("@CostIncTax", System.Data.SqlDbType.Decimal);
                        param5.Precision = 18;
                        param5.Scale = 2;
                        param5.Value = totalIncTax;

                        SqlParameter param6 = new SqlParameter("@AccountCode", System.Data.SqlDbType.VarChar, 500);
                        param6.Value = accountCode;

                        SqlParameter param7 = new SqlParameter("@ServiceItemCode", System.Data.SqlDbType.VarChar, 500);
                        param7.Value = serviceItemCode;

                        SqlParameter param8 = new SqlParameter("@TaxCodeLinkID", System.Data.SqlDbType.VarChar, 50);
                        param8.Value = taxCodeLinkID;

                        SqlParameter param9 = new SqlParameter("@RefID", System.Data.SqlDbType.Int);
                        param9.Value = refID;

                        SqlParameter param10 = new SqlParameter("@CreditorCode", System.Data.SqlDbType.VarChar, 50);
                        param10.Value = creditorCode;

                        SqlParameter param11 = new SqlParameter("@InvoiceNo", System.Data.SqlDbType.VarChar, 20);
                        param11.Value = invoiceNo;

                        // The size limits follow the declared column widths: 17 for the purchase
                        // order number, 20 for the invoice number, and 50 for the creditor and tax
                        // link codes.
                        SqlParameter param12 = new SqlParameter("@PurchaseOrderNo", System.Data.SqlDbType.VarChar, 17);
                        param12.Value = purchaseOrderNo;

                        SqlParameter param13 = new SqlParameter("@ItemRefCode", System.Data.SqlDbType.VarChar, 50);
                        param13.Value = itemRefCode;

                        SqlParameter param14 = new SqlParameter("@JobAdditionalCostID", System.Data.SqlDbType.Int);
                        param14.Direction = ParameterDirection.Output;

                        cmd.Parameters.Add(param1);
                        cmd.Parameters.Add(param2);
                        cmd.Parameters.Add(param3);
                        cmd.Parameters.Add(param4);
                        cmd.Parameters.Add(param5);
                        cmd.Parameters.Add(param6);
                        cmd.Parameters.Add(param7);
                        cmd.Parameters.Add(param8);
                        cmd.Parameters.Add(param9);
                        cmd.Parameters.Add(param10);
                        cmd.Parameters.Add(param11);
                        cmd.Parameters.Add(param12);
                        cmd.Parameters.Add(param13);
                        cmd.Parameters.Add(param14);

                        // No output is read after this call, so the success text is fixed. Only an
                        // exception from the procedure produces false.
                        cmd.ExecuteNonQuery();

                        message = "Job cost merged successfully.";
                        success = true;
                    }
                    finally
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                message = ex.Message;
                success = false;
            }

            Trace.Unindent();
            Trace.WriteLine(String.Format("Return {0}, Output Parameter[Message = \"{1}\"]", success, message));

            return success;
        }

        /// <summary>
        /// Charge counterpart of MergeJobCost, calling WebService_Job_MergeCharge with a debtor
        /// code instead of creditor, purchase order and item reference fields. It succeeds whenever
        /// the procedure runs without throwing.
        /// </summary>
        [WebMethod(Description = "This method create/update job charge")]
        public bool MergeJobCharge(string username, string password, int jobID, DateTime date, string description, string accountCode,
                             string serviceItemCode, decimal totalExTax, decimal totalIncTax, string taxCodeLinkID, int refID, string debtorCode,
                             string invoiceNo, out string message)
        {
            InitialiseListener();

            Trace.WriteLine(String.Format("Input Parameter[Username = {0}, Password = {1}, JobID = {2}, Date = {3}, Description = {4}, " +
                "AccountCode = {5}, ItemCode = {6}, TotalExTax = {7}, TotalIncTax = {8}, TaxCodeLinkID = {9}, RefID = {10}, " +
                "DebtorCode = {11}, InvoiceNo = {12}]", username, "********", jobID, date, description, accountCode,
                serviceItemCode, totalExTax, totalIncTax, taxCodeLinkID, refID, debtorCode, invoiceNo));
            Trace.Indent();

            bool success = false;

            message = "";

            try
            {
                CheckLogin(username, password);
                string msg = "";

                msg += jobID == 0 ? "Job id is empty" + Environment.NewLine : "";
                msg += description.Trim() == "" ? "Description is empty" + Environment.NewLine : "";
                // Unlike the cost merge, refID alone is required, so refID 0 is always rejected
                // here.
                msg += refID == 0 ? "Ref id is empty" + Environment.NewLine : "";

                if (msg.Length > 0)
                {
                    message = msg;
                }
                else
                {
                    SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
                    conn.Open();

                    try
                    {
                        SqlCommand cmd = conn.CreateCommand();
                        cmd.CommandText = "WebService_Job_MergeCharge";
                        cmd.CommandType = CommandType.StoredProcedure;

                        SqlParameter param1 = new SqlParameter("@JobID", System.Data.SqlDbType.Int);
                        param1.Value = jobID;

                        SqlParameter param2 = new SqlParameter("@Date", System.Data.SqlDbType.DateTime);
                        param2.Value = date;

                        SqlParameter param3 = new SqlParameter("@Description", System.Data.SqlDbType.VarChar, 100);
                        param3.Value = description;

                        // The amounts go in as @ChargeExTax and @ChargeIncTax, both declared as
                        // decimal(18,2).
                        SqlParameter param4 = new SqlParameter("@ChargeExTax", System.Data.SqlDbType.Decimal);
                        param4.Precision = 18;
                        param4.Scale = 2;
                        param4.Value = totalExTax;

                        SqlParameter param5 = new SqlParameter("@ChargeIncTax", System.Data.SqlDbType.Decimal);
                        param5.Precision = 18;
                        param5.Scale = 2;
                        param5.Value = totalIncTax;

                        SqlParameter param6 = new SqlParameter("@AccountCode", System.Data.SqlDbType.VarChar, 500);
                        param6.Value = accountCode;

                        SqlParameter param7 = new SqlParameter("@ServiceItemCode", System.Data.SqlDbType.VarChar, 500);
                        param7.Value = serviceItemCode;

                        SqlParameter param8 = new SqlParameter("@TaxCodeLinkID", System.Data.SqlDbType.VarChar, 50);
                        param8.Value = taxCodeLinkID;

                        SqlParameter param9 = new SqlParameter("@RefID", System.Data.SqlDbType.Int);
                        param9.Value = refID;

                        SqlParameter param10 = new SqlParameter("@DebtorCode", System.Data.SqlDbType.VarChar, 50);
                        param10.Value = debtorCode;

                        SqlParameter param11 = new SqlParameter("@InvoiceNo", System.Data.SqlDbType.VarChar, 20);
                        param11.Value = invoiceNo;

                        SqlParameter param12 = new SqlParameter("@JobAdditionalCostID", System.Data.SqlDbType.Int);
                        param12.Direction = ParameterDirection.Output;

                        cmd.Parameters.Add(param1);
                        cmd.Parameters.Add(param2);
                        cmd.Parameters.Add(param3);
                        cmd.Parameters.Add(param4);
                        cmd.Parameters.Add(param5);
                        cmd.Parameters.Add(param6);
                        cmd.Parameters.Add(param7);
                        cmd.Parameters.Add(param8);
                        cmd.Parameters.Add(param9);
                        cmd.Parameters.Add(param10);
                        cmd.Parameters.Add(param11);
                        cmd.Parameters.Add(param12);

                        cmd.ExecuteNonQuery();

                        // The fixed success text is set only after ExecuteNonQuery returns without
                        // an exception.
                        message = "Job charge merged successfully.";
                        success = true;
                    }
                    finally
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                message = ex.Message;
                success = false;
            }

            Trace.Unindent();
            Trace.WriteLine(String.Format("Return {0}, Output Parameter[Message = \"{1}\"]", success, message));

            return success;
        }

        /// <summary>
        /// Deletes one job cost line by its id through WebService_Job_RemoveCost. It reports
        /// success whenever the procedure runs without throwing, whether or not a row matched.
        /// </summary>
        [WebMethod(Description = "This method remove job cost")]
        public bool RemoveJobCost(string username, string password, int jobAdditonalCostID, out string message)
        {
            InitialiseListener();

            Trace.WriteLine(String.Format("Input Parameter[Username = {0}, Password = {1}, JobAdditionalCostID = {2}]", username, "********",
                jobAdditonalCostID));
            Trace.Indent();

            bool success = false;

            message = "";

            try
            {
                CheckLogin(username, password);
                string msg = "";

                // Id 0 is the only value rejected, and negative ids are sent on to the procedure.
                msg += jobAdditonalCostID == 0 ? "Job additional cost id is empty" + Environment.NewLine : "";

                if (msg.Length > 0)
                {
                    message = msg;
                }
                else
                {
                    SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
                    conn.Open();

                    try
                    {
                        SqlCommand cmd = conn.CreateCommand();
                        cmd.CommandText = "WebService_Job_RemoveCost";
                        cmd.CommandType = CommandType.StoredProcedure;

                        SqlParameter param1 = new SqlParameter("@JobAdditionalCostID", System.Data.SqlDbType.Int);
                        param1.Value = jobAdditonalCostID;

                        cmd.Parameters.Add(param1);

                        cmd.ExecuteNonQuery();

                        message = "Job cost removed successfully.";
                        success = true;
                    }
                    finally
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                message = ex.Message;
                success = false;
            }

            Trace.Unindent();
            Trace.WriteLine(String.Format("Return {0}, Output Parameter[Message = \"{1}\"]", success, message));

            return success;
        }

        /// <summary>
        /// Runs the caller-supplied lookup string as SQL text and returns each result row as a row
        /// element. Each column becomes a child element named after the column.
        /// </summary>
        [WebMethod(Description = "This method return a list of lookup data")]
        public bool GetLookup(string username, string password, string lookup, out XmlNode dataList, out string message)
        {
            InitialiseListener();

            Trace.WriteLine(String.Format("Input Parameter[Username = {0}, Password = {1}, Lookup = {2}]", username, "********", lookup));
            Trace.Indent();

            bool success = false;

            dataList = null;
            message = "";

            try
            {
                CheckLogin(username, password);
                // The document is built before validation, but it is returned only on success, so
                // a blank lookup leaves dataList null.
                XmlDocument doc = new XmlDocument();
                doc.AppendChild(doc.CreateXmlDeclaration("1.0", "utf-8", null));

                XmlElement root = doc.CreateElement("datas");
                doc.AppendChild(root);

                string msg = "";

                // A lookup of only spaces trims to empty and is rejected without opening a
                // connection.
                msg += lookup.Trim() == "" ? "Lookup is empty" + Environment.NewLine : "";
                
                if (msg.Length > 0)
                {
                    message = msg;
                }
                else
                {
                    SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
                    conn.Open();

                    try
                    {
                        SqlCommand cmd = conn.CreateCommand();
                        // The whole lookup string is the command text, run with no parameters. The
                        // columns it selects fully decide the shape of the returned XML.
                        cmd.CommandText = lookup;
                        cmd.CommandType = CommandType.Text;

                        SqlDataReader rdr = cmd.ExecuteReader();
                        while (rdr.Read())
                        {
                            XmlElement ele = doc.CreateElement("row");
                            root.AppendChild(ele);

                            // The inner loop runs once per result column. A query returning Code
                            // and Name over two rows gives two row elements, each with Code and
                            // Name children.
                            for (int i = 0; i < rdr.FieldCount; i++)
                            {
                                // EncodeLocalName makes column names legal XML names, so a column
                                // called "Unit Price" becomes the element Unit_x0020_Price.
                                XmlElement field = doc.CreateElement(XmlConvert.EncodeLocalName(rdr.GetName(i)));
                                // NULL values become empty element text through DBNull's ToString.
                                field.InnerText = rdr[i].ToString();

                                ele.AppendChild(field);
                            }
                        }

                        rdr.Close();
                    }
                    finally
                    {
                        conn.Close();
                        conn.Dispose();
                    }

                    // Only reached after the reader and connection are closed. A query that
                    // returns no rows still succeeds, with an empty datas root.
                    dataList = doc;
                    success = true;
                }
            }
            catch (Exception ex)
            {
                message = ex.Message;
                success = false;
            }

            Trace.Unindent();
            Trace.WriteLine(String.Format("Return {0}, Output Parameter[Message = \"{1}\"]", success, message));

            return success;
        }

        /// <summary>
        /// Calls the stored procedure named by surveyProcedure with site, technician and sync-day
        /// parameters. It returns the rows in the same row and column XML shape as GetLookup.
        /// </summary>
        [WebMethod(Description = "This method return a list of survey data")]
        public bool GetSurveyData(string username, string password, string surveyProcedure, string siteID, int technicianID, int syncDay,
                                  out XmlNode dataList, out string message)
        {
            InitialiseListener();

            Trace.WriteLine(String.Format("Input Parameter[Username = {0}, Password = {1}, SiteID = {2}, TechnicianID = {3}, SyncDay = {4}]",
                username, "********", siteID, technicianID, syncDay));
            Trace.Indent();

            bool success = false;

            dataList = null;
            message = "";

            try
            {
                CheckLogin(username, password);
                XmlDocument doc = new XmlDocument();
                doc.AppendChild(doc.CreateXmlDeclaration("1.0", "utf-8", null));

                XmlElement root = doc.CreateElement("datas");
                doc.AppendChild(root);

                string msg = "";

                // Only the procedure name is validated. siteID, technicianID and syncDay go to the
                // procedure as given, including 0 values.
                msg += surveyProcedure.Trim() == "" ? "Survey Procedure is empty" + Environment.NewLine : "";

                if (msg.Length > 0)
                {
                    message = msg;
                }
                else
                {
                    SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
                    conn.Open();

                    try
                    {
                        SqlCommand cmd = conn.CreateCommand();
                        // The caller-chosen name is run as a stored procedure, so that procedure
                        // must accept the three parameters added below.
                        cmd.CommandText = surveyProcedure;
                        cmd.CommandType = CommandType.StoredProcedure;

                        // siteID is sent as VarChar up to 8000 characters, which leaves room for a
                        // long value such as a list of ids.
                        SqlParameter param1 = new SqlParameter("@SiteID", System.Data.SqlDbType.VarChar, 8000);
                        param1.Value = siteID;

                        SqlParameter param2 = new SqlParameter("@TechnicianID", System.Data.SqlDbType.Int);
                        param2.Value = technicianID;

                        SqlParameter param3 = new SqlParameter("@SyncDay", System.Data.SqlDbType.Int);
                        param3.Value = syncDay;

                        cmd.Parameters.Add(param1);
                        cmd.Parameters.Add(param2);
                        cmd.Parameters.Add(param3);

                        // The result columns are copied generically, so any column set the named
                        // procedure returns is turned into XML.
                        SqlDataReader rdr = cmd.ExecuteReader();
                        while (rdr.Read())
                        {
                            XmlElement ele = doc.CreateElement("row");
                            root.AppendChild(ele);

                            for (int i = 0; i < rdr.FieldCount; i++)
                            {
                                // Column names are encoded into legal element names, as in
                                // GetLookup.
                                XmlElement field = doc.CreateElement(XmlConvert.EncodeLocalName(rdr.GetName(i)));
                                field.InnerText = rdr[i].ToString();

                                ele.AppendChild(field);
                            }
                        }

                        rdr.Close();
                    }
                    finally
                    {
                        conn.Close();
                        conn.Dispose();
                    }

                    // Set only after a full read. On any exception dataList stays null and the
                    // message holds the error text.
                    dataList = doc;
                    success = true;
                }
            }
            catch (Exception ex)
            {
                message = ex.Message;
                success = false;
            }

            Trace.Unindent();
            Trace.WriteLine(String.Format("Return {0}, Output Parameter[Message = \"{1}\"]", success, message));

            return success;
        }
    }
}
