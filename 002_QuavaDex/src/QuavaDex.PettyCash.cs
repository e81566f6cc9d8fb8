/*
 * Web service methods for job petty cash. ConvertJPEGToBitmap decodes an uploaded image, scales it
 * to 300 pixels wide keeping the aspect ratio, and returns it as BMP bytes, or null if anything
 * fails. AddPettyCash checks the login and the description, then passes every field to the
 * WebService_Job_CreatePettyCash stored procedure. It reads the procedure's @Message output to
 * decide success. Both methods catch all exceptions and report failure through their return values
 * rather than throwing to the caller.
 */
#define TRACE

using System;
using System.IO;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;
using System.Diagnostics;


using System.Drawing.Imaging;
using System.Drawing.Printing;

namespace QuavaDex
{
    public partial class QuavaDex : System.Web.Services.WebService
    {
       
        /// <summary>
        /// Any format GDI+ can decode is accepted, not only JPEG. A null or undecodable array
        /// throws inside the try and so returns null.
        /// </summary>
        [WebMethod(Description = "")]
        public byte[] ConvertJPEGToBitmap(byte[] image)
        {
           

            try
            {
                                
                // The stream must stay open while the decoded Bitmap is in use, so it is disposed
                // only after the final Save.
                System.IO.MemoryStream memstream = new MemoryStream(image);
                Bitmap bitmapImage = new Bitmap(memstream);
                if (image != null)
                {
                    int Size = 300;
                    // Height keeps the source aspect ratio at a width of 300. For example,
                    // 1200x800 gives 300 * (800 / 1200) = 200. A 1000x333 source gives 99.9, which
                    // the int cast truncates to 99.
                    double dblSize = Size * (System.Convert.ToDouble(bitmapImage.Size.Height) / System.Convert.ToDouble(bitmapImage.Size.Width));
                    Bitmap resizedImage = new Bitmap(Size, (int)dblSize);

                    Graphics graphicImage = Graphics.FromImage(resizedImage);
                    Rectangle myRectangle = new Rectangle(0, 0, Size, (int)dblSize);
                    Rectangle sourceImage = new Rectangle(0, 0, bitmapImage.Size.Width, bitmapImage.Size.Height);

                    graphicImage.DrawImage(bitmapImage, myRectangle, sourceImage, GraphicsUnit.Pixel);

                    // The original and the Graphics are released before the clone replaces
                    // bitmapImage, so only the resized copy reaches the Save below.
                    graphicImage.Dispose();
                    bitmapImage.Dispose();

                    // sets the bitmap to the resized image
                    bitmapImage = (Bitmap)resizedImage.Clone();
                    resizedImage.Dispose();

                }
                MemoryStream PhotoMemoryStreamNew;
                PhotoMemoryStreamNew = new MemoryStream();
                // Output is always uncompressed BMP, whatever the input format was.
                bitmapImage.Save(PhotoMemoryStreamNew, ImageFormat.Bmp);
                bitmapImage.Dispose();
                memstream.Dispose();

                return PhotoMemoryStreamNew.ToArray();
            }
            catch (Exception)
            {
                return null; ;
            }


        }


