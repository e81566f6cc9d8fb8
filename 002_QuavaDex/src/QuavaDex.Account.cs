/*
 * Exposes web service methods that create, update and list accounts, customer groups, tax groups
 * and tax codes, each by calling one stored procedure over the connection string named MSSQL.
 * Every method runs the same sequence: call InitialiseListener, trace the inputs with the password
 * masked, call CheckLogin, check the inputs, then open a connection, run the procedure and close
 * the connection in a finally block. Create and update methods count an empty @Message output as
 * success and otherwise return the procedure's text. List methods turn each reader row into an XML
 * element. Exceptions raised inside each try are not rethrown: the catch copies ex.Message into
 * the message out parameter and returns false.
 */
using System;
using System.ComponentModel;
using System.Security.Cryptography;
using System.Web;
using System.Web.Configuration;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Data;
using System.Data.SqlClient;
using System.Xml;
using System.Configuration;
using System.Diagnostics;

namespace QuavaDex
{
    public partial class QuavaDex : System.Web.Services.WebService
    {
        [WebMethod(Description="This method create an account within the caltaNo system.")]
        public bool CreateAccount(string username, string password, string accountCode, string accountDescription, out string message)
        {
            // Runs before the first trace write and outside the try, so an exception from it is
            // not turned into a message and leaves the method.
            InitialiseListener();

            // The password argument is never formatted; a fixed mask takes its place, so the real
            // value does not reach trace output. Code and description are quoted so that leading
            // or trailing spaces show in the log.
            Trace.WriteLine(string.Format("Input Parameter[Username = {0}, Password = {1}, AccountCode = \"{2}\", AccountDescription = \"{3}\"]", username, "********", accountCode, accountDescription));
            // Indents every trace line written during the call. The matching Unindent sits after a
            // catch that takes every Exception, so each path through the try returns the indent to
            // where it started.
            Trace.Indent();

            // Starts false, so every path except the success branch below returns false without
            // setting it again.
            bool result = false;
            message = "";

            try
            {
                // Runs before validation. If CheckLogin throws, validation and the database call
                // are skipped and the exception's message becomes the output.
                CheckLogin(username, password);
                // Validate input
                string validateMsg = "";
                // Trim makes an all-space code count as empty, but the untrimmed value is what is
                // sent to the procedure. A null code makes Trim throw NullReferenceException,
                // which the catch turns into message. Each failed check appends its own line, so
                // with both fields blank message holds two lines, each ending in
                // Environment.NewLine.
                validateMsg += (accountCode.Trim() == "") ? "Account code is empty" + Environment.NewLine : "";
                validateMsg += (accountDescription.Trim() == "") ? "Account description is empty" + Environment.NewLine : "";

                // Any validation text stops the call before a connection is opened; result stays
                // false and message carries the collected lines.
                if (validateMsg.Length > 0)
                {
                    message = validateMsg;
                }
                else
                {
                    // Read on every call. If no MSSQL entry exists, the indexer returns null and
                    // the ConnectionString access throws NullReferenceException, which the outer
                    // catch reports.
                    string connectionString = ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString;
                    SqlConnection cn = new SqlConnection(connectionString);
                    // Open sits outside the inner try, so if it throws the finally below is not
                    // reached; the outer catch still reports the error.
                    cn.Open();
                    try
                    {
                        SqlCommand cmd = cn.CreateCommand();
                        // A stored procedure call; SqlClient binds its parameters by name, so the
                        // order they are added in need not match the procedure's declaration.
                        cmd.CommandText = "WebService_Account_Create";
                        cmd.CommandType = CommandType.StoredProcedure;

                        // VarChar with size 500; an input value longer than Size is cut to that
                        // length when sent, so the procedure never sees more than 500 characters
                        // of the code.
                        SqlParameter parAccCode = new SqlParameter("@AccountCode", System.Data.SqlDbType.VarChar, 500);
                        parAccCode.Value = accountCode;

                        // Same rule with a cap of 100 characters for the description.
                        SqlParameter parDesc = new SqlParameter("@AccountDescription", System.Data.SqlDbType.VarChar, 100);
                        parDesc.Value = accountDescription;

                        // Output-only parameter through which the procedure reports a refusal as
                        // text; 4000 is the buffer reserved for that text.
                        SqlParameter parMessage = new SqlParameter("@Message", System.Data.SqlDbType.VarChar, 4000);
                        parMessage.Direction = ParameterDirection.Output;

                        cmd.Parameters.Add(parAccCode);
                        cmd.Parameters.Add(parDesc);
                        cmd.Parameters.Add(parMessage);

                        // The affected row count that ExecuteNonQuery returns is ignored; success
                        // is judged only from @Message.
                        cmd.ExecuteNonQuery();


                        // If the procedure leaves @Message NULL, Value is DBNull and its ToString
                        // is an empty string, so NULL and an empty string both count as success.
                        if (parMessage.Value.ToString().Length == 0)
                        {
                            message = "Account created.";
                            result = true;
                        }
                        else
                        {
                            // The procedure's text is returned unchanged and result stays false;
                            // no exception is raised for this case.
                            message = parMessage.Value.ToString();
                        }
                    }
                    finally
                    {
                        // Close and Dispose run whether the command finished or threw; an
                        // exception still travels on to the outer catch after this block.
                        cn.Close();
                        cn.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                // Login, configuration, open and procedure failures all end here. Only the Message
                // text is handed back; the exception type and stack trace are dropped.
                message = ex.Message;
                result = false;
            }

            Trace.Unindent();
            // Logged at the starting indent; the message is written in full, including any text
            // from the procedure or the exception.
            Trace.WriteLine(string.Format("Return {0}, Output Parameter[Message = \"{1}\"]", result, message));

            return result;
        }

        [WebMethod(Description = "This method updates account details.")]
        public bool UpdateAccount(string username, string password, int accountID, string accountCode, string accountDescription, bool voided, out string message)
        {
            InitialiseListener();

            // The trace line lists code, description and voided but not accountID, so the id does
            // not appear in the log for this call.
            Trace.WriteLine(string.Format("Input Parameter[Username = {0}, Password = {1}, AccountCode = \"{2}\", AccountDescription = \"{3}\", Voided = {4}]", username, "********", accountCode, accountDescription, voided));
            Trace.Indent();

            bool result = false;
            message = "";

            try
            {
                CheckLogin(username, password);
                string validateMsg = "";
                // Zero is the only id rejected here. All three checks run regardless of each
                // other, so one call can report up to three lines.
                validateMsg += (accountID == 0) ? "Account id is empty" + Environment.NewLine : "";
                validateMsg += (accountCode.Trim() == "") ? "Account code is empty" + Environment.NewLine : "";
                validateMsg += (accountDescription.Trim() == "") ? "Account description is empty" + Environment.NewLine : "";

                if (validateMsg.Length > 0)
                {
                    message = validateMsg;
                }
                else
                {
                    string connectionString = ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString;
                    SqlConnection cn = new SqlConnection(connectionString);
                    cn.Open();
                    try
                    {
                        SqlCommand cmd = cn.CreateCommand();
                        cmd.CommandText = "WebService_Account_Update";
                        cmd.CommandType = CommandType.StoredProcedure;

                        // Int parameter with no size; accountID is sent unchanged.
                        SqlParameter parAccId = new SqlParameter("@AccountID", System.Data.SqlDbType.Int);
                        parAccId.Value = accountID;

                        SqlParameter parAccCode = new SqlParameter("@AccountCode", System.Data.SqlDbType.VarChar, 500);
                        parAccCode.Value = accountCode;

                        SqlParameter parDesc = new SqlParameter("@AccountDescription", System.Data.SqlDbType.VarChar, 100);
                        parDesc.Value = accountDescription;

                        // The bool is sent as a SQL bit, true as 1 and false as 0.
                        SqlParameter parVoid = new SqlParameter("@Void", System.Data.SqlDbType.Bit);
                        parVoid.Value = voided;

                        SqlParameter parMessage = new SqlParameter("@Message", System.Data.SqlDbType.VarChar, 4000);
                        parMessage.Direction = ParameterDirection.Output;

                        // Added in the order declared above; the procedure receives them by name.
                        cmd.Parameters.Add(parAccId);
                        cmd.Parameters.Add(parAccCode);
                        cmd.Parameters.Add(parDesc);
                        cmd.Parameters.Add(parVoid);
                        cmd.Parameters.Add(parMessage);

                        cmd.ExecuteNonQuery();


                        // Same empty-output rule as CreateAccount; only the success text differs.
                        if (parMessage.Value.ToString().Length == 0)
                        {
                            message = "Account updated.";
                            result = true;
                        }
                        else
                        {
                            message = parMessage.Value.ToString();
                        }
                    }
                    finally
                    {
                        // Runs on success, on a procedure refusal and when the command throws.
                        cn.Close();
                        cn.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from CheckLogin, validation, configuration or the procedure ends
                // here with result false.
                message = ex.Message;
                result = false;
            }

            Trace.Unindent();
            Trace.WriteLine(string.Format("Return {0}, Output Parameter[Message = \"{1}\"]", result, message));

            return result;
        }

        /// <summary>
        /// Returns every row of WebService_CustomerGroup_ListAll as a customergroups document.
        /// customerGroupList stays null unless the whole read finishes, so a false result always
        /// comes with a null list. An empty result set gives true and a root element with no
        /// children.
        /// </summary>
        [WebMethod(Description = "This method returns a list of all customer group in the system.")]
        public bool ListCustomerGroup(string username, string password, out XmlNode customerGroupList, out string message)
        {
            InitialiseListener();

            Trace.WriteLine(string.Format("Input Parameter[Username = {0}, Password = {1}]", username, "********"));
            Trace.Indent();

            bool result = false;
            // Out parameters must be assigned before the method can return; null is what a caller
            // gets on failure.
            customerGroupList = null;
            message = "";

            try
            {
                // This method has no input validation; apart from InitialiseListener, CheckLogin
                // not throwing is the only precondition before the read.
                CheckLogin(username, password);
                // Built before the connection is opened and dropped if anything after this throws.
                XmlDocument xd = new XmlDocument();
                // The XML declaration is appended first so that it precedes the root element in
                // the document.
                xd.AppendChild(xd.CreateXmlDeclaration("1.0", "utf-8", null));
                XmlElement rootNode = xd.CreateElement("customergroups");
                xd.AppendChild(rootNode);

                string connectionString = ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString;
                SqlConnection cn = new SqlConnection(connectionString);
                cn.Open();
                try
                {
                    SqlCommand cmd = cn.CreateCommand();
                    cmd.CommandText = "WebService_CustomerGroup_ListAll";
                    cmd.CommandType = CommandType.StoredProcedure;

                    // Forward-only reader; each row read yields exactly one customergroup element.
                    SqlDataReader dr = cmd.ExecuteReader();
                    while (dr.Read())
                    {
                        XmlElement customerGroupNode = xd.CreateElement("customergroup");
                        // The row element is attached to the root before its children are filled
                        // in; they are appended to this same node object below.
                        rootNode.AppendChild(customerGroupNode);

                        XmlElement customerGroupIDElement = xd.CreateElement("customergroupid");
                        // Columns are looked up by name, so if the procedure's result lacks a
                        // CustomerGroupID column the indexer throws IndexOutOfRangeException and
                        // the whole call returns false. A DBNull value becomes empty element text.
                        customerGroupIDElement.InnerText = dr["CustomerGroupID"].ToString();

                        XmlElement customerGroupCodeElement = xd.CreateElement("customergroupcode");
                        customerGroupCodeElement.InnerText = dr["CustomerGroupCode"].ToString();

                        XmlElement customerCodeDescElement = xd.CreateElement("customercodedescription");
                        // The element is named customercodedescription though it carries
                        // CustomerGroupDesc; the XML names, not the column names, are what a
                        // client receives.
                        customerCodeDescElement.InnerText = dr["CustomerGroupDesc"].ToString();

                        // Appended in id, code, description order, which fixes the child order
                        // inside each customergroup element; e.g. a row with id 3 gives
                        // customergroupid 3 as its first child.
                        customerGroupNode.AppendChild(customerGroupIDElement);
                        customerGroupNode.AppendChild(customerGroupCodeElement);
                        customerGroupNode.AppendChild(customerCodeDescElement);
                    }

                    // Closed before the finally closes the connection; if Read or a column lookup
                    // throws, this line is skipped.
                    dr.Close();
                }
                finally
                {
                    cn.Close();
                    cn.Dispose();
                }

                // Assigned only after the connection is closed, so a caller never receives a
                // partly built document.
                customerGroupList = xd;
                result = true;
            }
            catch (Exception ex)
            {
                message = ex.Message;
                result = false;
            }

            Trace.Unindent();
            Trace.WriteLine(string.Format("Return {0}, Output Parameter[Message = \"{1}\"]", result, message));

            return result;
        }


        [WebMethod(Description="This method create a new customer group.")]
        public bool CreateCustomerGroup(string username, string password, string groupCode, string groupDescription, out string message)
        {
            InitialiseListener();

            Trace.WriteLine(string.Format("Input Parameter[Username = {0}, Password = {1}, GroupCode = \"{2}\", GroupDescription = \"{3}\"]", username, "********", groupCode, groupDescription));
            Trace.Indent();

            bool result = false;
            message = "";

            try
            {
                CheckLogin(username, password);
                string validateMsg = "";
                // These checks compare without Trim, so a code of spaces passes and is sent to the
                // procedure; only an exact empty string is rejected. A null code also passes,
                // because null == "" is false.
                validateMsg += (groupCode == "") ? "Group code is empty" + Environment.NewLine : "";
                validateMsg += (groupDescription == "") ? "Group description is empty" + Environment.NewLine : "";


                if (validateMsg.Length > 0)
                {
                    message = validateMsg;
                }
                else
                {
                    string connectionString = ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString;
                    SqlConnection cn = new SqlConnection(connectionString);
                    cn.Open();
                    try
                    {
                        SqlCommand cmd = cn.CreateCommand();
                        cmd.CommandText = "WebService_CustomerGroup_Create";
                        cmd.CommandType = CommandType.StoredProcedure;

                        // The group code is capped at 50 characters, against 500 for account
                        // codes.
                        SqlParameter parGroupCode = new SqlParameter("@GroupCode", System.Data.SqlDbType.VarChar, 50);
                        parGroupCode.Value = groupCode;

                        SqlParameter parDescription = new SqlParameter("@GroupDesc", System.Data.SqlDbType.VarChar, 100);
                        parDescription.Value = groupDescription;

                        SqlParameter parMessage = new SqlParameter("@Message", System.Data.SqlDbType.VarChar, 4000);
                        parMessage.Direction = ParameterDirection.Output;

                        cmd.Parameters.Add(parGroupCode);
                        cmd.Parameters.Add(parDescription);
                        cmd.Parameters.Add(parMessage);

                        // The row count is ignored here too; only @Message decides the outcome.
                        cmd.ExecuteNonQuery();


                        // An empty or NULL @Message means success with message "Customer group
                        // created."; any other text is returned with false.
                        if (parMessage.Value.ToString().Length == 0)
                        {
                            message = "Customer group created.";
                            result = true;
                        }
                        else
                        {
                            message = parMessage.Value.ToString();
                        }
                    }
                    finally
                    {
                        // Runs on every path once the connection has opened.
                        cn.Close();
                        cn.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                message = ex.Message;
                result = false;
            }

            Trace.Unindent();
            Trace.WriteLine(string.Format("Return {0}, Output Parameter[Message = \"{1}\"]", result, message));

            return result;
        }


        [WebMethod(Description = "This method update customer group details.")]
        public bool UpdateCustomerGroup(string username, string password, int customerGroupID, string groupCode, string groupDescription, out string message)
        {
            InitialiseListener();

            Trace.WriteLine(string.Format("Input Parameter[Username = {0}, Password = {1}, CustomerGroupID = {2}, GroupCode = \"{3}\", GroupDescription = \"{4}\"]", username, "********", customerGroupID, groupCode, groupDescription));
            Trace.Indent();

            bool result = false;
            message = "";

            try
            {
                CheckLogin(username, password);
                // Validate input
                string validateMsg = "";
                // customerGroupID 0 is the one value rejected; validateMsg then holds a single
                // line.
                validateMsg += (customerGroupID == 0) ? "Customer group id is empty" + Environment.NewLine : "";

                if (validateMsg.Length > 0)
                {
                    message = validateMsg;
                }
                else
                {
                    string connectionString = ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString;
                    SqlConnection cn = new SqlConnection(connectionString);
                    cn.Open();
                    try
                    {
                        SqlCommand cmd = cn.CreateCommand();
                        cmd.CommandText = "WebService_CustomerGroup_Update";
                        cmd.CommandType = CommandType.StoredProcedure;

                        // Int parameter; the id is sent as received, negative values included.
                        SqlParameter parCustomerGroupID = new SqlParameter("@CustomerGroupID", System.Data.SqlDbType.Int);
                        parCustomerGroupID.Value = customerGroupID;

                        SqlParameter parGroupCode = new SqlParameter("@GroupCode", System.Data.SqlDbType.VarChar, 50);
                        parGroupCode.Value = groupCode;

                        SqlParameter parDescription = new SqlParameter("@GroupDesc", System.Data.SqlDbType.VarChar, 100);
                        parDescription.Value = groupDescription;

                        SqlParameter parMessage = new SqlParameter("@Message", System.Data.SqlDbType.VarChar, 4000);
                        parMessage.Direction = ParameterDirection.Output;

                        // The procedure receives id, code, description and the @Message output by
                        // name.
                        cmd.Parameters.Add(parCustomerGroupID);
                        cmd.Parameters.Add(parGroupCode);
                        cmd.Parameters.Add(parDescription);
                        cmd.Parameters.Add(parMessage);

                        cmd.ExecuteNonQuery();


                        // Success text is "Customer group updated."; a non-empty @Message is
                        // returned with false.
                        if (parMessage.Value.ToString().Length == 0)
                        {
                            message = "Customer group updated.";
                            result = true;
                        }
                        else
                        {
                            message = parMessage.Value.ToString();
                        }
                    }
                    finally
                    {
                        cn.Close();
                        cn.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions from any step of the update end here with result false.
                message = ex.Message;
                result = false;
            }

            Trace.Unindent();
            Trace.WriteLine(string.Format("Return {0}, Output Parameter[Message = \"{1}\"]", result, message));

            return result;
        }

        #region "Tax Group"

        /// <summary>
        /// Same shape as ListCustomerGroup over WebService_TaxGroup_ListAll, producing a taxgroups
        /// root with one taxgroup element per row. taxGroupList is null whenever the result is
        /// false.
        /// </summary>
        [WebMethod(Description = "This method returns a list of all tax group in the system.")]
        public bool ListTaxGroup(string username, string password, out XmlNode taxGroupList, out string message)
        {
            InitialiseListener();

            Trace.WriteLine(string.Format("Input Parameter[Username = {0}, Password = {1}]", username, "********"));
            Trace.Indent();

            bool result = false;
            // Null until the read completes; callers on the failure path see null.
            taxGroupList = null;
            message = "";

            try
            {
                CheckLogin(username, password);
                XmlDocument xd = new XmlDocument();
                // The declaration is appended before the root element so that it precedes it.
                xd.AppendChild(xd.CreateXmlDeclaration("1.0", "utf-8", null));
                XmlElement rootNode = xd.CreateElement("taxgroups");
                xd.AppendChild(rootNode);

                string connectionString = ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString;
                SqlConnection cn = new SqlConnection(connectionString);
                cn.Open();
                try
                {
                    SqlCommand cmd = cn.CreateCommand();
                    cmd.CommandText = "WebService_TaxGroup_ListAll";
                    cmd.CommandType = CommandType.StoredProcedure;

                    // Each row read from the reader becomes one taxgroup element.
                    SqlDataReader dr = cmd.ExecuteReader();
                    while (dr.Read())
                    {
                        XmlElement taxGroupNode = xd.CreateElement("taxgroup");
                        rootNode.AppendChild(taxGroupNode);

                        XmlElement taxGroupIDElement = xd.CreateElement("taxgroupid");
                        // A missing TaxGroupID column makes the indexer throw and the whole call
                        // return false; DBNull gives empty text.
                        taxGroupIDElement.InnerText = dr["TaxGroupID"].ToString();

                        XmlElement taxGroupCodeElement = xd.CreateElement("taxgroupcode");
                        taxGroupCodeElement.InnerText = dr["TaxGroupCode"].ToString();

                        XmlElement taxCodeDescElement = xd.CreateElement("taxcodedescription");
                        // Named taxcodedescription while holding TaxGroupDesc; the element names
                        // form the XML a client receives.
                        taxCodeDescElement.InnerText = dr["TaxGroupDesc"].ToString();

                        taxGroupNode.AppendChild(taxGroupIDElement);
                        taxGroupNode.AppendChild(taxGroupCodeElement);
                        taxGroupNode.AppendChild(taxCodeDescElement);
                    }

                    // Skipped if any row lookup throws; the finally still closes the connection.
                    dr.Close();
                }
                finally
                {
                    cn.Close();
                    cn.Dispose();
                }

                // Set only after the connection has closed, so no half-built list is returned.
                taxGroupList = xd;
                result = true;
            }
            catch (Exception ex)
            {
                message = ex.Message;
                result = false;
            }

            Trace.Unindent();
            Trace.WriteLine(string.Format("Return {0}, Output Parameter[Message = \"{1}\"]", result, message));

            return result;
        }


        /// <summary>
        /// Creates a tax group through WebService_TaxGroup_Create. Inputs, parameter names and
        /// limits are the same as CreateCustomerGroup; only the procedure and the success text
        /// differ.
        /// </summary>
        [WebMethod(Description = "This method create a new tax group.")]
        public bool CreateTaxGroup(string username, string password, string groupCode, string groupDescription, out string message)
        {
            InitialiseListener();

            Trace.WriteLine(string.Format("Input Parameter[Username = {0}, Password = {1}, GroupCode = \"{2}\", GroupDescription = \"{3}\"]", username, "********", groupCode, groupDescription));
            Trace.Indent();

            bool result = false;
            message = "";

            try
            {
                CheckLogin(username, password);
                string validateMsg = "";
                // Compared without Trim, so only an exact empty string is rejected; spaces or null
                // pass to the procedure unchanged.
                validateMsg += (groupCode == "") ? "Group code is empty" + Environment.NewLine : "";
                validateMsg += (groupDescription == "") ? "Group description is empty" + Environment.NewLine : "";


                if (validateMsg.Length > 0)
                {
                    message = validateMsg;
                }
                else
                {
                    string connectionString = ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString;
                    SqlConnection cn = new SqlConnection(connectionString);
                    cn.Open();
                    try
                    {
                        SqlCommand cmd = cn.CreateCommand();
                        cmd.CommandText = "WebService_TaxGroup_Create";
                        cmd.CommandType = CommandType.StoredProcedure;

                        // Code capped at 50 characters, description below at 100.
                        SqlParameter parGroupCode = new SqlParameter("@GroupCode", System.Data.SqlDbType.VarChar, 50);
                        parGroupCode.Value = groupCode;

                        SqlParameter parDescription = new SqlParameter("@GroupDesc", System.Data.SqlDbType.VarChar, 100);
                        parDescription.Value = groupDescription;

                        SqlParameter parMessage = new SqlParameter("@Message", System.Data.SqlDbType.VarChar, 4000);
                        parMessage.Direction = ParameterDirection.Output;

                        cmd.Parameters.Add(parGroupCode);
                        cmd.Parameters.Add(parDescription);
                        cmd.Parameters.Add(parMessage);

                        cmd.ExecuteNonQuery();


                        // An empty or NULL @Message means "Tax group created." and true; otherwise
                        // the procedure's text is returned with false.
                        if (parMessage.Value.ToString().Length == 0)
                        {
                            message = "Tax group created.";
                            result = true;
                        }
                        else
                        {
                            message = parMessage.Value.ToString();
                        }
                    }
                    finally
                    {
                        // Closes the connection on success, refusal and exception alike.
                        cn.Close();
                        cn.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                message = ex.Message;
                result = false;
            }

            Trace.Unindent();
            Trace.WriteLine(string.Format("Return {0}, Output Parameter[Message = \"{1}\"]", result, message));

            return result;
        }


        /// <summary>
        /// Updates a tax group by id through WebService_TaxGroup_Update. As with
        /// UpdateCustomerGroup, only the id is validated; code and description go to the procedure
        /// as received.
        /// </summary>
        [WebMethod(Description = "This method update tax group details.")]
        public bool UpdateTaxGroup(string username, string password, int taxGroupID, string groupCode, string groupDescription, out string message)
        {
            InitialiseListener();

            Trace.WriteLine(string.Format("Input Parameter[Username = {0}, Password = {1}, TaxGroupID = {2}, GroupCode = \"{3}\", GroupDescription = \"{4}\"]", username, "********", taxGroupID, groupCode, groupDescription));
            Trace.Indent();

            bool result = false;
            message = "";

            try
            {
                CheckLogin(username, password);
                // Validate input
                string validateMsg = "";
                // Zero is the only rejected id value.
                validateMsg += (taxGroupID == 0) ? "Tax group id is empty" + Environment.NewLine : "";

                if (validateMsg.Length > 0)
                {
                    message = validateMsg;
                }
                else
                {
                    string connectionString = ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString;
                    SqlConnection cn = new SqlConnection(connectionString);
                    cn.Open();
                    try
                    {
                        SqlCommand cmd = cn.CreateCommand();
                        cmd.CommandText = "WebService_TaxGroup_Update";
                        cmd.CommandType = CommandType.StoredProcedure;

                        // Int parameter sent unchanged.
                        SqlParameter parTaxGroupID = new SqlParameter("@TaxGroupID", System.Data.SqlDbType.Int);
                        parTaxGroupID.Value = taxGroupID;

                        SqlParameter parGroupCode = new SqlParameter("@GroupCode", System.Data.SqlDbType.VarChar, 50);
                        parGroupCode.Value = groupCode;

                        SqlParameter parDescription = new SqlParameter("@GroupDesc", System.Data.SqlDbType.VarChar, 100);
                        parDescription.Value = groupDescription;

                        SqlParameter parMessage = new SqlParameter("@Message", System.Data.SqlDbType.VarChar, 4000);
                        parMessage.Direction = ParameterDirection.Output;

                        cmd.Parameters.Add(parTaxGroupID);
                        cmd.Parameters.Add(parGroupCode);
                        cmd.Parameters.Add(parDescription);
                        cmd.Parameters.Add(parMessage);

                        cmd.ExecuteNonQuery();


                        // Empty or NULL output gives "Tax group updated."; any other text comes
                        // back with false.
                        if (parMessage.Value.ToString().Length == 0)
                        {
                            message = "Tax group updated.";
                            result = true;
                        }
                        else
                        {
                            message = parMessage.Value.ToString();
                        }
                    }
                    finally
                    {
                        cn.Close();
                        cn.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions from login, configuration or the procedure end here with result
                // false.
                message = ex.Message;
                result = false;
            }

            Trace.Unindent();
            Trace.WriteLine(string.Format("Return {0}, Output Parameter[Message = \"{1}\"]", result, message));

            return result;
        }
        #endregion

        #region "Tax Code"

        /// <summary>
        /// Lists tax codes as taxcode elements carrying id, description, rate and link id, read
        /// from WebService_TaxCode_ListAll. taxCodeList is set only after the read finishes and the
        /// connection closes, so a false result comes with a null list and an empty result set
        /// gives an empty taxcodes root.
        /// </summary>
        [WebMethod(Description = "This method returns a list of all tax code in the system.")]
        public bool ListTaxCode(string username, string password, out XmlNode taxCodeList, out string message)
        {
            InitialiseListener();

            Trace.WriteLine(string.Format("Input Parameter[Username = {0}, Password = {1}]", username, "********"));
            Trace.Indent();

            bool result = false;
            // Stays null on any failure path.
            taxCodeList = null;
            message = "";

            try
            {
                CheckLogin(username, password);
                XmlDocument xd = new XmlDocument();
                // The declaration is appended before the taxcodes root so that it precedes it.
                xd.AppendChild(xd.CreateXmlDeclaration("1.0", "utf-8", null));
                XmlElement rootNode = xd.CreateElement("taxcodes");
                xd.AppendChild(rootNode);

                string connectionString = ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString;
                SqlConnection cn = new SqlConnection(connectionString);
                cn.Open();
                try
                {
                    SqlCommand cmd = cn.CreateCommand();
                    cmd.CommandText = "WebService_TaxCode_ListAll";
                    cmd.CommandType = CommandType.StoredProcedure;

                    // One taxcode element per row read.
                    SqlDataReader dr = cmd.ExecuteReader();
                    while (dr.Read())
                    {
                        XmlElement taxCodeNode = xd.CreateElement("taxcode");
                        rootNode.AppendChild(taxCodeNode);

                        XmlElement taxCodeIDElement = xd.CreateElement("taxcodeid");
                        // A DBNull id becomes empty text; a missing column makes the indexer throw
                        // and the call return false.
                        taxCodeIDElement.InnerText = dr["TaxCodeID"].ToString();

                        XmlElement taxCodeDescElement = xd.CreateElement("description");
                        taxCodeDescElement.InnerText = dr["Description"].ToString();

                        XmlElement taxRateElement = xd.CreateElement("rate");
                        // The reader value's ToString follows the current culture, so a rate of
                        // 7.50 would be written as 7,50 under a culture with a comma decimal
                        // separator; clients must parse it with that in mind.
                        taxRateElement.InnerText = dr["Rate"].ToString();

                        XmlElement taxLinkIDElement = xd.CreateElement("linkid");
                        // A DBNull LinkID still produces a linkid element, with empty text, rather
                        // than leaving it out.
                        taxLinkIDElement.InnerText = dr["LinkID"].ToString();

                        // Children are appended in id, description, rate, link id order, which
                        // fixes their order in each taxcode element.
                        taxCodeNode.AppendChild(taxCodeIDElement);
                        taxCodeNode.AppendChild(taxCodeDescElement);
                        taxCodeNode.AppendChild(taxRateElement);
                        taxCodeNode.AppendChild(taxLinkIDElement);
                    }

                    // Skipped if a read or lookup throws; the finally still closes the connection.
                    dr.Close();
                }
                finally
                {
                    cn.Close();
                    cn.Dispose();
                }

                // Assigned only after the connection has been closed.
                taxCodeList = xd;
                result = true;
            }
            catch (Exception ex)
            {
                message = ex.Message;
                result = false;
            }

            Trace.Unindent();
            Trace.WriteLine(string.Format("Return {0}, Output Parameter[Message = \"{1}\"]", result, message));

            return result;
        }

        /// <summary>
        /// Creates a tax code from a description, a rate and a link id through
        /// WebService_TaxCode_Create. Only the description is validated; any rate, including zero
        /// or negative, and any linkID, empty string included, is sent on.
        /// </summary>
        [WebMethod(Description = "This method create a new tax code")]
        public bool CreateTaxCode(string username, string password, string taxDescription, decimal rate, string linkID, out string message)
        {
            InitialiseListener();

            // Description and link id are logged without quotes, so surrounding spaces are not
            // visible in this trace line.
            Trace.WriteLine(string.Format("Input Parameter[Username = {0}, Password = {1}, TaxDescription = {2}, Rate = {3}, LinkID = {4}]", username, "********", taxDescription, rate, linkID));
            Trace.Indent();

            bool result = false;
            message = "";

            try
            {
                CheckLogin(username, password);
                string validateMsg = "";
                // Trim makes an all-space description count as empty; a null description makes
                // Trim throw and the catch returns its message.
                validateMsg += (taxDescription.Trim() == "") ? "Tax description is empty" + Environment.NewLine : "";


                if (validateMsg.Length > 0)
                {
                    message = validateMsg;
                }
                else
                {
                    string connectionString = ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString;
                    SqlConnection cn = new SqlConnection(connectionString);
                    cn.Open();
                    try
                    {
                        SqlCommand cmd = cn.CreateCommand();
                        cmd.CommandText = "WebService_TaxCode_Create";
                        cmd.CommandType = CommandType.StoredProcedure;

                        // Description capped at 50 characters, half the 100 allowed for group
                        // descriptions.
                        SqlParameter parDescription = new SqlParameter("@Description", System.Data.SqlDbType.VarChar, 50);
                        parDescription.Value = taxDescription;

                        // Sent as decimal(18,2): at most two digits after the point and sixteen
                        // before it; e.g. 7.5 goes as 7.50.
                        SqlParameter parRate = new SqlParameter("@Rate", System.Data.SqlDbType.Decimal);
                        parRate.Precision = 18;
                        parRate.Scale = 2;
                        parRate.Value = rate;

                        // linkID has no validation; whatever string arrives is bound here.
                        SqlParameter parLinkID = new SqlParameter("@LinkID", System.Data.SqlDbType.VarChar, 50);
                        parLinkID.Value = linkID;

                        SqlParameter parMessage = new SqlParameter("@Message", System.Data.SqlDbType.VarChar, 4000);
                        parMessage.Direction = ParameterDirection.Output;

                        cmd.Parameters.Add(parDescription);
                        cmd.Parameters.Add(parRate);
                        cmd.Parameters.Add(parLinkID);
                        cmd.Parameters.Add(parMessage);

                        // The row count is ignored; @Message alone decides the outcome.
                        cmd.ExecuteNonQuery();


                        // Empty or NULL output gives "Tax code created." and true.
                        if (parMessage.Value.ToString().Length == 0)
                        {
                            message = "Tax code created.";
                            result = true;
                        }
                        else
                        {
                            message = parMessage.Value.ToString();
                        }
                    }
                    finally
                    {
                        // Runs on every path once the connection has opened.
                        cn.Close();
                        cn.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception inside the try ends here; its Message is the only detail returned.
                message = ex.Message;
                result = false;
            }

            Trace.Unindent();
            Trace.WriteLine(string.Format("Return {0}, Output Parameter[Message = \"{1}\"]", result, message));

            return result;
        }


        [WebMethod(Description = "This method update tax code details")]
        public bool UpdateTaxCode(string username, string password, int taxCodeID, string taxDescription, decimal rate, string linkID, bool inactive, out string message)
        {
            InitialiseListener();

            Trace.WriteLine(string.Format("Input Parameter[Username = {0}, Password = {1}, TaxCodeID = {2}, TaxDescription = {3}, Rate = {4}, LinkID = {5}, InActive = {6}]", username, "********", taxCodeID, taxDescription, rate, linkID, inactive));
            Trace.Indent();

            bool result = false;
            message = "";

            try
            {
                CheckLogin(username, password);
                // Validate input
                string validateMsg = "";
                // Both checks run, so a zero id with a blank description reports two lines.
                validateMsg += (taxCodeID == 0) ? "Tax code id is empty" + Environment.NewLine : "";
                // Trimmed like CreateTaxCode, so spaces alone count as empty and null makes Trim
                // throw into the catch.
                validateMsg += (taxDescription.Trim() == "") ? "Tax description is empty" + Environment.NewLine : "";

                if (validateMsg.Length > 0)
                {
                    message = validateMsg;
                }
                else
                {
                    string connectionString = ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString;
                    SqlConnection cn = new SqlConnection(connectionString);
                    cn.Open();
                    try
                    {
                        SqlCommand cmd = cn.CreateCommand();
                        cmd.CommandText = "WebService_TaxCode_Update";
                        cmd.CommandType = CommandType.StoredProcedure;

                        // Int parameter; the id is sent unchanged.
                        SqlParameter parTaxCodeID = new SqlParameter("@TaxCodeID", System.Data.SqlDbType.Int);
                        parTaxCodeID.Value = taxCodeID;

                        SqlParameter parDescription = new SqlParameter("@Description", System.Data.SqlDbType.VarChar, 50);
                        parDescription.Value = taxDescription;

                        // Same decimal(18,2) shape as CreateTaxCode, so both methods send rates
                        // with the same precision.
                        SqlParameter parRate = new SqlParameter("@Rate", System.Data.SqlDbType.Decimal);
                        parRate.Precision = 18;
                        parRate.Scale = 2;
                        parRate.Value = rate;

                        SqlParameter parLinkID = new SqlParameter("@LinkID", System.Data.SqlDbType.VarChar, 50);
                        parLinkID.Value = linkID;

                        // The bool is sent as a SQL bit, 1 for true.
                        SqlParameter parInActive = new SqlParameter("@InActive", System.Data.SqlDbType.Bit);
                        parInActive.Value = inactive;

                        SqlParameter parMessage = new SqlParameter("@Message", System.Data.SqlDbType.VarChar, 4000);
                        parMessage.Direction = ParameterDirection.Output;

                        // Six parameters, bound to the procedure by name.
                        cmd.Parameters.Add(parTaxCodeID);
                        cmd.Parameters.Add(parDescription);
                        cmd.Parameters.Add(parRate);
                        cmd.Parameters.Add(parLinkID);
                        cmd.Parameters.Add(parInActive);
                        cmd.Parameters.Add(parMessage);

                        cmd.ExecuteNonQuery();


                        // Empty or NULL output gives "Tax code updated."; other text is returned
                        // with false.
                        if (parMessage.Value.ToString().Length == 0)
                        {
                            message = "Tax code updated.";
                            result = true;
                        }
                        else
                        {
                            message = parMessage.Value.ToString();
                        }
                    }
                    finally
                    {
                        // Closes the connection whether the update succeeded, was refused or
                        // threw.
                        cn.Close();
                        cn.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions from any step end here with result false.
                message = ex.Message;
                result = false;
            }

            Trace.Unindent();
            // Logs the outcome at the starting indent, with the full message text.
            Trace.WriteLine(string.Format("Return {0}, Output Parameter[Message = \"{1}\"]", result, message));

            return result;
        }
        #endregion
    }
}
