/*
 * Exposes SOAP web methods for building classes, the database list, assets, asset attributes,
 * asset readings and asset photos or documents, each backed by one SQL Server stored procedure.
 * Every method follows the same sequence: start tracing, log inputs with the password masked, call
 * CheckLogin, check required inputs, run the procedure on a fresh connection from the "MSSQL"
 * connection string, then log and return the outcome. The only state shared between methods is
 * that connection string and the tracing set up by InitialiseListener. No exception leaves a
 * method: it is caught and reported as a false return value, with the exception text in the
 * message out parameter.
 */
using System;
using System.Web;
using System.Web.Services;

using System.Data.SqlClient;
using System.Configuration;


using System.Diagnostics;
using System.Xml;

namespace QuavaDex
{
    public partial class QuavaDex : System.Web.Services.WebService
    {
        /// <summary>
        /// Records the result of a transmission for one record, identified by form caption, action
        /// name and record id, by running WebService_UpdateStatus. It returns true only when the
        /// procedure runs without an exception.
        /// </summary>
        [WebMethod(Description = "This method update web service transmission status")]
        public Boolean UpdateWebServiceStatus(String username, String password, String formCaption, String actionName, Int32 recordID, Int32 result, out String message)
        {
            // This has to run before the first Trace.WriteLine so that the input line below
            // reaches whatever listener it sets up.
            InitialiseListener();
            // The password is never written to the trace; a fixed mask is logged in its place on
            // every call.
            Trace.WriteLine(String.Format("Input Parameter[Username = {0}, Password = {1}, FormCaption = {2}, ActionName = {3}, RecordID = {4}, Result = {5}]", username, "****", formCaption, actionName, recordID, result));
            // The indent is undone after the try/catch. Because every exception inside is caught,
            // the unindent and the return trace run on every path, so the indent level stays
            // balanced.
            Trace.Indent();

            Boolean returnValue = false;
            message = "";

            try
            {
                // CheckLogin runs inside the try, so any exception it throws becomes the returned
                // message, and the validation and database work below are skipped.
                CheckLogin(username, password);
                String missingParams = "";

                // Each failed check adds its own line to missingParams. If both values are blank,
                // the message becomes "Form Caption is empty" followed by "Action Name is empty",
                // each ending in a newline. Values that hold only spaces count as empty because of
                // Trim. A null caption throws in Trim and is reported through the catch.
                missingParams += (formCaption.Trim() == "") ? "Form Caption is empty" + Environment.NewLine : "";
                missingParams += (actionName.Trim() == "") ? "Action Name is empty" + Environment.NewLine : "";

                // When validation fails, the method returns false with only the validation text
                // and never opens a connection.
                if (missingParams.Length > 0)
                {
                    message = missingParams;
                }
                else
                {
                    // A new connection is created on every call and is never shared between
                    // methods or requests.
                    SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);

                    // Open runs before the inner try, so if it throws there is nothing for the
                    // finally to close, and the outer catch reports the error.
                    conn.Open();

                    // The inner try/finally only guarantees that the connection is released.
                    // Errors still pass up to the outer catch.
                    try
                    {
                        SqlCommand cmd = conn.CreateCommand();

                        cmd.CommandText = "WebService_UpdateStatus";
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;

                        SqlParameter paramFormCaption = new SqlParameter("@FormCaption", System.Data.SqlDbType.VarChar, 255);
                        paramFormCaption.Value = formCaption;

                        SqlParameter paramActionName = new SqlParameter("@ActionName", System.Data.SqlDbType.VarChar, 50);
                        paramActionName.Value = actionName;

                        SqlParameter paramRecordID = new SqlParameter("@RecordID", System.Data.SqlDbType.Int);
                        paramRecordID.Value = recordID;

                        SqlParameter paramResult = new SqlParameter("@Result", System.Data.SqlDbType.Int);
                        paramResult.Value = result;

                        cmd.Parameters.Add(paramFormCaption);
                        cmd.Parameters.Add(paramActionName);
                        cmd.Parameters.Add(paramRecordID);
                        cmd.Parameters.Add(paramResult);

                        // Success depends only on the procedure not throwing. No output parameter
                        // or row count is checked.
                        cmd.ExecuteNonQuery();

                        message = "Web service transmission status updated";
                        returnValue = true;
                    }
                    finally
                    {
                        // Close and Dispose run whether or not the command succeeded, and before
                        // the outer catch sets the message.
                        conn.Close();

                        conn.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, whether from login, validation, connection or procedure, is
                // turned into the message text with a false result.
                message = ex.Message;
                returnValue = false;
            }

            // This is the shared exit path for success, validation failure and caught exceptions,
            // so the return trace is written exactly once per call.
            Trace.Unindent();
            Trace.WriteLine(String.Format("Return {0}, Output Parameter[Message = \"{1}\"]", returnValue, message));

            return returnValue;
        }

        /// <summary>
        /// Builds an XML document from every row returned by WebService_BuildingClass_ListAll and
        /// returns it through buildingClassList. No inputs beyond the credentials are checked.
        /// </summary>
        [WebMethod(Description = "This method returns a list of all building class in the system.")]
        public Boolean ListBuildingClass(String username, String password, out XmlNode buildingClassList, out String message)
        {
            InitialiseListener();
            Trace.WriteLine(String.Format("Input Parameter[Username = {0}, Password = {1}]", username, "****"));
            Trace.Indent();

            Boolean returnValue = false;
            buildingClassList = null;
            message = "";

            try
            {
                CheckLogin(username, password);
                // The document is a UTF-8 declaration followed by a single "buildingclasses" root.
                // Each row adds a "buildingclass" child holding "buildingclassid",
                // "buildingclassdescription" and "linkid".
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.AppendChild(xmlDoc.CreateXmlDeclaration("1.0", "utf-8", null));
                XmlElement xmlElement = xmlDoc.CreateElement("buildingclasses");

                xmlDoc.AppendChild(xmlElement);

                SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);

                conn.Open();

                try
                {
                    SqlCommand cmd = conn.CreateCommand();

                    cmd.CommandText = "WebService_BuildingClass_ListAll";
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;

                    // The reader is used on the same connection that the finally block closes, so
                    // every row must be read before that block runs.
                    SqlDataReader reader = cmd.ExecuteReader();

                    while (reader.Read())
                    {
                        XmlElement xmlChild = xmlDoc.CreateElement("buildingclass");

                        xmlElement.AppendChild(xmlChild);

                        XmlElement xmlChildID = xmlDoc.CreateElement("buildingclassid");
                        // ToString on a DBNull column gives an empty string, so a null value
                        // produces an empty element instead of failing.
                        xmlChildID.InnerText = reader["BuildingClassID"].ToString();

                        XmlElement xmlChildDesc = xmlDoc.CreateElement("buildingclassdescription");
                        xmlChildDesc.InnerText = reader["BuildingClassDesc"].ToString();

                        XmlElement xmlChildLink = xmlDoc.CreateElement("linkid");
                        xmlChildLink.InnerText = reader["LinkID"].ToString();

                        xmlChild.AppendChild(xmlChildID);
                        xmlChild.AppendChild(xmlChildDesc);
                        xmlChild.AppendChild(xmlChildLink);
                    }

                    // The reader is closed inside the try. If reading throws, the connection close
                    // in the finally still runs.
                    reader.Close();
                }
                finally
                {
                    conn.Close();

                    conn.Dispose();
                }

                // The out parameter is set only after the whole result has been read and the
                // connection closed. On any exception it stays null.
                buildingClassList = xmlDoc;

                returnValue = true;
            }
            catch (Exception ex)
            {
                message = ex.Message;
                returnValue = false;
            }

            Trace.Unindent();
            Trace.WriteLine(String.Format("Return {0}, Output Parameter[Message = \"{1}\"]", returnValue, message));

            return returnValue;
        }

