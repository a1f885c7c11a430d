/*
 * Page stacks per section; __LENGTH__ equals 4, their count.
 */
namespace RalreRel.Views
{
    public enum EPageStackType
    {
        Calendar,
        CompetitionList,
        FriendList,
        More,
        __LENGTH__
    }
}
