/*
 * Builds templated emails by reading an HTML file from disk, filling {Property} placeholders from
 * a model and handing the result to an IEmailService. Template paths are relative, so they resolve
 * against the process working directory. ReplaceTemplateFields is the shared step, and each Send
 * method differs only in its template file, model type, subject and recipient.
 */
using ZenviVexAdminModels.EmailModel;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace EvmeLio.Email
{
    public static class EmailServiceExtensions
    {
        /// <summary>
        /// The lazy pattern finds each {Name} token separately, so {A}{B} yields two matches rather
        /// than one spanning both.
        /// </summary>
        public static string ReplaceTemplateFields(string template, object model)
        {
            var regex = new Regex("{(.*?)}");
            foreach (Match match in regex.Matches(template))
            {
                var fieldName = match.Value.Replace("{", "").Replace("}", "");
                // The lookup is for a public instance property with the exact name, and a token
                // with no matching property stays in the text unchanged.
                var propInfo = model.GetType().GetProperty(fieldName);
                if (propInfo != null)
                {
                    // Only string properties give a value, and a non-string or null property
                    // becomes an empty string. Values are HTML-encoded, so a Name of A&B inserts
                    // A&amp;B.
                    var newValue = WebUtility.HtmlEncode(propInfo.GetValue(model) as string) ?? string.Empty;
                    // Replace swaps every occurrence, so a token repeated in the template is
                    // filled on its first match and later matches find nothing left to replace.
                    template = template.Replace(match.Value, newValue);
                }
            }
            return template;
        }

        public static Task SendForgotPasswordEmailAsync(this IEmailService emailService,
                                                ForgotPasswordEmailSendModel model)
        {
            var strForgotPasswordTemplate = File.ReadAllText("Templates/Email/ForgotPasswordEmailTemplate.html");
            strForgotPasswordTemplate = ReplaceTemplateFields(strForgotPasswordTemplate, model);
            return emailService.SendEmailAsync(model.Email, "Sample Store | Password Reset", strForgotPasswordTemplate);
        }

        public static Task SendEnquiryEmailAsync(this IEmailService emailService,
                                                ForgotPasswordEmailSendModel model)
        {
            var strEnquiryTemplate = File.ReadAllText("Templates/Email/EnquiryEmailTemplate.html");
            strEnquiryTemplate = ReplaceTemplateFields(strEnquiryTemplate, model);
            return emailService.SendEmailAsync(model.Email, "Sample Store | Enquiry", strEnquiryTemplate);
        }

        public static Task SendEnquiryEmailToAdminAsync(this IEmailService emailService,
                                                EnquiryEmailModel model)
        {
            var strEnquiryForAdminTemplate = File.ReadAllText("Templates/Email/EnquiryEmailForAdminTemplate.html");

            // The website name is set on the model before substitution so that a {Website} token
            // in the template sees it. TypeOfEnquiry 1 picks the first name and any other value
            // picks the second.
            if (model.TypeOfEnquiry == 1)
                model.Website = "Sample Store";
            else
                model.Website = "Sample Press";

            strEnquiryForAdminTemplate = ReplaceTemplateFields(strEnquiryForAdminTemplate, model);
            return emailService.SendEmailAsync(model.AdminEmail, model.Website + " | Enquiry", strEnquiryForAdminTemplate);
        }

        public static Task SendInvitationWithAttachmentEmailAsync(this IEmailService emailService,
                                                ForgotPasswordEmailSendModel model)
        {
            var strInvitationTemplate = File.ReadAllText("Templates/Email/InvitationEmailTemplate.html");
            strInvitationTemplate = ReplaceTemplateFields(strInvitationTemplate, model);
            // model.Link is passed on as the attachment, so it must be a readable file path.
            return emailService.SendEmailWithAttachmentAsync(model.Email, "Sample Store | Enquiry", strInvitationTemplate, model.Link);
        }

        public static Task SendInvitationForAdminEmailAsync(this IEmailService emailService,
                                                InvitationEmailSendModel model)
        {
            var strInvitationForAdminTemplate = File.ReadAllText("Templates/Email/InvitationSentToAdmin.html");
            strInvitationForAdminTemplate = ReplaceTemplateFields(strInvitationForAdminTemplate, model);
            return emailService.SendEmailAsync(model.AdminEmail, "New Query received", strInvitationForAdminTemplate);
        }
    }
}
