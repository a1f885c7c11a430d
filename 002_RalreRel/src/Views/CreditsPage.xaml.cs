using System;
using RalreRel.Helpers;
using Xamarin.Forms;

namespace RalreRel.Views
{
    public partial class CreditsPage : ContentPage
    {
        public CreditsPage()
        {
            InitializeComponent();
        }

        /**************************************************** event handler ***/

        /// <summary>
        /// Method called during a click on the contact, open mail or website
        /// </summary>
        private void OnContact_TapGestureEvent(object parSender, EventArgs parArgs)
        {
            // get clicked contact value
            Label contactLabel = parSender as Label;
            // Without text there is nothing to open.
            if (contactLabel != null && contactLabel.Text != null)
            {
                // open accordingly action
                try
                {
                    if (EmailValidator.IsEmailSyntaxValid(contactLabel.Text))
                    {
                        // The mailto scheme makes the device open a new e-mail.
                        Device.OpenUri(new Uri(string.Format("mailto:{0}", contactLabel.Text)));
                    }
                    else
                    {
                        // Other text must be an absolute URI; otherwise the constructor throws and
                        // the tap does nothing.
                        Device.OpenUri(new Uri(contactLabel.Text));
                    }
                }
                catch
                {
                }
            }
        }
    }
}
