/*
 * Shows sessions filtered by a date constraint, loads more when the last row appears, and opens
 * the detail or add flows. The page binds view-model signals on appearing and unbinds them on
 * disappearing, and it refreshes the list on each appearance and on pull to refresh. Adding a
 * session chains two popups, sport first and then session type. The chosen sport is kept on the
 * view model between the two popups, and the add page opens only once both choices exist.
 */
using System;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CallaDex;
using RalreRel.ViewModels;
using RalreRel.Models;
using RalreRel.Helpers;
using RalreRel.Views.Converters;
using Xamarin.Auth;

namespace RalreRel.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SessionListPage : ContentPage
    {
        readonly SessionListViewModel ViewModel;

        public SessionListPage(DateAndHourTimeConstraint parDateConstraint)
        {
            // The same instance serves as binding context and as the field every handler below
            // uses.
            BindingContext = ViewModel = new SessionListViewModel(parDateConstraint);

            InitializeComponent();

            SessionsListView.ItemAppearing += OnSessionItemAppearing;

            // Only the past-date constraint changes the title and empty-list text, and any other
            // constraint keeps the values set in XAML.
            if (parDateConstraint == DateAndHourTimeConstraint.PastDate)
            {
                Title = CallaDex.Localisation.History;
                LabelNoSessionFound.Text = CallaDex.Localisation.NoHistorySessionFound;
            }
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            ViewModel.BindSignals();

            await ViewModel.RequestRefreshSessionList();
        }

        protected override void OnDisappearing()
        {
            ViewModel.UnbindSignals();

            base.OnDisappearing();
        }

        async void OnSessionItemAppearing(System.Object parSender, ItemVisibilityEventArgs parArgs)
        {
            // Paging fires only when the appearing item is the list's last one and more results
            // remain, so with 20 loaded items the 20th triggers the next request.
            if (ViewModel.CanLoadMoreSessionsForLastRequest && parArgs.Item == ViewModel.SessionItems[ViewModel.SessionItems.Count - 1])
            {
                await ViewModel.RequestGetNextResultForLastRequest();
            }
        }

        async void OnSessionSelected(System.Object parSender, SelectedItemChangedEventArgs parArgs)
        {
            // Clearing the selection at the end of this method raises the event again with no
            // item, and this check then returns early.
            var SelectedSession = parArgs.SelectedItem as OneSession;

            if (SelectedSession == null)
            {
                return;
            }

            await NavigationHelper.NavigateToPage(new SessionDetailPage(SelectedSession), Navigation, true);

            //
            // Deselect item
            //
            SessionsListView.SelectedItem = null;
        }

        async void AddSession_Activated(System.Object parSender, EventArgs parArgs)
        {
            var PopupView = new ChooseOneSportPopUp(Localisation.ChooseSessionSport);

            PopupView.Disappearing += OnSelectSportPopUpDisappearing;

            await PopupNavigation.Instance.PushAsync(PopupView);

        }
        async void OnSelectSportPopUpDisappearing(System.Object parSender, EventArgs parArgs)
        {
            var SelectSportPopUp = parSender as ChooseOneSportPopUp;

            // The handler detaches itself so it runs once for this popup instance.
            SelectSportPopUp.Disappearing -= OnSelectSportPopUpDisappearing;

            var SelectedSport = SelectSportPopUp.GetSelectedSport();

            if (SelectedSport != null)
            {
                // The sport is stored on the view model because the session-type popup's handler
                // reads it later.
                ViewModel.NextSportSessionToAdd = SelectedSport;

                var ChooseSessionTypeView = new ChooseSessionTypePopUp();

                ChooseSessionTypeView.Disappearing += OnChooseSessionTypePopUpDisappearing;

                await PopupNavigation.Instance.PushAsync(ChooseSessionTypeView);
            }
        }
		async void OnChooseSessionTypePopUpDisappearing(System.Object parSender, EventArgs parArgs)
		{
			var SelectSessionTypeView = parSender as ChooseSessionTypePopUp;

            // If the user dismisses the popup without choosing, navigation is skipped.
            if (SelectSessionTypeView.HasSelectedSessionType && ViewModel.NextSportSessionToAdd != null)
            {
                var SelectedSportSessionType = SelectSessionTypeView.SelectedSessionType;

                await NavigationHelper.NavigateToPage(new AddOrEditSessionPage(ViewModel.NextSportSessionToAdd, SelectedSportSessionType, ViewModel.DateTimeConstraint), Navigation, true);

                // The sport is cleared after navigation so the next add flow starts empty.
                ViewModel.NextSportSessionToAdd = null;
			}
		}

        async void SessionsListView_Refreshing(System.Object parSender, EventArgs parArgs)
        {
            await ViewModel.RequestRefreshSessionList();
        }
	}
}
