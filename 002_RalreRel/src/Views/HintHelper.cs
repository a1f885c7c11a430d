/*
 * Finds a view's nearest ancestor that implements IHintContainerHolder, and gives the view's
 * position relative to that holder by adding up the X and Y offsets along the way. If no holder is
 * met before the App, the result is (-1, -1) and the out value is null.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

namespace RalreRel.Views
{
    public class HintHelper
    {
        public static (double, double) GetScreenCoordinatesFromHintContainer(VisualElement view, out IHintContainerHolder outHintContainerFound)
        {
            double x = view.X;
            double y = view.Y;

            outHintContainerFound = null;

            // A view placed directly under the App has no holder above it.
            if (view.Parent.GetType() != typeof(App))
            {
                VisualElement parent = (VisualElement)view.Parent;

                // A holder right above the view is found at once, with no offset added.
                if (parent is IHintContainerHolder)
                {
                    outHintContainerFound = (IHintContainerHolder)parent;
                    parent = null;
                }

                while (parent != null)
                {
                    // For example, a view at (10, 5) inside a layout at (0, 40) whose parent is
                    // the holder gives (10, 45).
                    x += parent.X;
                    y += parent.Y;

                    // Reaching the App ends the walk with no holder, so the method returns (-1,
                    // -1).
                    if (parent.Parent.GetType() == typeof(App))
                        parent = null;
                    else
                    {
                        if (parent.Parent is IHintContainerHolder)
                        {
                            outHintContainerFound = (IHintContainerHolder)(parent.Parent);
                            break;
                        }

                        parent = (VisualElement)parent.Parent;
                    }
                }
            }

            if (outHintContainerFound == null)
                return (-1, -1);

            return (x, y);
        }
    }
}
