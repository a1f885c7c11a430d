/*
 * Shows a trial's details in an expandable list cell and reports its button clicks to the rest of
 * the app. Each time the binding context changes, the detail area is rebuilt from the trial's
 * properties, and only the parameters that pass CanShowParameterForTrial are placed in one
 * section. The four button handlers broadcast fixed message strings through MessagingCenter, with
 * this cell as sender.
 */
using RalreRel.Models;
using RalreRel.Models.SportParams;
using RalreRel.ViewModels;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalreRel.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TrialDetailViewCell : ExpandableViewCell
    {
        // messages methods definition
        public const string MessageBeNoticedClicked = "TrialBeNoticed_Clicked";
        public const string MessageAddToCalendarClicked = "TrialAddToCalendar_Clicked";
        public const string MessageAddToFacebookClicked = "TrialAddToFacebook_Clicked";
        public const string MessageViewMapClicked = "TrialViewMap_Clicked";

        public TrialDetailViewCell()
        {
            InitializeComponent();

            TextureToRotate = TextureArrowDetail;
        }

        // methods
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // The cell can get a new binding context many times, so old parameter views are
            // cleared first; otherwise sections would pile up. A null or non-trial context leaves
            // the area empty.
            LayoutDetailedInfos.Children.Clear();

            if ( BindingContext != null && BindingContext is OneTrialViewModel trialVM )
            {
                RalreRel.Helpers.SportGenericPropertiesHelper.GenerateParamsFromProperties(trialVM.trial.properties, TrialCustomProperties.SpecialProperties, out List<ISportParameter> params_list);

                if ( params_list.Count > 0 )
                {
                    var section = new SessionSectionView();
                    // Tracks whether any parameter passed the filter. For example, if all three
                    // parameters fail, no empty section is added.
                    var show_section = false;

                    foreach ( var param in params_list )
                    {
                        if ( param.CanShowParameterForTrial() )
                        {
                            var param_view = new SportParams.OneSportParamTextView(param, param.ParameterNameFormated);
                            section.AddSportParamView(param_view);
                            show_section = true;
                        }
                    }

                    if ( show_section )
                    {
                        this.LayoutDetailedInfos.Children.Add(section);
                    }
                }
            }
        }

        /// <summary>
        /// These messages carry no argument, so the sending cell is the only way a subscriber can
        /// tell which trial's button was clicked.
        /// </summary>
        private void ButtonBeNoticed_Clicked(object parSender, System.EventArgs parArgs) => MessagingCenter.Send(this, MessageBeNoticedClicked);
        private void ButtonAddToCalendar_Clicked(object parSender, System.EventArgs parArgs) => MessagingCenter.Send(this, MessageAddToCalendarClicked);
        private void ButtonAddToFacebook_Clicked(object parSender, System.EventArgs parArgs) => MessagingCenter.Send(this, MessageAddToFacebookClicked);
        private void ButtonViewMap_Clicked(object parSender, System.EventArgs parArgs) => MessagingCenter.Send(this, MessageViewMapClicked);
    }
}
