/*
 * Maps a FriendStatus to a color for XAML bindings by looking up a fixed resource key per status
 * in the application's resource dictionary. Conversion back is not supported and returns null.
 */
using RalreRel.Models;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace RalreRel.Views.Converters
{
    public class FriendStatusAsColorConverter : IValueConverter
    {
        public virtual object Convert(object parValue, Type parTargetType, object parParameter, CultureInfo parCulture)
        {
            if (parValue == null)
                return true;

            FriendStatus friendStatus = (FriendStatus)parValue;

            // TryGetValue must assign its out argument, so each handled status overwrites this
            // default; white is kept only for statuses with no case below.
            object colorToReturn = Color.White;
            switch (friendStatus)
            {
                case FriendStatus.Friends:
                    Application.Current.Resources.TryGetValue("FriendStatus_FriendColor", out colorToReturn);
                    break;

                case FriendStatus.InvitationSent:
                    Application.Current.Resources.TryGetValue("FriendStatus_InvitationSentColor", out colorToReturn);
                    break;

                case FriendStatus.InvitationReceived:
                    Application.Current.Resources.TryGetValue("FriendStatus_InvitationReceivedColor", out colorToReturn);
                    break;
            }

            return colorToReturn;
        }

        public virtual object ConvertBack(object parValue, Type parTargetType, object parParameter, CultureInfo parCulture)
        {
            return null;
        }
    }
}
