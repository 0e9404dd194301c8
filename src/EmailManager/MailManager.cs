/*
 * Sends one email through an external HTTP mail API. SendMail reads SMTP and routing settings from
 * the web config, merges them with the caller's MailData into a MessageDto, and adds each existing
 * file as a base64 attachment. It posts the DTO as JSON and logs the response body before checking
 * the status code. Failures are logged through SimpleLogger and rethrown. SimpleLogger appends
 * timestamped lines to a text file and ignores its own errors.
 */
using GALRANIA.Flight.EmailService.API.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Web.Configuration;

namespace GALRANIA.Flight.EmailService.API.EmailManager
{
    public class MailManager
    {
        /// <summary>
        /// Nothing is awaited before the attachment loop, so reading the config and the files runs
        /// synchronously on the caller's thread.
        /// </summary>
        public async Task SendMail(MailData mailData)
        {
            NameValueCollection appSettings = WebConfigurationManager.AppSettings;
            var apiUrl = appSettings["MailApiUrl"]; // store this in web.config

            var msg = new MessageDto
            {
                From = appSettings["FROMNAME"],
                SmtpServer = appSettings["HOST"],
                Port = int.Parse(appSettings["PORT"]),
                UserNameFrom = appSettings["SMTP_USERNAME"],
                PasswordFrom = appSettings["SMTP_PASSWORD"],
                Ssl = bool.TryParse(appSettings["EnableSsl"], out var sslVal) ? sslVal : true,
                To = new List<string> { mailData.Email },
                Cc = mailData.CcEmails ?? new List<string>(),
                Bcc = string.IsNullOrEmpty(appSettings["BCC"])
                    ? new List<string>()
                    : appSettings["BCC"].Split(',').ToList(),
                Subject = mailData.Subject,
                Content = mailData.Body,
                Attachments = new List<AttachmentDto>()
            };

            // Attachments
            if (mailData.HasPDF && mailData.FilePath != null)
            {
                foreach (var file in mailData.FilePath)
                {
                    // Paths that do not exist are skipped without a log entry; each existing file
                    // is read whole into memory, and base64 makes it about a third larger.
                    if (File.Exists(file))
                    {
                        var fileBytes = File.ReadAllBytes(file);
                        msg.Attachments.Add(new AttachmentDto
                        {
                            FileName = Path.GetFileName(file),
                            FileContentBase64 = Convert.ToBase64String(fileBytes)
                        });
                    }
                }
            }

            try
            {
                using (var client = new HttpClient())
                {
                    // Default Newtonsoft settings are used, so the SMTP username and password
                    // travel in the request body with the message.
                    var json = JsonConvert.SerializeObject(msg);
                    var content = new StringContent(json, Encoding.UTF8, "application/json");

                    // ---------------------------
                    // Call Email API
                    // ---------------------------
                    SimpleLogger.Log("Calling Email API...");
                    // A non-success status code throws once the response body is logged.
                    var response = await client.PostAsync(apiUrl, content);
                    var responseString = await response.Content.ReadAsStringAsync();

                    SimpleLogger.Log("Email API Response: " + responseString);
                    response.EnsureSuccessStatusCode();
                }
            }
            catch (Exception ex)
            {
                // Only the message is logged, then the original exception is rethrown with its
                // stack trace intact.
                SimpleLogger.Log("Error calling Email API: " + ex.Message);
                throw;
            }
        }
    }

    // ----------------------------
    // DTO Classes for API
    // ----------------------------
    public class MessageDto
    {
        /// <summary>
        /// Json.NET writes these property names as declared, so they form the field names the mail
        /// API receives.
        /// </summary>
        public string From { get; set; }
        public string SmtpServer { get; set; }
        public int Port { get; set; }
        public string UserNameFrom { get; set; }
        public string PasswordFrom { get; set; }
        public bool Ssl { get; set; }
        public List<string> To { get; set; }
        public List<string> Cc { get; set; }
        public List<string> Bcc { get; set; }
        public string Subject { get; set; }
        public string Content { get; set; }
        public List<AttachmentDto> Attachments { get; set; }
    }

    public class AttachmentDto
    {
        public string FileName { get; set; }
        public string FileContentBase64 { get; set; }
    }

    public static class SimpleLogger
    {
        /// <summary>
        /// Computed once at type initialization by plain concatenation, which relies on
        /// BaseDirectory ending with a path separator.
        /// </summary>
        private static readonly string logFilePath = AppDomain.CurrentDomain.BaseDirectory + @"Logs\log.txt";

        public static void Log(string message)
        {
            try
            {
                string logMessage = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} - {message}";
                string directory = Path.GetDirectoryName(logFilePath);

                if (!Directory.Exists(directory))
                    Directory.CreateDirectory(directory);

                // Each call opens, appends to and closes the file; if another writer holds it, the
                // exception falls into the catch below and that entry is dropped.
                File.AppendAllText(logFilePath, logMessage + Environment.NewLine);
            }
            catch (Exception)
            {
                // Logging should never crash the app
            }
        }
    }
}
