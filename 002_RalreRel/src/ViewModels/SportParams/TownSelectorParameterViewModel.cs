/*
 * Runs location searches limited to towns and records the location the user picks.
 */
using CallaDex;
using RalreRel.Helpers;
using RalreRel.Models;
using RalreRel.Services;
using System.Collections.Generic;
using Xamarin.Forms;

namespace RalreRel.ViewModels.SportParams {
    public class TownSelectorParameterViewModel : ILocationSelectorSearchViewModel {

        public TownSelectorParameterViewModel() {

            List<LocationType> locationFilters = new List<LocationType> { LocationType.Town };
            // The command hands the search text to the shared LocationDataStore with a town-only
            // filter; a parameter that isn't a string is passed as null.
            SearchLocationCommand = new Command(async parLocationToSearch => await DependencyService.Get<LocationDataStore>().ExecuteSearchLocationCommand(parLocationToSearch as string, locationFilters));
            SelectedLocation = null;
        }

        public bool IsBusyForLocationRequest => DependencyService.Get<LocationDataStore>().IsBusy;
        public Command SearchLocationCommand { get; }

        public OneLocation SelectedLocation { get; private set; }
        /// <summary>
        /// Busy state and results come from the same shared store, so they reflect its latest
        /// search.
        /// </summary>
        public ObservableRangeCollection<OneLocation> LocationsItems => DependencyService.Get<LocationDataStore>().LocationsItems;
        public void OnLocationSelected(OneLocation parLocation) => SelectedLocation = parLocation;
    }
}
