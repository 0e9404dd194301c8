/*
 * Empties an existing PDF in a fixed folder chosen by Type, keeping the file but cutting it to
 * zero bytes. fileName gets .pdf appended, so pass it without an extension.
 */
using System;
using System.IO;

namespace GALRANIA.Flight.EmailService.API.Utility
{
    public class FileHandler
    {
        public static void HandleExisistingFile(string fileName,string Type)
        {
            try
            {

                var FilePath = "";
                // Type is compared case-sensitively; any other value leaves FilePath empty,
                // File.Exists returns false for it, and nothing happens.
                if (Type == "SalesInvoice")
                {
                     FilePath = "C:\\SOLMEREXPublish\\SOLMEREX_EmailService\\SalesInvoicePDF\\"+ fileName + ".pdf";
                }
                else if (Type == "ConfirmationPDF")
                {
                     FilePath = "C:\\SOLMEREXPublish\\SOLMEREX_EmailService\\HotelConfirmationPDF\\" + fileName + ".pdf";
                }
                if (File.Exists(FilePath))
                {
                    // FileMode.Truncate sets the length to zero on open; the empty using block
                    // only closes the handle.
                    using (File.Open(FilePath, FileMode.Truncate))
                    {
                        
                    }
               }
            }
            catch (Exception)
            {
                
            }
           
        
        }
    }
}
