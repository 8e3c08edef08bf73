/*
 * Counts the rows of the stuinfo table in a Jet Access database at a fixed path and returns that
 * count.
 */
using System;
using System.Data.SqlClient;
using System.Data.OleDb;
namespace nortalix.webpage
{
    public class OLEDBpag
    {
        public static int errNo = 0;
        public static string errMessage;
        public static int init() 
        {
            string myconnectstr ="Provider=Microsoft.Jet.OLEDB.4.0;Data Source=D:\\tian.mdb";
            string strrec = "select count(*) from stuinfo";

            // The using block closes the connection after the return, and also when Open or the
            // query throws.
            using (OleDbConnection conn = new OleDbConnection(myconnectstr))
            {
                conn.Open();
                OleDbCommand cmd = new OleDbCommand(strrec, conn);
                // ExecuteScalar yields the single count value, which Convert.ToInt32 turns into an
                // int.
                int count = Convert.ToInt32(cmd.ExecuteScalar());
                return count;
            }
        }
    }

}
