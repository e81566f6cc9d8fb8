/*
 * Renders a gauge image for one widget and writes it to the response as a PNG. Page_Load looks up
 * the widget's title and the name of a stored procedure. It runs that procedure for the requesting
 * user to get the colour direction, range, value and caption. It then paints the title, the scaled
 * gauge background, coloured arc segments, a centre mask, a rotated needle and the caption onto an
 * 800 by 600 bitmap. RotateImage turns the needle bitmap about a fixed pivot before it is drawn,
 * and the finally block releases the source images, the canvas and the connection.
 */
using System;
using System.Linq;
using System.Data.SqlClient;
using System.Configuration;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace WidgetGraph
{
    public partial class BannerGauge : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            int WidgetID;
            int GaugeTop;
            bool bHighRed = true;
            int iMaxRange = 10;
            int iValue = 0;
            string strCaption = "";
            string strTitle = "";
            string strProcName = "";
            bool bRotate = false;
            

            // Convert.ToInt32 turns a missing id (a null string) into 0, while a non-numeric id
            // throws before anything is drawn.
            WidgetID = Convert.ToInt32(Request["id"]);

            // The gauge image, arc rectangle, mask and needle positions are all offset from this
            // value, so moving the gauge vertically only needs this changed.
            GaugeTop = 70;


            // MapPath resolves these paths against this page's folder, so both images must sit in
            // an imgs subfolder beside it.
            string imgGaugePath = MapPath("imgs/gauge.png");
            string imgNeedlePath = MapPath("imgs/needle.png");

            Image imgGauge;
            Image imgNeedle;

            imgGauge = Image.FromFile(imgGaugePath);
            imgNeedle = Image.FromFile(imgNeedlePath);

            Graphics imgNeedleG = Graphics.FromImage(imgNeedle);

            // The canvas is 800 wide, so the title and caption are centred at x = 400.
            Bitmap bitmap = new Bitmap(800, 600);
            Graphics objGraphics = Graphics.FromImage(bitmap);

            SqlConnection oConn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ToString());

            try
            {
                // Open sits inside the try so the finally block still releases the images and
                // canvas if the connection fails.
                oConn.Open();
                SqlCommand myCommand = oConn.CreateCommand();
                myCommand.CommandText = "Widget_GetDetail";
                myCommand.CommandType = System.Data.CommandType.StoredProcedure;

                SqlParameter myParameter = new SqlParameter("@WidgetID", System.Data.SqlDbType.Int);
                myParameter.Value = WidgetID;
                myCommand.Parameters.Add(myParameter);

                SqlDataReader dr = myCommand.ExecuteReader();
                // If the widget has no row, the title and procedure name keep their initial
                // values.
                if (dr.Read())
                {
                    strTitle = dr["Title"].ToString();
                    strProcName = dr["ProcName"].ToString();
                }

                // The reader must be closed before the next command runs on the same connection,
                // because ADO.NET allows one open reader per connection unless multiple active
                // result sets are enabled.
                dr.Close();

                SqlCommand myCmd = oConn.CreateCommand();
                // The procedure to run is named by the widget's row, so each widget supplies its
                // own data; that procedure must accept @UserID and set the four output parameters
                // below.
                myCmd.CommandText = strProcName;
                myCmd.CommandType = System.Data.CommandType.StoredProcedure;

                SqlParameter parUserID = new SqlParameter("@UserID", System.Data.SqlDbType.Int);
                parUserID.Value = Convert.ToInt32(Request["UserID"]);

                SqlParameter parHighRed = new SqlParameter("@HighRed", System.Data.SqlDbType.Bit);
                parHighRed.Direction = System.Data.ParameterDirection.Output;

                SqlParameter parMaxRange = new SqlParameter("@MaxRange", System.Data.SqlDbType.Int);
                parMaxRange.Direction = System.Data.ParameterDirection.Output;

                SqlParameter parValue = new SqlParameter("@Value", System.Data.SqlDbType.Int);
                parValue.Direction = System.Data.ParameterDirection.Output;

                SqlParameter parCaption = new SqlParameter("@Caption", System.Data.SqlDbType.VarChar, 50);
                parCaption.Direction = System.Data.ParameterDirection.Output;

                myCmd.Parameters.Add(parUserID);
                myCmd.Parameters.Add(parHighRed);
                myCmd.Parameters.Add(parMaxRange);
                myCmd.Parameters.Add(parValue);
                myCmd.Parameters.Add(parCaption);

                myCmd.ExecuteNonQuery();

                // Output parameter values are only filled in after ExecuteNonQuery has completed.
                bHighRed = Convert.ToBoolean(parHighRed.Value);
                iMaxRange = Convert.ToInt32(parMaxRange.Value);
                iValue = Convert.ToInt32(parValue.Value);
                strCaption = parCaption.Value.ToString();

                // A range of 100 is drawn as ten segments: the value is divided by 10 with integer
                // division (73 becomes 7), and bRotate removes the half-segment needle offset
                // further down.
                if (iMaxRange == 100)
                {
                    bRotate = true;
                    iMaxRange = 10;
                    iValue = iValue/10;

                }
                
                
                // A new Bitmap starts fully transparent, so the canvas is painted white first.
                objGraphics.FillRectangle(Brushes.White, new Rectangle(0, 0, 800, 600));

                Font objFont = new Font("Calibri", 36, FontStyle.Bold);
                SizeF objSizeF = objGraphics.MeasureString(strTitle, objFont);
                objGraphics.DrawString(strTitle, objFont, Brushes.SlateGray, new PointF(400 - (objSizeF.Width / 2), 15));
                objFont.Dispose();


                // This scales the gauge artwork to the full 800 px width and keeps its aspect
                // ratio; for example, a 400 by 300 image gives a ratio of 2 and a height of 600.
                double dRatio = 800 / imgGauge.PhysicalDimension.Width;
                int iHeight = (int)Math.Floor(imgGauge.PhysicalDimension.Height * dRatio);

                objGraphics.DrawImage(imgGauge, 0, GaugeTop, 800, iHeight);

                //// Item Colors /////////////////////////////

                Rectangle rectMain = new Rectangle(82, GaugeTop + 85, 640, 640);

                // GDI+ measures angles clockwise from the positive x axis, so the segments run
                // from 180 to 360 degrees across the upper half; a range of 10 gives 18 degrees
                // per segment.
                float fBarAngle = 180f / iMaxRange;

                if (bHighRed)
                {
                    // This maps segment i onto the ten entries of barColor: with a range of 5 the
                    // indices are 0, 2, 4, 6 and 8, and with a range of 20 each colour covers two
                    // segments.
                    float fColorBarAngle = 10f / iMaxRange;

                    for (int i = 0; i < iMaxRange; i++ )
                    {
                        objGraphics.FillPie(new SolidBrush(barColor[(int)Math.Floor(i*fColorBarAngle)]), rectMain, 180 + i * fBarAngle, fBarAngle);
                    }

                }
                else
                {
                    // Ten fixed 18-degree segments use barColor's colours in reverse order, so
                    // this branch ignores iMaxRange.
                    objGraphics.FillPie(new SolidBrush(Color.FromArgb(255, 227, 61, 3)), rectMain, 180, 18);

                    objGraphics.FillPie(new SolidBrush(Color.FromArgb(255, 230, 76, 4)), rectMain, 198, 18);
                    objGraphics.FillPie(new SolidBrush(Color.FromArgb(255, 240, 104, 4)), rectMain, 216, 18);
                    objGraphics.FillPie(new SolidBrush(Color.FromArgb(255, 242, 135, 5)), rectMain, 234, 18);
                    objGraphics.FillPie(new SolidBrush(Color.FromArgb(255, 241, 164, 6)), rectMain, 252, 18);
                    objGraphics.FillPie(new SolidBrush(Color.FromArgb(255, 242, 179, 4)), rectMain, 270, 18);
                    objGraphics.FillPie(new SolidBrush(Color.FromArgb(255, 184, 173, 5)), rectMain, 288, 18);
                    objGraphics.FillPie(new SolidBrush(Color.FromArgb(255, 115, 161, 36)), rectMain, 306, 18);
                    objGraphics.FillPie(new SolidBrush(Color.FromArgb(255, 47, 154, 58)), rectMain, 324, 18);
                    objGraphics.FillPie(new SolidBrush(Color.FromArgb(255, 66, 140, 53)), rectMain, 342, 18);
                }



                // A filled circle of 120 px is drawn near the arc centre at (402, GaugeTop + 405);
                // it hides the inner ends of the segments so that only a band remains.
                Rectangle rectMask = new Rectangle(343, GaugeTop + 348, 120, 120);
                objGraphics.FillPie(new SolidBrush(Color.FromArgb(255, 226, 227, 229)), rectMask, 180, 360);
                
                // The value is clamped to 0..iMaxRange after the rescale, so a value of 150 on a
                // range of 100 becomes 15 and then 10.
                if (iValue < 0)
                {
                    iValue = 0;
                }
                if (iValue > iMaxRange)
                {
                    iValue = iMaxRange;
                }

                // This points the needle at the middle of its segment: with a range of 10 and a
                // value of 7, the angle is 7 * 18 - 9 = 117 degrees.
                float fDegree = iValue * fBarAngle - (fBarAngle / 2);

                if (bRotate)
                {
                    fDegree = iValue * fBarAngle;
                }

                // The pivot (200, 200) is a point in the needle image's own pixel space.
                Bitmap bmImage = RotateImage(imgNeedle, new PointF(200, 200), fDegree);


                // Drawing at (200, GaugeTop + 205) puts the needle's pivot at (400, GaugeTop +
                // 405), on the arc centre.
                objGraphics.DrawImage(bmImage, 200, GaugeTop + 205, bmImage.Width, bmImage.Height);
                bmImage.Dispose();


                Font objCaptionFont = new Font("Calibri", 60, FontStyle.Bold);
                SizeF objCaptionSize = objGraphics.MeasureString(strCaption, objCaptionFont);
                objGraphics.DrawString(strCaption, objCaptionFont, Brushes.Black, new PointF(400 - objCaptionSize.Width / 2, 200));
                objCaptionFont.Dispose();


                // The GDI+ PNG encoder needs a seekable stream, so the image is encoded into
                // memory before being written out.
                System.IO.MemoryStream ms = new System.IO.MemoryStream();
                bitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                ms.Position = 0;

               
                Response.BinaryWrite(ms.ToArray());
                Response.ContentType = "image/png";
            }
            finally
            {
                oConn.Close();
                objGraphics.Dispose();
                bitmap.Dispose();
                imgNeedleG.Dispose();
                imgGauge.Dispose();
                imgNeedle.Dispose();
            }

            // Response.End flushes the PNG and stops the page from rendering its own markup after
            // the image bytes.
            Response.End();
        }


       
        /// <summary>
        /// The colours run from the first segment at the left of the arc to the last at the right;
        /// the HighRed index floor(i * 10 / iMaxRange) stays within 0..9 for every i below
        /// iMaxRange.
        /// </summary>
        private Color[] barColor = new Color[]{
            Color.FromArgb(255, 66, 140, 53),
            Color.FromArgb(255, 47, 154, 58),
            Color.FromArgb(255, 115, 161, 36),
            Color.FromArgb(255, 184, 173, 5),
            Color.FromArgb(255, 242, 179, 4),
            Color.FromArgb(255, 241, 164, 6),
            Color.FromArgb(255, 242, 135, 5),
            Color.FromArgb(255, 240, 104, 4),
            Color.FromArgb(255, 230, 76, 4),
            Color.FromArgb(255, 227, 61, 3)
        };

        /// <summary>
        /// The translate, rotate and translate-back steps turn the image by angle degrees,
        /// clockwise, about offset. The result has the same size as the source, so any part rotated
        /// past the edges is clipped. The caller owns the returned bitmap and must dispose it.
        /// </summary>
        public static Bitmap RotateImage(Image image, PointF offset, float angle)
        {
            if (image == null)
                throw new ArgumentNullException("image");

            //create a new empty bitmap to hold rotated image
            Bitmap rotatedBmp = new Bitmap(image.Width, image.Height);
            // Copying the resolution keeps DrawImage from rescaling the rotated copy differently
            // from the source.
            rotatedBmp.SetResolution(image.HorizontalResolution, image.VerticalResolution);

            //make a graphics object from the empty bitmap
            Graphics g = Graphics.FromImage(rotatedBmp);

            //Put the rotation point in the center of the image
            g.TranslateTransform(offset.X, offset.Y);

            //rotate the image
            g.RotateTransform(angle);

            //move the image back
            g.TranslateTransform(-offset.X, -offset.Y);

            //draw passed in image onto graphics object
            g.DrawImage(image, new PointF(0, 0));

            g.Dispose(); 

            return rotatedBmp;
        }
    }
}
