/*
 * Holds one connection, shared by the whole program, built from the "pelvino" entry in the
 * application's configuration file.
 */
using System.Configuration;
using System.Data.SqlClient;

namespace Pelvino.BD
{
    /// <summary>
    /// If the "pelvino" entry is missing, the first use of this class throws during type
    /// initialization.
    /// </summary>
    public class bdconnection
    {
        //Database connection
        public static SqlConnection connection = new SqlConnection(ConfigurationManager.ConnectionStrings["pelvino"].ConnectionString);
    }
}
