/*
 * Holds only the address an admin invitation mail is sent to.
 */
namespace ZenviVexAdminModels.EmailModel
{
    public class InvitationEmailSendModel
    {
        public string AdminEmail { get; set; }
    }
}
