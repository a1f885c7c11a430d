using System;
using System.Collections;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms;

namespace RalreRel.Views
{
    /// <summary>
    /// An Entry with a list of suggestions under it. The list is shown while Suggestions holds
    /// items; picking one (an item selected in SuggestionsListView, as a tap does) sets
    /// SelectedItem, hides the list and raises SelectedItemChanged. The text is left to the caller.
    /// </summary>
    public class AutoCompleteView : ContentView
    {
        public static readonly BindableProperty PlaceholderProperty = BindableProperty.Create(nameof(Placeholder), typeof(string), typeof(AutoCompleteView), null,
            propertyChanged: (parBindable, parOldValue, parNewValue) => ((AutoCompleteView)parBindable).EntryText.Placeholder = (string)parNewValue);

        public static readonly BindableProperty SuggestionsProperty = BindableProperty.Create(nameof(Suggestions), typeof(IEnumerable), typeof(AutoCompleteView), null,
            propertyChanged: OnSuggestionsChanged);

        private readonly Entry EntryText;

        public ListView SuggestionsListView { get; private set; }

        /// <summary>
        /// The Entry's event, raised for typing and for Text set from code alike.
        /// </summary>
        public event EventHandler<TextChangedEventArgs> TextChanged;
        public event EventHandler<SelectedItemChangedEventArgs> SelectedItemChanged;

        public AutoCompleteView()
        {
            EntryText = new Entry();
            EntryText.TextChanged += (parSender, parArgs) => TextChanged?.Invoke(this, parArgs);

            SuggestionsListView = new ListView { IsVisible = false, HasUnevenRows = true };
            SuggestionsListView.ItemSelected += OnSuggestionSelected;

            Content = new StackLayout { Spacing = 0, Children = { EntryText, SuggestionsListView } };
        }

        public string Placeholder
        {
            get { return (string)GetValue(PlaceholderProperty); }
            set { SetValue(PlaceholderProperty, value); }
        }

        public IEnumerable Suggestions
        {
            get { return (IEnumerable)GetValue(SuggestionsProperty); }
            set { SetValue(SuggestionsProperty, value); }
        }

        public string Text
        {
            get { return EntryText.Text; }
            set { EntryText.Text = value; }
        }

        public object SelectedItem { get; private set; }

        public DataTemplate SuggestionItemDataTemplate
        {
            get { return SuggestionsListView.ItemTemplate; }
            set { SuggestionsListView.ItemTemplate = value; }
        }

        public Color TextColor
        {
            get { return EntryText.TextColor; }
            set { EntryText.TextColor = value; }
        }

        public Color PlaceholderColor
        {
            get { return EntryText.PlaceholderColor; }
            set { EntryText.PlaceholderColor = value; }
        }

        public Color SuggestionBackgroundColor
        {
            get { return SuggestionsListView.BackgroundColor; }
            set { SuggestionsListView.BackgroundColor = value; }
        }

        // No search button nor search command: every caller turns them off, so these only keep
        // the values given in XAML.
        public bool ShowSearchButton { get; set; }
        public bool ExecuteOnSuggestionClick { get; set; }
        public Color SearchTextColor { get; set; }
        public Color SearchBackgroundColor { get; set; }

        private static void OnSuggestionsChanged(BindableObject parBindable, object parOldValue, object parNewValue)
        {
            AutoCompleteView view = (AutoCompleteView)parBindable;

            if (parOldValue is INotifyCollectionChanged oldCollection)
                oldCollection.CollectionChanged -= view.OnSuggestionsCollectionChanged;
            if (parNewValue is INotifyCollectionChanged newCollection)
                newCollection.CollectionChanged += view.OnSuggestionsCollectionChanged;

            view.SuggestionsListView.ItemsSource = (IEnumerable)parNewValue;
            view.OnSuggestionsCollectionChanged(view, null);
        }

        private void OnSuggestionsCollectionChanged(object parSender, NotifyCollectionChangedEventArgs parArgs)
        {
            SuggestionsListView.IsVisible = Suggestions != null && Suggestions.Cast<object>().Any();
        }

        private void OnSuggestionSelected(object parSender, SelectedItemChangedEventArgs parArgs)
        {
            // The reset below comes back here with null
            if (parArgs.SelectedItem == null)
                return;

            SelectedItem = parArgs.SelectedItem;
            SuggestionsListView.IsVisible = false;
            SelectedItemChanged?.Invoke(this, parArgs);

            // Unselected so that the same suggestion can be picked again
            SuggestionsListView.SelectedItem = null;
        }
    }
}
