using System.Data.SqlClient;
using System.Data.SqlTypes;

namespace FenviTo.Database
{
    public class ConnectionClass
    {
        public static SqlConnection GetConnection()
        {
            SqlConnection l_connection = new SqlConnection("Data Source=sqlhost.example;Initial Catalog=TORRAREL_Questions;User Id=<db-user>;Password=<db-password>");
            return l_connection;
        }

        public static SqlConnection GetSchoolConnection()
        {
            SqlConnection l_connection = new SqlConnection("Data Source=sqlhost.example;Initial Catalog=DS_ON;User Id=<db-user>;Password=<db-password>");
            return l_connection;
        }

        public static SqlConnection GetRemoteSqlConnection()
        {
            SqlConnection l_connection = new SqlConnection("Server=sqlhost.example;Initial Catalog=CM_Public;User Id=<db-user>;Password=<db-password>");
            return l_connection;
        }
    }
}
