/*
 * Checks that a nickname is between 2 and 50 characters long, inclusive.
 */
using RalreRel.WebRequest;
using Newtonsoft.Json.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace RalreRel.Views
{
	public static class AccountPropertiesValidation
	{
        // Check on nickname
        public static bool IsNicknameValid(string parNickname)
        {
            return ((parNickname.Length >= 2) && (parNickname.Length <= 50));

        }
    } 
}
