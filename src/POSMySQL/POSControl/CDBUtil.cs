/*
 * Opens MySQL connections from the configured "POSMySQL" connection string, and fills a DataTable
 * from SQL text run on a connection the caller supplies.
 */
using System.Web.Configuration;
using System.Data;
using MySql.Data.MySqlClient;

namespace POSMySQL.POSControl
{
    public class CDBUtil
    {
        public MySqlConnection EstablishConnection()
        {
            // The connection is returned already open, and the caller owns it and must close it.
            MySqlConnection conn = new MySqlConnection(WebConfigurationManager.ConnectionStrings["POSMySQL"].ConnectionString);
            conn.Open();
            return conn;
        }

        public DataTable List(string sql, MySqlConnection conn)
        {
            DataTable dt = new DataTable();
            using (MySqlDataAdapter adapter = new MySqlDataAdapter(sql, conn))
            {
                adapter.Fill(dt);
            }
            return dt;
        }
    }
}
