/*
 * Exposes web methods that update company addresses, add and update company contacts and debtors,
 * create purchase invoices with their linked jobs, attach a document to an invoice and list all
 * sites. Each method follows the same path: it starts the trace listener, logs its inputs with the
 * password masked, calls CheckLogin, checks its required ids, then opens a SqlConnection from the
 * "MSSQL" connection string and runs one stored procedure with typed parameters. For most
 * procedures an empty @Message output means success and any other text is passed back as the
 * failure message. Any exception is caught and turned into a false return plus the exception text
 * in the out message, so nothing is thrown to the SOAP caller. Trace.Indent and Trace.Unindent
 * bracket the work so the result line is logged at the same level as the input line.
 */
using System;
using System.Configuration;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Diagnostics;
using System.Data;
using System.Data.SqlClient;
using System.Xml;
using System.Xml.XPath;


namespace QuavaDex
{
	public partial class QuavaDex : System.Web.Services.WebService
	{

		[WebMethod(Description="This method update a company address details.")]
		public bool UpdateCompanyAddress(
			string username,
			string password,
			int companyAddressID,
			string description,
			string address,
			string suburb,
			string state,
			string postcode,
			string country,
			string phone,
			string fax,
			string email,
			out string message
			)
		{
			InitialiseListener();

			// The password is always written as eight asterisks, while every other argument,
			// including the username, goes into the trace as given.
			Trace.WriteLine(string.Format("Input Parameter[Username = {0}, Password = {1}, CompanyAddressID = {2}, Description = \"{3}\", Address = \"{4}\", Suburb = \"{5}\", State = \"{6}\", Postcode = {7}, Country = {8}, Phone = \"{9}\", Fax = \"{10}\", Email = \"{11}\"]",
				username,
				"********",
				companyAddressID,
				description,
				address,
				suburb,
				state,
				postcode,
				country,
				phone,
				fax,
				email));

			Trace.Indent();

			// Both outputs get defaults before the try, because an out parameter must be assigned
			// on every path; a path that never overwrites message returns "".
			bool ret = false;
			message = "";

			try
			{
				// CheckLogin runs before validation, so any exception it raises skips the database
				// work and its text becomes message through the outer catch.
				CheckLogin(username, password);
				string strMessage = "";	

				// Validation messages build up, each ending in a newline, so every problem is
				// reported at once: an id of 0 and a description of "" give two lines. A null
				// description is not equal to "", so this check lets it through.
				strMessage += ((companyAddressID == 0) ? "Company address id is empty" + Environment.NewLine	 : "");
				strMessage += ((description == "") ? "Address description is empty" + Environment.NewLine : "");

				// Any validation text means the database is never touched, and ret stays false.
				if (strMessage.Length > 0)
				{
					message = strMessage;
				}
				else
				{

					// ConnectionStrings returns null for an unknown name, so a missing "MSSQL"
					// entry throws here and is reported through the outer catch.
					SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
					// Open comes before the inner try, so a failed open goes straight to the outer
					// catch without reaching the Close in finally.
					conn.Open();
					try
					{

						SqlCommand cmd = conn.CreateCommand();	
						cmd.CommandText = "WebService_Company_UpdateAddress";
						cmd.CommandType = CommandType.StoredProcedure;	
																	
						SqlParameter _CompanyAddressID = new SqlParameter("@CompanyAddressID", SqlDbType.Int);
						_CompanyAddressID.Value = companyAddressID;   

						SqlParameter _Description = new SqlParameter("@Description", SqlDbType.VarChar, 50);
						_Description.Value = description;

						SqlParameter _Address = new SqlParameter("@Address", SqlDbType.VarChar, 500);
						_Address.Value = address;

						SqlParameter _Suburb = new SqlParameter("@Suburb", SqlDbType.VarChar, 100);
						_Suburb.Value = suburb;

						SqlParameter _State = new SqlParameter("@State", SqlDbType.VarChar, 30);
						_State.Value = state;

						SqlParameter _Postcode = new SqlParameter("@Postcode", SqlDbType.VarChar, 10);
						_Postcode.Value = postcode;

						SqlParameter _Country = new SqlParameter("@Country", SqlDbType.VarChar, 30);
						_Country.Value = country;

						SqlParameter _Phone = new SqlParameter("@Phone", SqlDbType.VarChar, 20);
						_Phone.Value = phone;

						SqlParameter _Fax = new SqlParameter("@Fax", SqlDbType.VarChar, 20);
						_Fax.Value = fax;

						SqlParameter _Email = new SqlParameter("@Email", SqlDbType.VarChar, 200);
						_Email.Value = email;

						// The procedure reports a business failure by writing text into this
						// output, up to 4000 characters.
						SqlParameter _Message = new SqlParameter("@Message", SqlDbType.VarChar, 4000);
						_Message.Direction = ParameterDirection.Output;	

						cmd.Parameters.Add(_CompanyAddressID);
						cmd.Parameters.Add(_Description);
						cmd.Parameters.Add(_Address);
						cmd.Parameters.Add(_Suburb);
						cmd.Parameters.Add(_State);
						cmd.Parameters.Add(_Postcode);
						cmd.Parameters.Add(_Country);
						cmd.Parameters.Add(_Phone);
						cmd.Parameters.Add(_Fax);
						cmd.Parameters.Add(_Email);
						cmd.Parameters.Add(_Message);

						cmd.ExecuteNonQuery();


						// DBNull.ToString() returns "", so a NULL @Message counts as success in
						// the same way as an empty one.
						if (_Message.Value.ToString().Length == 0)	
						{
							message = "Company address updated.";
							ret = true;
						}
						else
							message = _Message.Value.ToString();
					}
					finally
					{
						// This runs whether or not ExecuteNonQuery threw, so the connection is
						// released before any exception reaches the outer catch.
						conn.Close();
						conn.Dispose();
					}
				}
			}
			catch (Exception ex)
			{
				// Any failure, whether from login, configuration, connection or procedure, is
				// returned as text here instead of propagating.
				message = ex.Message;
				ret = false;
			}

			// Unindent pairs with the Indent above, so the return line lines up with the input
			// line in the trace.
			Trace.Unindent();
			Trace.WriteLine(string.Format("Return {0}, Output Parameter[Message = \"{1}\"]",
				ret,
				message));

			return ret;
		}


