/*
 * Recipient and link; the tests also reuse it where Link holds an attachment path.
 */
namespace ZenviVexAdminModels.EmailModel
{
    public class ForgotPasswordEmailSendModel
    {
        public string Email { get; set; }

        public string Link { get; set; }
    }
}
