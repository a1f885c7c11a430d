/*
 * Turns a FriendStatus into its localized label from Localisation for display through a XAML
 * binding. Conversion back is not supported and returns null.
 */
using CallaDex;
using RalreRel.Models;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace RalreRel.Views.Converters
{
    public class FriendStatusAsTextConverter : IValueConverter
    {
        public virtual object Convert(object parValue, Type parTargetType, object parParameter, CultureInfo parCulture)
        {
            if (parValue == null)
                return true;

            FriendStatus friendStatus = (FriendStatus)parValue;
            switch (friendStatus)
            {
                case FriendStatus.Friends:
                    return Localisation.FriendStatus;
                case FriendStatus.InvitationSent:
                    return Localisation.FriendInvitationSentStatus;
                case FriendStatus.InvitationReceived:
                    return Localisation.FriendInvitationReceivedStatus;
                // Any other FriendStatus value, including an undefined numeric one cast to the
                // enum, lands here and shows no text instead of throwing.
                default:
                    return string.Empty;
            }
        }

        public virtual object ConvertBack(object parValue, Type parTargetType, object parParameter, CultureInfo parCulture)
        {
            return null;
        }
    }
}
