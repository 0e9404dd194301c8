/*
 * Pairs hotel confirmation data with a sales invoice number held as text.
 */
namespace GALRANIA.Flight.EmailService.API.Models
{
    public class SalesInvoice
    {
        public HotelConfirmationDetails confirmationData { get; set; }
        public string SalesInvoiceNo { get; set; }
    }
}
