using System.Collections;
using Xamarin.Forms;

namespace RalreRel.Views.Behaviors
{
    /// <summary>
    /// Sets the ListView HeightRequest to the total height of its rows, optionally clipped so it
    /// does not extend past the bottom of its parent.
    /// </summary>
    public class ListAutoSizeBehavior : Behavior<ListView>
    {
        ///
        /// Need to be public to facilitate XML markup
        ///
        public bool MustFitToParent { get; set; } = true;

        private ListView _ListView;
        private int TheoricalHeightRequest;

        ITemplatedItemsView<Cell> Cells => _ListView;

        protected override void OnAttachedTo(ListView bindable)
        {
            bindable.ItemAppearing += OnItemAppearing;
            bindable.ItemDisappearing += OnItemDisappearing;
            _ListView = bindable;
        }

        protected override void OnDetachingFrom(ListView bindable)
        {
            bindable.ItemDisappearing -= OnItemDisappearing;
            bindable.ItemAppearing -= OnItemAppearing;
            _ListView = null;
            // Resetting the cache makes a later attach measure the row again.
            RowHeight = -1;
            TheoricalHeightRequest = 0;
        }

        void OnItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            UpdateHeight(e.Item, true);
        }

        void OnItemDisappearing(object sender, ItemVisibilityEventArgs e)
        {
            UpdateHeight(e.Item, false);
        }

        void UpdateHeight(object parItem, bool parAddHeight)
        {
            int oneRowHeight = 0;

            if (_ListView.HasUnevenRows)
            {
                // With uneven rows, the height is a running total adjusted per appearing and
                // disappearing item, so it reflects only the rows those events reported.
                oneRowHeight = MeasureRowHeight(parItem);

                if (parAddHeight)
                    TheoricalHeightRequest += oneRowHeight;
                else
                    TheoricalHeightRequest -= oneRowHeight;
            }
            else
            {
                if (RowHeight == -1)
                {
                    // This 'if' allows us to compute the height of the cell just once, and reuse it for the rest
                    // Performance wise speaking, computing is really intensive, so it's not recommended to measure
                    // each time a row appears.
                    oneRowHeight = MeasureRowHeight(parItem);
                    RowHeight = oneRowHeight;
                }
                else
                    oneRowHeight = RowHeight;


                ///
                /// On first call, the parent that we get is the source ListView (not the layout).
                ///
                /// Terminology:
                /// * Screen = user screen, actual phone screen
                /// * Layout = frame, stacklayout, absolute layout, whatever Layout object
                ///

                int nbCells = 0;
                IEnumerable itemSource = _ListView.ItemsSource;
                IList list = itemSource as IList;


                if (list != null)
                    nbCells = list.Count;
                else
                {
                    // An ItemsSource that is not an IList is enumerated in full just to count it.
                    foreach (var parcourt in _ListView.ItemsSource)
                        ++nbCells;
                }

                // With even rows, it is the cached row height times the item count, recomputed on
                // every event. For example, 12 items × 44 = 528.
                TheoricalHeightRequest = nbCells * RowHeight;
            }


            // Question is, is the theorical height exceeding the layout capacity ?
            // If so, we should gently leave room for something else in the view hierarchy, here we detract the extra height.
            if (MustFitToParent)
            {
                var parent = _ListView.Parent;
                var parentLayout = parent as VisualElement;
                if (parentLayout != null)
                {
                    // The list's Y is relative to its parent, so the parent's bottom is its Height.
                    double parentLayoutHeightMax = parentLayout.Height;
                    double thisListViewHeightMax = _ListView.Y + TheoricalHeightRequest;
                    double height = TheoricalHeightRequest;
                    // For example, a parent with Y 0 and Height 600, and the list at Y 100 with
                    // 700 requested, gives a bottom of 800. That is 200 too far, so the height
                    // becomes 500.
                    if (thisListViewHeightMax > parentLayoutHeightMax)
                        height -= (thisListViewHeightMax - parentLayoutHeightMax);

                    _ListView.HeightRequest = height;
                    return;
                }
            }

            _ListView.HeightRequest = TheoricalHeightRequest;
        }


        int MeasureRowHeight(object item)
        {
            var itemTemplate = _ListView.ItemTemplate;
            // A throwaway cell from the template, bound to the item so that data-dependent heights
            // are measured.
            var cell = (Cell)itemTemplate.CreateContent();
            cell.BindingContext = item;
            // Outside a list a cell's RenderHeight is only the default height, so a view cell's
            // content is measured.
            var height = cell is ViewCell viewCell ? viewCell.View.Measure(_ListView.Width, double.PositiveInfinity).Request.Height : cell.RenderHeight;

            // Round a fractional height up to the next whole unit
            var diff = height % 1;

            // For example, 44.3 becomes 45, and whole values stay unchanged.
            if (diff > 0)
                height = height - diff + 1;

            return (int)height;
        }
        int RowHeight = -1;
    }
}
