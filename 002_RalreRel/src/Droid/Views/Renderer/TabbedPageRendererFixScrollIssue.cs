/*
 * Renders Xamarin.Forms TabbedPage on Android with a scrollable, fill-gravity tab strip. After the
 * base renderer builds its views, it takes child view 1 as the TabLayout and records the selected
 * tab. It then switches the tab mode and selects the recorded tab again after 200 ms through a
 * Handler.
 */
using RalreRel.Droid.Views.Renderer;
using Android.Content;
using Android.OS;
using Android.Support.Design.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms.Platform.Android.AppCompat;

[assembly: ExportRenderer(typeof(TabbedPage), typeof(TabbedPageRendererFixScrollIssue))]
namespace RalreRel.Droid.Views.Renderer
{
    /// <summary>
    /// Force Xamarin TabbedView to create all fragment to avoid scroll issue on fragment when they are not selected
    /// </summary>
    public class TabbedPageRendererFixScrollIssue : TabbedPageRenderer
    {

        TabLayout TabLayout;

        public TabbedPageRendererFixScrollIssue(Context parContext) : base(parContext)
        {
            TabLayout = null;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<TabbedPage> e)
        {
            base.OnElementChanged(e);

            // Requires the base renderer to put the TabLayout at child index 1; any other layout
            // makes this cast fail.
            TabLayout = (TabLayout)GetChildAt(1);

            int selectPosition = TabLayout.SelectedTabPosition;

            TabLayout.TabMode = TabLayout.ModeScrollable;
            TabLayout.TabGravity = TabLayout.GravityFill;

            Handler handler = new Handler();
            // The delayed selection restores the tab that was selected before the mode change.
            handler.PostDelayed(() =>
            {
                TabLayout.GetTabAt(selectPosition).Select();
            }, 200);
        }
    }
}
