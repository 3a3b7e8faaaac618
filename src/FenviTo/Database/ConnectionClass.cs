/*
 * Creates a new, unopened SqlConnection on each call from one of three named entries in the
 * application's connection strings. The caller opens and disposes it, as the service methods do
 * with using blocks.
 */
using System.Data.SqlClient;
using System.Data.SqlTypes;

namespace FenviTo.Database
{
    public class ConnectionClass
    {
        public static SqlConnection GetConnection()
        {
            // If the name is missing from configuration, the indexer returns null, so reading
            // ConnectionString throws.
            SqlConnection l_connection = new SqlConnection(System.Configuration.ConfigurationManager.ConnectionStrings["TORRAREL_Questions"].ConnectionString);
            return l_connection;
        }

        public static SqlConnection GetSchoolConnection()
        {
            SqlConnection l_connection = new SqlConnection(System.Configuration.ConfigurationManager.ConnectionStrings["DS_ON"].ConnectionString);
            return l_connection;
        }

        public static SqlConnection GetRemoteSqlConnection()
        {
            SqlConnection l_connection = new SqlConnection(System.Configuration.ConfigurationManager.ConnectionStrings["CM_Public"].ConnectionString);
            return l_connection;
        }
    }
}
