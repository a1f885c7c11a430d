/*
 * Binds the preference screen to settings kept elsewhere: the distance unit in LocalisationHelper,
 * the other switches in services fetched from the dependency service on each get and set, so this
 * object stores nothing.
 */
using RalreRel.Helpers;
using RalreRel.Services;
using RalreRel.WebRequest;
using Xamarin.Forms;

namespace RalreRel.ViewModels
{
    public class PreferencesViewModel
    {
        public PreferencesViewModel()
        {
        }

        /// <summary>
        /// Reads true only when the stored unit equals MileUnit; any other stored value reads as
        /// false.
        /// </summary>
        public bool UnitDistanceIsMiles
        {
            get
            {
                return LocalisationHelper.GetMetricSystemToUse() == LocalisationHelper.MileUnit;
            }
            set
            {
                // Writes only on a real change: with MileUnit stored, setting true does nothing,
                // while setting false stores MetreUnit.
                string current = LocalisationHelper.GetMetricSystemToUse();
                if (value)
                {
                    if (current != LocalisationHelper.MileUnit)
                        LocalisationHelper.SetMetricSystemToUse(LocalisationHelper.MileUnit);
                }
                else
                {
                    if (current != LocalisationHelper.MetreUnit)
                        LocalisationHelper.SetMetricSystemToUse(LocalisationHelper.MetreUnit);
                }
            }
        }

        /// <summary>
        /// Whether login credentials are kept is owned by the web request manager; this property
        /// only forwards it.
        /// </summary>
        public bool MustSaveAuthCredential
        {
            get
            {
                WebRequestManager webRequestManager = DependencyService.Get<WebRequestManager>();
                return webRequestManager.MustSaveAuthCredential;
            }
            set
            {
                WebRequestManager webRequestManager = DependencyService.Get<WebRequestManager>();
                webRequestManager.MustSaveAuthCredential = value;
            }
        }

        public bool MustSaveSocialAccounts
        {
            get
            {
                ISocialContentManager socialContentManager = DependencyService.Get<ISocialContentManager>();
                return socialContentManager.MustSaveSocialAccounts;
            }
            set
            {
                ISocialContentManager socialContentManager = DependencyService.Get<ISocialContentManager>();
                socialContentManager.MustSaveSocialAccounts = value;
            }
        }

        public bool AllowPushNotification
        {
            get
            {
                IPushNotificationManager pushNotificationManager = DependencyService.Get<IPushNotificationManager>();
                return pushNotificationManager.AllowPushNotification;
            }
            set
            {
                IPushNotificationManager pushNotificationManager = DependencyService.Get<IPushNotificationManager>();
                // Unlike the other switches, the push flag is changed through a method call rather
                // than a property assignment.
                pushNotificationManager.SetAllowPushNotification(value);
            }
        }
    }
}
