using RalreRel.Models;
using RalreRel.ViewModels;
using System;
using Xamarin.Forms;

namespace RalreRel.Views.Helpers
{
    /// <summary>
    /// Debounces typing: suggestions are requested only once the text is longer than
    /// NbCharacterMinToRequestSuggestions and has stayed unchanged for
    /// DelayBeforeRequestingSuggestions.
    /// </summary>
    public class LocationSelectorManager
    {
        private const int NbCharacterMinToRequestSuggestions = 3; // We request suggestions starting at 4 character
        /// <summary>
        /// 500 ms. This is also the timer tick, so a search fires roughly 500 to 1000 ms after the
        /// last keystroke.
        /// </summary>
        private static readonly TimeSpan DelayBeforeRequestingSuggestions = new TimeSpan(0, 0, 0, 0, 500);
        private DateTime DateLastLocationSelectorTextChanged;
        private bool IsTimerRunning;
        private bool CancelTimerRefreshSuggestionRequested;
        private AutoCompleteView Component;
        private ILocationSelectorSearchViewModel ViewModel;

        public LocationSelectorManager(AutoCompleteView parComponent, ILocationSelectorSearchViewModel parViewModel)
        {
            CancelTimerRefreshSuggestionRequested = false;
            DateLastLocationSelectorTextChanged = DateTime.Now;
            IsTimerRunning = false;
            ViewModel = parViewModel;

            Component = parComponent;
            Component.TextChanged += OnLocationSelectorTextChanged;
            Component.SelectedItemChanged += OnLocationSelectorItemSelected;
        }

        /// <summary>
        /// Set the text to displayed to the view without searching the new area
        /// </summary>
        /// <param name="parText"></param>
        public void SetText_DontSearchLocation(string parText)
        {
            // Detaching the handler around the assignment keeps this programmatic change from
            // starting the debounce timer.
            Component.TextChanged -= OnLocationSelectorTextChanged;
            Component.Text = parText;
            Component.TextChanged += OnLocationSelectorTextChanged;
        }

        private void OnLocationSelectorTextChanged(object parSender, TextChangedEventArgs parArgs)
        {
            // This association of Timer + BackgroundSearch allows the view to ask for
            // the location suggestions when the user has finished writing his text. The first
            // user keyboard stroke only triggered the StartTimer() call below

            if (parArgs.NewTextValue.Length > NbCharacterMinToRequestSuggestions)
            {
                // Each qualifying keystroke moves the deadline forward. It also clears any cancel
                // left over from an earlier selection, so new typing is not dropped.
                DateLastLocationSelectorTextChanged = DateTime.Now;
                CancelTimerRefreshSuggestionRequested = false;

                if (IsTimerRunning == false)
                {
                    // NB: The delegate <OnLocationSelectorTextChanged_RequestRefreshSuggestions> will
                    // be recalled each time. The last call will initiate the search.
                    Device.StartTimer(DelayBeforeRequestingSuggestions, OnLocationSelectorTextChanged_RequestRefreshSuggestions);

                    // At most one timer runs at a time. Later keystrokes only move
                    // DateLastLocationSelectorTextChanged.
                    IsTimerRunning = true; // We don't want double timer triggered
                }
            }
        }

        /// <summary>
        /// Timer tick. Returning true schedules another tick after the delay, and false stops the
        /// timer. Every false path resets IsTimerRunning so the next keystroke can start a new
        /// timer.
        /// </summary>
        private bool OnLocationSelectorTextChanged_RequestRefreshSuggestions()
        {
            //
            // The string typed by the user is none's which launched the request below)
            // As we're using a StartTimer that has to be repeated, we'll end when this particular case occurs
            //

            if (CancelTimerRefreshSuggestionRequested)
            {
                CancelTimerRefreshSuggestionRequested = false;
                IsTimerRunning = false;
                return false;
            }

            // The current text is read here, so the search uses the latest value rather than the
            // text seen when the timer started.
            string newTextValue = Component.Text;
            if (newTextValue.Length <= NbCharacterMinToRequestSuggestions)
            {
                IsTimerRunning = false;
                return false;
            }

            TimeSpan timeSinceLastKeyboardStroke = DateTime.Now - DateLastLocationSelectorTextChanged;

            if (timeSinceLastKeyboardStroke >= DelayBeforeRequestingSuggestions)
            {
                // While a previous search is still busy, the tick returns true and retries instead
                // of dropping the text.
                if (ViewModel.IsBusyForLocationRequest == false)
                {
                    ViewModel.SearchLocationCommand.Execute(newTextValue);
                    IsTimerRunning = false;
                    return false;
                }
            }

            // This request will be retriggered
            return true;
        }

        private void OnLocationSelectorItemSelected(object parSender, SelectedItemChangedEventArgs parArgs)
        {
            if (parArgs.SelectedItem != null)
            {
                OneLocation location = parArgs.SelectedItem as OneLocation;

                // We want now to see the complete name of the location. I.e, 'Mar' may
                // correspond to many locations in many countries, hence why the API
                // service already provided a well formed location text
                Component.Text = location.location_formated_for_selection;

                // We don't want to search after something the user selected, hence these guys below
                // for the current ongoing search task
                CancelTimerRefreshSuggestionRequested = true;

                ViewModel.OnLocationSelected(location);
            }
        }
    }
}
