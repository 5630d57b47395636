/*
 * Tests EmailService against a real SMTP server that runs inside the test process on a free
 * loopback port. SmtpFixture starts that server once for the EmailTests class. KeepingStore parses
 * each received message into the shared bag, and the tests then find each message by its
 * recipient. Because To uses Single, each recipient address may be used by only one send across
 * the whole class.
 */
using System;
using System.Buffers;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using EvmeLio.Email;
using Microsoft.Extensions.Options;
using MimeKit;
using SmtpServer;
using SmtpServer.ComponentModel;
using SmtpServer.Protocol;
using SmtpServer.Storage;
using Xunit;
using ZenviVexAdminModels.EmailModel;
using ZenviVexAdminModels.UtilityModel;

namespace EvmeLio.Tests
{
    /// <summary>An SMTP server on 127.0.0.1 that keeps every message it receives.</summary>
    public sealed class SmtpFixture : IDisposable
    {
        /// <summary>
        /// Keeps the server's StartAsync loop running until Dispose cancels it.
        /// </summary>
        private readonly CancellationTokenSource stop = new CancellationTokenSource();

        /// <summary>
        /// A concurrent collection, because the server adds messages on its own tasks while tests
        /// read them.
        /// </summary>
        public ConcurrentBag<MimeMessage> Messages { get; } = new ConcurrentBag<MimeMessage>();

        /// <summary>
        /// The initializer runs before the constructor body, so the endpoint built below gets this
        /// port.
        /// </summary>
        public int Port { get; } = LocalServer.FreePort();

        public SmtpFixture()
        {
            var options = new SmtpServerOptionsBuilder().ServerName("localhost")
                .Endpoint(e => e.Endpoint(new IPEndPoint(IPAddress.Loopback, Port))).Build();
            var services = new SmtpServer.ComponentModel.ServiceProvider();
            // Registers the store that feeds received messages into Messages.
            services.Add(new KeepingStore(Messages));
            // Discarded rather than awaited, so the server keeps running in the background. The
            // next line blocks until the port accepts connections, so the first test cannot
            // connect too early.
            _ = new SmtpServer.SmtpServer(options, services).StartAsync(stop.Token);
            LocalServer.WaitUntilListening(Port);
        }

        public MimeMessage To(string address)
        {
            // Single throws on zero or several matches, so a missing mail or a duplicate send
            // fails the test.
            return Messages.Single(m => m.To.Mailboxes.Any(b => b.Address == address));
        }

        public void Dispose()
        {
            stop.Cancel();
        }
    }

    public class KeepingStore : MessageStore
    {
        private readonly ConcurrentBag<MimeMessage> messages;

        public KeepingStore(ConcurrentBag<MimeMessage> messages)
        {
            this.messages = messages;
        }

        public override Task<SmtpResponse> SaveAsync(ISessionContext context, IMessageTransaction transaction,
            ReadOnlySequence<byte> buffer, CancellationToken cancellationToken)
        {
            // The raw message bytes are copied into one array and parsed by MimeKit.
            messages.Add(MimeMessage.Load(new MemoryStream(buffer.ToArray())));
            // An Ok reply makes the sending client treat the message as delivered.
            return Task.FromResult(SmtpResponse.Ok);
        }
    }

    /// <summary>
    /// xUnit creates one SmtpFixture for all tests in this class and disposes it after the last
    /// one.
    /// </summary>
    public class EmailTests : IClassFixture<SmtpFixture>
    {
        private readonly SmtpFixture smtp;
        private readonly IEmailService emailService;

        public EmailTests(SmtpFixture smtp)
        {
            this.smtp = smtp;
            emailService = new EmailService(Options.Create(new SmtpOptions
            {
                Host = "127.0.0.1",
                Port = smtp.Port,
                Username = "user",
                Password = "secret",
                From = "noreply@evmelio.test",
                ReplyDisplayName = "Sample Store",
                ReplyTo = "support@evmelio.test"
            }));
        }

