/*
 * Backs the competition filter screen. It lists every sport from SportDataStore as a selectable
 * item, preselected when the sport is among the last chosen sports. The selected items are
 * combined into a single parameter-filter list through a helper. Each filter value is kept in
 * preferences under its own key. ResetFilters clears the prefixed preferences, restores the
 * default radius and reselects every sport. The search radius lives in static
 * CompetitionFilterConstants state, so it is shared across instances.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using RalreRel.Helpers;
using RalreRel.Models;
using RalreRel.Models.SportParams;
using RalreRel.Services;

using Xamarin.Forms;

namespace RalreRel.ViewModels
{
	public class CompetitionFiltersViewModel
	{
		public class CompetitionFiltersViewModelItem : INotifyPropertyChanged
		{
			/// <summary>
			/// This event must exist to implement INotifyPropertyChanged.
			/// </summary>
			public event PropertyChangedEventHandler PropertyChanged = delegate { };

			public bool IsSelected { get
				{
					return this.isSelected;
				}
			    set
				{
					// The event is raised only on a real change, so assigning the current value
					// notifies no binding.
					if (this.isSelected != value)
					{
						this.isSelected = value;
						this.PropertyChanged(this, new PropertyChangedEventArgs(nameof(this.IsSelected)));
					}
				}
			}

			private bool isSelected;

			public OneSportConfiguration Sport { get; private set; }

			public CompetitionFiltersViewModelItem(OneSportConfiguration parSport, bool parIsSelected)
			{
				this.Sport = parSport;
				// Goes through the setter, but at construction only the empty delegate is
				// attached, so nobody is notified.
				this.IsSelected = parIsSelected;
			}
		}

		public List<CompetitionFiltersViewModelItem> SportItems { get; private set; }

		public CompetitionFiltersViewModel()
		{
			this.SportItems = new List<CompetitionFiltersViewModelItem>();

			SportDataStore sportDatastore = DependencyService.Get<SportDataStore>();
			IEnumerable<OneSportConfiguration> sports = sportDatastore.GetSports();

			List<OneSportConfiguration> previouslySelectedSports = sportDatastore.LastChoosenSports;

			foreach(OneSportConfiguration sport in sports)
			{
				// Contains relies on OneSportConfiguration equality, which is reference equality
				// unless Equals is overridden.
				bool bIsSelected = previouslySelectedSports.Contains(sport);
				this.SportItems.Add(new CompetitionFiltersViewModelItem(sport, bIsSelected));
			}
		}

		public List<( ISportParameter, SportParameterFilter)> CreateSportParamsFilterFromSelectedSports()
		{
			// The same set and output list are passed for every selected sport, so each helper
			// call sees what earlier sports in the loop recorded.
			HashSet<string> processedProperties = new HashSet<string>();
			List<( ISportParameter, SportParameterFilter)> serverSportParameterFilters = new List<( ISportParameter, SportParameterFilter)>();
			foreach (CompetitionFiltersViewModelItem sportItem in this.SportItems)
			{
				if (sportItem.IsSelected)
				{
					SportGenericPropertiesHelper.CreateSportParamFilterForSport(sportItem.Sport, processedProperties, false, serverSportParameterFilters);
				}
			}

			return serverSportParameterFilters;
		}

		public void SaveSportParamFilter(ISportParameter parSportParameter, SportParameterFilter parFilter)
		{
			// The key combines the parameter name with the filter's server name, so each parameter
			// and filter pair has its own preference entry.
			string parmeterFilterSaveKey = CompetitionFilterConstants.GetPreferenceFilterName(parSportParameter.GetParameterName(), parFilter.FilterNameForServer);

			PreferencesManager preferencesManager = DependencyService.Get<PreferencesManager>();
			// An invalid value removes any saved entry instead of storing it, so a cleared filter
			// does not persist.
			if (parSportParameter.IsValueValidToExportFilter())
			{
				preferencesManager.AddOrUpdatePreference<string>(parmeterFilterSaveKey, parSportParameter.GetParameterToExportData());
			}
			else
			{
				preferencesManager.RemovePreference(parmeterFilterSaveKey);
			}
		}

		public void ResetFilters()
		{
			this.FilterSearchRadius = CompetitionFilterConstants.DefaultSearchRadiusInKm;

			PreferencesManager preferencesManager = DependencyService.Get<PreferencesManager>();
			// Removes only keys beginning with PreferenceSearchFilterPrefix.
			preferencesManager.RemoveAllPreferencesStartingWith(CompetitionFilterConstants.PreferenceSearchFilterPrefix);

			foreach (CompetitionFiltersViewModelItem sportItem in this.SportItems)
			{
				// Each changed item raises PropertyChanged, so bound selectors update.
				sportItem.IsSelected = true;
			}
		}

		/// <summary>
		/// Reads and writes static state rather than this instance, so the radius outlives the view
		/// model.
		/// </summary>
		public float FilterSearchRadius
		{
			get
			{
				return CompetitionFilterConstants.CurrentFilterSearchRadius;
			}
			set
			{
				CompetitionFilterConstants.CurrentFilterSearchRadius = value;
			}
		}
	}
}
