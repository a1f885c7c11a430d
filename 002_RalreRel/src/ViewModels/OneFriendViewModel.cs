/*
 * Wraps one friend record for an expandable list row and derives two flags from its invitation
 * status, both false while no friend is set.
 */
using Newtonsoft.Json;

using Xamarin.Forms;

using CallaDex;

using RalreRel.Models;
using RalreRel.Services;
using RalreRel.Helpers;


namespace RalreRel.ViewModels
{
    public class OneFriendViewModel : ExpandableViewModel
    {
        public OneFriend friend { get; set; }

        public bool can_accept_invitation { get { return friend != null && friend.invitation_status == FriendStatus.InvitationReceived; } }
        public bool is_friend { get { return friend != null && friend.invitation_status == FriendStatus.Friends; } }
    }
}