        [Fact]
        public async Task SendsHtmlEmailWithAndWithoutAttachment()
        {
            // A fixed file name, so the attachment name checked below is known.
            var attachment = Path.Combine(Path.GetTempPath(), "evmelio-invoice.txt");
            File.WriteAllText(attachment, "invoice 42");

            // Both sends are awaited, and the store adds a message before answering Ok, so the bag
            // already holds both messages when they are looked up below.
            await emailService.SendEmailAsync("plain@evmelio.test", "Welcome", "<b>Hello</b>");
            await emailService.SendEmailWithAttachmentAsync("attached@evmelio.test", "Invoice", "<p>Attached</p>", attachment);
            // Opening with FileShare.None throws IOException if the service still holds the
            // attachment open, so this checks that the handle was released.
            using (File.Open(attachment, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
            }

            var plain = smtp.To("plain@evmelio.test");
            Assert.Equal("Welcome", plain.Subject);
            Assert.Equal("<b>Hello</b>", plain.HtmlBody.Trim());
            // The display name is expected from ReplyDisplayName and the address from From.
            Assert.Equal("\"Sample Store\" <noreply@evmelio.test>", plain.From.ToString());
            Assert.Equal("support@evmelio.test", plain.ReplyTo.Mailboxes.Single().Address);
            var part = (MimePart)smtp.To("attached@evmelio.test").Attachments.Single();
            Assert.Equal("evmelio-invoice.txt", part.FileName);
            Assert.Equal("invoice 42", new StreamReader(part.Content.Open()).ReadToEnd());
        }

        [Fact]
        public async Task SendsTemplatedEmails()
        {
            var invitation = Path.Combine(Path.GetTempPath(), "evmelio-invitation.txt");
            File.WriteAllText(invitation, "invitation");

            // The '&' in the link lets the test below check HTML encoding.
            await emailService.SendForgotPasswordEmailAsync(new ForgotPasswordEmailSendModel { Email = "forgot@evmelio.test", Link = "https://evmelio.test/reset?id=7&key=a" });
            await emailService.SendEnquiryEmailAsync(new ForgotPasswordEmailSendModel { Email = "enquiry@evmelio.test" });
            // Types 1 and 2 are expected to name different sites, Sample Store and Sample Press,
            // in both subject and body.
            await emailService.SendEnquiryEmailToAdminAsync(new EnquiryEmailModel { TypeOfEnquiry = 1, AdminEmail = "store@evmelio.test" });
            await emailService.SendEnquiryEmailToAdminAsync(new EnquiryEmailModel { TypeOfEnquiry = 2, AdminEmail = "press@evmelio.test" });
            // Link carries a file path here, and the invitation is expected to send that file as
            // its attachment.
            await emailService.SendInvitationWithAttachmentEmailAsync(new ForgotPasswordEmailSendModel { Email = "invited@evmelio.test", Link = invitation });
            await emailService.SendInvitationForAdminEmailAsync(new InvitationEmailSendModel { AdminEmail = "admin@evmelio.test" });

            var forgot = smtp.To("forgot@evmelio.test");
            Assert.Equal("Sample Store | Password Reset", forgot.Subject);
            Assert.Contains("Hello forgot@evmelio.test,", forgot.HtmlBody);
            // The '&' is expected as &amp; inside the href attribute.
            Assert.Contains("href=\"https://evmelio.test/reset?id=7&amp;key=a\"", forgot.HtmlBody);
            Assert.Equal("Sample Store | Enquiry", smtp.To("enquiry@evmelio.test").Subject);
            Assert.Contains("Hello enquiry@evmelio.test,", smtp.To("enquiry@evmelio.test").HtmlBody);
            Assert.Equal("Sample Store | Enquiry", smtp.To("store@evmelio.test").Subject);
            Assert.Contains("received on Sample Store.", smtp.To("store@evmelio.test").HtmlBody);
            Assert.Equal("Sample Press | Enquiry", smtp.To("press@evmelio.test").Subject);
            Assert.Contains("received on Sample Press.", smtp.To("press@evmelio.test").HtmlBody);
            var invited = smtp.To("invited@evmelio.test");
            Assert.Contains("Hello invited@evmelio.test,", invited.HtmlBody);
            Assert.Equal("evmelio-invitation.txt", ((MimePart)invited.Attachments.Single()).FileName);
            Assert.Equal("New Query received", smtp.To("admin@evmelio.test").Subject);
            Assert.Contains("for admin@evmelio.test.", smtp.To("admin@evmelio.test").HtmlBody);
            // No '{' may remain in any body, meaning every template placeholder was filled. The
            // check covers all messages the shared server has received, including the other test's
            // if it ran first.
            Assert.DoesNotContain(smtp.Messages, m => m.HtmlBody.Contains('{'));
        }
    }
}
