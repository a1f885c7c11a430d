/*
 * Name string that identifies page stack change events.
 */
namespace RalreRel.Views
{
    public static class PageStackChangeEvent
    {
        public const string EventName = "PageStackChangeEvent";
    }
}
