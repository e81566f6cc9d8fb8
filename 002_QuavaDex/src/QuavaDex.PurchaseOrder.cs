/*
 * Exposes purchase order and purchase invoice lookups and updates as web methods on the partial
 * QuavaDex web service, each backed by SQL Server stored procedures reached through the "MSSQL"
 * connection string. Every method follows the same sequence: set up tracing, log the inputs with
 * the password masked, indent, call CheckLogin, check that an identifying key was supplied, run
 * one or two procedures, then unindent and log the result. The read methods build an XmlDocument
 * and return it through an out parameter. The update methods instead read an @Message output
 * parameter, where an empty value counts as success. Every exception inside the try is caught and
 * turned into the out message with a false return, so callers always get a bool and a message
 * rather than a fault.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Xml;
using System.Data.SqlClient;
using System.Web;
using System.Web.Services;
using System.Configuration;
using System.Diagnostics;

namespace QuavaDex
{
    public partial class QuavaDex : System.Web.Services.WebService
    {
        /// <summary>
        /// Looks up one purchase order by id or number and returns an XML document holding its
        /// header fields and, when any exist, its item lines. It runs two procedures on one
        /// connection: the header query runs first and supplies the id for the item query. Returns
        /// true only when the root element ends up with at least one child. Otherwise message holds
        /// the validation text, "Purchase order not found" or an exception message.
        /// </summary>
        [WebMethod(Description = "This method returns the purchase order details.")]
        public bool GetPurchaseOrder(string username, string password, int purchaseOrderID, string purchaseOrderNumber, out XmlNode purchaseOrder, out string message)
        {
            // Initialise the TraceListenr.
            InitialiseListener();
            
            // Log the information.
            Trace.WriteLine(string.Format("Input Parameter[Username = {0}, Password = {1}, PurchaseOrderID = {2}, PurchaseOrderNumber = {3}]",
                username, "******", purchaseOrderID, purchaseOrderNumber));

            // Indent the output.
            Trace.Indent();

            // Starts false so the validation branch and the catch block both return false without
            // setting it again.
            bool hasRows = false;

            // Assigned before the try so the out parameter has a value on every path; it is
            // replaced only after both queries and the connection close complete without throwing.
            purchaseOrder = null;

            // Empty by default; it stays empty on success and is overwritten by the validation
            // text, the not-found text or an exception message.
            message = "";

            try
            {
                // Runs before validation and before any database work; anything it throws is
                // caught below and its message returned with false.
                CheckLogin(username, password);
                string msg = "";
                // Only the case where both keys are missing is rejected, so either key alone
                // passes. For example, id 0 with "" fails, while id 0 with "PO100" or id 42 with
                // "" passes. A null number is not equal to "", so id 0 with null also passes this
                // check.
                msg += (purchaseOrderID == 0 && purchaseOrderNumber == "") ? "Purchase Order ID and Purchase Order Number can not both be empty" + Environment.NewLine : "";

                // A non-empty msg ends the call before any XML or connection is created;
                // purchaseOrder stays null and the method returns false. The message keeps its
                // trailing newline.
                if (msg.Length > 0)
                {
                    
                    // Passed to the caller as is, trailing newline included.
                    message = msg;
                }
                else
                {
                    // Create a new Xml Document.
                    XmlDocument doc = new XmlDocument();
                    // Added before the root element so the declaration comes first in the
                    // document.
                    doc.AppendChild(doc.CreateXmlDeclaration("1.0", "utf-8", null));
                    
                    // Create the node.
                    XmlElement nodePurchaseOrder = doc.CreateElement("purchaseorder");
                    // The root is attached before any query runs, so its HasChildNodes later shows
                    // whether either query added anything.
                    doc.AppendChild(nodePurchaseOrder);

                    // Instantiate a new instance of SQL Connection.
                    SqlConnection cn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);

                    // Open connection.
                    cn.Open();

                    // The try begins only after Open succeeds. The finally closes and disposes the
                    // connection whether the readers finish or throw, and any exception still
                    // reaches the outer catch.
                    try
                    {
                        // Create command.
                        SqlCommand cmd = cn.CreateCommand();
                        // With CommandType set to StoredProcedure, CommandText is taken as a
                        // procedure name and the parameters below are bound by name.
                        cmd.CommandText = "WebService_PurchaseOrder_GetDetail";
                        cmd.CommandType = CommandType.StoredProcedure;
                        SqlParameter paramPurchaseOrderID = new SqlParameter("@PurchaseOrderID", SqlDbType.Int);
                        // Both keys are always sent, including id 0 or an empty number; how they
                        // combine to select the order is decided inside the procedure.
                        paramPurchaseOrderID.Value = purchaseOrderID;
                        // Declared as varchar with size 17, the declared length of the order
                        // number parameter.
                        SqlParameter paramPurchaseOrderNumber = new SqlParameter("@PurchaseOrderNo", SqlDbType.VarChar, 17);
                        paramPurchaseOrderNumber.Value = purchaseOrderNumber;
                        cmd.Parameters.Add(paramPurchaseOrderID);
                        cmd.Parameters.Add(paramPurchaseOrderNumber);

                        // Execute the reader.
                        SqlDataReader sr = cmd.ExecuteReader();

                        // iterate all the data in reader.
                        while (sr.Read())
                        {
                            // Keep the id of the order found, for its items.
                            purchaseOrderID = Convert.ToInt32(sr["PurchaseOrderID"]);

                            // Create the purchase order id node.
                            XmlElement node = doc.CreateElement("purchaseorderid");
                            // A database NULL gives DBNull, whose ToString is an empty string, so
                            // the element is still written but empty. Each header row read appends
                            // a full new set of elements, so a result of two rows gives two
                            // purchaseorderid elements, and so on, with purchaseOrderID left at
                            // the last row's id.
                            node.InnerText = sr["PurchaseOrderID"].ToString();
                            nodePurchaseOrder.AppendChild(node);

                            // Create the purchase order no node.
                            node = doc.CreateElement("purchaseorderno");
                            node.InnerText = sr["PurchaseOrderNo"].ToString();
                            nodePurchaseOrder.AppendChild(node);

                            // Create the supplier company id node.
                            node = doc.CreateElement("suppliercompanyid");
                            node.InnerText = sr["SupplierCompanyID"].ToString();
                            nodePurchaseOrder.AppendChild(node);

                            // Create the date created node.
                            node = doc.CreateElement("datecreated");
                            // If the column is a date, ToString formats it with the culture of the
                            // thread serving the request, not a fixed XML date format.
                            node.InnerText = sr["DateCreated"].ToString();
                            nodePurchaseOrder.AppendChild(node);

                            // Create the delivery address node.
                            node = doc.CreateElement("deliveryaddress");
                            node.InnerText = sr["DeliveryAddress"].ToString();
                            nodePurchaseOrder.AppendChild(node);

                            // Create the notes node.
                            node = doc.CreateElement("notes");
                            node.InnerText = sr["Notes"].ToString();
                            nodePurchaseOrder.AppendChild(node);

                            // Create the paid node.
                            node = doc.CreateElement("paid");
                            node.InnerText = sr["Paid"].ToString();
                            nodePurchaseOrder.AppendChild(node);

                            // Create the purchase order status node.
                            node = doc.CreateElement("purchaseorderstatus");
                            node.InnerText = sr["PurchaseOrderStatus"].ToString();
                            // The status text becomes the element text and its id an attribute;
                            // the same text-plus-id-attribute pattern is used for the coded values
                            // in the item lines.
                            node.SetAttribute("id", sr["PurchaseOrderStatusID"].ToString());
                            nodePurchaseOrder.AppendChild(node);
                        }

                        // Close the reader.
                        sr.Close();

                        //Get the purchase order items.
                        cmd = cn.CreateCommand();
                        // A new command on the same open connection; the first reader was closed
                        // just above, which this second ExecuteReader needs on one connection.
                        cmd.CommandText = "WebService_PurchaseOrder_GetItemByPurchaseOrderID";
                        cmd.CommandType = CommandType.StoredProcedure;
                        paramPurchaseOrderID = new SqlParameter("@PurchaseOrderID", SqlDbType.Int);
                        // This is the id read from the last header row. If no header row came back
                        // it is still the caller's value, so a lookup by number alone with id 0
                        // asks for the items of id 0.
                        paramPurchaseOrderID.Value = purchaseOrderID;
                        cmd.Parameters.Add(paramPurchaseOrderID);

                        // Execute the reader.
                        sr = cmd.ExecuteReader();

                        // If there was a row returned, we have a successful retrieval.
                        if (sr.HasRows)
                        {
                            // Create the node indicating an item list.
                            XmlElement nodeItems = doc.CreateElement("items");
                            // Created only inside the HasRows branch, so an order without lines
                            // has no items element at all rather than an empty one.
                            nodePurchaseOrder.AppendChild(nodeItems);
                        
                            // iterate all the data in reader.
                            while (sr.Read())
                            {
                                // Create a new item node.
                                XmlElement nodePurchaseOrderItem = doc.CreateElement("item");
                                // The item is attached to the list first and filled afterwards;
                                // the order of the AppendChild calls below is the order of
                                // elements in each item.
                                nodeItems.AppendChild(nodePurchaseOrderItem);

                                // Create the item id node.
                                XmlElement nodeItemID = doc.CreateElement("itemid");
                                // The item id is the JobAdditionalCostID column, the same value
                                // UpdatePurchaseLineItemRefCode takes as itemID and sends as
                                // @JobAdditionalCostID.
                                nodeItemID.InnerText = sr["JobAdditionalCostID"].ToString();
                                nodePurchaseOrderItem.AppendChild(nodeItemID);

                                // Create the cost type node.
                                XmlElement nodeCostType = doc.CreateElement("costtype");
                                nodeCostType.InnerText = sr["CostTypeDesc"].ToString();
                                // The cost type text is the element content and its id an
                                // attribute, matching the header's status element.
                                nodeCostType.SetAttribute("id", sr["CostTypeID"].ToString());
                                nodePurchaseOrderItem.AppendChild(nodeCostType);

                                // Create the description node.
                                XmlElement nodeDescription = doc.CreateElement("description");
                                nodeDescription.InnerText = sr["Description"].ToString();
                                nodePurchaseOrderItem.AppendChild(nodeDescription);

                                // Create the cost date node.
                                XmlElement nodeCostDate = doc.CreateElement("costdate");
                                nodeCostDate.InnerText = sr["CostDate"].ToString();
                                nodePurchaseOrderItem.AppendChild(nodeCostDate);

                                // Create the quantity node.
                                XmlElement nodeQty = doc.CreateElement("qty");
                                nodeQty.InnerText = sr["Qty"].ToString();
                                nodePurchaseOrderItem.AppendChild(nodeQty);

                                // Create the unit of measure node.
                                XmlElement nodeUnitOfMeasure = doc.CreateElement("unitofmeasure");
                                nodeUnitOfMeasure.InnerText = sr["UnitOfMeasure"].ToString();
                                nodePurchaseOrderItem.AppendChild(nodeUnitOfMeasure);

                                // Create the cost tax code node.
                                XmlElement nodeCostTaxCode = doc.CreateElement("costtaxcode");
                                nodeCostTaxCode.InnerText = sr["CostTaxCodeDesc"].ToString();
                                // The cost tax code carries three attributes: id, rate and linkid,
                                // each from its own column; a NULL in any gives an empty attribute
                                // value.
                                nodeCostTaxCode.SetAttribute("id", sr["CostTaxCodeID"].ToString());
                                nodeCostTaxCode.SetAttribute("rate", sr["CostTaxRate"].ToString());
                                nodeCostTaxCode.SetAttribute("linkid", sr["CostTaxCodeLinkID"].ToString());
                                nodePurchaseOrderItem.AppendChild(nodeCostTaxCode);

                                // Create the gross cost node.
                                XmlElement nodeGrossCost = doc.CreateElement("grosscost");
                                // Gross, GST and net cost are written in separate elements exactly
                                // as the row gives them; no amount is computed here.
                                nodeGrossCost.InnerText = sr["GrossCost"].ToString();
                                nodePurchaseOrderItem.AppendChild(nodeGrossCost);

                                // Create the cost GST node.
                                XmlElement nodeCostGST = doc.CreateElement("costgst");
                                nodeCostGST.InnerText = sr["CostGST"].ToString();
                                nodePurchaseOrderItem.AppendChild(nodeCostGST);

                                // Create the net cost node.
                                XmlElement nodeNetCost = doc.CreateElement("netcost");
                                nodeNetCost.InnerText = sr["NetCost"].ToString();
                                nodePurchaseOrderItem.AppendChild(nodeNetCost);

                                // Create the markup percent node.
                                XmlElement nodeMarkup = doc.CreateElement("markuppercent");
                                nodeMarkup.InnerText = sr["MarkupPercent"].ToString();
                                nodePurchaseOrderItem.AppendChild(nodeMarkup);

                                // Create the charge tax code node.
                                XmlElement nodeChargeTaxCode = doc.CreateElement("chargetaxcode");
                                nodeChargeTaxCode.InnerText = sr["ChargeTaxCodeDesc"].ToString();
                                // The charge tax code mirrors the cost tax code with the same
                                // three attributes from the charge columns.
                                nodeChargeTaxCode.SetAttribute("id", sr["ChargeTaxCodeID"].ToString());
                                nodeChargeTaxCode.SetAttribute("rate", sr["ChargeTaxRate"].ToString());
                                nodeChargeTaxCode.SetAttribute("linkid", sr["ChargeTaxCodeLinkID"].ToString());
                                nodePurchaseOrderItem.AppendChild(nodeChargeTaxCode);

                                // Create the net charge node.
                                XmlElement nodeNetCharge = doc.CreateElement("netcharge");
                                nodeNetCharge.InnerText = sr["NetCharge"].ToString();
                                nodePurchaseOrderItem.AppendChild(nodeNetCharge);

                                // Create the charge GST node.
                                XmlElement nodeChargeGST = doc.CreateElement("chargegst");
                                nodeChargeGST.InnerText = sr["ChargeGST"].ToString();
                                nodePurchaseOrderItem.AppendChild(nodeChargeGST);

                                // Create the charge total node.
                                XmlElement nodeChargeTotal = doc.CreateElement("chargetotal");
                                nodeChargeTotal.InnerText = sr["ChargeTotal"].ToString();
                                nodePurchaseOrderItem.AppendChild(nodeChargeTotal);

                                // Create the supplier company id node.
                                XmlElement nodeSupplierCompanyID = doc.CreateElement("suppliercompanyid");
                                // The item repeats the supplier company id already written on the
                                // header, taken from the item row's own column.
                                nodeSupplierCompanyID.InnerText = sr["SupplierCompanyID"].ToString();
                                nodePurchaseOrderItem.AppendChild(nodeSupplierCompanyID);

                                // Create the invoice number node.
                                XmlElement nodeInvoiceNo = doc.CreateElement("invoiceno");
                                // Invoice number and its date are copied from the item row;
                                // UpdatePurchaseLineItemRefCode sends its ref code as @InvoiceNo,
                                // a separate parameter on a separate procedure.
                                nodeInvoiceNo.InnerText = sr["InvoiceNo"].ToString();
                                nodePurchaseOrderItem.AppendChild(nodeInvoiceNo);

                                // Create the invoice number date node.
                                XmlElement nodeInvoiceNoDate = doc.CreateElement("invoicenodate");
                                nodeInvoiceNoDate.InnerText = sr["InvoiceNoDate"].ToString();
                                nodePurchaseOrderItem.AppendChild(nodeInvoiceNoDate);

                                // Create the service type node.
                                XmlElement nodeServiceType = doc.CreateElement("servicetype");
                                nodeServiceType.InnerText = sr["ServiceTypeDesc"].ToString();
                                // Service type carries both an id and an itemid attribute besides
                                // its description text.
                                nodeServiceType.SetAttribute("id", sr["ServiceTypeID"].ToString());
                                nodeServiceType.SetAttribute("itemid", sr["ServiceTypeItemID"].ToString());
                                nodePurchaseOrderItem.AppendChild(nodeServiceType);

                                // Create the account node.
                                XmlElement nodeAccount = doc.CreateElement("account");
                                nodeAccount.InnerText = sr["AccountDescription"].ToString();
                                // Account carries its id and code as attributes, with the
                                // description as text.
                                nodeAccount.SetAttribute("id", sr["AccountID"].ToString());
                                nodeAccount.SetAttribute("code", sr["AccountCode"].ToString());
                                nodePurchaseOrderItem.AppendChild(nodeAccount);

                                // Create the paid node.
                                XmlElement nodePaid = doc.CreateElement("paid");
                                nodePaid.InnerText = sr["Paid"].ToString();
                                nodePurchaseOrderItem.AppendChild(nodePaid);

                                // Create the site id node.
                                XmlElement nodeSiteID = doc.CreateElement("siteid");
                                nodeSiteID.InnerText = sr["SiteID"].ToString();
                                nodePurchaseOrderItem.AppendChild(nodeSiteID);

                                // Create the site building id node.
                                XmlElement nodeSiteBuildingID = doc.CreateElement("sitebuildingid");
                                // The sitebuildingid element is filled from the BuildingSiteID
                                // column.
                                nodeSiteBuildingID.InnerText = sr["BuildingSiteID"].ToString();
                                nodePurchaseOrderItem.AppendChild(nodeSiteBuildingID);

                                // Create the department node.
                                XmlElement nodeDepartment = doc.CreateElement("department");
                                nodeDepartment.InnerText = sr["DepartmentDesc"].ToString();
                                // The department id attribute comes from the CompanyDepartmentID
                                // column.
                                nodeDepartment.SetAttribute("id", sr["CompanyDepartmentID"].ToString());
                                nodePurchaseOrderItem.AppendChild(nodeDepartment);

                                // Create the job number node.
                                XmlElement nodeJobNumber = doc.CreateElement("jobnumber");
                                // The jobnumber element holds the JobID column.
                                nodeJobNumber.InnerText = sr["JobID"].ToString();
                                nodePurchaseOrderItem.AppendChild(nodeJobNumber);

                                // Create the company tenant node.
                                XmlElement nodeCompanyTenant = doc.CreateElement("companytenant");
                                nodeCompanyTenant.InnerText = sr["CompanyTenant"].ToString();
                                nodePurchaseOrderItem.AppendChild(nodeCompanyTenant);

                                // Create the item ref code node.
                                XmlElement nodeItemRefCode = doc.CreateElement("itemrefcode");
                                // itemrefcode is written from the ItemRefCode column of the item
                                // row.
                                nodeItemRefCode.InnerText = sr["ItemRefCode"].ToString();
                                nodePurchaseOrderItem.AppendChild(nodeItemRefCode);

                                // Create the building class node.
                                XmlElement nodeBuildingClass = doc.CreateElement("buildingclass");
                                nodeBuildingClass.InnerText = sr["BuildingClassDesc"].ToString();
                                // The buildingclass id attribute is taken from
                                // BuildingClassLinkID, not a plain class id column.
                                nodeBuildingClass.SetAttribute("id", sr["BuildingClassLinkID"].ToString());
                                nodePurchaseOrderItem.AppendChild(nodeBuildingClass);
                            }
                        }

                        // Close the reader.
                        sr.Close();

                    }
                    finally
                    {
                        // Close the connection before exiting the method.
                        cn.Close();

                        // Destroy the instance.
                        cn.Dispose();
                    }

                    // Set as out parameter.
                    purchaseOrder = doc;

                    // Returns success when the order was found.
                    hasRows = nodePurchaseOrder.HasChildNodes;
                    // HasChildNodes counts any child of the root, so items alone also give true.
                    // When nothing was found the caller still receives a document with an empty
                    // purchaseorder root, but with false and the not-found text.
                    message = hasRows ? "" : "Purchase order not found";
                }
            }
            catch (System.Exception ex)
            {
                // Because purchaseOrder is assigned only after the finally, an exception here
                // leaves it null.
                message = ex.Message;

                // Returns failed.
                hasRows = false;
            }

            // Placed after the try/catch so the indent added at the start is undone on every path
            // that reaches it.
            Trace.Unindent();

            // Log the information.
            Trace.WriteLine(string.Format("Return {0}, Output Parameter[Message = \"{1}\"]", hasRows, message));

            // True only when the document was built and its root has content.
            return hasRows;
        }

        [WebMethod(Description = "This method update the purchase order status.")]
        public bool UpdatePurchaseOrderStatus(string username, string password, int purchaseOrderID, string purchaseOrderNumber, int statusID, out string message)
        {
            // Initialise the TraceListenr.
            InitialiseListener();

            // Log the information.
            Trace.WriteLine(string.Format("Input Parameter[Username = {0}, Password = {1}, PurchaseOrderID = {2}, PurchaseOrderNumber = {3}, StatusID = {4}]",
                username, "******", purchaseOrderID, purchaseOrderNumber, statusID));

            // Indent the output.
            Trace.Indent();

            // Set the default return value.
            bool success = false;

            // Set the default message.
            message = "";

            // Covers login, validation and all database work, so any exception becomes the message
            // and a false return.
            try
            {
                // Checked first so no validation or database call happens before it; anything it
                // throws ends in the catch below.
                CheckLogin(username, password);
                string msg = "";
                // As in GetPurchaseOrder, only a zero id together with an empty number is
                // rejected; statusID itself is not checked here and goes to the procedure as
                // given.
                msg += (purchaseOrderID == 0 && purchaseOrderNumber == "") ? "Purchase Order ID and Purchase Order Number can not both be empty" + Environment.NewLine : "";

                if (msg.Length > 0)
                {

                    // The call returns false with this text and no connection is opened.
                    message = msg;
                }
                else
                {
                    // Instantiate a new instance of SQL Connection.
                    SqlConnection cn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);

                    // Open connection.
                    cn.Open();

                    try
                    {
                        // Create command.
                        SqlCommand cmd = cn.CreateCommand();
                        // One procedure both selects the order and applies the status; this method
                        // sends no further commands.
                        cmd.CommandText = "WebService_PurchaseOrder_UpdateStatus";
                        cmd.CommandType = CommandType.StoredProcedure;
                        SqlParameter paramPurchaseOrderID = new SqlParameter("@PurchaseOrderID", SqlDbType.Int);
                        paramPurchaseOrderID.Value = purchaseOrderID;
                        SqlParameter paramPurchaseOrderNumber = new SqlParameter("@PurchaseOrderNo", SqlDbType.VarChar, 17);
                        // Both keys are sent together, the number as varchar(17) as in the lookup.
                        paramPurchaseOrderNumber.Value = purchaseOrderNumber;
                        SqlParameter paramStatusID = new SqlParameter("@StatusID", SqlDbType.Int);
                        paramStatusID.Value = statusID;
                        // An output parameter of up to 4000 characters; the procedure writes its
                        // result text here, and it is read only after ExecuteNonQuery returns.
                        SqlParameter paramMessage = new SqlParameter("@Message", SqlDbType.VarChar, 4000);
                        paramMessage.Direction = ParameterDirection.Output;
                        cmd.Parameters.Add(paramPurchaseOrderID);
                        cmd.Parameters.Add(paramPurchaseOrderNumber);
                        cmd.Parameters.Add(paramStatusID);
                        cmd.Parameters.Add(paramMessage);

                        // Execute the command.
                        cmd.ExecuteNonQuery();

                        // Success is decided only by this output being empty. If the procedure
                        // leaves it NULL, Value is DBNull, whose ToString is "", so that also
                        // counts as success; any text, for example a status the procedure refuses,
                        // means failure.
                        if (paramMessage.Value.ToString().Length == 0)
                        {
                            // The confirmation text is fixed here, not taken from the database.
                            message = "Purchase order status updated.";
                            success = true;
                        }
                        else
                        {
                            // The procedure's own text is passed to the caller and success stays
                            // false.
                            message = paramMessage.Value.ToString();
                        }
                    }
                    finally
                    {
                        // Close the connection before exiting the method.
                        cn.Close();

                        // Destroy the instance.
                        cn.Dispose();
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Any exception from login, Open, or the command lands here with its message
                // returned.
                message = ex.Message;

                // Returns failed.
                success = false;
            }

            // Matches the Indent at the start, reached on every path through the try/catch.
            Trace.Unindent();

            // Log the information.
            Trace.WriteLine(string.Format("Return {0}, Output Parameter[Message = \"{1}\"]", success, message));

            // True only when the procedure ran and left @Message empty.
            return success;
        }

        /// <summary>
        /// Lists purchase invoices matching optional start date, end date and status filters as one
        /// purchaseinvoice element per row under a purchaseinvoices root. Unlike the other methods
        /// there is no key check, and success does not depend on finding rows: an empty result
        /// still returns true with an empty root.
        /// </summary>
        [WebMethod(Description = "This method returns a list of all purchase invoices in the system.")]
        public bool ListPurchaseInvoice(string username, string password, DateTime? startDate, DateTime? endDate, int? statusID, out XmlNode purchaseInvoiceList, out string message)
        {
            // Initialise the TraceListenr.
            InitialiseListener();

            // Log the information.
            Trace.WriteLine(string.Format("Input Parameter[Username = {0}, Password = {1}, StartDate = {2}, EndDate = {3}, StatusID = {4}]",
                username, "******", startDate, endDate, statusID));

            // Indent the output.
            Trace.Indent();

            // Becomes true only after the reader loop and connection close finish without
            // throwing.
            bool success = false;

            // Stays null on any exception, since it is assigned only after the finally.
            purchaseInvoiceList = null;

            // Never set on success; only the catch fills it.
            message = "";

            try
            {
                // The only check before the query; the filters are sent to the procedure without
                // validation.
                CheckLogin(username, password);
                // Create a new Xml Document.
                XmlDocument doc = new XmlDocument();
                // Declaration added first so it precedes the root element.
                doc.AppendChild(doc.CreateXmlDeclaration("1.0", "utf-8", null));
                
                // Create the node.
                XmlElement nodeGroup = doc.CreateElement("purchaseinvoices");
                // Root attached up front; it is returned even when no rows match.
                doc.AppendChild(nodeGroup);
                
                // Instantiate a new instance of SQL Connection.
                SqlConnection cn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);

                // Open connection.
                cn.Open();

                try
                {
                    // Create command.
                    SqlCommand cmd = cn.CreateCommand();
                    // A single procedure returns all matching invoices; no item query follows.
                    cmd.CommandText = "WebService_PurchaseInvoice_List";
                    cmd.CommandType = CommandType.StoredProcedure;
                    SqlParameter paramStartDate = new SqlParameter("@StartDate", SqlDbType.DateTime);
                    // The three nullable filters are passed as given; how a missing date or status
                    // narrows the list is up to the procedure.
                    paramStartDate.Value = startDate;
                    SqlParameter paramEndDate = new SqlParameter("@EndDate", SqlDbType.DateTime);
                    paramEndDate.Value = endDate;
                    SqlParameter paramStatusID = new SqlParameter("@StatusID", SqlDbType.Int);
                    paramStatusID.Value = statusID;
                    cmd.Parameters.Add(paramStartDate);
                    cmd.Parameters.Add(paramEndDate);
                    cmd.Parameters.Add(paramStatusID);

                    // Execute the reader.
                    SqlDataReader sr = cmd.ExecuteReader();

                    // iterate all the data in reader.
                    while (sr.Read())
                    {
                        // Create a new group node.
                        XmlElement node = doc.CreateElement("purchaseinvoice");
                        // The invoice element is attached at once, but its children are only
                        // appended after all of them are built, in the block at the end of the
                        // loop.
                        nodeGroup.AppendChild(node);

                        // Create the purchase invoice id node.
                        XmlElement nodePurchaseInvoiceID = doc.CreateElement("purchaseinvoiceid");
                        // Each child below is created and filled first; NULL columns give empty
                        // text.
                        nodePurchaseInvoiceID.InnerText = sr["PurchaseInvoiceID"].ToString();

                        // Create the supplier creditor code node.
                        XmlElement nodeCreditorCode = doc.CreateElement("creditorcode");
                        // The creditorcode element is filled from the VendorID column.
                        nodeCreditorCode.InnerText = sr["VendorID"].ToString();

                        // Create the invoice number node.
                        XmlElement nodeInvoiceNo = doc.CreateElement("invoiceno");
                        nodeInvoiceNo.InnerText = sr["InvoiceNo"].ToString();

                        // Create the invoice date node.
                        XmlElement nodeInvoiceDate = doc.CreateElement("invoicedate");
                        nodeInvoiceDate.InnerText = sr["InvoiceDate"].ToString();

                        // Create the purchase invoice status node.
                        XmlElement nodePurchaseInvoiceStatus = doc.CreateElement("status");
                        nodePurchaseInvoiceStatus.InnerText = sr["PurchaseInvoiceStatusDesc"].ToString();
                        // Status text is the element content, with the status id as an attribute.
                        nodePurchaseInvoiceStatus.SetAttribute("id", sr["PurchaseInvoiceStatusID"].ToString());

                        // Create the amount node.
                        XmlElement nodeAmount = doc.CreateElement("total");
                        // The total element holds the TotalAmount column as the row formats it.
                        nodeAmount.InnerText = sr["TotalAmount"].ToString();

                        // Create the database name.
                        XmlElement nodeDatabase = doc.CreateElement("database");
                        // Each row names a database and an entity, both copied as text.
                        nodeDatabase.InnerText = sr["DatabaseName"].ToString();

                        // Create the entity id.
                        XmlElement nodeEntity = doc.CreateElement("entity");
                        nodeEntity.InnerText = sr["EntityID"].ToString();

                        // These appends fix the element order within each invoice, so reordering
                        // them changes the XML shape callers see, whatever order the elements were
                        // created in above.
                        node.AppendChild(nodePurchaseInvoiceID);
                        node.AppendChild(nodeCreditorCode);
                        node.AppendChild(nodeInvoiceNo);
                        node.AppendChild(nodeInvoiceDate);
                        node.AppendChild(nodePurchaseInvoiceStatus);
                        node.AppendChild(nodeAmount);
                        node.AppendChild(nodeDatabase);
                        node.AppendChild(nodeEntity);
                    }

                    // Close the reader.
                    sr.Close();

                }
                finally
                {
                    // Close the connection before exiting the method.
                    cn.Close();

                    // Destroy the instance.
                    cn.Dispose();
                }

                // Set as out parameter.
                purchaseInvoiceList = doc;

                // Returns success.
                success = true;
            }
            catch (System.Exception ex)
            {
                // Any exception, including one from CheckLogin or Open, ends here;
                // purchaseInvoiceList stays null and false is returned.
                message = ex.Message;

                // Returns failed.
                success = false;
            }

            // Undoes the indent on every path, matching the start of the method.
            Trace.Unindent();

            // Log the information.
            Trace.WriteLine(string.Format("Return {0}, Output Parameter[Message = \"{1}\"]", success, message));

            // True whenever no exception occurred, even for an empty list.
            return success;
        }

        /// <summary>
        /// Returns one purchase invoice, selected by id, creditor code and invoice number, as an
        /// XML document with its header fields and the purchase orders linked to it. Like
        /// GetPurchaseOrder it runs a header query and then an item query on the same connection,
        /// carrying the invoice id from the first to the second. True only when the root gains at
        /// least one child.
        /// </summary>
        [WebMethod(Description = "This method returns the purchase invoice details.")]
        public bool GetPurchaseInvoice(string username, string password, int purchaseInvoiceID, string creditorCode, string invoiceNumber, out XmlNode purchaseInvoice, out string message)
        {
            // Initialise the TraceListenr.
            InitialiseListener();

            // Log the information.
            Trace.WriteLine(string.Format("Input Parameter[Username = {0}, Password = {1}, PurchaseInvoiceID = {2}, CreditorCode = {3}, InvoiceNumber = {4}]",
                username, "******", purchaseInvoiceID, creditorCode, invoiceNumber));

            // Indent the output.
            Trace.Indent();

            // False by default so validation failures and exceptions return false.
            bool hasRows = false;
            
            // Replaced only after both queries and the connection close succeed.
            purchaseInvoice = null;
            
            // Empty on success, otherwise set to the validation, not-found or exception text.
            message = "";

            try
            {
                // Runs before the key check; anything it throws ends in the catch.
                CheckLogin(username, password);
                string msg = "";
                // Only the id and invoice number are checked; the creditor code is not part of the
                // test. For example, id 0 with "" is rejected whatever creditorCode holds, and id
                // 0 with "INV7" passes.
                msg += (purchaseInvoiceID == 0 && invoiceNumber == "") ? "Purchase Invoice ID and Invoice Number can not both be empty" + Environment.NewLine : "";

                if (msg.Length > 0)
                {

                    // Returned with false before any XML or connection is created.
                    message = msg;
                }
                else
                {
                    // Create a new Xml Document.
                    XmlDocument doc = new XmlDocument();
                    // The declaration is added before the root element.
                    doc.AppendChild(doc.CreateXmlDeclaration("1.0", "utf-8", null));

                    // Create the node.
                    XmlElement nodeGroup = doc.CreateElement("purchaseinvoice");
                    // Root attached first so HasChildNodes later shows whether anything was found.
                    doc.AppendChild(nodeGroup);
                    
                    // Instantiate a new instance of SQL Connection.
                    SqlConnection cn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);

                    // Open connection.
                    cn.Open();

                    try
                    {
                        // Create command.
                        SqlCommand cmd = cn.CreateCommand();
                        // All three keys go to one procedure, which decides how they combine.
                        cmd.CommandText = "WebService_PurchaseInvoice_GetDetail";
                        cmd.CommandType = CommandType.StoredProcedure;
                        SqlParameter paramPurchaseInvoiceID = new SqlParameter("@PurchaseInvoiceID", SqlDbType.Int);
                        paramPurchaseInvoiceID.Value = purchaseInvoiceID;
                        // Creditor code is declared varchar(50) and invoice number varchar(20),
                        // the declared lengths of these parameters.
                        SqlParameter paramCreditorCode = new SqlParameter("@CreditorCode", SqlDbType.VarChar, 50);
                        paramCreditorCode.Value = creditorCode;
                        SqlParameter paramInvoiceNo = new SqlParameter("@InvoiceNo", SqlDbType.VarChar, 20);
                        paramInvoiceNo.Value = invoiceNumber;
                        cmd.Parameters.Add(paramPurchaseInvoiceID);
                        cmd.Parameters.Add(paramCreditorCode);
                        cmd.Parameters.Add(paramInvoiceNo);
                        
                        // Execute the reader.
                        SqlDataReader sr = cmd.ExecuteReader();

                        // iterate all the data in reader.
                        while (sr.Read())
                        {
                            // Keep the id of the invoice found, for its items.
                            purchaseInvoiceID = Convert.ToInt32(sr["PurchaseInvoiceID"]);

                            // Create the purchase invoice id node.
                            XmlElement node = doc.CreateElement("purchaseinvoiceid");
                            // As in the order lookup, each header row appends a full set of
                            // elements, and purchaseInvoiceID ends as the id of the last row read.
                            node.InnerText = sr["PurchaseInvoiceID"].ToString();
                            nodeGroup.AppendChild(node);

                            // Create the invoice number node.
                            node = doc.CreateElement("invoiceno");
                            node.InnerText = sr["InvoiceNo"].ToString();
                            nodeGroup.AppendChild(node);

                            // Create the invoice date node.
                            node = doc.CreateElement("invoicedate");
                            node.InnerText = sr["InvoiceDate"].ToString();
                            nodeGroup.AppendChild(node);

                            // Create the amount node.
                            node = doc.CreateElement("amount");
                            // Amount and amount paid are written as the row gives them; nothing is
                            // summed here.
                            node.InnerText = sr["Amount"].ToString();
                            nodeGroup.AppendChild(node);

                            // Create the amount paid node.
                            node = doc.CreateElement("amountpaid");
                            node.InnerText = sr["AmountPaid"].ToString();
                            nodeGroup.AppendChild(node);

                            // Create the approved node.
                            node = doc.CreateElement("approved");
                            // Approved and recommended are copied as text, so NULL gives an empty
                            // element.
                            node.InnerText = sr["Approved"].ToString();
                            nodeGroup.AppendChild(node);

                            // Create the recommended node.
                            node = doc.CreateElement("recommended");
                            node.InnerText = sr["Recommended"].ToString();
                            nodeGroup.AppendChild(node);

                            // Create the supplier id node.
                            node = doc.CreateElement("suppliercompanyid");
                            node.InnerText = sr["SupplierCompanyID"].ToString();
                            nodeGroup.AppendChild(node);

                            // Create the purchase invoice status node.
                            node = doc.CreateElement("purchaseinvoicestatus");
                            node.InnerText = sr["PurchaseInvoiceStatusDesc"].ToString();
                            // Status text as content and its id as an attribute, as in the
                            // purchase order header.
                            node.SetAttribute("id", sr["PurchaseInvoiceStatusID"].ToString());
                            nodeGroup.AppendChild(node);
                        }

                        // Close the reader.
                        sr.Close();

                        //Get the purchase invoice items.
                        cmd = cn.CreateCommand();
                        // Second query on the same connection, after the first reader has been
                        // closed.
                        cmd.CommandText = "WebService_PurchaseInvoice_GetItemByPurchaseInvoiceID";
                        cmd.CommandType = CommandType.StoredProcedure;
                        paramPurchaseInvoiceID = new SqlParameter("@PurchaseInvoiceID", SqlDbType.Int);
                        // Uses the id from the last header row, or the caller's value when the
                        // header query returned nothing.
                        paramPurchaseInvoiceID.Value = purchaseInvoiceID;
                        cmd.Parameters.Add(paramPurchaseInvoiceID);

                        // Execute the reader.
                        sr = cmd.ExecuteReader();

                        // If there was a row returned, we have a successful retrieval.
                        if (sr.HasRows)
                        {
                            // Create the node indicating an item list.
                            XmlElement nodeItems = doc.CreateElement("items");
                            // Added only when item rows exist, so an invoice without linked orders
                            // has no items element.
                            nodeGroup.AppendChild(nodeItems);
                        
                            // iterate all the data in reader.
                            while (sr.Read())
                            {
                                // Create a new item node.
                                XmlElement nodePurchaseInvoiceItem = doc.CreateElement("item");
                                // Each item lists one linked purchase order by id, number and
                                // creation date.
                                nodeItems.AppendChild(nodePurchaseInvoiceItem);

                                // Create the purchase order id node.
                                XmlElement nodePurchaseOrderID = doc.CreateElement("purchaseorderid");
                                // Item rows carry purchase order keys, which the caller can pass
                                // to GetPurchaseOrder.
                                nodePurchaseOrderID.InnerText = sr["PurchaseOrderID"].ToString();
                                nodePurchaseInvoiceItem.AppendChild(nodePurchaseOrderID);

                                // Create the purchase order no node.
                                XmlElement nodePurchaseOrderNo = doc.CreateElement("purchaseorderno");
                                nodePurchaseOrderNo.InnerText = sr["PurchaseOrderNo"].ToString();
                                nodePurchaseInvoiceItem.AppendChild(nodePurchaseOrderNo);

                                // Create the date created node.
                                XmlElement nodeDateCreated = doc.CreateElement("datecreated");
                                nodeDateCreated.InnerText = sr["DateCreated"].ToString();
                                nodePurchaseInvoiceItem.AppendChild(nodeDateCreated);
                            }
                        }

                        // Close the reader.
                        sr.Close();

                    }
                    finally
                    {
                        // Close the connection before exiting the method.
                        cn.Close();

                        // Destroy the instance.
                        cn.Dispose();
                    }

                    // Set as out parameter.
                    purchaseInvoice = doc;

                    // Returns success when the invoice was found.
                    hasRows = nodeGroup.HasChildNodes;
                    // Items alone also make the root non-empty. A document with an empty root is
                    // still returned when nothing was found, together with false and the not-found
                    // text.
                    message = hasRows ? "" : "Purchase invoice not found";
                }
            }
            catch (System.Exception ex)
            {
                // Since purchaseInvoice is set only after the finally, an exception leaves it
                // null.
                message = ex.Message;

                // Returns failed.
                hasRows = false;
            }

            // Reached on every path, restoring the trace indent.
            Trace.Unindent();

            // Log the information.
            Trace.WriteLine(string.Format("Return {0}, Output Parameter[Message = \"{1}\"]", hasRows, message));

            // True only when the document was built and has content.
            return hasRows;
        }

        [WebMethod(Description = "This method update the purchase invoice status.")]
        public bool UpdatePurchaseInvoiceStatus(string username, string password, int purchaseInvoiceID, string invoiceNumber, int statusID, decimal amountPaid, out string message)
        {
            // Initialise the TraceListenr.
            InitialiseListener();

            // Log the information.
            Trace.WriteLine(string.Format("Input Parameter[Username = {0}, Password = {1}, PurchaseInvoiceID = {2}, InvoiceNumber = {3}, StatusID = {4}, AmountPaid = {5}]",
                username, "******", purchaseInvoiceID, invoiceNumber, statusID, amountPaid));

            // Indent the output.
            Trace.Indent();

            // Set the default return value.
            bool success = false;

            // Set the default message.
            message = "";

            // Covers login, validation and the command; any exception becomes the message and a
            // false return.
            try
            {
                // Checked before anything else, as in the other methods.
                CheckLogin(username, password);
                string msg = "";
                // Same rule as GetPurchaseInvoice: id 0 together with an empty number is the only
                // rejected case; statusID and amountPaid are not checked here.
                msg += (purchaseInvoiceID == 0 && invoiceNumber == "") ? "Purchase Invoice ID and Invoice Number can not both be empty" + Environment.NewLine : "";

                if (msg.Length > 0)
                {

                    // No connection is opened on this path.
                    message = msg;
                }
                else
                {
                    // Instantiate a new instance of SQL Connection.
                    SqlConnection cn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);

                    // Open connection.
                    cn.Open();

                    try
                    {
                        // Create command.
                        SqlCommand cmd = cn.CreateCommand();
                        // One procedure applies both the new status and the paid amount.
                        cmd.CommandText = "WebService_PurchaseInvoice_UpdateStatus";
                        cmd.CommandType = CommandType.StoredProcedure;
                        SqlParameter paramPurchaseInvoiceID = new SqlParameter("@PurchaseInvoiceID", SqlDbType.Int);
                        paramPurchaseInvoiceID.Value = purchaseInvoiceID;
                        // The invoice number is sent as varchar(20), matching its size in
                        // GetPurchaseInvoice.
                        SqlParameter paramInvoiceNumber = new SqlParameter("@InvoiceNo", SqlDbType.VarChar, 20);
                        paramInvoiceNumber.Value = invoiceNumber;
                        SqlParameter paramStatusID = new SqlParameter("@StatusID", SqlDbType.Int);
                        paramStatusID.Value = statusID;
                        SqlParameter paramAmountPaid = new SqlParameter("@AmountPaid", SqlDbType.Decimal);
                        // Precision 18 and scale 2 declare the parameter as decimal(18,2), a
                        // money-style value with two decimal places.
                        paramAmountPaid.Precision = 18;
                        paramAmountPaid.Scale = 2;
                        paramAmountPaid.Value = amountPaid;
                        SqlParameter paramMessage = new SqlParameter("@Message", SqlDbType.VarChar, 4000);
                        // Output only; its value is read after ExecuteNonQuery returns.
                        paramMessage.Direction = ParameterDirection.Output;
                        cmd.Parameters.Add(paramPurchaseInvoiceID);
                        cmd.Parameters.Add(paramInvoiceNumber);
                        cmd.Parameters.Add(paramStatusID);
                        cmd.Parameters.Add(paramAmountPaid);
                        cmd.Parameters.Add(paramMessage);

                        // Execute the command.
                        cmd.ExecuteNonQuery();

                        // Empty or NULL output means success, since DBNull's ToString is ""; any
                        // text is treated as a refusal and passed back.
                        if (paramMessage.Value.ToString().Length == 0)
                        {
                            // Fixed confirmation text, not produced by the database.
                            message = "Purchase invoice status updated.";
                            success = true;
                        }
                        else
                        {
                            // The procedure's text goes back to the caller and success stays
                            // false.
                            message = paramMessage.Value.ToString();
                        }
                    }
                    finally
                    {
                        // Close the connection before exiting the method.
                        cn.Close();

                        // Destroy the instance.
                        cn.Dispose();
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Catches exceptions from login, Open and the command alike.
                message = ex.Message;

                // Returns failed.
                success = false;
            }

            // Matches the Indent at the start.
            Trace.Unindent();

            // Log the information.
            Trace.WriteLine(string.Format("Return {0}, Output Parameter[Message = \"{1}\"]", success, message));

            // True only when the procedure ran and left @Message empty.
            return success;
        }

        [WebMethod(Description = "This method update the purchase line item ref code.")]
        public bool UpdatePurchaseLineItemRefCode(string username, string password, int itemID, string itemRefCode, out string message)
        {
            // Initialise the TraceListenr.
            InitialiseListener();

            // Log the information.
            Trace.WriteLine(string.Format("Input Parameter[Username = {0}, Password = {1}, ItemID = {2}, ItemRefCode = {3}]",
                username, "******", itemID, itemRefCode));

            // Indent the output.
            Trace.Indent();

            // Set the default return value.
            bool success = false;

            // Set the default message.
            message = "";

            // Any exception inside becomes the message with a false return.
            try
            {
                // Login is checked before the item id.
                CheckLogin(username, password);
                string msg = "";
                // Only zero is rejected; any other id, negative included, goes to the procedure,
                // and itemRefCode is not checked here.
                msg += (itemID == 0 ) ? "Item ID can not both be empty" + Environment.NewLine : "";

                if (msg.Length > 0)
                {

                    // Returned with false and no database call.
                    message = msg;
                }
                else
                {
                    // Instantiate a new instance of SQL Connection.
                    SqlConnection cn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);

                    // Open connection.
                    cn.Open();

                    try
                    {
                        // Create command.
                        SqlCommand cmd = cn.CreateCommand();
                        // This procedure is keyed on the job additional cost id, the column
                        // GetPurchaseOrder reports as itemid.
                        cmd.CommandText = "WebService_Job_UpdateItemRefCode";
                        cmd.CommandType = CommandType.StoredProcedure;
                        SqlParameter paramJobAdditionalCostID = new SqlParameter("@JobAdditionalCostID", SqlDbType.Int);
                        paramJobAdditionalCostID.Value = itemID;
                        // The ref code travels in the parameter named @InvoiceNo, declared
                        // varchar(50).
                        SqlParameter paramInvoiceNo = new SqlParameter("@InvoiceNo", SqlDbType.VarChar, 50);
                        paramInvoiceNo.Value = itemRefCode;
                        SqlParameter paramMessage = new SqlParameter("@Message", SqlDbType.VarChar, 4000);
                        // The procedure writes its result text into this output parameter.
                        paramMessage.Direction = ParameterDirection.Output;
                        cmd.Parameters.Add(paramJobAdditionalCostID);
                        cmd.Parameters.Add(paramInvoiceNo);
                        cmd.Parameters.Add(paramMessage);

                        // Execute the command.
                        cmd.ExecuteNonQuery();

                        // Empty or NULL output counts as success; any text is a failure reported
                        // to the caller.
                        if (paramMessage.Value.ToString().Length == 0)
                        {
                            // Fixed confirmation text set here.
                            message = "Purchase line updated.";
                            success = true;
                        }
                        else
                        {
                            // The procedure's text is returned and success stays false.
                            message = paramMessage.Value.ToString();
                        }
                    }
                    finally
                    {
                        // Close the connection before exiting the method.
                        cn.Close();

                        // Destroy the instance.
                        cn.Dispose();
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Any exception message is returned with false.
                message = ex.Message;

                // Returns failed.
                success = false;
            }

            // Restores the indent level on every path through the try/catch.
            Trace.Unindent();

            // Log the information.
            Trace.WriteLine(string.Format("Return {0}, Output Parameter[Message = \"{1}\"]", success, message));

            // True only when the procedure ran and left @Message empty.
            return success;
        }
    }
}
