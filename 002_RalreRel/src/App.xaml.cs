/*
 * Builds the app's tabbed main screen, with one NavigationPage per EPageStackType value, and tells
 * the shared CurrentStackPageManager which tab is selected. On a network disconnect, each tab's
 * stack is cut back to its first ContentPageWithNetworkConnection, and that page is swapped for a
 * LoginPage that keeps a reference to it. On a reconnect, the LoginPage on top is popped and the
 * page it keeps is put back. The lifecycle hooks switch GPS refresh on and off, reload the session
 * list, set up notifications, and subscribe to or unsubscribe from the network events and the
 * show-competition message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CallaDex;
using RalreRel.Helpers;
using RalreRel.Models;
using RalreRel.Services;
using RalreRel.Views;
using Mapsui.Logging;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace RalreRel
{
    public partial class App : Application
    {
        /// <summary>
        /// Indexed by (int)EPageStackType and sized to __LENGTH__. Every slot is null until
        /// SetMainPage fills it, and the handlers below skip null slots.
        /// </summary>
        private List<NavigationPage> RootNavigationPages;

        /// <summary>
        /// Kept as a field so ShowOneCompetScreen can call ShowCompetDetail on the same instance
        /// that sits at the root of the competition tab.
        /// </summary>
        private CompetitionListPage CompetListPage;
        
        public App()
        {
            // Sets the culture before the tab titles are read from Localisation in SetMainPage, so
            // the titles come out in the device language.
            InitializeLocalisation();
	
            InitializeComponent();
            
            InitializePreferences();
            
            InitializeMapsUILogger();

            SetMainPage();
            
		}

		/// <summary>
		/// Routes Mapsui log output to the console, but only for levels whose enum value is at most
		/// Warning. An exception's message and stack trace are printed after the message when one
		/// is given.
		/// </summary>
		private void InitializeMapsUILogger()
		{
            Logger.LogDelegate = (level, message, ex) =>
            {
                if (level <= LogLevel.Warning)
                {
                    Console.WriteLine(message);
                    if (ex != null)
                    {
                        Console.WriteLine(ex.Message);
                        Console.WriteLine(ex.StackTrace);
                    }
                }
            };
		}
		
		private void InitializeLocalisation()
        {
            var ci = DependencyService.Get<ILocalize>()
                .GetCurrentCultureInfo();
            
            Localisation.Culture = ci;
            DependencyService.Get<ILocalize>()
                .SetLocale(ci);
        }

		/// <summary>
		/// Loads the saved credentials and connects if needed. If the app is still offline
		/// afterwards, the tab stacks are rewritten to show the login page. This relies on
		/// RootNavigationPages, which the constructor has already filled.
		/// </summary>
		public async Task InitializeNetworkCredential()
        {
            var networkConnectionManager = DependencyService.Get<NetworkConnectionManager>();
            await networkConnectionManager.LoadLoginCredentialsAndConnectIFN();
            if (!networkConnectionManager.IsConnected())
            {
                await CleanStackOnDisconnectEvent();
            }
        }

        public async Task InitializePushNotificationIFP()
        {
            var notificationManager = DependencyService.Get<IPushNotificationManager>();
            await notificationManager.InitializePushNotificationSystemIFP();
        }

        private void InitializePreferences()
        {
            var preferencesManager = DependencyService.Get<PreferencesManager>();
            preferencesManager.RequestLoadPreferences();
        }
        
        private void SetMainPage()
        {
            CompetListPage = new CompetitionListPage();
            // Capacity alone leaves Count at 0, and the List indexer throws
            // ArgumentOutOfRangeException for an index at or past Count. So the next line fills
            // the list with nulls, which lets the enum-indexed assignments below work.
            RootNavigationPages = new List<NavigationPage>((int)EPageStackType.__LENGTH__);
            RootNavigationPages.AddRange(Enumerable.Repeat(default(NavigationPage), (int)EPageStackType.__LENGTH__));
            RootNavigationPages[(int)EPageStackType.Calendar] = new NavigationPage(new SessionListPage(DateAndHourTimeConstraint.FutureDate))
            {
                Title = Localisation.Calendar
            };
            RootNavigationPages[(int)EPageStackType.CompetitionList] = new NavigationPage(CompetListPage)
            {
                Title = Localisation.FindCompet
            };
            RootNavigationPages[(int)EPageStackType.FriendList] = new NavigationPage(new FriendListPage())
            {
                Title = Localisation.Friends
            };
            RootNavigationPages[(int)EPageStackType.More] = new NavigationPage(new MoreMenuPage())
            {
                Title = Localisation.MoreMenu
            };

            var mainTabbedPage = new TabbedPage { BackgroundColor = (Color)Application.Current.Resources["BackgroundScreen"], BarTextColor = (Color)Application.Current.Resources["TitleTextColor"] };
            // Tabs are added in enum order, so a tab's position in Children equals its
            // EPageStackType value. OnTabbedPageChanged depends on this.
            for (int i = 0; i < (int)EPageStackType.__LENGTH__; i++)
            {
                mainTabbedPage.Children.Add(RootNavigationPages[i]);
            }
            
            // By default set the second page (competition list)
            mainTabbedPage.CurrentPage = RootNavigationPages[(int)EPageStackType.CompetitionList];
            // The manager is told about the starting tab here because OnTabbedPageChanged is
            // attached only after CurrentPage has been set.
            CurrentStackPageManager currentStackPageManager = DependencyService.Get<CurrentStackPageManager>();
            currentStackPageManager.OnStackChanged(EPageStackType.CompetitionList);
            MainPage = mainTabbedPage;
            
            mainTabbedPage.CurrentPageChanged += OnTabbedPageChanged;
        }

        /// <summary>
        /// Converts the selected tab back to its stack type through its position. For example, the
        /// tab at Children index i is reported as the enum value i.
        /// </summary>
        private void OnTabbedPageChanged(object parSender, EventArgs parArgs)
        {
            TabbedPage tabbedPage = (TabbedPage)MainPage;
            if (tabbedPage.CurrentPage is NavigationPage)
            {
                NavigationPage navigationPage = (NavigationPage)tabbedPage.CurrentPage;
                EPageStackType currentPageType = (EPageStackType) tabbedPage.Children.IndexOf(navigationPage);
                CurrentStackPageManager currentStackPageManager = DependencyService.Get<CurrentStackPageManager>();
                currentStackPageManager.OnStackChanged(currentPageType);
            }
        }

        /// <summary>
        /// For each tab whose top page is a LoginPage, the page it stood in for is put back beneath
        /// it, unless that page is already in the stack. Then the LoginPage is popped, so the
        /// restored page shows.
        /// </summary>
        private async void NetworkConnectionManager_ConnectEvent(object parSender)
        {
            for (int currentStackIndex = 0; currentStackIndex < (int)EPageStackType.__LENGTH__; currentStackIndex++)
            {
                NavigationPage currentNavigationPage = RootNavigationPages[currentStackIndex];
                if (currentNavigationPage != null)
                {
                    if (currentNavigationPage.CurrentPage is LoginPage loginPageConcerned)
                    {
                        // Special case : if the current page is Login, we push the retry page before
                        if (loginPageConcerned.PageToShowWhenConnected != null && !currentNavigationPage.Navigation.NavigationStack.Contains(loginPageConcerned.PageToShowWhenConnected))
                        {
                            currentNavigationPage.Navigation.InsertPageBefore(loginPageConcerned.PageToShowWhenConnected, loginPageConcerned);
                        }

                        // The LoginPage's Navigation belongs to the tab's NavigationPage, so this
                        // pops the tab's own stack.
                        await loginPageConcerned.Navigation.PopAsync();
                    }
                }
            }
        }

        /// <summary>
        /// Trace for the stack [Root, A, B, C], where A is the first
        /// ContentPageWithNetworkConnection. C and B are popped, giving [Root, A]. A LoginPage
        /// holding A is inserted, giving [Root, Login, A]. A is popped, leaving [Root, Login]. On
        /// reconnect, the connect handler turns this back into [Root, A]. Tabs with no such page
        /// are left untouched.
        /// </summary>
        private async Task CleanStackOnDisconnectEvent()
        {
            for (int currentStackIndex = 0; currentStackIndex < (int)EPageStackType.__LENGTH__; currentStackIndex++)
            {
                NavigationPage currentNavigationPage = RootNavigationPages[currentStackIndex];
                if (currentNavigationPage != null)
                {
                    // The count is read once before the stack is changed. The loop leaves with
                    // break right after its first change, so the stale count is never used to
                    // index the shorter stack.
                    int stackCount = currentNavigationPage.Navigation.NavigationStack.Count;
                    for (int currentPageIndex = 0; currentPageIndex < stackCount; currentPageIndex++)
                    {
                        if (currentNavigationPage.Navigation.NavigationStack[currentPageIndex] is
                            ContentPageWithNetworkConnection)
                        {
                            // Pops without animation until the network page is on top, which drops
                            // every page pushed after it.
                            while (currentNavigationPage.Navigation.NavigationStack.Count > currentPageIndex + 1)
                            {
                                await currentNavigationPage.PopAsync(false);
                            }

                            var pageDisplayedWhenDeconnected = currentNavigationPage.Navigation.NavigationStack[currentPageIndex];
                            currentNavigationPage.Navigation.InsertPageBefore(new LoginPage(pageDisplayedWhenDeconnected), pageDisplayedWhenDeconnected);
                            await currentNavigationPage.PopAsync(false);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// An async void wrapper, so the awaitable cleanup can be hooked to the DisconnectEvent.
        /// </summary>
        private async void NetworkConnectionManager_OnDisconnectEvent(object parSender)
        {
            await CleanStackOnDisconnectEvent();
        }

        /// <summary>
        /// The competition tab is selected before the detail is shown, so the detail opens in that
        /// tab's stack whichever tab was active before.
        /// </summary>
        public async Task ShowOneCompetScreen(string parCompetIdToShow)
        {
            var mainTabbedPage = (TabbedPage) MainPage;
            
            // Select the competition list tab before showing the detail
            mainTabbedPage.CurrentPage = RootNavigationPages[(int)EPageStackType.CompetitionList];

            await CompetListPage.ShowCompetDetail(parCompetIdToShow);
        }
        
        /// <summary>
        /// A popup is shown only when StartUpMessageManager returns a message. A null result shows
        /// nothing.
        /// </summary>
        public async Task InitFirstScreenIFN()
        {
            // Check the startup message and show it if needed
            OneStartUpMessage startUpMessage = await DependencyService.Get<StartUpMessageManager>().CheckAndUpdateStartUpMessage();
            if (startUpMessage != null)
            {
                StartUpMessagePopUp startUpMessagePopUp = new StartUpMessagePopUp(startUpMessage);
                await PopupNavigation.Instance.PushAsync(startUpMessagePopUp, true);
            }
        }
        
        /// <summary>
        /// Everything after the first await runs later than base.OnStart, including the event and
        /// message subscriptions. Here, unlike in OnResume, notification permission is requested
        /// before push notifications are set up.
        /// </summary>
        protected override async void OnStart()
        {
            base.OnStart();
            
            // GPS Service (manage globally here for easier acces it in future pages)
            GeoLocationService geoLocationService = DependencyService.Get<GeoLocationService>();
            await geoLocationService.SetEnableRefreshGPSStatus(true);
            
            // session manager (manage globally here for easier acces it in future pages)
            SessionDataStore sessionDataStore = DependencyService.Get<SessionDataStore>();
            sessionDataStore.RequestLoadSessionList();

            // Initialize the notification system
            await Services.Notifications.CrossNotifications.Current.RequestPermission();
            await InitializePushNotificationIFP();

            // Subscribe to Connect and disconnect event
            NetworkConnectionManager networkConnectionManager = DependencyService.Get<NetworkConnectionManager>();
            networkConnectionManager.ConnectEvent += NetworkConnectionManager_ConnectEvent;
            networkConnectionManager.DisconnectEvent += NetworkConnectionManager_OnDisconnectEvent;
            
            // Subscribe to message to show a competition detail
            MessagingCenter.Subscribe<IGenericMessageSender, string>(this, MessagingSystemConstants.MessageShowCompetDetail, OnRequestShowCompetDetails);
        }
        /// <summary>
        /// Repeats OnStart's subscriptions, which OnSleep removed. This leaves one subscription per
        /// handler after each sleep and resume.
        /// </summary>
        protected override async void OnResume()
        {
            base.OnResume();
            
            // GPS Service
            GeoLocationService geoLocationService = DependencyService.Get<GeoLocationService>();
            await geoLocationService.SetEnableRefreshGPSStatus(true);
            
            SessionDataStore sessionDataStore = DependencyService.Get<SessionDataStore>();
            sessionDataStore.RequestLoadSessionList();
            
            // Initialize the notification system
            await InitializePushNotificationIFP();
            
            // Subscribe to Connect and disconnect event
            NetworkConnectionManager networkConnectionManager = DependencyService.Get<NetworkConnectionManager>();
            networkConnectionManager.ConnectEvent += NetworkConnectionManager_ConnectEvent;
            networkConnectionManager.DisconnectEvent += NetworkConnectionManager_OnDisconnectEvent;
            
            // Subscribe to message to show a competition detail
            MessagingCenter.Subscribe<IGenericMessageSender, string>(this, MessagingSystemConstants.MessageShowCompetDetail, OnRequestShowCompetDetails);
        }

        /// <summary>
        /// The subscriptions are removed before the GPS await. base.OnSleep runs only after GPS
        /// refresh has been turned off.
        /// </summary>
        protected override async void OnSleep()
        {
            // Unsubscribe to the messages
            MessagingCenter.Unsubscribe<IGenericMessageSender, string>(this, MessagingSystemConstants.MessageShowCompetDetail);
            
            // unsubscribe from network connection manager event
            NetworkConnectionManager networkConnectionManager = DependencyService.Get<NetworkConnectionManager>();
            networkConnectionManager.DisconnectEvent -= NetworkConnectionManager_OnDisconnectEvent;
            networkConnectionManager.ConnectEvent -= NetworkConnectionManager_ConnectEvent;
            
            // GPS Service
            GeoLocationService geoLocationService = DependencyService.Get<GeoLocationService>();
            await geoLocationService.SetEnableRefreshGPSStatus(false);
            
            base.OnSleep();
        }
        
        /// <summary>
        /// Receives the MessageShowCompetDetail message with a competition id and passes it to
        /// ShowOneCompetScreen.
        /// </summary>
        private async void OnRequestShowCompetDetails(IGenericMessageSender parSender, string parCompetId)
        {
            await ShowOneCompetScreen(parCompetId);
        }
    }
}
