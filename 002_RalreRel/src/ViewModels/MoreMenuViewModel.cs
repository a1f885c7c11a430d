/*
 * Builds the entries of the "more" menu, each pairing an icon name, a localised label and a
 * MoreMenuAction. The constructor fills the first slots; UpdateItemsIFN then trims or extends the
 * list depending on whether the network connection manager needs client credentials.
 * RequestDisconnect calls it again after disconnecting, so the menu follows the connection state.
 */
using System.Collections.Generic;
using System.Linq;
using RalreRel.Helpers;
using RalreRel.Models;
using RalreRel.Services;
using Xamarin.Forms;

namespace RalreRel.ViewModels
{

    public class MoreMenuViewModel
    {
        public class MainMenuViewModelItem
        {
            public string Icon { get; set; } = string.Empty;

            public string Text { get; set; } = string.Empty;

            public MoreMenuAction Action { get; set; }
        }
        public ObservableRangeCollection<MainMenuViewModelItem> MainMenuItems { get; private set; }

        public MoreMenuViewModel()
        {
            MainMenuItems = new ObservableRangeCollection<MainMenuViewModelItem>();
            // The list is first padded with nulls up to StartNeedConnectionIndex so the six
            // indexer writes below have slots to fill; they assume that index is at least six.
            MainMenuItems.AddRange(Enumerable.Repeat<MainMenuViewModelItem>(null, (int)MoreMenuAction.StartNeedConnectionIndex));
            MainMenuItems[0] = new MainMenuViewModelItem { Action = MoreMenuAction.ShowHistory, Icon = "BackTime", Text = CallaDex.Localisation.History };
            MainMenuItems[1] = new MainMenuViewModelItem { Action = MoreMenuAction.ShowNextCompetitions, Icon = "EndTime", Text = CallaDex.Localisation.CompetsSoon };
            MainMenuItems[2] = new MainMenuViewModelItem { Action = MoreMenuAction.ShowLastCompetitionRegistrations, Icon = "Checked", Text = CallaDex.Localisation.LastRegistrations };
            MainMenuItems[3] = new MainMenuViewModelItem { Action = MoreMenuAction.ShowCredits, Icon = "Credits", Text = CallaDex.Localisation.MenuCredits };
            MainMenuItems[4] = new MainMenuViewModelItem { Action = MoreMenuAction.ShowPreferences, Icon = "Settings", Text = CallaDex.Localisation.MenuPreferences };
            MainMenuItems[5] = new MainMenuViewModelItem { Action = MoreMenuAction.ShowContact, Icon = "Mail", Text = CallaDex.Localisation.MenuContactUs };
        }

        public void UpdateItemsIFN()
        {
            NetworkConnectionManager networkConnectionManager = DependencyService.Get<NetworkConnectionManager>();
            if (networkConnectionManager.NeedClientCredentials())
            {
                // While credentials are needed, every entry at or past StartNeedConnectionIndex is
                // removed, leaving only the slots below that index.
                while (MainMenuItems.Count > (int)MoreMenuAction.StartNeedConnectionIndex)
                {
                    MainMenuItems.RemoveAt((int)MoreMenuAction.StartNeedConnectionIndex);
                }
            }
            else
            {
                // The count check turns a repeated call into a no-op once the account entries
                // exist, so they are never added twice.
                if (MainMenuItems.Count <= (int)MoreMenuAction.StartNeedConnectionIndex)
                {
                    // Pads with nulls up to __LENGTH__, then fills slots six and seven with the
                    // account-info and disconnect entries.
                    MainMenuItems.AddRange(Enumerable.Repeat<MainMenuViewModelItem>(null, (int)MoreMenuAction.__LENGTH__ - MainMenuItems.Count));
                    MainMenuItems[6] = new MainMenuViewModelItem { Action = MoreMenuAction.ShowAccountInfos, Icon = "Info", Text = CallaDex.Localisation.UpdateUserAccount };
                    MainMenuItems[7] = new MainMenuViewModelItem { Action = MoreMenuAction.Disconnect, Icon = "Unplugged", Text = CallaDex.Localisation.MenuDisconnect };
                }
            }
        }

        public void RequestDisconnect()
        {
            NetworkConnectionManager networkConnectionManager = DependencyService.Get<NetworkConnectionManager>();
            networkConnectionManager.RequestDisconnect();
            IToastManager toastManager = DependencyService.Get<IToastManager>();
            toastManager.LongAlert(CallaDex.Localisation.DisconnectSuccessful);
            // Refreshing after the disconnect request lets the menu drop the account entries if
            // the manager now reports that credentials are needed.
            UpdateItemsIFN();
        }

    }
}
