/*
 * Checks address syntax by letting System.Net.Mail.MailAddress parse it.
 */
using System.Net.Mail;

namespace RalreRel.Helpers
{
    public class EmailValidator
    {
        public static bool IsEmailSyntaxValid(string parEmail)
        {
            if(parEmail.Length == 0)
            {
                return false;
            }
            try
            {
                var addr = new System.Net.Mail.MailAddress(parEmail);
                // The parser also accepts forms such as a display name with the address in angle
                // brackets; requiring the parsed Address to equal the whole input rejects them.
                return addr.Address == parEmail;
            }
            catch
            {
                return false;
            }
        }


    }
}
