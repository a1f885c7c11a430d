/*
 * Four relationship states between users, including a pending invitation in either direction.
 */
namespace RalreRel.Models
{
    public enum FriendStatus
    {
        NotFriend,
        Friends,
        InvitationReceived,
        InvitationSent
    }
}
