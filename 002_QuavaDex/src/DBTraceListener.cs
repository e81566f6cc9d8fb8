using System;
using System.Diagnostics;
using System.Data.SqlClient;
using System.Data;
using System.Linq;
using System.Text;
using System.Web;
using System.Reflection;

namespace TestTraceClassSrc
{
    class DBTraceListener : TraceListener
    {

        #region Private Attributes

        string m_ConnectionString;

        string buffer;

        #endregion

        #region Constructors

        /// <summary>
        /// Se encarga de instanciar la clase y nos permite realizar un trace
        /// a la base de datos.
        /// </summary>
        /// <param name="connectionString">Cadean de conexion a la base de datos</param>
        public DBTraceListener(string connectionString)
        {
            m_ConnectionString = connectionString;
            buffer = "";

        }

        #endregion

        #region Sobrecarga de Metodos

        /// <summary>
        /// Escribe el traceo en fragmentos
        /// </summary>
        /// <param name="message">Recibe el mensaje de trazabilidad</param>
        public override void Write(string message)
        {
            buffer += message;
        }

        /// <summary>
        /// Escribe el traceo en el buffer agregando un final de linea.
        /// </summary>
        /// <param name="message">Recibe el mensaje de trazabilidad</param>
        public override void WriteLine(string message)
        {

            // Only WriteLine indents, by four spaces per level, e.g. level 2 gives 8 spaces. Write
            // appends as is.
            if (NeedIndent)
            {
                string strIndent = "";
                buffer += strIndent.PadLeft(IndentLevel * 4);
            }

            buffer += message + Environment.NewLine;
            
        }

        /// <summary>
        /// Se encarga de persistir el traceo a la base de datos
        /// </summary>
        public override void Flush()
        {
            try
            {
                SqlConnection objConn = new SqlConnection(m_ConnectionString);
                objConn.Open();

                SqlCommand objComm = new SqlCommand();
                objComm.Connection = objConn;
                objComm.CommandText = "WebServiceLog_Add";
                objComm.CommandType = CommandType.StoredProcedure;

                try
                {
                    SqlParameter paramModule = new SqlParameter("@Module", SqlDbType.VarChar, 500);
                    paramModule.Value = getPreambleMessage();

                    SqlParameter paramMessage = new SqlParameter("@Message", SqlDbType.Text);
                    paramMessage.Value = buffer;
                    
                    objComm.Parameters.Add(paramModule);
                    objComm.Parameters.Add(paramMessage);

                    objComm.ExecuteNonQuery();

                }

                finally
                {
                    objComm.Dispose();
                    objConn.Close();
                    objConn.Dispose();
                }

                // The buffer is cleared only after the insert succeeds. If opening or executing
                // throws, the exception is dropped and the text stays, so the next Flush sends it
                // again with whatever was added since.
                buffer = "";

            }
            catch (Exception ex)
            {
            }

        }

        #endregion

        #region Metodos Privados

        /// <summary>
        /// Se encarga de obtener DE DONDE vienen las trazas.
        /// </summary>
        private String getPreambleMessage()
        {
            StringBuilder buffer = new StringBuilder();
            StackTrace objTrace = new StackTrace();
            StackFrame objCurFrame;
            MethodBase objCurMethod;

            int intFrameCnt = 0;
            string objNS;

            do
            {
                //inc frame count
                intFrameCnt++;

                // Frame 0 is this method, and the count is raised before the first read, so the
                // walk starts at the caller. If the stack runs out before a frame outside the
                // skipped names is found, the module text is empty.
                objCurFrame = objTrace.GetFrame(intFrameCnt);
                if (objCurFrame == null) return "";
                objCurMethod = objCurFrame.GetMethod();
                // A method with no reflected type gets an empty name. That matches neither skip
                // test, so the walk stops at it.
                objNS = objCurMethod.ReflectedType == null ? "" : objCurMethod.ReflectedType.FullName;

                // skip calls to this class and other system classes.
            }
            while (objNS.StartsWith("System") || (objNS.EndsWith("DBTraceListener")));

            // The result reads like a signature, e.g. a method Save(string path, int n) gives
            // "Save( String path, Int32 n )".
            buffer.Append(objCurMethod.Name);
            buffer.Append("( ");

            //Now Get The Parameters
            ParameterInfo[] curParams = objCurMethod.GetParameters();
            for (int i = 0; i < curParams.Length; i++)
            {
                buffer.Append(curParams[i].ParameterType.Name);
                buffer.Append(" ");
                buffer.Append(curParams[i].Name);

                if (i + 1 != curParams.Length)
                    buffer.Append(", ");
            }
            buffer.Append(" )");

            return buffer.ToString();
        }

        #endregion


    }
}
