/*
 * Reads the BookConnection connection string at construction; if that entry is missing, the
 * indexer returns null and the constructor throws NullReferenceException.
 */
using System.Configuration;

namespace GALRANIA.Flight.EmailService.API.Models
{
    public class DbConnection
    {
        public string ConfirmationEmailConn { get; set; }

        public DbConnection()
        {
            ConfirmationEmailConn = ConfigurationManager.ConnectionStrings["BookConnection"].ConnectionString;
        }
    }
}
