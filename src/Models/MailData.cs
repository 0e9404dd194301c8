/*
 * Input to MailManager.SendMail: recipient, subject, body, optional CC addresses, and file paths
 * that are attached only when HasPDF is true.
 */
using System.Collections.Generic;

namespace GALRANIA.Flight.EmailService.API.Models
{
    public class MailData
    {
        public string GALRANIA { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public string Email { get; set; }
        public List<string> FilePath { get; set; }
        public bool HasPDF { get; set; }
        public List<string> CcEmails { get; set; }

        /// <summary>
        /// Both lists start empty, so a new instance has no null lists; a deserializer can still
        /// set them to null, and SendMail handles that.
        /// </summary>
        public MailData()
        {
            FilePath = new List<string>();
            CcEmails = new List<string>();
        }
    }
}
