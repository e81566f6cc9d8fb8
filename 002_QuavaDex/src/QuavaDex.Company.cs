/*
 * Exposes four web service operations on company records, and all of them follow the same pattern:
 * log the inputs with the password masked, indent the trace, call CheckLogin, check a few
 * mandatory fields, then run stored procedures over a new SQL connection built from the MSSQL
 * connection string. Each method reports success through its bool return value and puts an
 * explanation in the message out parameter. Any exception raised inside the main try block,
 * including one from CheckLogin, is caught, and its text becomes the message. GetCompany reads
 * four result sets in turn into one XML document. CreateCompany, UpdateCompany and
 * AddCompanyAddress each run one procedure and read back an output parameter.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Configuration;
using System.Web;
using System.Web.Services;
using System.Xml;

namespace QuavaDex
{
  public partial class QuavaDex : System.Web.Services.WebService
  {
    // *********************
    // COMPANY BASIC DETAILS
    // *********************

    [WebMethod(Description="This method returns the company details.")]
    public bool GetCompany
      (string username
      ,string password
      ,int companyID
      ,out XmlNode company
      ,out string message
      )
    {
      // Initialise Listener
      InitialiseListener();

      // Input Parameter
      Trace.WriteLine
        (String.Format
          ("Input Parameter" +
              "[Username = {0}" +
              ", Password = {1}" +
              ", CompanyID = {2}" +
              "]"
          ,username
          ,"********"
          ,companyID
          )
        );

      // Indents the trace so that everything logged during this call nests under the input line.
      // Trace indentation is global to the process, so every exit path below must call
      // Trace.Unindent exactly once to keep later calls' output aligned.
      Trace.Indent();

      // Default to fail
      bool result = false;

      // Clear output values
      company = null;
      // The out parameters are given values before the try, so they hold defined values on every
      // exit: the validation return, the catch path and success.
      message = "";

      try
      {
        // CheckLogin runs inside the try. If it throws, the caller gets false with the exception's
        // text in message, and no connection is opened.
        CheckLogin(username, password);
        // Check for mandatory information
        string checkMessage = null;
        // Although checkMessage starts as null, += still yields a string, because C# concatenation
        // treats null as empty. It becomes "" when companyID is nonzero, so the Length test below
        // never sees null. Only zero is rejected; a negative ID is passed on to the procedures.
        checkMessage += (companyID == 0) ? "Company ID is empty" + Environment.NewLine : "";

        if (checkMessage.Length > 0)
        {
          message = checkMessage;
          // This exit returns from inside the try, before the closing trace at the end of the
          // method, so it unindents here itself to keep the indentation balanced.
          Trace.Unindent();
          return result;
        }

        // The whole response is built in one XmlDocument: first the declaration node, then a
        // single company root element that every later section appends to.
        XmlDocument xmlDoc = new XmlDocument();
        xmlDoc.AppendChild(xmlDoc.CreateXmlDeclaration("1.0","utf-8", null));
        XmlElement xmlCompany = xmlDoc.CreateElement("company");
        xmlDoc.AppendChild(xmlCompany);

        // A new connection is created for each call. If the MSSQL entry is missing from
        // configuration, the indexer returns null and reading ConnectionString throws; the outer
        // catch turns that into message.
        SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);

        // Open is called before the inner try. A failed Open therefore skips the finally and goes
        // straight to the outer catch, so the finally only ever closes a connection that actually
        // opened.
        conn.Open();
        try
        {
          SqlCommand cmdCompany = conn.CreateCommand();
          cmdCompany.CommandText = "WebService_Company_GetDetailByCompanyID";
          cmdCompany.CommandType = CommandType.StoredProcedure;

          SqlParameter companyIDParam = new SqlParameter
            ("CompanyID"
            ,System.Data.SqlDbType.Int
            );
          companyIDParam.Value = companyID;
          cmdCompany.Parameters.Add(companyIDParam);

          // The first reader returns the company's own detail row or rows from the details
          // procedure.
          SqlDataReader drtCompany = cmdCompany.ExecuteReader();

          // Each detail row appends its fields directly under company. With zero rows the root
          // stays empty, yet the method still returns true. With more than one row, the same
          // element names repeat side by side.
          while (drtCompany.Read())
          {          
            XmlElement xmlCompanyID = xmlDoc.CreateElement("companyid");
            // Each column is converted with ToString, so a NULL column (DBNull) becomes an empty
            // element rather than a missing one, and callers always see every child.
            xmlCompanyID.InnerText = drtCompany["CompanyID"].ToString();
            xmlCompany.AppendChild(xmlCompanyID);

            XmlElement xmlName = xmlDoc.CreateElement("name");
            xmlName.InnerText = drtCompany["CompanyName"].ToString();
            xmlCompany.AppendChild(xmlName);

            XmlElement xmlPhone = xmlDoc.CreateElement("phone");
            xmlPhone.InnerText = drtCompany["PhoneNo"].ToString();
            xmlCompany.AppendChild(xmlPhone);

            XmlElement xmlFax = xmlDoc.CreateElement("fax");
            xmlFax.InnerText = drtCompany["FaxNo"].ToString();
            xmlCompany.AppendChild(xmlFax);

            XmlElement xmlEmail = xmlDoc.CreateElement("email");
            xmlEmail.InnerText = drtCompany["EmailAddress"].ToString();
            xmlCompany.AppendChild(xmlEmail);

            XmlElement xmlURL = xmlDoc.CreateElement("url");
            xmlURL.InnerText = drtCompany["WebAddress"].ToString();
            xmlCompany.AppendChild(xmlURL);

            XmlElement xmlABN = xmlDoc.CreateElement("abn");
            xmlABN.InnerText = drtCompany["ABN"].ToString();
            xmlCompany.AppendChild(xmlABN);

            XmlElement xmlACN = xmlDoc.CreateElement("acn");
            xmlACN.InnerText = drtCompany["ACN"].ToString();
            xmlCompany.AppendChild(xmlACN);

            XmlElement xmlCreditorCode = xmlDoc.CreateElement("creditorcode");
            // The element names form the XML contract with callers and do not always match the
            // column names. For example, the VendorID column is published as creditorcode, so
            // renaming either side changes what callers receive.
            xmlCreditorCode.InnerText = drtCompany["VendorID"].ToString();
            xmlCompany.AppendChild(xmlCreditorCode);

            XmlElement xmlBank = xmlDoc.CreateElement("bank");
            xmlBank.InnerText = drtCompany["Bank"].ToString();
            xmlCompany.AppendChild(xmlBank);

            XmlElement xmlAccountName = xmlDoc.CreateElement("accountname");
            xmlAccountName.InnerText = drtCompany["AccountName"].ToString();
            xmlCompany.AppendChild(xmlAccountName);

            XmlElement xmlBSBNumber = xmlDoc.CreateElement("bsbnumber");
            xmlBSBNumber.InnerText = drtCompany["BSBNumber"].ToString();
            xmlCompany.AppendChild(xmlBSBNumber);

            XmlElement xmlAccountNumber = xmlDoc.CreateElement("accountnumber");
            xmlAccountNumber.InnerText = drtCompany["AccountNumber"].ToString();
            xmlCompany.AppendChild(xmlAccountNumber);
          }

          // The reader must be closed before the next command runs on the same connection.
          // SqlConnection allows only one open reader at a time unless multiple active result sets
          // are enabled.
          drtCompany.Close();

          // The address, contact and tenant sections each run their own procedure with a new
          // CompanyID parameter. A SqlParameter that already belongs to one command's collection
          // cannot be added to another.
          SqlCommand cmdAddress = conn.CreateCommand();
          cmdAddress.CommandText = "WebService_Company_GetAddressByCompanyID";
          cmdAddress.CommandType = CommandType.StoredProcedure;

          SqlParameter addressCompanyIDParam = new SqlParameter
            ("CompanyID"
            ,System.Data.SqlDbType.Int
            );
          addressCompanyIDParam.Value = companyID;
          cmdAddress.Parameters.Add(addressCompanyIDParam);

          SqlDataReader drtAddress = cmdAddress.ExecuteReader();

          // HasRows decides whether the wrapper element is added, so addresses appears only when
          // at least one address row exists. With none, the company element simply lacks it.
          if (drtAddress.HasRows)
          {
            XmlElement xmlAddresses = xmlDoc.CreateElement("addresses");
            xmlCompany.AppendChild(xmlAddresses);

            while (drtAddress.Read())
            {
              XmlElement xmlAddress = xmlDoc.CreateElement("address");
              // Each row gets its own address element, and the row's street text goes into a
              // nested child that is also named address. Callers therefore see an address element
              // inside each address element.
              xmlAddresses.AppendChild(xmlAddress);

              XmlElement xmlAddressCompanyAddressID = xmlDoc.CreateElement("companyaddressid");
              xmlAddressCompanyAddressID.InnerText = drtAddress["CompanyAddressID"].ToString();
              xmlAddress.AppendChild(xmlAddressCompanyAddressID);

              XmlElement xmlAddressDescription = xmlDoc.CreateElement("description");
              xmlAddressDescription.InnerText = drtAddress["AddressDesc"].ToString();
              xmlAddress.AppendChild(xmlAddressDescription);

              XmlElement xmlAddressAddress = xmlDoc.CreateElement("address");
              xmlAddressAddress.InnerText = drtAddress["address"].ToString();
              xmlAddress.AppendChild(xmlAddressAddress);

              XmlElement xmlAddressSuburb = xmlDoc.CreateElement("suburb");
              xmlAddressSuburb.InnerText = drtAddress["Suburb"].ToString();
              xmlAddress.AppendChild(xmlAddressSuburb);

              XmlElement xmlAddressState = xmlDoc.CreateElement("state");
              xmlAddressState.InnerText = drtAddress["State"].ToString();
              xmlAddress.AppendChild(xmlAddressState);

              XmlElement xmlAddressPostcode = xmlDoc.CreateElement("postcode");
              xmlAddressPostcode.InnerText = drtAddress["PostCode"].ToString();
              xmlAddress.AppendChild(xmlAddressPostcode);

              XmlElement xmlAddressCountry = xmlDoc.CreateElement("country");
              xmlAddressCountry.InnerText = drtAddress["Country"].ToString();
              xmlAddress.AppendChild(xmlAddressCountry);

              XmlElement xmlAddressPhone = xmlDoc.CreateElement("phone");
              xmlAddressPhone.InnerText = drtAddress["PhoneNo"].ToString();
              xmlAddress.AppendChild(xmlAddressPhone);

              XmlElement xmlAddressFax = xmlDoc.CreateElement("fax");
              xmlAddressFax.InnerText = drtAddress["FaxNo"].ToString();
              xmlAddress.AppendChild(xmlAddressFax);

              XmlElement xmlAddressEmail = xmlDoc.CreateElement("email");
              xmlAddressEmail.InnerText = drtAddress["EmailAddress"].ToString();
              xmlAddress.AppendChild(xmlAddressEmail);
            }
          }

          drtAddress.Close();

          SqlCommand cmdContact = conn.CreateCommand();
          cmdContact.CommandText = "WebService_Company_GetContactByCompanyID";
          cmdContact.CommandType = CommandType.StoredProcedure;

          SqlParameter contactCompanyIDParam = new SqlParameter
            ("CompanyID"
            ,System.Data.SqlDbType.Int
            );
          contactCompanyIDParam.Value = companyID;
          cmdContact.Parameters.Add(contactCompanyIDParam);

          SqlDataReader drtContact = cmdContact.ExecuteReader();

          // Same pattern as the addresses: the contacts wrapper is added only when the contact
          // procedure returns rows, with one contact element per row.
          if (drtContact.HasRows)
          {
            XmlElement xmlContacts = xmlDoc.CreateElement("contacts");
            xmlCompany.AppendChild(xmlContacts);

            while (drtContact.Read())
            {
              XmlElement xmlContact = xmlDoc.CreateElement("contact");
              xmlContacts.AppendChild(xmlContact);

              XmlElement xmlContactCompanyContactID = xmlDoc.CreateElement("companycontactid");
              xmlContactCompanyContactID.InnerText = drtContact["CompanyContactID"].ToString();
              xmlContact.AppendChild(xmlContactCompanyContactID);

              XmlElement xmlContactTitle = xmlDoc.CreateElement("title");
              xmlContactTitle.InnerText = drtContact["Title"].ToString();
              xmlContact.AppendChild(xmlContactTitle);

              XmlElement xmlFirstName = xmlDoc.CreateElement("firstname");
              xmlFirstName.InnerText = drtContact["FirstName"].ToString();
              xmlContact.AppendChild(xmlFirstName);

              XmlElement xmlLastName = xmlDoc.CreateElement("lastname");
              xmlLastName.InnerText = drtContact["LastName"].ToString();
              xmlContact.AppendChild(xmlLastName);

              XmlElement xmlContactPhone = xmlDoc.CreateElement("phone");
              xmlContactPhone.InnerText = drtContact["PhoneNo"].ToString();
              xmlContact.AppendChild(xmlContactPhone);

              XmlElement xmlContactFax = xmlDoc.CreateElement("fax");
              xmlContactFax.InnerText = drtContact["FaxNo"].ToString();
              xmlContact.AppendChild(xmlContactFax);

              XmlElement xmlContactEmail = xmlDoc.CreateElement("email");
              xmlContactEmail.InnerText = drtContact["EmailAddress"].ToString();
              xmlContact.AppendChild(xmlContactEmail);
            }
          }

          drtContact.Close();

          SqlCommand cmdTenant = conn.CreateCommand();
          cmdTenant.CommandText = "WebService_Company_GetTenantByCompanyID";
          cmdTenant.CommandType = CommandType.StoredProcedure;

          SqlParameter tenantCompanyIDParam = new SqlParameter
            ("CompanyID"
            ,System.Data.SqlDbType.Int
            );
          tenantCompanyIDParam.Value = companyID;
          cmdTenant.Parameters.Add(tenantCompanyIDParam);

          // The drtContact variable is reused for the tenant rows. This works only because the
          // contact reader was closed just above, so a single reader is still open on the
          // connection.
          drtContact = cmdTenant.ExecuteReader();

          if (drtContact.HasRows)
          {
            XmlElement xmlTenants = xmlDoc.CreateElement("tenants");
            xmlCompany.AppendChild(xmlTenants);

            while (drtContact.Read())
            {
              XmlElement xmlTenant = xmlDoc.CreateElement("tenant");
              xmlTenants.AppendChild(xmlTenant);

              XmlElement xmlTenantCompanyDebtorID = xmlDoc.CreateElement("companydebtorid");
              // CompanyTenantID is published as companydebtorid and DebtorID as debtorcode.
              // Callers must match these names exactly, including billingadddressid as written
              // below.
              xmlTenantCompanyDebtorID.InnerText = drtContact["CompanyTenantID"].ToString();
              xmlTenant.AppendChild(xmlTenantCompanyDebtorID);

              XmlElement xmlTenantName = xmlDoc.CreateElement("tenantname");
              xmlTenantName.InnerText = drtContact["CompanyTenant"].ToString();
              xmlTenant.AppendChild(xmlTenantName);

              XmlElement xmlTenantDebtorID = xmlDoc.CreateElement("debtorcode");
              xmlTenantDebtorID.InnerText = drtContact["DebtorID"].ToString();
              xmlTenant.AppendChild(xmlTenantDebtorID);

              XmlElement xmlTenantCustomerNumber = xmlDoc.CreateElement("customernumber");
              xmlTenantCustomerNumber.InnerText = drtContact["CustomerNumber"].ToString();
              xmlTenant.AppendChild(xmlTenantCustomerNumber);

              XmlElement xmlTenantCompanyTenantContactID = xmlDoc.CreateElement("tenantcontactid");
              xmlTenantCompanyTenantContactID.InnerText = drtContact["CompanyTenantContactID"].ToString();
              xmlTenant.AppendChild(xmlTenantCompanyTenantContactID);

              XmlElement xmlTenantBillingAddressID = xmlDoc.CreateElement("billingadddressid");
              xmlTenantBillingAddressID.InnerText = drtContact["TenantBillingAddressID"].ToString();
              xmlTenant.AppendChild(xmlTenantBillingAddressID);

              XmlElement xmlTenantSiteID = xmlDoc.CreateElement("siteid");
              xmlTenantSiteID.InnerText = drtContact["SiteID"].ToString();
              xmlTenant.AppendChild(xmlTenantSiteID);
            }
          }

          // Closing the last reader before the finally ends the read sequence; the connection
          // itself is closed in the finally.
          drtContact.Close();
        }
        finally
        {
          // Runs whether the reads succeed or throw, so the connection is closed and disposed even
          // when an exception propagates to the outer catch.
          conn.Close();
          conn.Dispose();
        }

        // company is assigned only after all four sections have been read. On any failure, the
        // caller still gets the null set at the start, never a partly built document.
        company = xmlDoc;

        // Change result to true
        result = true;
      }
      catch(Exception ex)
      {
        // Any exception from login, configuration, SQL or XML work becomes a false result with its
        // text in message. Execution then falls through to the shared Unindent and the output
        // trace below.
        message = ex.Message;
        result = false;
      }

      // Balances the Indent above for both the success path and the catch path; only the
      // validation exit unindents on its own.
      Trace.Unindent();

      // Output
      Trace.WriteLine
        (String.Format
          ("Return {0}, Output Parameter" +
              "[Message = \"{1}\"" +
              "]"
          ,result
          ,message
          )
        );

      // Return
      return result;
    }

    // **************
    // CREATE COMPANY
    // **************

    [WebMethod(Description="This method create a company within the caltaNo system.")]
    public bool CreateCompany
      (string username
      ,string password
      ,string name
      ,string phone
      ,string fax
      ,string email
      ,string url
      ,string abn
      ,string acn
      ,string creditorCode
      ,string bank
      ,string accountName
      ,string bsbNumber
      ,string accountNumber
      ,int statusID
      ,out int companyID
      ,out string message
      )
    {
      // Initialise Listener
      InitialiseListener();

      // Input Parameter
      Trace.WriteLine
        (String.Format
          ("Input Parameter" +
              "[Username = {0}" +
              ", Password = {1}" +
              ", Name = \"{2}\"" +
              ", Phone = \"{3}\"" +
              ", Fax = \"{4}\"" +
              ", Email = \"{5}\"" +
              ", URL = \"{6}\"" +
              ", ABN = \"{7}\"" +
              ", ACN = \"{8}\"" +
              ", CreditorCode = {9}" +
              ", Bank = \"{10}\"" +
              ", AccountName = \"{11}\"" +
              ", BSBNumber = \"{12}\"" +
              ", AccountNumber = \"{13}\"" +
              ", StatusID = {14}" +
              "]"
          ,username
          ,"********"
          ,name
          ,phone
          ,fax
          ,email
          ,url
          ,abn
          ,acn
          ,creditorCode
          ,bank
          ,accountName
          ,bsbNumber
          ,accountNumber
          ,statusID
          )
        );

      Trace.Indent();

      // Default to fail
      bool result = false;

      // Clear output values
      companyID = 0;
      // companyID starts at 0, so every failure path, including the validation return and the
      // catch, reports 0 as the ID.
      message = "";

      try
      {
        CheckLogin(username, password);
        // Check for mandatory information
        string checkMessage = null;
        // Trimming means a whitespace-only name such as "   " is rejected as empty. A null name
        // makes Trim throw NullReferenceException inside the try, which the catch reports as
        // message. No other field is checked before the insert.
        checkMessage += (name.Trim() == "") ? "Name is empty" + Environment.NewLine : "";

        if (checkMessage.Length > 0)
        {
          message = checkMessage;
          Trace.Unindent();
          return result;
        }

                // Same connection handling as GetCompany: one new connection per call, opened
                // before the inner try and closed in its finally.
                SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);

        conn.Open();
        try
        {
          SqlCommand cmdAddCompany = conn.CreateCommand();
          cmdAddCompany.CommandText = "WebService_Company_Create";
          cmdAddCompany.CommandType = CommandType.StoredProcedure;

          // Add company input & output parameters

          SqlParameter nameParam = new SqlParameter
            ("@Name"
            ,System.Data.SqlDbType.VarChar
            ,100
            );
          // Each VarChar parameter gets a fixed size, and string values longer than that size are
          // truncated when sent. For example, a 120-character name reaches the procedure as its
          // first 100 characters.
          nameParam.Value = name;

          SqlParameter phoneParam = new SqlParameter
            ("@Phone"
            ,System.Data.SqlDbType.VarChar
            ,20
            );
          // A null argument leaves Value null. SqlClient sends that as no value rather than SQL
          // NULL, so the procedure falls back to its parameter default or raises an error, which
          // the catch reports.
          phoneParam.Value = phone;

          SqlParameter faxParam = new SqlParameter
            ("@Fax"
            ,System.Data.SqlDbType.VarChar
            ,20
            );
          faxParam.Value = fax;

          SqlParameter emailParam = new SqlParameter
            ("@Email"
            ,System.Data.SqlDbType.VarChar
            ,200
            );
          emailParam.Value = email;

          SqlParameter urlParam = new SqlParameter
            ("@URL"
            ,System.Data.SqlDbType.VarChar
            ,200
            );
          urlParam.Value = url;

          SqlParameter abnParam = new SqlParameter
            ("@ABN"
            ,System.Data.SqlDbType.VarChar
            ,20
            );
          abnParam.Value = abn;

          SqlParameter acnParam = new SqlParameter
            ("@ACN"
            ,System.Data.SqlDbType.VarChar
            ,20
            );
          acnParam.Value = acn;

          SqlParameter creditorCodeParam = new SqlParameter
            ("@CreditorCode"
            ,System.Data.SqlDbType.VarChar
            ,50
            );
          creditorCodeParam.Value = creditorCode;

          SqlParameter bankParam = new SqlParameter
            ("@Bank"
            ,System.Data.SqlDbType.VarChar
            ,50
            );
          bankParam.Value = bank;

          SqlParameter accountNameParam = new SqlParameter
            ("@AccountName"
            ,System.Data.SqlDbType.VarChar
            ,100
            );
          accountNameParam.Value = accountName;

          SqlParameter bsbNumberParam = new SqlParameter
            ("@BSBNumber"
            ,System.Data.SqlDbType.VarChar
            ,15
            );
          bsbNumberParam.Value = bsbNumber;

          SqlParameter accountNumberParam = new SqlParameter
            ("@AccountNumber"
            ,System.Data.SqlDbType.VarChar
            ,15
            );
          accountNumberParam.Value = accountNumber;

          SqlParameter statusIDParam = new SqlParameter
            ("@StatusID"
            ,System.Data.SqlDbType.Int
            );
          // statusID is passed through unchecked; any int, including 0, reaches the procedure.
          statusIDParam.Value = statusID;

          SqlParameter companyIDAddParam = new SqlParameter
            ("@CompanyID"
            ,System.Data.SqlDbType.Int
            );
          // @CompanyID carries no input value. It is read back after execution as the ID of the
          // newly created company.
          companyIDAddParam.Direction = System.Data.ParameterDirection.Output;

          // Because the command is a stored procedure, SqlClient binds parameters to it by name,
          // so the order they are added in does not have to match the procedure's declaration
          // order.
          cmdAddCompany.Parameters.Add(nameParam);
          cmdAddCompany.Parameters.Add(phoneParam);
          cmdAddCompany.Parameters.Add(faxParam);
          cmdAddCompany.Parameters.Add(emailParam);
          cmdAddCompany.Parameters.Add(urlParam);
          cmdAddCompany.Parameters.Add(abnParam);
          cmdAddCompany.Parameters.Add(acnParam);
          cmdAddCompany.Parameters.Add(creditorCodeParam);
          cmdAddCompany.Parameters.Add(bankParam);
          cmdAddCompany.Parameters.Add(accountNameParam);
          cmdAddCompany.Parameters.Add(bsbNumberParam);
          cmdAddCompany.Parameters.Add(accountNumberParam);
          cmdAddCompany.Parameters.Add(statusIDParam);
          cmdAddCompany.Parameters.Add(companyIDAddParam);

          // Execute the query
          cmdAddCompany.ExecuteNonQuery();

          // The output value is available as soon as ExecuteNonQuery returns. If the procedure
          // leaves @CompanyID unset, Value is DBNull and Convert.ToInt32 throws
          // InvalidCastException. The assignment then never happens, companyID stays 0, and the
          // catch returns false with that exception's text.
          companyID = Convert.ToInt32(companyIDAddParam.Value);
          // The success text is fixed here. Unlike UpdateCompany and AddCompanyAddress, this
          // method does not read a message back from the procedure.
          message = "Company created.";

          // Change result to true
          result = true;
        }
        finally
        {
          // Closes and disposes the connection whether the insert succeeds or throws, before any
          // exception reaches the outer catch.
          conn.Close();
          conn.Dispose();
        }
      }
      catch(Exception ex)
      {
        message = ex.Message;
        result = false;
      }

      Trace.Unindent();

      // Output
      Trace.WriteLine
        (String.Format
          ("Return {0}, Output Parameter" +
              "[Message = \"{1}\"" +
              "]"
          ,result
          ,message
          )
        );

      // Return
      return result;
    }

    // **************
    // UPDATE COMPANY
    // **************

    [WebMethod(Description="This method update company details.")]
    public bool UpdateCompany
      (string username
      ,string password
      ,int companyID
      ,string name
      ,string phone
      ,string fax
      ,string email
      ,string url
      ,string abn
      ,string acn
      ,string creditorCode
      ,string bank
      ,string accountName
      ,string bsbNumber
      ,string accountNumber
      ,int statusID
      ,out string message
      )
    {
      // Initialise Listener
      InitialiseListener();

      // Input Parameter
      Trace.WriteLine
        (String.Format
          ("Input Parameter" +
              "[Username = {0}" +
              ", Password = {1}" +
              ", CompanyID = {2}" +
              ", Name = \"{3}\"" +
              ", Phone = \"{4}\"" +
              ", Fax = \"{5}\"" +
              ", Email = \"{6}\"" +
              ", URL = \"{7}\"" +
              ", ABN = \"{8}\"" +
              ", ACN = \"{9}\"" +
              ", CreditorCode = {10}" +
              ", Bank = \"{11}\"" +
              ", AccountName = \"{12}\"" +
              ", BSBNumber = \"{13}\"" +
              ", AccountNumber = \"{14}\"" +
              ", StatusID = {15}" +
              "]"
          ,username
          ,"********"
          ,companyID
          ,name
          ,phone
          ,fax
          ,email
          ,url
          ,abn
          ,acn
          ,creditorCode
          ,bank
          ,accountName
          ,bsbNumber
          ,accountNumber
          ,statusID
          )
        );

      // Same indentation contract as the other methods: the validation return, the catch
      // fall-through and success each unindent exactly once.
      Trace.Indent();

      // Default to fail
      bool result = false;

      // Clear output values
      message = "";

      try
      {
        CheckLogin(username, password);
        // Check for mandatory information
        string checkMessage = null;
        // Only a zero companyID is rejected here. Unlike CreateCompany, name is not checked, so an
        // empty or null name is sent to the procedure as it stands.
        checkMessage += (companyID == 0) ? "Company id is empty" + Environment.NewLine : "";

        if (checkMessage.Length > 0)
        {
          message = checkMessage;
          Trace.Unindent();
          return result;
        }

        // A new connection per call, opened before the inner try so the finally only runs for a
        // connection that opened.
        SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);

        conn.Open();
        try
        {
          SqlCommand cmdUpdateCompany = conn.CreateCommand();

          cmdUpdateCompany.CommandText = "WebService_Company_Update";
          cmdUpdateCompany.CommandType = CommandType.StoredProcedure;

          SqlParameter companyIDParam = new SqlParameter
            ("@CompanyID"
            ,System.Data.SqlDbType.Int
            );
          // The ID names the row to update; whether it exists is left to the procedure, which can
          // report a missing row through @Message.
          companyIDParam.Value = companyID;

          SqlParameter nameParam = new SqlParameter
            ("@Name"
            ,System.Data.SqlDbType.VarChar
            ,100
            );
          nameParam.Value = name;

          SqlParameter phoneParam = new SqlParameter
            ("@Phone"
            ,System.Data.SqlDbType.VarChar
            ,20
            );
          phoneParam.Value = phone;

          SqlParameter faxParam = new SqlParameter
            ("@Fax"
            ,System.Data.SqlDbType.VarChar
            ,20
            );
          faxParam.Value = fax;

          SqlParameter emailParam = new SqlParameter
            ("@Email"
            ,System.Data.SqlDbType.VarChar
            ,200
            );
          emailParam.Value = email;

          SqlParameter urlParam = new SqlParameter
            ("@URL"
            ,System.Data.SqlDbType.VarChar
            ,200
            );
          urlParam.Value = url;

          SqlParameter abnParam = new SqlParameter
            ("@ABN"
            ,System.Data.SqlDbType.VarChar
            ,20
            );
          abnParam.Value = abn;

          SqlParameter acnParam = new SqlParameter
            ("@ACN"
            ,System.Data.SqlDbType.VarChar
            ,20
            );
          acnParam.Value = acn;

          SqlParameter creditorCodeParam = new SqlParameter
            ("@CreditorCode"
            ,System.Data.SqlDbType.VarChar
            ,50
            );
          creditorCodeParam.Value = creditorCode;

          SqlParameter bankParam = new SqlParameter
            ("@Bank"
            ,System.Data.SqlDbType.VarChar
            ,50
            );
          bankParam.Value = bank;

          SqlParameter accountNameParam = new SqlParameter
            ("@AccountName"
            ,System.Data.SqlDbType.VarChar
            ,100
            );
          accountNameParam.Value = accountName;

          SqlParameter bsbNumberParam = new SqlParameter
            ("@BSBNumber"
            ,System.Data.SqlDbType.VarChar
            ,15
            );
          bsbNumberParam.Value = bsbNumber;

          SqlParameter accountNumberParam = new SqlParameter
            ("@AccountNumber"
            ,System.Data.SqlDbType.VarChar
            ,15
            );
          accountNumberParam.Value = accountNumber;

          SqlParameter statusIDParam = new SqlParameter
            ("@StatusID"
            ,System.Data.SqlDbType.Int
            );
          // The same field sizes as CreateCompany apply, so over-long strings are truncated to the
          // same lengths on update.
          statusIDParam.Value = statusID;

          SqlParameter messageOutParam = new SqlParameter
            ("@Message"
            ,System.Data.SqlDbType.VarChar
            ,4000
            );
          // @Message needs an explicit Size, because SqlClient rejects variable-length output
          // parameters with a size of 0. The 4000 bounds the text the procedure can return.
          messageOutParam.Direction = System.Data.ParameterDirection.Output;

          cmdUpdateCompany.Parameters.Add(companyIDParam);
          cmdUpdateCompany.Parameters.Add(nameParam);
          cmdUpdateCompany.Parameters.Add(phoneParam);
          cmdUpdateCompany.Parameters.Add(faxParam);
          cmdUpdateCompany.Parameters.Add(emailParam);
          cmdUpdateCompany.Parameters.Add(urlParam);
          cmdUpdateCompany.Parameters.Add(abnParam);
          cmdUpdateCompany.Parameters.Add(acnParam);
          cmdUpdateCompany.Parameters.Add(creditorCodeParam);
          cmdUpdateCompany.Parameters.Add(bankParam);
          cmdUpdateCompany.Parameters.Add(accountNameParam);
          cmdUpdateCompany.Parameters.Add(bsbNumberParam);
          cmdUpdateCompany.Parameters.Add(accountNumberParam);
          cmdUpdateCompany.Parameters.Add(statusIDParam);
          // The output parameter is added like the inputs; its value is read after ExecuteNonQuery
          // returns.
          cmdUpdateCompany.Parameters.Add(messageOutParam);

          // Execute the query
          cmdUpdateCompany.ExecuteNonQuery();

          // Output
          if (messageOutParam.Value.ToString().Length == 0)
          {
            // Reached when the procedure returned no message. An unset output comes back as
            // DBNull, whose ToString is empty, so that also counts as success. Any non-empty text
            // is taken as the procedure's failure reason and returned with false, without an
            // exception being raised.
            message = "Company updated.";

            // Change result to true
            result = true;
          }
          else
            message = messageOutParam.Value.ToString();
        }
        finally
        {
          // Closes and disposes the connection on both the success and exception paths.
          conn.Close();
          conn.Dispose();
        }
      }
      catch(Exception ex)
      {
        // SQL errors raised by the procedure surface here as exceptions, unlike a soft failure
        // reported through @Message, which returns normally with false.
        message = ex.Message;
        result = false;
      }

      Trace.Unindent();

      // Output
      Trace.WriteLine
        (String.Format
          ("Return {0}, Output Parameter" +
              "[Message = \"{1}\"" +
              "]"
          ,result
          ,message
          )
        );

      // Return
      return result;
    }

    // *********************
    // ADD COMPANY ADDRESS
    // *********************

    [WebMethod(Description="This method create a new address for a company.")]
    public bool AddCompanyAddress
      (string username
      ,string password
      ,int companyID
      ,string description
      ,string address
      ,string suburb
      ,string state
      ,string postcode
      ,string country
      ,string phone
      ,string fax
      ,string email
      ,out string message
      )
    {
      // Initialise Listener
      InitialiseListener();

      // Input Parameter
      Trace.WriteLine
        (String.Format
          ("Input Parameter" +
              "[Username = {0}" +
              ", Password = {1}" +
              ", CompanyID = {2}" +
              ", Description = \"{3}\"" +
              ", Address = \"{4}\"" +
              ", Suburb = \"{5}\"" +
              ", State = \"{6}\"" +
              ", Postcode = {7}" +
              ", Country = {8}" +
              ", Phone = \"{9}\"" +
              ", Fax = \"{10}\"" +
              ", Email = \"{11}\"" +
              "]"
          ,username
          ,"********"
          ,companyID
          ,description
          ,address
          ,suburb
          ,state
          ,postcode
          ,country
          ,phone
          ,fax
          ,email
          )
        );

      // Starts the nested trace section that the single Unindent at the end, or the one on the
      // validation exit, closes again.
      Trace.Indent();

      // Default to fail
      bool result = false;

      // Clear output values
      message = "";

      try
      {
        CheckLogin(username, password);
        // Check for mandatory information
        string checkMessage = null;
        // Both checks run before anything returns, so their messages accumulate. For example,
        // companyID 0 with description "" yields two lines: "Company id is empty" and "Address
        // description is empty".
        checkMessage += (companyID == 0) ? "Company id is empty" + Environment.NewLine : "";
        // Comparing against "" rejects only the exact empty string. A null or whitespace-only
        // description passes this check and goes to the procedure.
        checkMessage += (description == "") ? "Address description is empty" + Environment.NewLine : "";

        if (checkMessage.Length > 0)
        {
          message = checkMessage;
          Trace.Unindent();
          return result;
        }

        // A new connection per call, following the same open-before-try and close-in-finally
        // pattern as the methods above.
        SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);

        conn.Open();
        try
        {
          SqlCommand cmdAddCompanyAddress = conn.CreateCommand();

          cmdAddCompanyAddress.CommandText = "WebService_Company_AddAddress";
          cmdAddCompanyAddress.CommandType = CommandType.StoredProcedure;

          SqlParameter companyIDParam = new SqlParameter
            ("@CompanyID"
            ,System.Data.SqlDbType.Int
            );
          // The address is linked to this company ID; the procedure decides what happens if no
          // such company exists and can report that through @Message.
          companyIDParam.Value = companyID;

          SqlParameter descriptionParam = new SqlParameter
            ("@Description"
            ,System.Data.SqlDbType.VarChar
            ,50
            );
          descriptionParam.Value = description;

          SqlParameter addressParam = new SqlParameter
            ("@Address"
            ,System.Data.SqlDbType.VarChar
            ,500
            );
          // The address text has the largest limit here, 500 characters; longer input is truncated
          // to that length when sent.
          addressParam.Value = address;

          SqlParameter suburbParam = new SqlParameter
            ("@Suburb"
            ,System.Data.SqlDbType.VarChar
            ,100
            );
          suburbParam.Value = suburb;

          SqlParameter stateParam = new SqlParameter
            ("@State"
            ,System.Data.SqlDbType.VarChar
            ,30
            );
          stateParam.Value = state;

          SqlParameter postcodeParam = new SqlParameter
            ("@Postcode"
            ,System.Data.SqlDbType.VarChar
            ,10
            );
          // The postcode is sent as VarChar of up to 10 characters, so leading zeros and
          // non-numeric formats are kept as given.
          postcodeParam.Value = postcode;

          SqlParameter countryParam = new SqlParameter
            ("@Country"
            ,System.Data.SqlDbType.VarChar
            ,30
            );
          countryParam.Value = country;

          SqlParameter phoneParam = new SqlParameter
            ("@Phone"
            ,System.Data.SqlDbType.VarChar
            ,20
            );
          phoneParam.Value = phone;

          SqlParameter faxParam = new SqlParameter
            ("@Fax"
            ,System.Data.SqlDbType.VarChar
            ,20
            );
          faxParam.Value = fax;

          SqlParameter emailParam = new SqlParameter
            ("@Email"
            ,System.Data.SqlDbType.VarChar
            ,200
            );
          emailParam.Value = email;

          SqlParameter messageOutParam = new SqlParameter
            ("@Message"
            ,System.Data.SqlDbType.VarChar
            ,4000
            );
          // Output-only, with an explicit 4000 size so SqlClient accepts it. The procedure fills
          // it with a reason when it declines the insert.
          messageOutParam.Direction = System.Data.ParameterDirection.Output;

          cmdAddCompanyAddress.Parameters.Add(companyIDParam);
          cmdAddCompanyAddress.Parameters.Add(descriptionParam);
          cmdAddCompanyAddress.Parameters.Add(addressParam);
          cmdAddCompanyAddress.Parameters.Add(suburbParam);
          cmdAddCompanyAddress.Parameters.Add(stateParam);
          cmdAddCompanyAddress.Parameters.Add(postcodeParam);
          cmdAddCompanyAddress.Parameters.Add(countryParam);
          cmdAddCompanyAddress.Parameters.Add(phoneParam);
          cmdAddCompanyAddress.Parameters.Add(faxParam);
          cmdAddCompanyAddress.Parameters.Add(emailParam);
          // Parameters are matched to the procedure by name, so adding them in a different order
          // would not change how they are bound.
          cmdAddCompanyAddress.Parameters.Add(messageOutParam);

          // Execute the query
          cmdAddCompanyAddress.ExecuteNonQuery();

          // Output
          if (messageOutParam.Value.ToString().Length == 0)
          {
            // An empty @Message, including DBNull, which converts to "", means the insert
            // succeeded. Any text is passed back as message, and result stays false.
            message = "Company address created.";

            // Change result to true
            result = true;
          }
          else
            message = messageOutParam.Value.ToString();
        }
        finally
        {
          // Closes and disposes the connection whether the procedure call succeeded or threw.
          conn.Close();
          conn.Dispose();
        }
      }
      catch(Exception ex)
      {
        // Exceptions from login, configuration or SQL end up here with result false. The output
        // parameters are not read on this path, so message holds only the exception text.
        message = ex.Message;
        result = false;
      }

      // Balances the Indent for the success and catch paths before the output line is written at
      // the outer level.
      Trace.Unindent();

      // Output
      Trace.WriteLine
        (String.Format
          ("Return {0}, Output Parameter" +
              "[Message = \"{1}\"" +
              "]"
          ,result
          ,message
          )
        );

      // Return
      return result;
    }
  }
}
