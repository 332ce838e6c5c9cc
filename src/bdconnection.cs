using System.Data.SqlClient;

namespace Pelvino.BD
{
    /// <summary>
    /// One static connection shared by every caller, created once when the class is first used.
    /// </summary>
    public class bdconnection
    {
        //Database connection
        public static SqlConnection connection = new SqlConnection("Data Source=192.168.56.10;DATABASE=pelvino;User ID=sa; Password=<PASSWORD>;");
    }
}
