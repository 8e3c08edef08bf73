/*
 * Static helpers that run SQL text against an ODBC data source whose connection string comes from
 * the "ODBCConn" app setting. Each call opens its own connection, runs one command and closes the
 * connection in a finally block. Failures are caught rather than thrown: the method returns its
 * default (null or -1) and records a code and the exception message in the thread-static fields. A
 * missing setting returns that default without setting either field.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.Odbc;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

namespace nortalix.webpage
{
    public class ODBCpag
    {
        /// <summary>
        /// Kept per thread and never reset on success, so a stale code from an earlier
        /// failure on the thread can remain: -5 read, -6 select, -7 update.
        /// </summary>
        [ThreadStatic]
        public static int errNo;
        [ThreadStatic]
        public static string errMessage;

        public static object ExecuteRead(string strSQL)
        {
            // Stays null when the setting is missing, the query yields no rows or an error occurs;
            // a database NULL in the first column comes back as DBNull.Value instead.
            object k = null; 

            OdbcConnection myConnection = new OdbcConnection();
            OdbcCommand myCommand = new OdbcCommand();
            OdbcDataReader myReader = null;

            // Retrieve connection information from the web.config
            if (ConfigurationManager.AppSettings["ODBCConn"] != null)
            {
                myConnection.ConnectionString = ConfigurationManager.AppSettings["ODBCConn"].ToString(); 
            }
            else { return k; }

            // Configure and open the connection
            myCommand.Connection = myConnection;
            myCommand.CommandText = strSQL;

            try
            {
                myConnection.Open();
                myReader = myCommand.ExecuteReader();
                // Only the first column of the first row is read; any further rows or columns are
                // ignored.
                if (myReader.Read())
                {
                        k = myReader[0];  
                }
                myReader.Close(); 
            }
            catch (Exception e)
            {
                errNo = -5;
                errMessage = e.Message;
            }
            finally
            {
                // Runs even when Open threw; closing a connection that never opened has no effect.
                myConnection.Close();
            }

            return k; 
        }


        /// <summary>
        /// recSet must already exist, because Fill writes into it. Fill adds to any existing table
        /// named tName, so the count includes rows already there: a table holding 3 rows that
        /// receives 2 more returns 5.
        /// </summary>
        public static int ExecuteSelect(ref DataSet recSet, string strSQL, string tName)
        {
            int k = -1;
            OdbcConnection myConnection = new OdbcConnection();
            OdbcDataAdapter myAdapter = new OdbcDataAdapter();
            
            // Retrieve connection information from the web.config
            if (ConfigurationManager.AppSettings["ODBCConn"] != null)
            {
                myConnection.ConnectionString = ConfigurationManager.AppSettings["ODBCConn"].ToString(); 
            }
            else { return k; }
            
            myAdapter.SelectCommand = new OdbcCommand(strSQL, myConnection);

            try
            {
                myConnection.Open();
                myAdapter.Fill(recSet, tName);
                k = recSet.Tables[tName].Rows.Count;
            }
            catch (Exception e)
            {
                errNo = -6;
                errMessage = e.Message;
        
            }
            finally
            {
                myConnection.Close(); 
            }
            return k;
        }

        /// <summary>
        /// Returns the affected-row count from ExecuteNonQuery. ExecuteNonQuery also gives -1 for
        /// statements that report no row count, the same value used for failure.
        /// </summary>
        public static int ExecuteUpdate(string strSQL)
        {
            int k = -1;
            OdbcConnection myConnection = new OdbcConnection();
            OdbcCommand myCommand = new OdbcCommand();

            
            // Retrieve connection information from the web.config
            if (ConfigurationManager.AppSettings["ODBCConn"] != null)
            {
                    myConnection.ConnectionString = ConfigurationManager.AppSettings["ODBCConn"].ToString(); 
            }
            else { return k; }
            // Configure and open the connection
            myCommand.Connection = myConnection;
            myCommand.CommandText = strSQL;

            try
            {
                myConnection.Open();
                k = myCommand.ExecuteNonQuery();  
            }
            catch (Exception e)
            {
                errNo = -7;
                errMessage = e.Message;
            }
            finally
            {
                myConnection.Close();

            }

            return k;
        }
    }
}