        [WebMethod(Description = "This method create a new building class.")]
        public Boolean CreateBuildingClass(String username, String password, String buildingClassDesc, String linkID, out String message)
        {
            InitialiseListener();
            Trace.WriteLine(String.Format("Input Parameter[Username = {0}, Password = {1}, BuildingClassDesc = \"{2}\", LinkID = \"{3}\"]", username, "****", buildingClassDesc, linkID));
            Trace.Indent();

            Boolean returnValue = false;
            message = "";

            try
            {
                CheckLogin(username, password);
                String missingParams = "";

                // Unlike UpdateWebServiceStatus, these checks do not trim, so a description made
                // only of spaces passes. A null string also passes, because null does not equal
                // "".
                missingParams += (buildingClassDesc == "") ? "Building class description is empty" + Environment.NewLine : "";
                missingParams += (linkID == "") ? "Link id is empty" + Environment.NewLine : "";

                if (missingParams.Length > 0)
                {
                    message = missingParams;
                }
                else
                {
                    SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);

                    conn.Open();

                    try
                    {
                        SqlCommand cmd = conn.CreateCommand();

                        cmd.CommandText = "WebService_BuildingClass_Create";
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;

                        SqlParameter paramBuildingClassDesc = new SqlParameter("@BuildingClassDesc", System.Data.SqlDbType.VarChar, 50);
                        paramBuildingClassDesc.Value = buildingClassDesc;

                        SqlParameter paramLinkID = new SqlParameter("@LinkID", System.Data.SqlDbType.VarChar, 500);
                        paramLinkID.Value = linkID;

                        // The 4000-character output parameter carries the procedure's error text
                        // back to the caller. Its being empty is treated as success.
                        SqlParameter paramMessage = new SqlParameter("@Message", System.Data.SqlDbType.VarChar, 4000);
                        paramMessage.Direction = System.Data.ParameterDirection.Output;

                        cmd.Parameters.Add(paramBuildingClassDesc);
                        cmd.Parameters.Add(paramLinkID);
                        cmd.Parameters.Add(paramMessage);

                        cmd.ExecuteNonQuery();

                        // If the procedure never assigns @Message, its value is DBNull, whose
                        // ToString is empty, so that case also counts as success.
                        if (paramMessage.Value.ToString().Length == 0)
                        {
                            message = "Building class created.";
                            returnValue = true;
                        }
                        else
                        {
                            // A non-empty procedure message is passed to the caller unchanged, and
                            // the return value stays false.
                            message = paramMessage.Value.ToString();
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
                returnValue = false;
            }

            Trace.Unindent();
            Trace.WriteLine(String.Format("Return {0}, Output Parameter[Message = \"{1}\"]", returnValue, message));

            return returnValue;
        }

        [WebMethod(Description = "This method update building class details.")]
        public Boolean UpdateBuildingClass(String username, String password, Int32 buildingClassID, String buildingClassDesc, String linkID, Boolean inactive, out String message)
        {
            InitialiseListener();
            Trace.WriteLine(String.Format("Input Parameter[Username = {0}, Password = {1}, BuildingClassID = {2}, BuildingClassDesc = \"{3}\", LinkID = \"{4}\", InActive = {5}]", username, "****", buildingClassID, buildingClassDesc, linkID, inactive));
            Trace.Indent();

            Boolean returnValue = false;
            message = "";

            try
            {
                CheckLogin(username, password);
                String missingParams = "";

                // Only the id is required, and zero is taken to mean it was not supplied.
                // Description and link id are sent as given, even when empty.
                missingParams += (buildingClassID == 0) ? "Building class id is empty" + Environment.NewLine : "";

                if (missingParams.Length > 0)
                {
                    message = missingParams;
                }
                else
                {
                    SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);

                    conn.Open();

                    try
                    {
                        SqlCommand cmd = conn.CreateCommand();

                        cmd.CommandText = "WebService_BuildingClass_Update";
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;

                        SqlParameter paramBuildingClassID = new SqlParameter("@BuildingClassID", System.Data.SqlDbType.Int);
                        paramBuildingClassID.Value = buildingClassID;

                        SqlParameter paramBuildingClassDesc = new SqlParameter("@BuildingClassDesc", System.Data.SqlDbType.VarChar, 50);
                        paramBuildingClassDesc.Value = buildingClassDesc;

                        SqlParameter paramLinkID = new SqlParameter("@LinkID", System.Data.SqlDbType.VarChar, 500);
                        paramLinkID.Value = linkID;

                        // The Boolean is sent as a SQL bit, so true becomes 1 and false becomes 0.
                        SqlParameter paramInActive = new SqlParameter("@InActive", System.Data.SqlDbType.Bit);
                        paramInActive.Value = inactive;

                        SqlParameter paramMessage = new SqlParameter("@Message", System.Data.SqlDbType.VarChar, 4000);
                        paramMessage.Direction = System.Data.ParameterDirection.Output;

                        cmd.Parameters.Add(paramBuildingClassID);
                        cmd.Parameters.Add(paramBuildingClassDesc);
                        cmd.Parameters.Add(paramLinkID);
                        cmd.Parameters.Add(paramInActive);
                        cmd.Parameters.Add(paramMessage);

                        cmd.ExecuteNonQuery();

                        // This uses the same rule as the create path: an empty or unassigned
                        // output message means the update succeeded.
                        if (paramMessage.Value.ToString().Length == 0)
                        {
                            message = "Building class updated.";
                            returnValue = true;
                        }
                        else
                        {
                            message = paramMessage.Value.ToString();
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
                returnValue = false;
            }

            Trace.Unindent();
            Trace.WriteLine(String.Format("Return {0}, Output Parameter[Message = \"{1}\"]", returnValue, message));

            return returnValue;
        }

        /// <summary>
        /// Returns every row from WebService_Database_ListAll as XML under a "databases" root. Each
        /// row becomes a "database" element holding "name", "companyfile" and "location".
        /// </summary>
        [WebMethod(Description = "This method list all database in the system")]
        public Boolean GetDatabaseList(String username, String password, out XmlNode databaseList, out String message)
        {
            InitialiseListener();
            Trace.WriteLine(String.Format("Input Parameter[Username = {0}, Password = {1}]", username, "****"));
            Trace.Indent();

            Boolean returnValue = false;
            databaseList = null;
            message = "";

            try
            {
                CheckLogin(username, password);
                // The document and its root are built before the connection opens. If the query
                // fails, the partly built document is discarded and databaseList stays null.
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.AppendChild(xmlDoc.CreateXmlDeclaration("1.0", "utf-8", null));
                XmlElement xmlElement = xmlDoc.CreateElement("databases");

                xmlDoc.AppendChild(xmlElement);

                SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);

                conn.Open();

                try
                {
                    SqlCommand cmd = conn.CreateCommand();

                    cmd.CommandText = "WebService_Database_ListAll";
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;

                    SqlDataReader reader = cmd.ExecuteReader();

                    while (reader.Read())
                    {
                        XmlElement xmlChild = xmlDoc.CreateElement("database");

                        xmlElement.AppendChild(xmlChild);

                        XmlElement xmlChildName = xmlDoc.CreateElement("name");
                        // Column names are looked up by name, so the procedure's result set must
                        // contain DatabaseName, CompanyFile and Location. A missing column throws,
                        // and the error is reported through message.
                        xmlChildName.InnerText = reader["DatabaseName"].ToString();

                        XmlElement xmlChildCompanyFile = xmlDoc.CreateElement("companyfile");
                        xmlChildCompanyFile.InnerText = reader["CompanyFile"].ToString();

                        XmlElement xmlChildLocation = xmlDoc.CreateElement("location");
                        xmlChildLocation.InnerText = reader["Location"].ToString();

                        xmlChild.AppendChild(xmlChildName);
                        xmlChild.AppendChild(xmlChildCompanyFile);
                        xmlChild.AppendChild(xmlChildLocation);
                    }

                    reader.Close();
                }
                finally
                {
                    conn.Close();

                    conn.Dispose();
                }

                // The document is handed back only after the connection is closed. An empty result
                // still returns true with a root that has no children.
                databaseList = xmlDoc;

                returnValue = true;
            }
            catch (Exception ex)
            {
                message = ex.Message;
                returnValue = false;
            }

            Trace.Unindent();
            Trace.WriteLine(String.Format("Return {0}, Output Parameter[Message = \"{1}\"]", returnValue, message));

            return returnValue;
        }

        /// <summary>
        /// Returns one page of assets through WebService_List_AssetWithOffset, filtered by syncDate
        /// and assetID and starting at offset. The overall match count is returned separately in
        /// totalAsset, so the caller can keep paging.
        /// </summary>
        [WebMethod(Description = "This method return a list of asset after a given sync date")]
        public Boolean ListAsset(String username, String password, DateTime? syncDate, Int32 assetID, Int32 offset, out XmlNode assetList, out Int32 totalAsset, out String message)
        {
            InitialiseListener();
            Trace.WriteLine(String.Format("Input Parameter[Username = {0}, Password = {1}, SyncDate = {2}, AssetID = {3}, Offset = {4}]", username, "****", syncDate, assetID, offset));
            Trace.Indent();

            Boolean returnValue = false;
            assetList = null;
            totalAsset = 0;
            message = "";

            try
            {
                CheckLogin(username, password);
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.AppendChild(xmlDoc.CreateXmlDeclaration("1.0", "utf-8", null));
                XmlElement xmlElement = xmlDoc.CreateElement("result");

                xmlDoc.AppendChild(xmlElement);

                SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);

                conn.Open();

                try
                {
                    SqlCommand cmd = conn.CreateCommand();

                    cmd.CommandText = "WebService_List_AssetWithOffset";
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;

                    // syncDate is nullable. Its value is assigned directly, and no conversion to
                    // DBNull is done here.
                    SqlParameter paramSyncDate = new SqlParameter("@SyncDate", System.Data.SqlDbType.DateTime);
                    paramSyncDate.Value = syncDate;

                    SqlParameter paramAssetID = new SqlParameter("@AssetID", System.Data.SqlDbType.Int);
                    paramAssetID.Value = assetID;

                    SqlParameter paramOffset = new SqlParameter("@Offset", System.Data.SqlDbType.Int);
                    paramOffset.Value = offset;

                    // @Total is an output parameter. Its value only becomes readable after the
                    // reader below has been closed.
                    SqlParameter paramTotal = new SqlParameter("@Total", System.Data.SqlDbType.Int);
                    paramTotal.Direction = System.Data.ParameterDirection.Output;

                    cmd.Parameters.Add(paramSyncDate);
                    cmd.Parameters.Add(paramAssetID);
                    cmd.Parameters.Add(paramOffset);
                    cmd.Parameters.Add(paramTotal);

                    // Each row becomes an "asset" element under the "result" root. The element is
                    // shaped entirely by the procedure's result set, not by fixed names.
                    SqlDataReader reader = cmd.ExecuteReader();

                    while (reader.Read())
                    {
                        XmlElement xmlChild = xmlDoc.CreateElement("asset");

                        xmlElement.AppendChild(xmlChild);

                        // Every column becomes a child element named after the column. For
                        // example, columns AssetID and Name produce "<AssetID>" and "<Name>"
                        // elements in the same order as the result set.
                        for (Int32 i = 0; i < reader.FieldCount; i++)
                        {
                            XmlElement xmlChildName = xmlDoc.CreateElement(reader.GetName(i));
                            // The column name is used as an XML element name, so it must be a
                            // valid XML name or CreateElement throws and the call returns false.
                            // Null values become empty elements.
                            xmlChildName.InnerText = reader[i].ToString();

                            xmlChild.AppendChild(xmlChildName);
                        }
                    }

                    // The reader must be closed before reading @Total, because SqlClient fills
                    // output parameters only once the result set has been fully consumed and
                    // closed.
                    reader.Close();

                    // Convert.ToInt32 turns a DBNull total into an exception and not into zero.
                    // That exception reaches the outer catch, and assetList is left null.
                    totalAsset = Convert.ToInt32(paramTotal.Value);
                }
                finally
                {
                    conn.Close();

                    conn.Dispose();
                }

                // totalAsset is set inside the inner try and assetList after it, so a caught
                // failure can still leave a total set alongside a null list.
                assetList = xmlDoc;

                returnValue = true;
            }
            catch (Exception ex)
            {
                message = ex.Message;
                returnValue = false;
            }

            Trace.Unindent();
            Trace.WriteLine(String.Format("Return {0}, Output Parameter[Message = \"{1}\"]", returnValue, message));

            return returnValue;
        }

        /// <summary>
        /// Lists the attribute values stored for one asset through WebService_Asset_GetAttribute.
        /// The result is "attribute" elements under an "attributes" root, each holding "assetid",
        /// "assettypefieldid" and "value".
        /// </summary>
        [WebMethod(Description = "This method returns a list of asset attribute details for an asset in the system.")]
        public Boolean ListAssetAttribute(String username, String password, Int32 assetID, out XmlNode attributeList, out String message)
        {
            InitialiseListener();
            Trace.WriteLine(String.Format("Input Parameter[Username = {0}, Password = {1}, AssetID = {2}]", username, "****", assetID));
            Trace.Indent();

            Boolean returnValue = false;
            attributeList = null;
            message = "";

            try
            {
                CheckLogin(username, password);
                // The document is created before validation, but it is returned only on the
                // database path. When the asset id is missing, attributeList stays null.
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.AppendChild(xmlDoc.CreateXmlDeclaration("1.0", "utf-8", null));
                XmlElement xmlElement = xmlDoc.CreateElement("attributes");

                xmlDoc.AppendChild(xmlElement);

                String missingParams = "";

                // An asset id of zero is treated as missing. The method then returns false with
                // this text and does not query.
                missingParams += (assetID == 0) ? "Asset ID is empty" + Environment.NewLine : "";

                if (missingParams.Length > 0)
                {
                    message = missingParams;
                }
                else
                {
                    SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);

                    conn.Open();

                    try
                    {
                        SqlCommand cmd = conn.CreateCommand();

                        cmd.CommandText = "WebService_Asset_GetAttribute";
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;

                        SqlParameter paramAssetID = new SqlParameter("@AssetID", System.Data.SqlDbType.Int);
                        paramAssetID.Value = assetID;

                        cmd.Parameters.Add(paramAssetID);

                        // The reader uses the same connection that the finally block closes, so
                        // all rows must be read before that block runs.
                        SqlDataReader reader = cmd.ExecuteReader();

                        while (reader.Read())
                        {
                            XmlElement xmlChild = xmlDoc.CreateElement("attribute");

                            xmlElement.AppendChild(xmlChild);

                            XmlElement xmlChildAssetID = xmlDoc.CreateElement("assetid");
                            xmlChildAssetID.InnerText = reader["AssetID"].ToString();

                            XmlElement xmlChildAssetTypeFieldID = xmlDoc.CreateElement("assettypefieldid");
                            xmlChildAssetTypeFieldID.InnerText = reader["AssetTypeFieldID"].ToString();

                            XmlElement xmlChildValue = xmlDoc.CreateElement("value");
                            xmlChildValue.InnerText = reader["Value"].ToString();

                            xmlChild.AppendChild(xmlChildAssetID);
                            xmlChild.AppendChild(xmlChildAssetTypeFieldID);
                            xmlChild.AppendChild(xmlChildValue);
                        }

                        reader.Close();
                    }
                    finally
                    {
                        conn.Close();

                        conn.Dispose();
                    }

                    // This assignment and the true result sit inside the else branch, so they
                    // happen only when validation passed and the reader loop finished.
                    attributeList = xmlDoc;

                    returnValue = true;
                }
            }
            catch (Exception ex)
            {
                message = ex.Message;
                returnValue = false;
            }

            Trace.Unindent();
            Trace.WriteLine(String.Format("Return {0}, Output Parameter[Message = \"{1}\"]", returnValue, message));

            return returnValue;
        }

        /// <summary>
        /// Writes one attribute value for an asset and asset type field through
        /// WebService_Asset_UpdateAttribute. Success depends only on the procedure not throwing.
        /// </summary>
        [WebMethod(Description = "This method updates asset attribute.")]
        public Boolean UpdateAssetAttribute(String username, String password, Int32 assetID, Int32 assetTypeFieldID, String value, out String message)
        {
            InitialiseListener();
            Trace.WriteLine(String.Format("Input Parameter[Username = {0}, Password = {1}, AssetID = \"{2}\", AssetTypeFieldID = \"{3}\", Value = {4}]", username, "****", assetID, assetTypeFieldID, value));
            Trace.Indent();

            Boolean returnValue = false;
            message = "";

            try
            {
                CheckLogin(username, password);
                String missingParams = "";

                // Both ids must be non-zero. When both are zero, the message lists both problems,
                // one per line.
                missingParams += (assetID == 0) ? "Asset id is empty" + Environment.NewLine : "";
                missingParams += (assetTypeFieldID == 0) ? "Asset type field id is empty" + Environment.NewLine : "";

                if (missingParams.Length > 0)
                {
                    message = missingParams;
                }
                else
                {
                    SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);

                    conn.Open();

                    try
                    {
                        SqlCommand cmd = conn.CreateCommand();

                        cmd.CommandText = "WebService_Asset_UpdateAttribute";
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;

                        SqlParameter paramAssetID = new SqlParameter("@AssetID", System.Data.SqlDbType.Int);
                        paramAssetID.Value = assetID;

                        SqlParameter paramAssetTypeFieldID = new SqlParameter("@AssetTypeFieldID", System.Data.SqlDbType.Int);
                        paramAssetTypeFieldID.Value = assetTypeFieldID;

                        // The value itself is not validated, so an empty string is sent as given,
                        // as a varchar of up to 255 characters.
                        SqlParameter paramValue = new SqlParameter("@Value", System.Data.SqlDbType.VarChar, 255);
                        paramValue.Value = value;

                        cmd.Parameters.Add(paramAssetID);
                        cmd.Parameters.Add(paramAssetTypeFieldID);
                        cmd.Parameters.Add(paramValue);

                        cmd.ExecuteNonQuery();

                        message = "Asset attribute updated.";
                        returnValue = true;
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
                returnValue = false;
            }

            Trace.Unindent();
            Trace.WriteLine(String.Format("Return {0}, Output Parameter[Message = \"{1}\"]", returnValue, message));

            return returnValue;
        }

        /// <summary>
        /// Adds a reading with a date and a decimal value, keyed by assetReadingID, through
        /// WebService_Asset_CreateReading.
        /// </summary>
        [WebMethod(Description = "This method create an asset reading.")]
        public Boolean CreateAssetReading(String username, String password, Int32 assetReadingID, DateTime readingDate, Decimal readingValue, out String message)
        {
            InitialiseListener();
            Trace.WriteLine(String.Format("Input Parameter[Username = {0}, Password = {1}, AssetReadingID = \"{2}\", readingDate = \"{3}\", ReadingValue = {4}]", username, "****", assetReadingID, readingDate, readingValue));
            Trace.Indent();

            Boolean returnValue = false;
            message = "";

            try
            {
                // There is no input validation in this method, so even a zero id goes straight to
                // the procedure.
                CheckLogin(username, password);
                SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);

                conn.Open();

                try
                {
                    SqlCommand cmd = conn.CreateCommand();

                    cmd.CommandText = "WebService_Asset_CreateReading";
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;

                    SqlParameter paramAssetReadingID = new SqlParameter("@AssetReadingID", System.Data.SqlDbType.Int);
                    paramAssetReadingID.Value = assetReadingID;

                    SqlParameter paramReadingDate = new SqlParameter("@ReadingDate", System.Data.SqlDbType.DateTime);
                    paramReadingDate.Value = readingDate;

                    // The reading is declared as decimal(18,4), with precision and scale set
                    // explicitly and no size given.
                    SqlParameter paramReadingValue = new SqlParameter("@ReadingValue", System.Data.SqlDbType.Decimal);
                    paramReadingValue.Precision = 18;
                    paramReadingValue.Scale = 4;
                    paramReadingValue.Value = readingValue;

                    cmd.Parameters.Add(paramAssetReadingID);
                    cmd.Parameters.Add(paramReadingDate);
                    cmd.Parameters.Add(paramReadingValue);

                    // Success is judged only by the absence of an exception, and the fixed message
                    // below is returned.
                    cmd.ExecuteNonQuery();

                    message = "Asset reading created.";
                    returnValue = true;
                }
                finally
                {
                    conn.Close();

                    conn.Dispose();
                }
            }
            catch (Exception ex)
            {
                message = ex.Message;
                returnValue = false;
            }

            Trace.Unindent();
            Trace.WriteLine(String.Format("Return {0}, Output Parameter[Message = \"{1}\"]", returnValue, message));

            return returnValue;
        }

        /// <summary>
        /// Changes the date and value of an existing reading, identified by assetReadingValueID,
        /// through WebService_Asset_UpdateReading.
        /// </summary>
        [WebMethod(Description = "This method update asset existing reading value.")]
        public Boolean UpdateAssetReading(String username, String password, Int32 assetReadingValueID, DateTime readingDate, Decimal readingValue, out String message)
        {
            InitialiseListener();
            Trace.WriteLine(String.Format("Input Parameter[Username = {0}, Password = {1}, AssetReadingValueID = \"{2}\", readingDate = \"{3}\", ReadingValue = {4}]", username, "****", assetReadingValueID, readingDate, readingValue));
            Trace.Indent();

            Boolean returnValue = false;
            message = "";

            try
            {
                // As in CreateAssetReading, no inputs are checked before the procedure runs.
                CheckLogin(username, password);
                SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);

                conn.Open();

                try
                {
                    SqlCommand cmd = conn.CreateCommand();

                    cmd.CommandText = "WebService_Asset_UpdateReading";
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;

                    // This key is a reading value id, which differs from the reading id used when
                    // creating a reading.
                    SqlParameter paramAssetReadingValueID = new SqlParameter("@AssetReadingValueID", System.Data.SqlDbType.Int);
                    paramAssetReadingValueID.Value = assetReadingValueID;

                    SqlParameter paramReadingDate = new SqlParameter("@ReadingDate", System.Data.SqlDbType.DateTime);
                    paramReadingDate.Value = readingDate;

                    SqlParameter paramReadingValue = new SqlParameter("@ReadingValue", System.Data.SqlDbType.Decimal);
                    paramReadingValue.Precision = 18;
                    paramReadingValue.Scale = 4;
                    paramReadingValue.Value = readingValue;

                    cmd.Parameters.Add(paramAssetReadingValueID);
                    cmd.Parameters.Add(paramReadingDate);
                    cmd.Parameters.Add(paramReadingValue);

                    cmd.ExecuteNonQuery();

                    message = "Asset reading updated.";
                    returnValue = true;
                }
                finally
                {
                    conn.Close();

                    conn.Dispose();
                }
            }
            catch (Exception ex)
            {
                message = ex.Message;
                returnValue = false;
            }

            Trace.Unindent();
            Trace.WriteLine(String.Format("Return {0}, Output Parameter[Message = \"{1}\"]", returnValue, message));

            return returnValue;
        }

