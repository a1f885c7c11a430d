/*
 * Adds a friend by nickname: typing in the autocomplete box schedules a debounced suggestion
 * search, and picking a suggestion enables the add button. After four or more characters, a
 * keystroke starts a 500 ms polling timer if none is running. Each tick checks the time since the
 * last such keystroke and whether the view model is still busy, then runs the search command.
 * Clicking the button sends the add request and closes the page only on a success status.
 */
using RalreRel.Helpers;
using RalreRel.Models;
using RalreRel.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalreRel.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddFriendPage : ContentPage, IHintContainerHolder
    {
        private const int NbCharacterMinToRequestSuggestions = 4;
        private static readonly TimeSpan DelayBeforeRequestingSuggestions = new TimeSpan(0, 0, 0, 0, 500);
        /// <summary>
        /// Moved forward by each keystroke that leaves at least the minimum length; the timer
        /// measures quiet time from it.
        /// </summary>
        private System.DateTime DateLastNicknameSelectorTextChanged;
        /// <summary>
        /// Lets a single timer serve a burst of keystrokes; it is cleared whenever the callback
        /// stops the timer.
        /// </summary>
        private bool IsTimerRunning;
        private bool CancelTimerRefreshSuggestionRequested;

        private AddFriendViewModel ViewModel;

        public System.WeakReference HintContainer { get; set; }

        public AddFriendPage()
        {
            // Assigned before InitializeComponent so bindings created there find the view model.
            this.BindingContext = ViewModel = new AddFriendViewModel();

            InitializeComponent();

            CancelTimerRefreshSuggestionRequested = false;
            DateLastNicknameSelectorTextChanged = DateTime.Now;
            IsTimerRunning = false;
            ButtonAddFriend.IsEnabled = false;

            NicknameAutoComplete.TextChanged += OnNicknameSelectorTextChanged;
            NicknameAutoComplete.SelectedItemChanged += OnNicknameSelectorItemSelected;
        }

        private void OnNicknameSelectorTextChanged(object parSender, TextChangedEventArgs parArgs)
        {
            // Any edit disables adding until a suggestion with an id is picked again.
            ButtonAddFriend.IsEnabled = false;

            if (parArgs.NewTextValue.Length >= NbCharacterMinToRequestSuggestions)
            {
                // Save the date of the last entry of a character inside the Entry.
                DateLastNicknameSelectorTextChanged = DateTime.Now;
                CancelTimerRefreshSuggestionRequested = false;

                if (!IsTimerRunning)
                {
                    // Request the trigger of a timer which will handle the request of suggestions for the Entry
                    Device.StartTimer(DelayBeforeRequestingSuggestions, OnNicknameSelectorTextChanged_RequestRefreshSuggestions);
                    IsTimerRunning = true;
                }
            }
        }

        private void OnNicknameSelectorItemSelected(object parSender, SelectedItemChangedEventArgs parArgs)
        {
            // The cast assumes suggestion items are OneUserByNickname; an empty _id keeps the
            // button disabled.
            ButtonAddFriend.IsEnabled = (parArgs.SelectedItem != null &&
                                         ((OneUserByNickname)parArgs.SelectedItem)._id.Length > 0);
        }

        /// <summary>
        /// Returning true repeats the tick after another 500 ms and false stops it. Example:
        /// keystrokes at 0 and 300 ms; the tick at 500 sees 200 ms elapsed and repeats, and the
        /// tick at 1000 sees 700 ms and searches.
        /// </summary>
        private bool OnNicknameSelectorTextChanged_RequestRefreshSuggestions()
        {
            if (CancelTimerRefreshSuggestionRequested)
            {
                CancelTimerRefreshSuggestionRequested = false;
                IsTimerRunning = false;

                return false;
            }

            string textRerieved = NicknameAutoComplete.Text;
            // Text shortened below the minimum after the timer started stops polling without a
            // search.
            if (textRerieved.Length < NbCharacterMinToRequestSuggestions)
            {
                IsTimerRunning = false;
                return false;
            }

            TimeSpan timeElapsed = DateTime.Now - DateLastNicknameSelectorTextChanged;
            // While a previous search is still busy, polling continues instead of starting another
            // request.
            if ((timeElapsed >= DelayBeforeRequestingSuggestions) &&
                !ViewModel.IsBusyForFriendByNicknameRequest)
            {
                ViewModel.SearchNicknameCommand.Execute(textRerieved);

                IsTimerRunning = false;
                return false;
            }

            return true;
        }

        private async void ButtonAddFriend_Clicked(object parSender, EventArgs parArgs)
        {
            if (NicknameAutoComplete.SelectedItem != null)
            {
                OneUserByNickname friendSelected = (OneUserByNickname)NicknameAutoComplete.SelectedItem;

                if (friendSelected._id.Length > 0)
                {
                    System.Net.HttpStatusCode httpStatusCode = await ViewModel.RequestAddFriend(friendSelected._id);
                    // On failure the page stays open so the user can retry.
                    if (HttpStatusCodeHelper.IsSuccessStatusCode(httpStatusCode) == true)
                    {
                        await Navigation.PopAsync();
                    }
                }
            }
        }
    }
}
