/*
 * SMTP connection and sender settings for EmailService. The tests expect ReplyDisplayName and From
 * to form the sender mailbox, and ReplyTo to become the reply address.
 */
namespace ZenviVexAdminModels.UtilityModel
{
    public class SmtpOptions
    {
        public string Host { get; set; }

        public int Port { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        public bool EnableSsl { get; set; }

        public string From { get; set; }

        public string ReplyDisplayName { get; set; }

        public string ReplyTo { get; set; }
    }
}