        /// <summary>
        /// Stores a file's bytes and name for an asset through
        /// WebService_Asset_MergeImage_ByAssetID. Validation ensures that asset id and bytes are
        /// present before the procedure runs.
        /// </summary>
        [WebMethod(Description = "Upload asset document")]
        public Boolean UploadAssetDocument(String username, String password, Int32 assetID, String filename, Byte[] image, out String message)
        {
            InitialiseListener();
            Trace.WriteLine(String.Format("Input Parameter[Username = {0}, Password = {1}, AssetID = {2}, filename = {3}]", username, "****", assetID, filename));
            Trace.Indent();

            Boolean returnValue = false;
            message = "";

            try
            {
                CheckLogin(username, password);
                String missingParams = "";

                // The null check on image comes before the else branch, so image.Length below is
                // only read when an array was supplied. An empty array is not null and passes.
                missingParams += (assetID == 0) ? "Asset ID is empty" + Environment.NewLine : "";
                missingParams += (image == null) ? "Image is empty" + Environment.NewLine : "";

                if (missingParams.Length > 0)
                {
                    message = missingParams;
                }
                else
                {
                    SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);

                    conn.Open();

                    try
                    {
                        SqlCommand cmd = conn.CreateCommand();

                        cmd.CommandText = "WebService_Asset_MergeImage_ByAssetID";
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;

                        SqlParameter paramAssetID = new SqlParameter("@AssetID", System.Data.SqlDbType.Int);
                        paramAssetID.Value = assetID;

                        // The filename is not validated and is sent as a varchar of up to 100
                        // characters.
                        SqlParameter paramFilename = new SqlParameter("@Filename", System.Data.SqlDbType.VarChar, 100);
                        paramFilename.Value = filename;

                        // The parameter size is taken from the array length. For example, a
                        // 2048-byte upload declares an image parameter of size 2048.
                        SqlParameter paramImage = new SqlParameter("@Image", System.Data.SqlDbType.Image, image.Length);
                        paramImage.Value = image;

                        cmd.Parameters.Add(paramAssetID);
                        cmd.Parameters.Add(paramFilename);
                        cmd.Parameters.Add(paramImage);

                        cmd.ExecuteNonQuery();

                        // The return value is set before the message here, but both are set only
                        // after ExecuteNonQuery returns without an exception.
                        returnValue = true;
                        message = "Asset document uploaded successfully.";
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
                returnValue = false;
            }

            Trace.Unindent();
            Trace.WriteLine(String.Format("Return {0}, Output Parameter[Message = \"{1}\"]", returnValue, message));

            return returnValue;
        }

        /// <summary>
        /// Reads the AssetPicture bytes for one asset through WebService_Asset_GetPhoto. It returns
        /// true with an empty array when the asset has no picture or no matching row.
        /// </summary>
        [WebMethod(Description = "Get Asset Photo")]
        public Boolean GetAssetPhoto(String username, String password, Int32 assetID, out Byte[] photo, out String message)
        {
            InitialiseListener();
            Trace.WriteLine(String.Format("Input Parameter[Username = {0}, Password = {1}, AssetID = {2}]", username, "****", assetID));
            Trace.Indent();

            Boolean returnValue = false;
            // The photo starts as a zero-length array rather than null, so callers receive an
            // empty array on every path that does not assign a picture.
            photo = new Byte[0];
            message = "";

            try
            {
                CheckLogin(username, password);
                String missingParams = "";

                missingParams += (assetID == 0) ? "Asset ID is empty" + Environment.NewLine : "";

                if (missingParams.Length > 0)
                {
                    message = missingParams;
                }
                else
                {
                    SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);

                    conn.Open();

                    try
                    {
                        SqlCommand cmd = conn.CreateCommand();

                        cmd.CommandText = "WebService_Asset_GetPhoto";
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;

                        SqlParameter paramAssetID = new SqlParameter("@AssetID", System.Data.SqlDbType.Int);
                        paramAssetID.Value = assetID;

                        cmd.Parameters.Add(paramAssetID);

                        SqlDataReader reader = cmd.ExecuteReader();

                        // All rows are read. If the procedure returns more than one row with a
                        // picture, the last one read is the one returned.
                        while (reader.Read())
                        {
                            // A null picture column is skipped, so the empty array set earlier is
                            // kept.
                            if (reader["AssetPicture"] != DBNull.Value)
                            {
                                // The cast expects the column to hold binary data. Any other type
                                // throws InvalidCastException, which the outer catch reports.
                                photo = (Byte[]) reader["AssetPicture"];
                            }
                        }

                        reader.Close();

                        // On success the message stays empty, unlike the other methods in this
                        // class, which set a confirmation text.
                        returnValue = true;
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
                returnValue = false;
            }

            Trace.Unindent();
            Trace.WriteLine(String.Format("Return {0}, Output Parameter[Message = \"{1}\"]", returnValue, message));

            return returnValue;
        }
    }
}
