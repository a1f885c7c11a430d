using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;
using System.Diagnostics;
using RalreRel.ViewModels;
using RalreRel.Services;
using RalreRel.Models;

namespace RalreRel.Views
{
	// Liste compétitions pour certains paramètres de filtre donnés - pas de boutons de filtre
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CompetitionListNoFiltersPage : ContentPage
    {
		private ICompetitionListNoFiltersViewModel ViewModel;

		private readonly EPageStackType StackType;




        public CompetitionListNoFiltersPage(ICompetitionListNoFiltersViewModel parViewModel, string parTitle, EPageStackType parPageStack)
        {
			// Store as main on BindingContext
			BindingContext = ViewModel = parViewModel;

			InitializeComponent();

			Title = parTitle;
			this.StackType = parPageStack;
        }




		/// <summary>
		/// Reloads only when this page's stack is the current one. Pages of other tabs stay idle
		/// until StackChanged makes theirs current.
		/// </summary>
		protected async override void OnAppearing()
		{
			base.OnAppearing(); 
			
			// Catch appearing items of the competition list
			CompetsListView.ItemAppearing += OnCompetItemAppearing;

			// Subscribe to stack changed
			DependencyService.Get<CurrentStackPageManager>().StackChanged += OnStackChanged;

			// Check if we were visible before hand
			if( DependencyService.Get<CurrentStackPageManager>().CurrentPageStack == StackType )
				await ViewModel.RefreshCompetListIFN();
		}


		/// <summary>
		/// Handlers are detached here and attached again on each appearing, so repeated appearing
		/// never doubles them.
		/// </summary>
		protected override void OnDisappearing()
		{
			// Unsubscribe stack changed
			DependencyService.Get<CurrentStackPageManager>().StackChanged -= OnStackChanged;

			// Uncatch competition
			CompetsListView.ItemAppearing -= OnCompetItemAppearing; 

			base.OnDisappearing();
		}


		private async void OnStackChanged(object parSender, EventArgs parArgs)
		{
			// Check if we are visible
			if( DependencyService.Get<CurrentStackPageManager>().CurrentPageStack == StackType )
				await ViewModel.RefreshCompetListIFN();
		}

	
		// Interface pour appel hors de cette page
		public async Task ShowCompetDetail( string parCompetId )
		{
			// A summary holding only the id is enough to open the detail page.
			OneCompetitionSummary summary = new OneCompetitionSummary() { _id = parCompetId };

			// Pop to root
			await Navigation.PopToRootAsync( false );

			// Switch to detail
			await NavigationHelper.NavigateToPage(new CompetitionDetailPage(summary), Navigation, false );
		}







        async void OnCompetItemSelected( object parSender, SelectedItemChangedEventArgs parArgs)
        {
			OneCompetitionSummary selectedCompet = parArgs.SelectedItem as OneCompetitionSummary;
			if( selectedCompet == null )
				return;

			// Show competition detail
			await NavigationHelper.NavigateToPage(new CompetitionDetailPage(selectedCompet), Navigation, true);

			// Unselect
			CompetsListView.SelectedItem = null;
        }


		/// <summary>
		/// Pages further loads as the user scrolls. Skipped while a request is running, before
		/// anything is listed, before any request has been made (page -1), or when the last request
		/// said nothing more is left.
		/// </summary>
		private async void OnCompetItemAppearing(object parSender, ItemVisibilityEventArgs parArgs)
		{
			// No good for first called
			if( ViewModel.IsBusyForCompetitionRequest
				|| ViewModel.CompetitionItems.Count == 0
				|| ViewModel.LastRequestPage == -1
				|| !ViewModel.CanLoadMoreCompetitionsForLastRequest )
			{
				return;
			}

			// Detect if last item now bound.
			if( parArgs.Item == ViewModel.CompetitionItems[ ViewModel.CompetitionItems.Count - 1 ] )
			{
				// Determine next page
				int nextPage = ViewModel.LastRequestPage;
				// A failed page is requested again instead of skipped. Only a success moves to the
				// next page, so the list never gets a gap.
				if( ViewModel.LastRequestWasSuccess )
					nextPage++;

				// Load next page if we have more to load
				await ViewModel.RequestLoadPage( nextPage );
			}
		}


		private async void ButtonRefresh_Clicked(System.Object parSender, System.EventArgs parArgs)
		{
			// Refresh current if any
			if( ViewModel.LastRequestPage != -1 )
			{
				// Reloads the last requested page, whether it failed or not. The button is only
				// shown after a failure, so this is the retry.
				int curPage = ViewModel.LastRequestPage;
				await ViewModel.RequestLoadPage( curPage );			
			}		
		}
	}
}
