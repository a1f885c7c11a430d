/*
 * Code-behind for a friend list page: it binds the page to a FriendListViewModel, shows an
 * empty-state layout through a converter on FriendItems, and refreshes the list whenever the page
 * appears or the global page stack switches to the friend list. The StackChanged subscription only
 * lasts from OnAppearing to OnDisappearing. Tapping a friend expands that item, and the buttons
 * act on it.
 */
using System;
using CallaDex;
using RalreRel.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalreRel.Views {
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class FriendListPage : ContentPageWithNetworkConnection {
		private FriendListViewModel ViewModel;
		private OneFriendViewModel CurrentSelectedFriend;

		public FriendListPage() {
			// The binding context is set before InitializeComponent so XAML bindings resolve
			// against this view model when the page loads.
			BindingContext = ViewModel = new FriendListViewModel();
			InitializeComponent();
			CurrentSelectedFriend = null;
			// This runs after InitializeComponent because LayoutNoFriend is created by it.
			// Visibility is recomputed whenever FriendItems changes, and the converter is handed
			// the view model itself.
			LayoutNoFriend.SetBinding(VisualElement.IsVisibleProperty, new Binding("FriendItems", BindingMode.Default, new MustShowNoFriendFoundConverter(ViewModel), null, null, null));
		}

		protected override async void OnAppearing() {
			base.OnAppearing();
			DependencyService.Get<CurrentStackPageManager>(DependencyFetchTarget.GlobalInstance).StackChanged += OnStackChanged;
			if (DependencyService.Get<CurrentStackPageManager>(DependencyFetchTarget.GlobalInstance).CurrentPageStack == EPageStackType.FriendList) {
				await ViewModel.RefreshFriendListIFN();
			}
		}

		protected override void OnDisappearing() {
			// Unsubscribing here stops the global manager from refreshing, or keeping alive, a
			// page that is no longer shown.
			DependencyService.Get<CurrentStackPageManager>(DependencyFetchTarget.GlobalInstance).StackChanged -= OnStackChanged;
			base.OnDisappearing();
		}

		private async void OnStackChanged(object parSender, EventArgs parArgs) {
			if (DependencyService.Get<CurrentStackPageManager>(DependencyFetchTarget.GlobalInstance).CurrentPageStack == EPageStackType.FriendList) {
				await ViewModel.RefreshFriendListIFN();
			}
		}

		private async void AddFriend_Activated(object parSender, EventArgs parArgs) {
			await NavigationHelper.NavigateToPage(new AddFriendPage(), Navigation, true);
		}

		private async void ButtonRemoveFriend_Clicked(object parSender, EventArgs parArgs) {
			// Without a tapped friend, the action buttons do nothing.
			if (CurrentSelectedFriend != null) {
				await ViewModel.RequestRemoveFriend(CurrentSelectedFriend.friend);
			}
		}

		private async void ButtonConfirmFriend_Clicked(object parSender, EventArgs parArgs) {
			if (CurrentSelectedFriend != null) {
				await ViewModel.RequestConfirmFriendInvitation(CurrentSelectedFriend.friend);
			}
		}

		private async void ButtonViewFriendCompetList_Clicked(object parSender, EventArgs parArgs) {
			if (CurrentSelectedFriend != null) {
				await NavigationHelper.NavigateToPage(
					new CompetitionListNoFiltersPage(
						new FriendCompetitionListViewModel(CurrentSelectedFriend.friend.friend_id),
						string.Format(Localisation.UserNextCompetList, CurrentSelectedFriend.friend.shared_infos.nickname),
						EPageStackType.FriendList),
					Navigation,
					true);
			}
		}

		private void OnFriendSelected(object parSender, SelectedItemChangedEventArgs parArgs) {
			OneFriendViewModel selectedFriend = parArgs.SelectedItem as OneFriendViewModel;
			// A cleared selection (null) leaves the currently expanded friend expanded. A new one
			// collapses the previous friend before expanding itself.
			if (selectedFriend != null) {
				if (CurrentSelectedFriend != null) {
					CurrentSelectedFriend.MustShowExpandedView = false;
				}
				CurrentSelectedFriend = selectedFriend;
				if (CurrentSelectedFriend != null) {
					CurrentSelectedFriend.MustShowExpandedView = true;
				}
			}
		}
	}
}
