/*
 * Pairs a friend's id and invitation status with the user info that friend shares.
 */
namespace RalreRel.Models {
    public class OneFriend {
        public string friend_id { get; set; } = string.Empty;
        public FriendStatus invitation_status { get; set; }
        
        public OneUserInfo shared_infos { get; set; }
    }
}
