/*
 * A Xamarin.Forms page that lists competitions, loads more of them as the user scrolls, and lets
 * the user filter by sport or search around the current position. The constructor makes the view
 * model the binding source and wires the scroll, GPS and empty-list handlers. OnAppearing binds
 * the view model's signals and refreshes filters and list, and OnDisappearing unbinds them, so the
 * two must stay paired. The sport filter popup opens one at a time, and when it closes its chosen
 * sports are applied to the last request, which is reloaded from page 0.
 */
using CallaDex;
using System;
using System.Linq;
using System.Threading.Tasks;
using RalreRel.Views.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RalreRel.ViewModels;
using Rg.Plugins.Popup.Services;
using RalreRel.Models;
using RalreRel.Services;
using Xamarin.Auth;
using RalreRel.Views.Converters;

namespace RalreRel.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CompetitionListPage : ContentPage, IHintContainerHolder
    {
        public WeakReference HintContainer { get; set; }

        CompetitionListViewModel ViewModel;
        LocationSelectorManager LocationSelector;
        /// <summary>
        /// Non-null while a sport filter popup is open, which blocks a second one from opening. It
        /// is cleared when that popup disappears.
        /// </summary>
        CompetitionFiltersPopUp CurrentFilterPopUp;

        public CompetitionListPage()
        {
            // The view model is set as BindingContext before InitializeComponent, so the XAML's
            // bindings already have their source when they are created.
            ViewModel = new CompetitionListViewModel();
            BindingContext = ViewModel;
            InitializeComponent();
            CurrentFilterPopUp = null;

            // This needs the autocomplete control, which exists only after InitializeComponent.
            LocationSelector = new LocationSelectorManager(LocationChooserAutoComplete, ViewModel);

            // check on listview scroll the item apparition to detect end of list
            CompetsListView.ItemAppearing += OnCompetItemAppearing;

            // check for GPS status changed
            ViewModel.GpsStatusChanged += OnGpsStatusChanged;
            // The event fires only on a change, so this call sets the icon for the starting GPS
            // state.
            OnGpsStatusChanged(this, ViewModel.IsGpsEnabled);

            // The converter gets the view model as well as CompetitionItems, so the empty-list
            // layout's visibility may depend on more than the item count.
            LayoutNoCompetFound.SetBinding(VisualElement.IsVisibleProperty,
                                         new Binding(nameof(ViewModel.CompetitionItems), BindingMode.Default, new MustShowNoCompetFoundConverter(this.ViewModel), null));
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // maybe come from login page, if so, reinitialise all to not have old data
            ViewModel.InitializeSportPropertyFiltersIFN();
            // Paired with UnbindSignals in OnDisappearing, so the signals are bound only while the
            // page is shown.
            ViewModel.BindSignals();

            // Re-syncs the icon, because the GPS state may have changed while the page was hidden.
            OnGpsStatusChanged(this, ViewModel.IsGpsEnabled);

            // add the current filter to the search
            ViewModel.UpdateSportPropertyFilters();
            UpdateSearchFilterImageIFN();

            await ViewModel.RefreshCompetListIFN();
        }

        protected override void OnDisappearing()
        {
            ViewModel.UnbindSignals();
            base.OnDisappearing();
        }

        public async Task ShowCompetDetail(string parCompetId)
        {
            var oSummary = new OneCompetitionSummary
            {
                _id = parCompetId
            };
            // The stack is popped to its root without animation before the detail page is pushed,
            // so the detail page lands directly above the root.
            await Navigation.PopToRootAsync(animated: false);
            await NavigationHelper.NavigateToPage(new CompetitionDetailPage(oSummary), this.Navigation, parAnimated: false);
        }

        async void OnCompetItemSelected(Object parSender, SelectedItemChangedEventArgs parArgs)
        {
            var selected = parArgs.SelectedItem as OneCompetitionSummary;
            if (selected != null)
            {
                await NavigationHelper.NavigateToPage(new CompetitionDetailPage(selected), this.Navigation);

                // Clearing the selection lets the same row be tapped again. The null
                // SelectedItemChanged this raises is ignored by the check above.
                CompetsListView.SelectedItem = null;
            }
        }

        /// <summary>
        /// Infinite scroll works here: when the last item becomes visible, the next page is loaded
        /// for the last request. With 20 items, item 19 appearing triggers it.
        /// </summary>
        async void OnCompetItemAppearing(Object parSender, ItemVisibilityEventArgs parArgs)
        {
            if (!ViewModel.IsBusyForCompetitionRequest
                && ViewModel.CompetitionItems.Count > 0
                && ViewModel.LastCompetitionRequest != null
                && ViewModel.CanLoadMoreCompetitionsForLastRequest)
            {
                if (parArgs.Item == ViewModel.CompetitionItems[ViewModel.CompetitionItems.Count - 1])
                {
                    // After a success the page moves on, for example from 0 to 1. After a failure
                    // the same page is requested again.
                    if (ViewModel.LastRequestWasSuccess)
                    {
                        ViewModel.LastCompetitionRequest.SetPageToSearch(ViewModel.LastCompetitionRequest.PageToGet + 1);
                    }
                    await ViewModel.RequestLoadCompetition(ViewModel.LastCompetitionRequest);
                }
            }
        }

        async void OnFilterSportImageTapGestureEvent(Object parSender, EventArgs parArgs)
        {
            // The sender check and the null guard keep repeated taps from stacking several filter
            // popups.
            if (parSender == FilterSportImage && CurrentFilterPopUp == null)
            {
                var filterPopUp = new CompetitionFiltersPopUp();
                // Unsubscribed in the handler itself, so a closed popup is not kept alive by this
                // page.
                filterPopUp.Disappearing += OnSelectSportPopUpDisappearing;

                var selectedSports = ViewModel.SportsChoosen;
                filterPopUp.RequestSelectSports(selectedSports);

                CurrentFilterPopUp = filterPopUp;
                await PopupNavigation.Instance.PushAsync(filterPopUp);
            }
        }

        async void OnSelectSportPopUpDisappearing(Object parSender, EventArgs parArgs)
        {
            var oPopUp = parSender as CompetitionFiltersPopUp;
            oPopUp.Disappearing -= OnSelectSportPopUpDisappearing;

            // get all filters and update Sport choosen ui
            ViewModel.UpdateSportPropertyFilters();
            UpdateSearchFilterImageIFN();

            // perform a new search with the sports choosen
            var listSportsWeTakedFilterOn = oPopUp.GetSelectedSports();
            // A null or empty selection leaves the chosen sports and the list as they are. Only
            // the open-popup marker below is cleared.
            if (listSportsWeTakedFilterOn != null && listSportsWeTakedFilterOn.Count > 0)
            {
                ViewModel.SportsChoosen = listSportsWeTakedFilterOn;

                var listSportsName = ViewModel.SportsChoosenName;
                if (!ViewModel.IsBusyForCompetitionRequest
                    && ViewModel.LastCompetitionRequest != null)
                {
                    ViewModel.LastCompetitionRequest.SetSportList(listSportsName);
                    // The sport list changed, so the results start again from the first page.
                    ViewModel.LastCompetitionRequest.SetPageToSearch(0);
                    await ViewModel.RequestLoadCompetition(ViewModel.LastCompetitionRequest);
                }
            }

            // Cleared last, so the filter image can open a new popup.
            CurrentFilterPopUp = null;
        }

        void OnGpsStatusChanged(Object parSender, Boolean parIsGpsEnabled)
        {
            if (parIsGpsEnabled)
            {
                GpsLocalisationImage.Source = "GpsOk.png";
            }
            else
            {
                GpsLocalisationImage.Source = "GpsNotOk.png";
            }
        }

        async void OnGpsLocalisationImageTapGestureEvent(Object parSender, EventArgs parArgs)
        {
            if (parSender == GpsLocalisationImage)
            {
                // Sets the text without starting a location search, since the search is made for
                // the current position below.
                LocationSelector.SetText_DontSearchLocation(Localisation.MyPosition);
                await ViewModel.RequestFindCompetitionsForCurrentLocation();
            }
        }

        async void AddCompetition_Activated(Object parSender, EventArgs parArgs)
        {
            Page oPage = new AddOrEditCompetitionPage();
            await NavigationHelper.NavigateToPage(oPage, this.Navigation);
        }

        private void UpdateSearchFilterImageIFN()
        {
            // Once an image is shown, its measured size is pinned as its requested size, so
            // swapping the picture below keeps the same space.
            if (FilterSportImage.Source != null)
            {
                FilterSportImage.MinimumWidthRequest = FilterSportImage.Width;
                FilterSportImage.MinimumHeightRequest = FilterSportImage.Height;
                FilterSportImage.WidthRequest = FilterSportImage.Width;
                FilterSportImage.HeightRequest = FilterSportImage.Height;
            }
            if (ViewModel.HasSearchFilter)
            {
                FilterSportImage.Source = "SportWithFilter.png";
            }
            else
            {
                FilterSportImage.Source = "SportNoFilter.png";
            }
        }
    }
}
