/*
 * Whenever this layout gets a parent that implements IHintContainerHolder, it stores itself as
 * that holder's HintContainer.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalreRel.Views
{
    public class HintLayout : AbsoluteLayout
    {
        public HintLayout() : base()
        {
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();

            if (Parent != null)
            {
                if (Parent is IHintContainerHolder)
                {
                    IHintContainerHolder holder = (IHintContainerHolder)Parent;

                    // The holder gets only a weak reference, which does not keep this layout
                    // alive.
                    holder.HintContainer = new System.WeakReference(this);
                }
            }
        }
    }
}
