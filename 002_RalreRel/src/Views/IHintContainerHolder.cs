
/*
 * Holds a hint container through a weak reference, so the holder does not keep it alive.
 */
namespace RalreRel.Views
{
    public interface IHintContainerHolder
    {
        System.WeakReference HintContainer { get; set; }
    }
}
