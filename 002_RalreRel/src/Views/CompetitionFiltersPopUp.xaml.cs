/*
 * Lets the user choose sports and edit a search radius plus per-sport parameter filters, keeping
 * one editor view per filter in a list that tracks the selected sports. Toggling a sport, calling
 * RequestSelectSports or resetting rebuilds that list through UpdateFiltersFromSport, which reuses
 * views whose parameter name and server filter name still match and drops the rest. Closing by
 * back button or background click first writes the radius and every filter back to the view model,
 * and the page stays open while any filter conflicts with the others. IgnoreUpdateFiltersRequest
 * stops rebuilds during construction and while RequestSelectSports sets selections.
 */
using CallaDex;
using RalreRel.Models;
using RalreRel.Models.SportParams;
using RalreRel.ViewModels;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Pages;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalreRel.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CompetitionFiltersPopUp : PopupPage
	{
		private CompetitionFiltersViewModel ViewModel;

		private Views.SportParams.DistanceSportParameter RadiusSearchParameters;

		/// <summary>
		/// Each tuple ties a parameter and its filter to the editor view placed in
		/// SpecificFiltersListView; entries are matched by parameter name plus FilterNameForServer.
		/// </summary>
		private List<(ISportParameter Param, SportParameterFilter Filter, View View)> SportParameterFilterAndViewList; // Store the current list of filters to update the view regarding the selected sports

		private bool IgnoreUpdateFiltersRequest; // Flag used to stop recursivity in event call / call function

        /// <summary>
        /// Read from the view model after InitializeComponent and used only to seed the radius
        /// editor.
        /// </summary>
        private float InitialSearchRadius;

		public CompetitionFiltersPopUp()
		{
            // Raised before anything else so any UpdateFiltersFromSport request made during
            // construction returns immediately.
            IgnoreUpdateFiltersRequest = true;

            this.SportParameterFilterAndViewList = new List<(ISportParameter Param, SportParameterFilter Filter, View View)>();

            // The view model is assigned before InitializeComponent so XAML bindings resolve
            // against it.
            this.BindingContext = ViewModel = new CompetitionFiltersViewModel();

			InitializeComponent();

            this.InitialSearchRadius = ViewModel.FilterSearchRadius;

            // The radius editor is built in code with an invalid section id and empty name; its
            // value is read back on save and overwritten on reset.
            this.RadiusSearchParameters = new Views.SportParams.DistanceSportParameter(SessionSectionId.InvalidSectionId, String.Empty, this.InitialSearchRadius);
            Views.SportParams.OneSportParamTextView viewRadiusParam = new Views.SportParams.OneSportParamTextView(Localisation.CompetRadiusSearch, this.RadiusSearchParameters);
            this.CommonFiltersListView.Children.Add(viewRadiusParam);

            IgnoreUpdateFiltersRequest = false;
		}

		/// <summary>
		/// parKeepOldComponentValue true keeps what the user typed in reused views; false
		/// overwrites them from freshly created parameters. Example: old entries A and B, new
		/// filters B and C gives B reused, C created and appended, A's view removed.
		/// </summary>
		private void UpdateFiltersFromSport(bool parKeepOldComponentValue)
		{
            if(this.IgnoreUpdateFiltersRequest)
            {
                return;
            }

            // Matched entries are removed from this copy as they are claimed, so whatever remains
            // at the end belongs to filters no longer offered.
            List<(ISportParameter Param, SportParameterFilter Filter, View View)> oldParamFilterView = new List<(ISportParameter Param, SportParameterFilter Filter, View View)>(this.SportParameterFilterAndViewList.Count);
   
            foreach((ISportParameter Param, SportParameterFilter Filter, View View) oneInfo in this.SportParameterFilterAndViewList)
            {
                oldParamFilterView.Add(oneInfo);
            }
			this.SportParameterFilterAndViewList.Clear();

            var newSportParamsFilters = this.ViewModel.CreateSportParamsFilterFromSelectedSports();
            foreach((ISportParameter Param, SportParameterFilter Filter) newFilter in newSportParamsFilters)
            {
                bool isFilterForNewParamFound = false;
                for(int i = 0; i < oldParamFilterView.Count; i++)
                {
                    var currentParamFilterView = oldParamFilterView[i];

                    // Both names must match; the same parameter under a different server filter
                    // gets a new view.
                    if(currentParamFilterView.Param.GetParameterName() == newFilter.Param.GetParameterName() &&
                       currentParamFilterView.Filter.FilterNameForServer == newFilter.Filter.FilterNameForServer)
                    {
                        isFilterForNewParamFound = true;

                        if(!parKeepOldComponentValue)
                        {                            
                            // The new value is copied through its export string, then the reused
                            // view is refreshed to show it.
                            currentParamFilterView.Param.SetSessionParameterFromExportedData(newFilter.Param.GetParameterToExportData());
                            currentParamFilterView.Param.UpdateViewFromCurrentParamValue(currentParamFilterView.View);
                        }

                        this.SportParameterFilterAndViewList.Add(currentParamFilterView);

                        // Removing and breaking at once keeps the index valid and stops a later
                        // duplicate filter from claiming the same old entry.
                        oldParamFilterView.RemoveAt(i);
                        break;
                    }
                }

                if(!isFilterForNewParamFound)
                {
                    newFilter.Param.CanRemoveParameterInEditMode = false;

                    View viewParam = newFilter.Param.CreateViewToEditParam(SessionSectionId.InvalidSectionId, newFilter.Filter.FilterFormatedForInterface);
                    this.SportParameterFilterAndViewList.Add((newFilter.Param, newFilter.Filter, viewParam));
                    this.SpecificFiltersListView.Children.Add(viewParam);
                }
            }

            // Only the views of leftover entries are removed; their values are not saved here.
            foreach((ISportParameter Param, SportParameterFilter Filter, View View) oneRemovedFilter in oldParamFilterView)
            {
                this.SpecificFiltersListView.Children.Remove(oneRemovedFilter.View);
            }
        }

        /// <summary>
        /// Returns true when at least one filter is incompatible. The first pass collects the
        /// export value of every valid parameter keyed by server filter name, so the second pass
        /// can check each filter against all the others.
        /// </summary>
        private bool SaveFiltersFromParametersAndCheckForErrors()
        {
            bool isAtLeastOneFilterIncompat = false;

            this.ViewModel.FilterSearchRadius = this.RadiusSearchParameters.GetViewValue();

            // Save value
            Dictionary<string, string> mapFilterName_FilterValue = new Dictionary<string, string>();
            foreach((ISportParameter Param, SportParameterFilter Filter, View View) oneFilterPair in this.SportParameterFilterAndViewList)
            {
                oneFilterPair.Param.FillFromViewToEditParam(oneFilterPair.View);

                if(oneFilterPair.Param.IsValueValidToExportFilter())
                {
                    // Dictionary.Add throws if two entries share the same FilterNameForServer.
                    mapFilterName_FilterValue.Add(oneFilterPair.Filter.FilterNameForServer, oneFilterPair.Param.GetParameterToExportData());
                }
            }

            // Validate filters
            foreach((ISportParameter Param, SportParameterFilter Filter, View View) oneFilterPair in this.SportParameterFilterAndViewList)
            {
                bool isValueValid = oneFilterPair.Param.IsFilterCompatibleWithOtherFilters(oneFilterPair.Filter.FilterNameForServer,
                                                                                           mapFilterName_FilterValue);
                // Only compatible filters are passed to the view model; incompatible ones are left
                // unsaved.
                if(isValueValid)
                {
                    this.ViewModel.SaveSportParamFilter(oneFilterPair.Param, oneFilterPair.Filter);
                }
                else
                {
                    isAtLeastOneFilterIncompat = true;
                }

                // Only OneSportParamTextView editors can show an error state; other views are
                // skipped.
                if(oneFilterPair.View is Views.SportParams.OneSportParamTextView viewAsSportParam)
                {
                    viewAsSportParam.SetIsInErrorState(!isValueValid);
                }
            }

            return isAtLeastOneFilterIncompat;
        }

		public void RequestSelectSports(List<OneSportConfiguration> parSportList)
		{
			// Blocks the rebuild that each IsSelected change could trigger, then one rebuild runs
			// afterwards with the typed values kept.
			this.IgnoreUpdateFiltersRequest = true;

            foreach(CompetitionFiltersViewModel.CompetitionFiltersViewModelItem item in this.ViewModel.SportItems)
            {
                // List.Contains compares sports with their Equals implementation.
                item.IsSelected = parSportList.Contains(item.Sport);
            }

            this.IgnoreUpdateFiltersRequest = false;

            this.UpdateFiltersFromSport(true);
		}

        public List<OneSportConfiguration> GetSelectedSports()
        {
            return this.ViewModel.SportItems.Where(item => item.IsSelected)
                                            .Select(wrappedItem => wrappedItem.Sport)
                                            .ToList();
        }

        protected override bool OnBackButtonPressed()
        {
            // Saving happens on every back press, even when the result blocks the close.
            bool canValidate = !this.SaveFiltersFromParametersAndCheckForErrors();

            if(canValidate)
            {
                return base.OnBackButtonPressed();
            }
            else
            {
                // Returning true consumes the back press, so the popup stays open while a filter
                // is in error.
                return true;
            }
        }
		
		protected override bool OnBackgroundClicked()
		{
            bool canValidate = !this.SaveFiltersFromParametersAndCheckForErrors();

            if(canValidate)
            {
                return base.OnBackgroundClicked();
            }
            else
            {
                // Returning false keeps the popup open while a filter is in error.
                return false;
            }
		}

		private void SwitchSportToggleEvent(System.Object parSender, ToggledEventArgs parArgs)
		{
            // Values are saved only when a sport is switched off, before the rebuild removes that
            // sport's filter views.
            if(!parArgs.Value)
            {
                this.SaveFiltersFromParametersAndCheckForErrors();
            }

			this.UpdateFiltersFromSport(true);
		}

		private void ButtonResetFilters_Clicked(System.Object parSender, EventArgs parArgs)
		{
			this.ViewModel.ResetFilters();
            this.RadiusSearchParameters.SetViewValue(this.ViewModel.FilterSearchRadius);
            // False makes reused views show the reset values rather than the user's earlier input.
            this.UpdateFiltersFromSport(false);
		}

	}
}
