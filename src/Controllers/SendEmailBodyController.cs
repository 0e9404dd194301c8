/*
 * Sends an email whose body, recipient, optional CC and subject come straight from query
 * parameters, and reports only whether the send succeeded.
 */
using GALRANIA.Flight.EmailService.API.EmailManager;
using GALRANIA.Flight.EmailService.API.Models;
using System.Threading.Tasks;
using System.Web.Http;

namespace GALRANIA.Flight.EmailService.API.Controllers
{
    public class SendEmailBodyController : ApiController
    {
        [HttpGet]
        public async Task<IHttpActionResult> SendEmailBody([System.ComponentModel.DataAnnotations.Required] string EmailBody, [System.ComponentModel.DataAnnotations.Required] string EmailAddress, string CC = "", string Subject = "Account Verification")
        {
            string emailSendingStatus = "";
            string notes = "";
            var mailobj = new MailData();
            // An empty CC adds no copy recipient; otherwise the single address is added as given.
            if (!string.IsNullOrEmpty(CC))
            {
                mailobj.CcEmails.Add(CC);
            }
            mailobj.Body = EmailBody;
            mailobj.Subject = Subject;
            mailobj.Email = EmailAddress;
            mailobj.HasPDF = true;

            MailManager manager = new MailManager();
            // Send exceptions are caught, so the caller gets a 200 response even when sending
            // fails and learns of the failure only from EmailSendingStatus "Failure".
            try
            {
                await manager.SendMail(mailobj);
                emailSendingStatus = "Success";
                notes = "Success";
            }
            catch (System.Exception ex)
            {
                emailSendingStatus = "Failure";
                notes = ex.Message;
            }
            return Ok(new { EmailSendingStatus = emailSendingStatus });
        }

    }
}