        [WebMethod(Description = "This method add a petty cash line to job cost")]
        public bool AddPettyCash(string username, string password, ref int? jobID, string description, DateTime? costDate, int serviceTypeID, int paymentTypeID, decimal total, decimal markupPercent, int supplierCompanyID, int companyContactID, bool claimable, string filename, byte[] image, out string message)
        {
            InitialiseListener();
            // The password is written as asterisks so the trace never records it.
            Trace.WriteLine(string.Format("Input Parameter[Username = {0}, Password = {1}, JobID = {2}, Description = {3}, CostDate = {4}, ServiceTypeID = {5}, PaymentTypeID = {6}, Total = {7}, Claimable = {8}]", username, "******", jobID, description, costDate, serviceTypeID, paymentTypeID, total, claimable));
            // Indentation groups this call's trace lines. The catch below keeps failures inside
            // the try from skipping the matching Unindent.
            Trace.Indent();

            bool ret = false;
            message = "";

            try
            {
                // Anything CheckLogin throws falls to the catch, and its Message is returned as
                // the reason.
                CheckLogin(username, password);
                string validationMessage = "";
                // A description that is empty or only whitespace fails validation, and no database
                // work is done. A null description throws here instead, so the exception text is
                // returned.
                validationMessage += description.Trim() == "" ? "Description is empty" + Environment.NewLine : "";
                if (validationMessage.Length > 0)
                {
                    message = validationMessage;
                }
                else
                {
                    // The connection string is read from the "MSSQL" entry in configuration.
                    SqlConnection dbConnection = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
                    dbConnection.Open();
                    try
                    {
                        SqlCommand dbCommand = dbConnection.CreateCommand();
                        dbCommand.CommandText = "WebService_Job_CreatePettyCash";
                        dbCommand.CommandType = CommandType.StoredProcedure;

                        // @JobID is only an input, so the caller's ref jobID comes back unchanged.
                        // A null jobID is sent as DBNull.
                        SqlParameter dbParamJobID = new SqlParameter("@JobID", SqlDbType.Int);
                        dbParamJobID.Value = (object)jobID ?? DBNull.Value;

                        SqlParameter dbParamDescription = new SqlParameter("@Description", SqlDbType.VarChar, 8000);
                        dbParamDescription.Value = description;

                        SqlParameter dbParamCostDate = new SqlParameter("@CostDate", SqlDbType.DateTime);
                        dbParamCostDate.Value = (object)costDate ?? DBNull.Value;

                        SqlParameter dbParamServiceTypeID = new SqlParameter("@ServiceTypeID", SqlDbType.Int);
                        dbParamServiceTypeID.Value = serviceTypeID;

                        SqlParameter dbParamPaymentTypeID = new SqlParameter("@PaymentTypeID", SqlDbType.Int);
                        dbParamPaymentTypeID.Value = paymentTypeID;

                        SqlParameter dbParamTotalIncTax = new SqlParameter("@TotalIncTax", SqlDbType.Decimal);
                        // Precision 18 and scale 2 send the amount with two decimal places.
                        dbParamTotalIncTax.Precision = 18;
                        dbParamTotalIncTax.Scale = 2;
                        dbParamTotalIncTax.Value = total;

                        SqlParameter dbParamMarkupPercent = new SqlParameter("@MarkupPercent", SqlDbType.Decimal);
                        dbParamMarkupPercent.Precision = 18;
                        dbParamMarkupPercent.Scale = 2;
                        dbParamMarkupPercent.Value = markupPercent;

                        SqlParameter dbParamSupplierCompanyID = new SqlParameter("@SupplierCompanyID", SqlDbType.Int);
                        dbParamSupplierCompanyID.Value = supplierCompanyID;

                        SqlParameter dbParamCompanyContactID = new SqlParameter("@CompanyContactID", SqlDbType.Int);
                        dbParamCompanyContactID.Value = companyContactID;

                        SqlParameter dbParamClaimable = new SqlParameter("@Claimable", SqlDbType.Bit);
                        dbParamClaimable.Value = claimable;


                        SqlParameter dbParamFilename = new SqlParameter("@Filename", SqlDbType.VarChar, 200);
                        dbParamFilename.Value = filename;

                        // The declared size follows the array length, or 0 when no image is
                        // supplied. In that case the value is DBNull.
                        SqlParameter dbParamImage = new SqlParameter("@Image", SqlDbType.Image, image == null ? 0 : image.Length);
                        dbParamImage.Value = (object)image ?? DBNull.Value;

                        // The procedure reports problems through this output, up to 4000
                        // characters.
                        SqlParameter dbParamMessage = new SqlParameter("@Message", SqlDbType.VarChar, 4000);
                        dbParamMessage.Direction = ParameterDirection.Output;

                        dbCommand.Parameters.Add(dbParamJobID);
                        dbCommand.Parameters.Add(dbParamDescription);
                        dbCommand.Parameters.Add(dbParamCostDate);
                        dbCommand.Parameters.Add(dbParamServiceTypeID);
                        dbCommand.Parameters.Add(dbParamPaymentTypeID);
                        dbCommand.Parameters.Add(dbParamTotalIncTax);
                        dbCommand.Parameters.Add(dbParamMarkupPercent);
                        dbCommand.Parameters.Add(dbParamSupplierCompanyID);
                        dbCommand.Parameters.Add(dbParamCompanyContactID);
                        dbCommand.Parameters.Add(dbParamClaimable);
                        dbCommand.Parameters.Add(dbParamFilename);
                        dbCommand.Parameters.Add(dbParamImage);
                        dbCommand.Parameters.Add(dbParamMessage);

                        dbCommand.ExecuteNonQuery();

                        // If the procedure leaves @Message NULL, DBNull.ToString() yields an empty
                        // string, which also counts as success.
                        if (dbParamMessage.Value.ToString().Length == 0)
                        {
                            message = "Petty cash added.";
                            ret = true;
                        }
                        else
                        {
                            message = dbParamMessage.Value.ToString();
                        }
                    }
                    finally
                    {
                        // The finally closes the connection even when ExecuteNonQuery throws. The
                        // outer catch then turns that exception into the message.
                        dbConnection.Close();
                        dbConnection.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                message = ex.Message;
                ret = false;
            }

            Trace.Unindent();
            // The outcome is logged after unindenting, so it lines up with the input trace line.
            Trace.WriteLine(string.Format("Return {0}, Output Parameter[Message = \"{1}\"]", ret, message));

            return ret;
        }
    }


}
