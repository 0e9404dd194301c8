/*
 * Database-first Entity Framework context over the named connection string, exposing confirmation
 * email records and airline data.
 */
using System.Data.Entity;
using System.Data.Entity.Infrastructure;

namespace GALRANIA.Flight.EmailService.API.Models
{
    public class CBFlightsBookingConfirmationsEntities : DbContext
    {
        public CBFlightsBookingConfirmationsEntities()
          : base("name=CBFlightsBookingConfirmationsEntities")
        {
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Refuses code-first model building, so the model must come from the mapping metadata
            // named in the connection string.
            throw new UnintentionalCodeFirstException();
        }

        public virtual DbSet<BookingConfirmationEmail> BookingConfirmationEmails { get; set; }
        public virtual DbSet<AirlineData> AirlineDatas { get; set; }
    }
}