		/// <summary>
		/// Only companyID is checked; title, names, phone numbers and email may all be empty and
		/// are handed to the procedure as they are. On success the message is "Company contact
		/// created."
		/// </summary>
		[WebMethod(Description="This method create a new contact for a company.")]
		public bool AddCompanyContact(
			string username,
			string password,
			int companyID,
			string title,
			string firstname,
			string lastname,
			string phone,
			string mobile,
			string fax,
			string email,
			out string message
			)
		{
			InitialiseListener();

			Trace.WriteLine(string.Format("Input Parameter[Username = {0}, Password = {1}, CompanyID = {2}, Title = \"{3}\", Firstname = \"{4}\", Lastname = \"{5}\", Phone = \"{6}\", Mobile = \"{7}\", Fax = \"{8}\", Email = \"{9}\", ]",
				username,
				"********",
				companyID,
				title,
				firstname,
				lastname,
				phone,
				mobile,
				fax,
				email));

			Trace.Indent();

			bool ret = false;
			message = "";

			try
			{
				CheckLogin(username, password);
				string strMessage = "";	

				strMessage += ((companyID == 0) ? "Company id is empty" + Environment.NewLine	 : "");

				if (strMessage.Length > 0)
				{
					message = strMessage;
				}
				else
				{

					SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
					conn.Open();
					try
					{

						SqlCommand cmd = conn.CreateCommand();	
						cmd.CommandText = "WebService_Company_AddContact";
						cmd.CommandType = CommandType.StoredProcedure;	
																	
						SqlParameter _CompanyID = new SqlParameter("@CompanyID", SqlDbType.Int);
						_CompanyID.Value = companyID;    

						SqlParameter _Title = new SqlParameter("@Title", SqlDbType.VarChar, 10);
						_Title.Value = title;

						SqlParameter _Firstname = new SqlParameter("@Firstname", SqlDbType.VarChar, 50);
						_Firstname.Value = firstname;

						SqlParameter _Lastname = new SqlParameter("@Lastname", SqlDbType.VarChar, 50);
						_Lastname.Value = lastname;

						SqlParameter _Phone = new SqlParameter("@Phone", SqlDbType.VarChar, 20);
						_Phone.Value = phone;

						SqlParameter _Fax = new SqlParameter("@Fax", SqlDbType.VarChar, 20);
						_Fax.Value = fax;

						SqlParameter _Mobile = new SqlParameter("@Mobile", SqlDbType.VarChar, 20);
						_Mobile.Value = mobile;

						SqlParameter _Email = new SqlParameter("@Email", SqlDbType.VarChar, 200);
						_Email.Value = email;

						SqlParameter _Message = new SqlParameter("@Message", SqlDbType.VarChar, 4000);
						_Message.Direction = ParameterDirection.Output;	

						// The parameters are added in a different order from the one they were
						// built in, with Fax before Mobile. With CommandType.StoredProcedure,
						// SqlClient sends parameters by name, so the order of Add calls does not
						// matter.
						cmd.Parameters.Add(_CompanyID);
						cmd.Parameters.Add(_Title);
						cmd.Parameters.Add(_Firstname);
						cmd.Parameters.Add(_Lastname);
						cmd.Parameters.Add(_Phone);
						cmd.Parameters.Add(_Fax);
						cmd.Parameters.Add(_Mobile);
						cmd.Parameters.Add(_Email);
						cmd.Parameters.Add(_Message);

						cmd.ExecuteNonQuery();


						if (_Message.Value.ToString().Length == 0)	
						{
							message = "Company contact created.";
							ret = true;
						}
						else
							message = _Message.Value.ToString();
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
				ret = false;
			}

			Trace.Unindent();
			Trace.WriteLine(string.Format("Return {0}, Output Parameter[Message = \"{1}\"]",
				ret,
				message));

			return ret;
		}


		/// <summary>
		/// Follows the same steps as AddCompanyContact, but is keyed by companyContactID and calls
		/// the update procedure, so a zero contact id is the only input rejected before the
		/// database.
		/// </summary>
		[WebMethod(Description="This method update a company contact details.")]
		public bool UpdateCompanyContact(
			string username,
			string password,
			int companyContactID,
			string title,
			string firstname,
			string lastname,
			string phone,
			string mobile,
			string fax,
			string email,
			out string message
			)
		{
			InitialiseListener();

			Trace.WriteLine(string.Format("Input Parameter[Username = {0}, Password = {1}, CompanyContactID = {2}, Title = \"{3}\", Firstname = \"{4}\", Lastname = \"{5}\", Phone = \"{6}\", Mobile = \"{7}\", Fax = \"{8}\", Email = \"{9}\", ]",
				username,
				"********",
				companyContactID,
				title,
				firstname,
				lastname,
				phone,
				mobile,
				fax,
				email));

			Trace.Indent();

			bool ret = false;
			message = "";

			try
			{
				CheckLogin(username, password);
				string strMessage = "";	

				// Only the contact id is required here; empty name or contact fields are passed
				// on, and the procedure decides what to do with them.
				strMessage += ((companyContactID == 0) ? "Company contact id is empty" + Environment.NewLine	 : "");

				if (strMessage.Length > 0)
				{
					message = strMessage;
				}
				else
				{

					SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
					conn.Open();
					try
					{

						SqlCommand cmd = conn.CreateCommand();	
						cmd.CommandText = "WebService_Company_UpdateContact";
						cmd.CommandType = CommandType.StoredProcedure;	
																	
						SqlParameter _CompanyContactID = new SqlParameter("@CompanyContactID", SqlDbType.Int);
						_CompanyContactID.Value = companyContactID;    

						SqlParameter _Title = new SqlParameter("@Title", SqlDbType.VarChar, 10);
						_Title.Value = title;

						SqlParameter _Firstname = new SqlParameter("@Firstname", SqlDbType.VarChar, 50);
						_Firstname.Value = firstname;

						SqlParameter _Lastname = new SqlParameter("@Lastname", SqlDbType.VarChar, 50);
						_Lastname.Value = lastname;

						SqlParameter _Phone = new SqlParameter("@Phone", SqlDbType.VarChar, 20);
						_Phone.Value = phone;

						SqlParameter _Fax = new SqlParameter("@Fax", SqlDbType.VarChar, 20);
						_Fax.Value = fax;

						SqlParameter _Mobile = new SqlParameter("@Mobile", SqlDbType.VarChar, 20);
						_Mobile.Value = mobile;

						SqlParameter _Email = new SqlParameter("@Email", SqlDbType.VarChar, 200);
						_Email.Value = email;

						SqlParameter _Message = new SqlParameter("@Message", SqlDbType.VarChar, 4000);
						_Message.Direction = ParameterDirection.Output;	

						cmd.Parameters.Add(_CompanyContactID);
						cmd.Parameters.Add(_Title);
						cmd.Parameters.Add(_Firstname);
						cmd.Parameters.Add(_Lastname);
						cmd.Parameters.Add(_Phone);
						cmd.Parameters.Add(_Fax);
						cmd.Parameters.Add(_Mobile);
						cmd.Parameters.Add(_Email);
						cmd.Parameters.Add(_Message);

						cmd.ExecuteNonQuery();


						if (_Message.Value.ToString().Length == 0)	
						{
							message = "Company contact updated.";
							ret = true;
						}
						else
							message = _Message.Value.ToString();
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
				ret = false;
			}

			Trace.Unindent();
			Trace.WriteLine(string.Format("Return {0}, Output Parameter[Message = \"{1}\"]",
				ret,
				message));

			return ret;
		}



		/// <summary>
		/// Only companyID is checked. debtorContactID, billingAddressID and siteID go to the
		/// procedure as they are, including 0, so any rule about missing links is left to the
		/// procedure.
		/// </summary>
		[WebMethod(Description="This method create a new debtor for a company.")]
		public bool AddCompanyDebtor(
			string username,
			string password,
			int companyID,
			string debtorName,
			string debtorCode,
			string customerNumber,	
			int debtorContactID,
			int billingAddressID,
			int siteID,
			out string message
			)
		{
			InitialiseListener();

			Trace.WriteLine(string.Format("Input Parameter[Username = {0}, Password = {1}, CompanyID = {2}, DebtorName = \"{3}\", DebtorCode = {4}, CustomerNumber = {5}, DebtorContactID = {6}, BillingAddressID = {7}, SiteID = {8}]",
				username,
				"********",
				companyID,
				debtorName,
				debtorCode,
				customerNumber,
				debtorContactID,
				billingAddressID,
				siteID
				));

			Trace.Indent();

			bool ret = false;
			message = "";

			try
			{
				CheckLogin(username, password);
				string strMessage = "";	

				strMessage += ((companyID == 0) ? "Company id is empty" + Environment.NewLine	 : "");

				if (strMessage.Length > 0)
				{
					message = strMessage;
				}
				else
				{

					SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
					conn.Open();
					try
					{

						SqlCommand cmd = conn.CreateCommand();	
						cmd.CommandText = "WebService_Company_AddDebtor";
						cmd.CommandType = CommandType.StoredProcedure;	
																	
						SqlParameter _CompanyID = new SqlParameter("@CompanyID", SqlDbType.Int);
						_CompanyID.Value = companyID;    

						SqlParameter _DebtorName = new SqlParameter("@DebtorName", SqlDbType.VarChar, 100);
						_DebtorName.Value = debtorName;

						SqlParameter _DebtorCode = new SqlParameter("@DebtorCode", SqlDbType.VarChar, 50);
						_DebtorCode.Value = debtorCode;

						SqlParameter _CustomerNumber = new SqlParameter("@CustomerNumber", SqlDbType.VarChar, 15);
						_CustomerNumber.Value = customerNumber;

						// The three link ids are plain ints, so the caller cannot send NULL; an
						// unset link arrives at the procedure as 0.
						SqlParameter _DebtorContactID = new SqlParameter("@DebtorContactID", SqlDbType.Int);
						_DebtorContactID.Value = debtorContactID;

						SqlParameter _BillingAddressID = new SqlParameter("@BillingAddressID", SqlDbType.Int);
						_BillingAddressID.Value = billingAddressID;

						SqlParameter _SiteID = new SqlParameter("@SiteID", SqlDbType.Int);
						_SiteID.Value = siteID;

						SqlParameter _Message = new SqlParameter("@Message", SqlDbType.VarChar, 4000);
						_Message.Direction = ParameterDirection.Output;	

						cmd.Parameters.Add(_CompanyID);
						cmd.Parameters.Add(_DebtorName);
						cmd.Parameters.Add(_DebtorCode);
						cmd.Parameters.Add(_CustomerNumber);
						cmd.Parameters.Add(_DebtorContactID);
						cmd.Parameters.Add(_BillingAddressID);
						cmd.Parameters.Add(_SiteID);
						cmd.Parameters.Add(_Message);

						cmd.ExecuteNonQuery();


						if (_Message.Value.ToString().Length == 0)	
						{
							// Unlike the address and contact methods, success leaves message as
							// "", so callers must test the return value rather than the message
							// text.
							message = "";
							ret = true;
						}
						else
							message = _Message.Value.ToString();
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
				ret = false;
			}

			Trace.Unindent();
			Trace.WriteLine(string.Format("Return {0}, Output Parameter[Message = \"{1}\"]",
				ret,
				message));

			return ret;
		}


		/// <summary>
		/// This is the update counterpart of AddCompanyDebtor, keyed by companyDebtorID. It also
		/// returns an empty message on success.
		/// </summary>
		[WebMethod(Description="This method update company debtor details.")]
		public bool UpdateCompanyDebtor(
			string username,
			string password,
			int companyDebtorID,
			string debtorName,
			string debtorCode,
			string customerNumber,	
			int debtorContactID,
			int billingAddressID,
			int siteID,
			out string message
			)
		{
			InitialiseListener();

			Trace.WriteLine(string.Format("Input Parameter[Username = {0}, Password = {1}, CompanyDebtorID = {2}, DebtorName = \"{3}\", DebtorCode = {4}, CustomerNumber = {5}, DebtorContactID = {6}, BillingAddressID = {7}, SiteID = {8}]",
				username,
				"********",
				companyDebtorID,
				debtorName,
				debtorCode,
				customerNumber,
				debtorContactID,
				billingAddressID,
				siteID
				));

			Trace.Indent();

			bool ret = false;
			message = "";

			try
			{
				CheckLogin(username, password);
				string strMessage = "";	

				// A debtor id of 0 is the only input rejected before the database.
				strMessage += ((companyDebtorID == 0) ? "Company debtor id is empty" + Environment.NewLine	 : "");

				if (strMessage.Length > 0)
				{
					message = strMessage;
				}
				else
				{

					SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
					conn.Open();
					try
					{

						SqlCommand cmd = conn.CreateCommand();	
						cmd.CommandText = "WebService_Company_UpdateDebtor";
						cmd.CommandType = CommandType.StoredProcedure;	
																	
						SqlParameter _CompanyDebtorID = new SqlParameter("@CompanyDebtorID", SqlDbType.Int);
						_CompanyDebtorID.Value = companyDebtorID;    

						SqlParameter _DebtorName = new SqlParameter("@DebtorName", SqlDbType.VarChar, 100);
						_DebtorName.Value = debtorName;

						SqlParameter _DebtorCode = new SqlParameter("@DebtorCode", SqlDbType.VarChar, 50);
						_DebtorCode.Value = debtorCode;

						SqlParameter _CustomerNumber = new SqlParameter("@CustomerNumber", SqlDbType.VarChar, 15);
						_CustomerNumber.Value = customerNumber;

						SqlParameter _DebtorContactID = new SqlParameter("@DebtorContactID", SqlDbType.Int);
						_DebtorContactID.Value = debtorContactID;

						SqlParameter _BillingAddressID = new SqlParameter("@BillingAddressID", SqlDbType.Int);
						_BillingAddressID.Value = billingAddressID;

						SqlParameter _SiteID = new SqlParameter("@SiteID", SqlDbType.Int);
						_SiteID.Value = siteID;

						SqlParameter _Message = new SqlParameter("@Message", SqlDbType.VarChar, 4000);
						_Message.Direction = ParameterDirection.Output;	

						cmd.Parameters.Add(_CompanyDebtorID);
						cmd.Parameters.Add(_DebtorName);
						cmd.Parameters.Add(_DebtorCode);
						cmd.Parameters.Add(_CustomerNumber);
						cmd.Parameters.Add(_DebtorContactID);
						cmd.Parameters.Add(_BillingAddressID);
						cmd.Parameters.Add(_SiteID);
						cmd.Parameters.Add(_Message);

						cmd.ExecuteNonQuery();


						if (_Message.Value.ToString().Length == 0)	
						{
							// As in AddCompanyDebtor, a successful update is signalled by the
							// return value alone.
							message = "";
							ret = true;
						}
						else
							message = _Message.Value.ToString();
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
				ret = false;
			}

			Trace.Unindent();
			Trace.WriteLine(string.Format("Return {0}, Output Parameter[Message = \"{1}\"]",
				ret,
				message));

			return ret;
		}





		/// <summary>
		/// Works in two phases on one connection. First the invoice procedure creates the invoice
		/// and returns its id, then each id in the comma-separated jobIDList is linked to it by a
		/// second procedure. purchaseInvoiceID is set as soon as the first phase returns, so a
		/// caller can receive a new id together with false when the job phase fails.
		/// </summary>
		[WebMethod(Description="This method create a purchase invoice within the caltaNo system.")]
		public bool CreatePurchaseInvoice(
			string username,
			string password,
			string invoiceNo,
			int supplierID,
			DateTime invoiceDate,
			decimal total,
			string jobIDList,
			out int purchaseInvoiceID,
			out string message
			)
		{
			InitialiseListener();

			Trace.WriteLine(string.Format("Input Parameter[Username = {0}, Password = {1}, InvoiceNo = \"{2}\", SupplierID = \"{3}\", InvoiceDate = \"{4}\", Total = \"{5}\", Job ID = \"{6}\"]",
				username,
				"********",
				invoiceNo,
				supplierID,
				invoiceDate,
				total,
				jobIDList
			));

			Trace.Indent();

			bool ret = false;
			// Zero is the value reported if the call fails before the procedure runs.
			purchaseInvoiceID = 0;
			message = "";

			try
			{	
				CheckLogin(username, password);

				string strMessage = "";	

				// Trim means an invoice number made only of spaces counts as empty. A null
				// invoiceNo throws here, and the outer catch reports that exception's text.
				// supplierID and total are not checked.
				strMessage += ((invoiceNo.Trim() == "") ? "Invoice Number is empty" + Environment.NewLine : "");

				if (strMessage.Length > 0)
				{
					message = strMessage;
				}
				else
				{
					SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
					conn.Open();
					try
					{
						SqlCommand cmd = conn.CreateCommand();	
					
						cmd.CommandText = "WebService_PurchaseInvoice_Create";
						cmd.CommandType = CommandType.StoredProcedure;	
																	
						SqlParameter _SupplierCompanyID = new SqlParameter("@SupplierCompanyID", SqlDbType.Int);
						_SupplierCompanyID.Value = supplierID;    

						SqlParameter _InvoiceNo = new SqlParameter("@InvoiceNo", SqlDbType.VarChar, 20);
						_InvoiceNo.Value = invoiceNo;

						SqlParameter _Date = new SqlParameter("@Date", SqlDbType.DateTime);
						_Date.Value = invoiceDate;

						// Precision 18 and Scale 2 describe the decimal type sent for the invoice
						// total.
						SqlParameter _Amount = new SqlParameter("@Amount", SqlDbType.Decimal);
						_Amount.Precision = 18;
						_Amount.Scale = 2;
						_Amount.Value = total;

						SqlParameter _PurchaseInvoiceID = new SqlParameter("@PurchaseInvoiceID", SqlDbType.Int);
						_PurchaseInvoiceID.Direction = ParameterDirection.Output;	

						// This message output is sized 8000 characters, against 4000 in the
						// company methods.
						SqlParameter _Message = new SqlParameter("@Message", SqlDbType.VarChar, 8000);
						_Message.Direction = ParameterDirection.Output;	

						cmd.Parameters.Add(_SupplierCompanyID);
						cmd.Parameters.Add(_InvoiceNo);
						cmd.Parameters.Add(_Date);
						cmd.Parameters.Add(_Amount);
						cmd.Parameters.Add(_PurchaseInvoiceID);
						cmd.Parameters.Add(_Message);

						cmd.ExecuteNonQuery();

						// If the procedure leaves the id NULL, Convert.ToInt32 throws on DBNull
						// and the outer catch reports that instead of @Message.
						purchaseInvoiceID = Convert.ToInt32(_PurchaseInvoiceID.Value);

						// Jobs are added only when both conditions hold. For example, an id of 57
						// with an empty message proceeds, while an id of 0 with an empty message
						// takes the else branch and returns false with an empty message.
						if (purchaseInvoiceID > 0 && _Message.Value.ToString() == "")	
						{

							try
							{
								// An empty list skips the job phase. A null list is not "", so
								// Split throws inside this try and is reported through the
								// wrapping exception below.
								if (jobIDList != "")
								{
									SqlCommand cmd2 = conn.CreateCommand();	
									cmd2.CommandType = CommandType.StoredProcedure;
									cmd2.CommandText = "WebService_PurchaseInvoice_AddJob";

									// One command and one pair of parameters are reused for every
									// job; only their values change on each pass.
									SqlParameter _PurchaseInvoiceID2 = new SqlParameter("@PurchaseInvoiceID", SqlDbType.Int);
									SqlParameter _JobID = new SqlParameter("@JobID", SqlDbType.Int);

									cmd2.Parameters.Add(_PurchaseInvoiceID2);
									cmd2.Parameters.Add(_JobID);

									// Each entry is trimmed before conversion, so "12, 15,7" links
									// jobs 12, 15 and 7. In "12,,15" the empty middle entry makes
									// Convert.ToInt32 throw after job 12 is already linked, and
									// the loop stops there.
									string [] jobs = jobIDList.Split(',');

									for(int i = 0; i < jobs.Length; i++)
									{
										_PurchaseInvoiceID2.Value = purchaseInvoiceID;
										_JobID.Value = Convert.ToInt32(jobs[i].Trim());
										cmd2.ExecuteNonQuery();
									}
								}
							}
							catch (Exception ex)
							{
								// The original exception is kept as the inner exception. The outer
								// catch then returns false with this text, while the invoice and
								// any jobs linked before the failure remain in the database.
								throw new Exception("Purchase invoice created, but not all its jobs were added: " + ex.Message, ex);
							}

							message = "Purchase invoice created.";
							ret = true;
						}
						else
						{
							// The procedure's own text is returned here, and purchaseInvoiceID
							// keeps whatever value the procedure gave back.
							message = _Message.Value.ToString();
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
				ret = false;
			}

			Trace.Unindent();
			Trace.WriteLine(string.Format("Return {0}, Output Parameter[Message = \"{1}\"]",
				ret,
				message));

			return ret;
		}

		/// <summary>
		/// Requires a non-zero invoice id and a non-null image; an empty byte array passes the
		/// check, and filename is not checked. The procedure returns no message, so success means
		/// only that ExecuteNonQuery did not throw.
		/// </summary>
		[WebMethod(Description="Upload invoice document")]
		public bool UploadPurchaseInvoiceDocument(
			string username,
			string password,
			int purchaseInvoiceID,
			string filename,
			byte [] image,
			out string message
			)
		{
			InitialiseListener();

			Trace.WriteLine(string.Format("Input Parameter[Username = {0}, Password = {1}, PurchaseInvoiceID = {2}, filename = {3}]",
				username,
				"********",
				purchaseInvoiceID,
				filename
				));

			Trace.Indent();

			bool ret = false;
			message = "";

			try
			{	
				CheckLogin(username, password);

				string strMessage = "";	

				strMessage += ((purchaseInvoiceID == 0) ? "Purchase Invoice ID is empty" + Environment.NewLine : "");
				// Both checks run before image.Length is used below, so a null image never reaches
				// the parameter constructor.
				strMessage += ((image == null) ? "Image is empty" + Environment.NewLine : "");
			
				if (strMessage.Length > 0)
				{
					message = strMessage;
				}
				else
				{
					SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
					conn.Open();
					try
					{
						SqlCommand cmd = conn.CreateCommand();	
					
						cmd.CommandText = "WebService_PurchaseInvoice_AttachDocument";
						cmd.CommandType = CommandType.StoredProcedure;	
																	
						SqlParameter _PurchaseInvoiceID = new SqlParameter("@PurchaseInvoiceID", SqlDbType.Int);
						_PurchaseInvoiceID.Value = purchaseInvoiceID;    

						SqlParameter _Filename = new SqlParameter("@Filename", SqlDbType.VarChar, 100);
						_Filename.Value = filename;

						// The parameter size is taken from the actual byte count, so the whole
						// array is declared to the server.
						SqlParameter _Image = new SqlParameter("@Image", SqlDbType.Image, image.Length);
						_Image.Value = image;

						cmd.Parameters.Add(_PurchaseInvoiceID);
						cmd.Parameters.Add(_Filename);
						cmd.Parameters.Add(_Image);

						cmd.ExecuteNonQuery();

						ret = true;
						message = "Invoice document uploaded successfully.";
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
				ret = false;
			}

			Trace.Unindent();
			Trace.WriteLine(string.Format("Return {0}, Output Parameter[Message = \"{1}\"]",
				ret,
				message));

			return ret;
		}


		/// <summary>
		/// Takes no filter and does no validation beyond the login. It returns a document of the
		/// form sites/site/(siteid, sitename), one site element per row, in the order the procedure
		/// returns them.
		/// </summary>
		[WebMethod(Description="This method returns a list of all sites in the system.")]
		public bool ListSite(
			string username,
			string password,
			out XmlNode siteList,
			out string message
			)
		{
			InitialiseListener();

			Trace.WriteLine(string.Format("Input Parameter[Username = {0}, Password = {1}]", username, "********"));
			Trace.Indent();

			bool ret = false;
			// siteList stays null on any failure, because it is assigned only after every row has
			// been read and the connection closed.
			siteList = null;
			message = "";

			try
			{
				CheckLogin(username, password);
				XmlDocument xmlDoc = new XmlDocument();
				// The XML declaration is the first child of the document, so the returned node
				// includes it ahead of the sites root.
				xmlDoc.AppendChild(xmlDoc.CreateXmlDeclaration("1.0", "utf-8", null));
				XmlElement sitesNode = xmlDoc.CreateElement("sites");
				xmlDoc.AppendChild(sitesNode);


				SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
				conn.Open();
				try
				{
					SqlCommand cmd = conn.CreateCommand();	
					
					cmd.CommandText = "WebService_Site_ListAll";
					cmd.CommandType = CommandType.StoredProcedure;	

					// The reader is closed explicitly below, before the finally closes the
					// connection.
					SqlDataReader reader = cmd.ExecuteReader();

					while (reader.Read())
					{
						XmlElement siteNode = xmlDoc.CreateElement("site");
						sitesNode.AppendChild(siteNode);

						XmlElement siteIDNode = xmlDoc.CreateElement("siteid");
						// ToString on a NULL column gives "", so a missing id or name becomes an
						// empty element rather than an error.
						siteIDNode.InnerText = reader["SiteID"].ToString();

						XmlElement siteNameNode = xmlDoc.CreateElement("sitename");
						siteNameNode.InnerText = reader["SiteName"].ToString();

						siteNode.AppendChild(siteIDNode);
						siteNode.AppendChild(siteNameNode);
					}

					reader.Close();
				}
				finally
				{
					conn.Close();
					conn.Dispose();
				}

				// The whole XmlDocument is returned as the out XmlNode. A query with no rows still
				// gives true, with an empty sites element.
				siteList = xmlDoc;
				ret = true;
			}
			catch (Exception ex)
			{
				// Because siteList is assigned only on the success path, a failure leaves it null
				// and message holds the reason.
				message = ex.Message;
				ret = false;
			}

			Trace.Unindent();
			Trace.WriteLine(string.Format("Return {0}, Output Parameter[Message = \"{1}\"]",
				ret,
				message));

			return ret;
		}

	}

}
