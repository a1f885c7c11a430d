/*
 * Runs a location search against the server and publishes the results through one observable
 * collection that views can bind to. A search started while another is still running is ignored
 * rather than queued. IsBusy is reset in a finally block, so an exception cannot leave the store
 * stuck busy. The returned list replaces the collection before the status code is checked, and a
 * non-success code then shows its translated message as a long toast.
 */
using RalreRel.Helpers;
using RalreRel.Models;
using RalreRel.WebRequest;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(RalreRel.Services.LocationDataStore))]
namespace RalreRel.Services
{
    public class LocationDataStore
    {
        public ObservableRangeCollection<OneLocation> LocationsItems { get; private set; }
        public bool IsBusy { get; private set; }

        public LocationDataStore() : base()
        {
            LocationsItems = new ObservableRangeCollection<OneLocation>();
            IsBusy = false;
        }

        public async Task ExecuteSearchLocationCommand(string parLocationToSearch, List<LocationType> parFilters)
        {
            // A second call while a search is running returns at once; its text and filters are
            // dropped, not remembered for later.
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                var responseLocationFromServer = await LocationRequest.GetPossibleLocations(parLocationToSearch, parFilters);
                var resultCode = responseLocationFromServer.Key;

                System.Console.WriteLine("ExecuteSearchLocationCommand -> {0} locations received for {1}", responseLocationFromServer.Value.Count, parLocationToSearch);

                // This runs before the status check, so whatever list came back with a failing
                // code still replaces the previous results.
                LocationsItems.ReplaceRange(responseLocationFromServer.Value);

                if(!HttpStatusCodeHelper.IsSuccessStatusCode(resultCode))
                {
                    var messageTranslated = HttpStatusCodeHelper.TranslateHttpResultCode(resultCode);
                    IToastManager toast = DependencyService.Get<IToastManager>();
                    toast.LongAlert(messageTranslated);    
                }
            }
            catch (Exception ex)
            {
                // Any exception is only logged and not rethrown; if it happens before
                // ReplaceRange, the previous results stay shown.
                System.Console.WriteLine("ExecuteSearchLocationCommand failed : exception message is {0}", ex.Message);
            }
            finally
            {
                IsBusy = false;
            }            
        }


        public void RequestClearLocations()
        {
            LocationsItems.Clear();
        }
    }
}
