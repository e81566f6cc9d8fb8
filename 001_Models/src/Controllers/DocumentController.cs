/*
 * Streams one stored document's bytes, looked up by integer id, as a raw response body. The outer
 * catch turns any exception, including a failed connection open, into a bare 500, while the inner
 * finally closes the connection.
 */
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web.Http;

namespace lorraTix.Controllers
{
    public class DocumentController : ApiController
    {
        [HttpGet]
        [ActionName("Document")]
        public HttpResponseMessage GetDocument(int id)
        {
            HttpResponseMessage result = new HttpResponseMessage();
            result.StatusCode = System.Net.HttpStatusCode.OK;
            try
            {
                SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
                conn.Open();
                try
                {
                    // Starting from an empty array means a missing row still produces an empty
                    // stream.
                    byte[] b = new byte[0];
                    SqlCommand cmd = conn.CreateCommand();
                    cmd.CommandText = "Document_GetDocument_ByDocumentID";
                    cmd.CommandType = CommandType.StoredProcedure;
                    SqlParameter docIDParam = new SqlParameter("@DocumentID", SqlDbType.Int);
                    docIDParam.Value = id;

                    cmd.Parameters.Add(docIDParam);
                    SqlDataReader rdr = cmd.ExecuteReader();
                    // HasRows is read before Read, and it later decides between 200 and 404.
                    bool found = rdr.HasRows;
                    while (rdr.Read())
                    {
                        // If several rows come back, the last one's bytes win; a NULL Document
                        // fails the cast and takes the 500 path.
                        b = (byte[])rdr["Document"];
                    }

                    rdr.Close();

                    System.IO.Stream stream = new MemoryStream();
                    stream.Write(b, 0, b.Length);
                    // Rewinding is needed, because otherwise StreamContent would start reading at
                    // the end and send nothing.
                    stream.Position = 0;
                    result.Content = new StreamContent(stream);
                    result.StatusCode = found ? HttpStatusCode.OK : HttpStatusCode.NotFound;
                }
                finally
                {
                    conn.Close();
                    conn.Dispose();
                }
            }
            catch
            {
                result.StatusCode = HttpStatusCode.InternalServerError;
            }

            return result;
        }
    }
}
