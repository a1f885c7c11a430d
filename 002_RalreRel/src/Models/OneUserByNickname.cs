/*
 * Pairs a user id with shared info; its string form is the nickname, or an empty string when there
 * is no info.
 */
namespace RalreRel.Models {
    public class OneUserByNickname {

        public string _id { get; set; } = string.Empty;
        public OneUserInfo shared_info { get; set; }

        public override string ToString() {
            if (shared_info == null)
            {
                return "";
            }
            return shared_info.nickname;
        }
    }
}
