/*
 * Carries an enquiry type number, a website string and the admin address an enquiry mail goes to.
 */
namespace ZenviVexAdminModels.EmailModel
{
    public class EnquiryEmailModel
    {
        public int TypeOfEnquiry { get; set; }

        public string Website { get; set; }

        public string AdminEmail { get; set; }
    }
}
