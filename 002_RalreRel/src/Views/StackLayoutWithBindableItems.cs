/*
 * Shows a bindable sequence of items as the children of a StackLayout, creating one view per item
 * from ItemTemplate with that item as its BindingContext. Setting ItemsSource moves the change
 * subscription from the old collection to the new one and rebuilds the children. After that, any
 * change event from the collection clears and rebuilds every child.
 */
using System.Collections;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace RalreRel.Views
{
    public class StackLayoutWithBindableItems : StackLayout
    {
        public StackLayoutWithBindableItems()
        {
        }

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public DataTemplate ItemTemplate { get; set; }

        /// <summary>
        /// propertyChanged calls ItemsSourceChanged each time a new value is set, null included.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty =
                            BindableProperty.Create("ItemsSource",
                                typeof(IEnumerable),
                                typeof(StackLayoutWithBindableItems),
                                defaultValue: null,
                                propertyChanged: ItemsSourceChanged);

        private static void ItemsSourceChanged(BindableObject parObj, object parOldItemSources, object parNewItemSources)
        {
            var stackLayout = (StackLayoutWithBindableItems)parObj;

            // Unsubscribing keeps a replaced collection from rebuilding this layout later.
            if (parOldItemSources is INotifyCollectionChanged oldCollection)
            {
                oldCollection.CollectionChanged -= stackLayout.ItemsSourceCollectionChanged;
            }

            if (parNewItemSources is INotifyCollectionChanged newCollection)
            {
                newCollection.CollectionChanged += stackLayout.ItemsSourceCollectionChanged;
            }

            // A plain IEnumerable raises no events, so a synthetic Reset builds the first set of
            // children.
            var args = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset);

            stackLayout.ItemsSourceCollectionChanged(null, args);

        }

        private void ItemsSourceCollectionChanged(object parSender, NotifyCollectionChangedEventArgs parArgs)
        {

            // The event's action is ignored: adding one item to three rebuilds all four views.
            Children.Clear();

            if(ItemsSource != null)
            {
                foreach (var newItem in ItemsSource)
                {
                    object content = ItemTemplate.CreateContent();
                    View view = (View)content;
                    if (view != null)
                    {
                        view.BindingContext = newItem;
                    }
                    Children.Add(view);
                }
            }
        }
    }
}
