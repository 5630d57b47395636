/*
 * Sends HTML email through SMTP using host, port, credentials and sender settings bound once at
 * construction. Both public send methods delegate to an Execute variant. Each call builds a fresh
 * SmtpClient and MailMessage and disposes them when the method finishes, so no connection is kept
 * between sends. The attachment variant differs only in adding a file read from a disk path.
 */
using ZenviVexAdminModels.UtilityModel;
using Microsoft.Extensions.Options;
using System.Net;
using System.Net.Mail;
using System.Threading.Tasks;

namespace EvmeLio.Email
{
    public class EmailService : IEmailService
    {
        SmtpOptions SmtpOptions { get; }

        public EmailService(IOptions<SmtpOptions> smtpOptions)
        {
            SmtpOptions = smtpOptions.Value;
        }

        public Task SendEmailAsync(string email, string subject, string message)
        {
            return Execute(subject, message, email);
        }

        public Task SendEmailWithAttachmentAsync(string email, string subject, string message,string Attachement)
        {
            return ExecuteWithAttachment(subject, message, email, Attachement);
        }

        public async Task Execute(string subject, string message, string email)
        {
            // UseDefaultCredentials is false, so the credentials from the options replace the
            // process identity.
            using var smtpClient = new SmtpClient()
            {
                UseDefaultCredentials = false,
                Credentials = new NetworkCredential(SmtpOptions.Username, SmtpOptions.Password),
                Port = SmtpOptions.Port,
                Host = SmtpOptions.Host,
                DeliveryMethod = SmtpDeliveryMethod.Network,
                EnableSsl = SmtpOptions.EnableSsl
            };
            // The sender shows ReplyDisplayName as its display name, and the body is sent as HTML,
            // so the message text is read as markup.
            using var mail = new MailMessage
            {
                From = new MailAddress(SmtpOptions.From, SmtpOptions.ReplyDisplayName),
                Subject = subject,
                IsBodyHtml = true,
                Body = message
            };
            mail.ReplyToList.Add(SmtpOptions.ReplyTo);
            // MailAddressCollection.Add parses the string, so a comma-separated list reaches
            // several recipients and a malformed address throws FormatException.
            mail.To.Add(email);
            await smtpClient.SendMailAsync(mail);
        }


        public async Task ExecuteWithAttachment(string subject, string message, string email,string Attachement)
        {
            using var smtpClient = new SmtpClient()
            {
                UseDefaultCredentials = false,
                Credentials = new NetworkCredential(SmtpOptions.Username, SmtpOptions.Password),
                Port = SmtpOptions.Port,
                Host = SmtpOptions.Host,
                DeliveryMethod = SmtpDeliveryMethod.Network,
                EnableSsl = SmtpOptions.EnableSsl
            };
            using var mail = new MailMessage
            {
                From = new MailAddress(SmtpOptions.From, SmtpOptions.ReplyDisplayName),
                Subject = subject,
                IsBodyHtml = true,
                Body = message
            };
            // Attachement is a file path that is opened here, and disposing the message at the end
            // of the method releases the file handle.
            mail.Attachments.Add(new Attachment(Attachement));
            mail.ReplyToList.Add(SmtpOptions.ReplyTo);
            mail.To.Add(email);
            await smtpClient.SendMailAsync(mail);
        }
    }
}
