/*
 * Contract for sending one email, optionally with a file attached by its path.
 */
using System.Threading.Tasks;

namespace EvmeLio.Email
{
    public interface IEmailService
    {
        Task SendEmailAsync(string email, string subject, string message);
        Task SendEmailWithAttachmentAsync(string email, string subject, string message,string Attachement);
    }

}
