/*
 * Shows the More menu page, binding it to a MoreMenuViewModel and turning a tapped list item into
 * either a pushed page or a disconnect request. While the page is visible it listens to the shared
 * CurrentStackPageManager's StackChanged event. Whenever the current stack is the More stack, it
 * asks the view model to refresh its items. The handler is attached in OnAppearing and detached in
 * OnDisappearing, so it only runs while the page is shown.
 */
using System;


using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using CallaDex;

using RalreRel.Helpers;
using RalreRel.ViewModels;

namespace RalreRel.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MoreMenuPage : ContentPage
	{
		/// <summary>
		/// The same instance is also the page's BindingContext, so refreshes requested on it reach
		/// the bound list.
		/// </summary>
		private readonly MoreMenuViewModel ViewModel;

		public MoreMenuPage ()
		{
			InitializeComponent();

            // Assigned in one statement so the field and the binding context are the same object.
            BindingContext = ViewModel = new MoreMenuViewModel();
		}

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Events management when page is on show
            DependencyService.Get<CurrentStackPageManager>().StackChanged += OnStackChanged;

            // Check if we needs to refresh data
            if (DependencyService.Get<CurrentStackPageManager>().CurrentPageStack == EPageStackType.More)
            {
                // Checked here as well as in OnStackChanged, because if the More stack is already
                // current when the page appears, no StackChanged event follows to trigger the
                // refresh.
                ViewModel.UpdateItemsIFN();
            }
        }

        protected override void OnDisappearing()
        {
            // Events management when page is on hide
            DependencyService.Get<CurrentStackPageManager>().StackChanged -= OnStackChanged;

            base.OnDisappearing();
        }

        /// <summary>
        /// Reacts to every stack switch but refreshes only when the More stack becomes current.
        /// </summary>
        private void OnStackChanged(object parSender, System.EventArgs parArgs)
        {
            if (DependencyService.Get<CurrentStackPageManager>().CurrentPageStack == EPageStackType.More)
            {
                ViewModel.UpdateItemsIFN();
            }
        }

        private async void MainMenuListView_ItemSelected(object parSender, SelectedItemChangedEventArgs parArgs)
        {
            // ItemSelected is raised again when the selection is reset to null below, so this
            // check stops that second call from doing anything.
            if (parArgs.SelectedItem != null)
            {
                // A selected object of any other type is ignored, and the selection is not
                // cleared.
                MoreMenuViewModel.MainMenuViewModelItem aPushedItem = parArgs.SelectedItem as MoreMenuViewModel.MainMenuViewModelItem;
                if (aPushedItem != null)
                {
                    // Depending on the selected menu push the desired view
                    switch (aPushedItem.Action)
                    {
                        case MoreMenuAction.ShowHistory:
                            await this.Navigation.PushAsync(new SessionListPage(DateAndHourTimeConstraint.PastDate));
                            break;

                        case MoreMenuAction.ShowNextCompetitions:
                            await Navigation.PushAsync(new CompetitionListNoFiltersPage(new UpcomingCompetitionsViewModel(), Localisation.CompetsSoon, EPageStackType.More));
                            break;

                        case MoreMenuAction.ShowLastCompetitionRegistrations:
                            await Navigation.PushAsync(new CompetitionListNoFiltersPage(new CompetitionLastParticipantsViewModel(), Localisation.LastRegistrations, EPageStackType.More));
                            break;

                        case MoreMenuAction.ShowCredits:
                            await this.Navigation.PushAsync(new CreditsPage());
                            break;

                        case MoreMenuAction.ShowPreferences:
                            await this.Navigation.PushAsync(new PreferencesPage());
                            break;

                        case MoreMenuAction.ShowContact:
                            await this.Navigation.PushAsync(new ContactPage());
                            break;

                        case MoreMenuAction.ShowAccountInfos:
                            await Navigation.PushAsync(new UpdateUserAccountPage());
                            break;

                        // This is the only action that pushes no page; the view model handles it.
                        case MoreMenuAction.Disconnect:
                            ViewModel.RequestDisconnect();
                            break;
                    }

                    // We clear the selected item to not have "selected" item keep marked
                    MainMenuListView.SelectedItem = null;
                }
            }
        }
    }
}
