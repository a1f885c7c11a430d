/*
 * A session section is shown as a framed list of sport-parameter editor views. Its add and remove
 * buttons are shown or hidden again after every change to that list. A new parameter is picked in
 * a popup that lists only the allowed parameters not yet in the section. Editor views notify the
 * section through MessagingCenter under a name derived from SectionId, and each update re-reads
 * every value so the other parameters can react. FillSectionProperties exports names, values and
 * attached file names, and ValidateSectionProperties checks every view. BindSignals and
 * UnbindSignals must be called in pairs by the owner.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RalreRel.Models;
using RalreRel.Models.SportParams;
using RalreRel.Views.SportParams;
using Rg.Plugins.Popup.Services;

namespace RalreRel.Views
{
    /// <summary>
    /// Hands out a distinct integer id to each section view created in the process.
    /// </summary>
    public class SessionSectionId
    {
        /// <summary>
        /// The counter starts at 0 and only counts up, so this value is not one it hands out.
        /// </summary>
        public const int InvalidSectionId = -1;

        /// <summary>
        /// The counter is static, so all section views share it.
        /// </summary>
        private static int InternalNextSessionSectionId = 0;

        /// <summary>
        /// Each read returns the current value and then increments it: the first read gives 0, the
        /// next gives 1, and so on.
        /// </summary>
        public static int NextSessionSectionId { get { return InternalNextSessionSectionId++; } }
    }

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SessionSectionView : Frame
    {
        /// <summary>
        /// The field initializer runs once per instance. The id keys this section's message
        /// subscription and is passed to every editor view it creates.
        /// </summary>
        public readonly int SectionId = SessionSectionId.NextSessionSectionId;
        /// <summary>
        /// When null, the section is read-only: no add button is shown. Otherwise the list's count
        /// caps how many parameter views can be added.
        /// </summary>
        protected List<ISportParameter> AllowedSportParamsForEditMode;
        public delegate void SessionSectionContentChangedEventHandler(SessionSectionView parView);
        public event SessionSectionContentChangedEventHandler ContentChanged;
        public delegate void SessionSectionRemoveSectionEventHandler(SessionSectionView parView);
        public event SessionSectionRemoveSectionEventHandler RemoveSectionRequested;

        /// <summary>
        /// This is the read-only form: the add button starts hidden. The remove button starts
        /// visible because the section has no children yet.
        /// </summary>
        public SessionSectionView()
        {
            InitializeComponent();
            AllowedSportParamsForEditMode = null;
            ButtonAddSportParameter.IsVisible = MustShowAddSportParameterButton();
            ButtonRemoveSection.IsVisible = MustShowRemoveSectionButton();
        }

        /// <summary>
        /// This is the edit form: the add button starts visible unless the allowed list is empty.
        /// </summary>
        public SessionSectionView(List<ISportParameter> parAllowedSportParams)
        {
            InitializeComponent();
            AllowedSportParamsForEditMode = parAllowedSportParams;
            ButtonAddSportParameter.IsVisible = MustShowAddSportParameterButton();
            ButtonRemoveSection.IsVisible = MustShowRemoveSectionButton();
        }

        /// <summary>
        /// The message name comes from SectionId, so only editor views created with this section's
        /// id reach this handler.
        /// </summary>
        public void BindSignals()
        {
            MessagingCenter.Subscribe<IViewSportParameter>(this, SportParamUpdateMessage.GetMessageNameForSessionSectionId(SectionId), (parView) =>
            {
                // Une valeur a été mise à jour, il faut mettre à jour les données adhoc
                OnSportParamUpdated(parView);
            });

        }

        public void UnbindSignals()
        {
            MessagingCenter.Unsubscribe<IViewSportParameter>(this, SportParamUpdateMessage.GetMessageNameForSessionSectionId(SectionId));
        }

        /// <summary>
        /// The check compares counts, not names. For example, with 3 allowed parameters and 3 child
        /// views the button is hidden.
        /// </summary>
        private bool MustShowAddSportParameterButton()
        {
            // Pas de bouton "Add" si on n'en a pas la possibilité (mode readonly)
            if (AllowedSportParamsForEditMode == null)
                return false;

            // Pas de bouton "Add" si on a déjà tout rajouté
            if (SessionSportParametersLayout.Children.Count >= AllowedSportParamsForEditMode.Count)
                return false;

            return true;
        }

        /// <summary>
        /// A section can be removed only while it holds no parameter views.
        /// </summary>
        private bool MustShowRemoveSectionButton()
        {
            return (HasSportParams == false);
        }

        public bool HasSportParams
        {
            get
            {
                return SessionSportParametersLayout.Children.Count > 0;
            }
        }

        /// <summary>
        /// The child is added before the buttons are recomputed and ContentChanged fires, so
        /// listeners see the new child count.
        /// </summary>
        public void AddSportParamView(View parView)
        {
            SessionSportParametersLayout.Children.Add(parView);
            ButtonAddSportParameter.IsVisible = MustShowAddSportParameterButton();
            ContentChanged?.Invoke(this);
            ButtonRemoveSection.IsVisible = MustShowRemoveSectionButton();

            // On demande : dès que la vue demande à être virée de la liste, alors on la vire
            if (parView is IOneSportParamView viewCast)
            {
                viewCast.RemoveSportParamViewRequested += OnRemoveSportParamViewRequested;
            }
        }

        /// <summary>
        /// The handler is detached first so the removed view no longer holds a reference back to
        /// this section.
        /// </summary>
        public void RemoveSportParamView(View parView)
        {
            if (parView is IOneSportParamView viewCast)
            {
                viewCast.RemoveSportParamViewRequested -= OnRemoveSportParamViewRequested;
            }

            SessionSportParametersLayout.Children.Remove(parView);
            ButtonAddSportParameter.IsVisible = MustShowAddSportParameterButton();
            ContentChanged?.Invoke(this);
            ButtonRemoveSection.IsVisible = MustShowRemoveSectionButton();
        }

        /// <summary>
        /// A throwaway section is filled with every current value. Each parameter then gets the
        /// updated parameter's name, its own view and that full map through AutoUpdateValueIFN, so
        /// dependent fields can recompute.
        /// </summary>
        private void OnSportParamUpdated(IViewSportParameter parView)
        {
            OneSessionSection lSectionToFill = new OneSessionSection();

            // Remplir la section entière
            FillSectionProperties(lSectionToFill);

            // Et là, on demande à tous les paramètres s'ils veulent réagir à cet ajout
            foreach (View iView in SessionSportParametersLayout.Children)
            {
                // This cast throws InvalidCastException if a child does not implement
                // IOneSportParamView.
                IOneSportParamView viewCast = (IOneSportParamView)iView;

                ISportParameter lForeachViewCastParam = viewCast.GetSportParams();
                if (lForeachViewCastParam == null)
                    continue;

                lForeachViewCastParam.AutoUpdateValueIFN(parView.SportParameterName, viewCast, lSectionToFill.properties);
            }
        }

        /// <summary>
        /// An existing properties dictionary is kept, not cleared. Dictionary.Add throws
        /// ArgumentException when a parameter name is already present, for example when two views
        /// share a name. attached_files is created only once a non-empty file name appears, so it
        /// can stay null.
        /// </summary>
        public void FillSectionProperties(ISportParamPropertyContainer parContainerToFill)
        {
            if (parContainerToFill.properties == null)
                parContainerToFill.properties = new Dictionary<string, string>();

            // On balaie les sports params
            foreach (View foreachView in SessionSportParametersLayout.Children)
            {
                IOneSportParamView castedView = (IOneSportParamView)foreachView;
                ISportParameter foreachParam = castedView.GetSportParams();
                if (foreachParam == null)
                    continue;

                // This copies the edited value from the view into the parameter before it is
                // exported.
                foreachParam.FillFromViewToEditParam(foreachView);

                // Ajout de l'entrée dans le dictionnaire
                parContainerToFill.properties.Add(foreachParam.GetParameterName(), foreachParam.GetParameterToExportData());

                string lFileName = foreachParam.GetFileNameToExportData();
                if (lFileName != null && lFileName.Length > 0)
                {
                    if (parContainerToFill.attached_files == null)
                        parContainerToFill.attached_files = new Dictionary<string, string>();
                    parContainerToFill.attached_files.Add(foreachParam.GetParameterName(), lFileName);
                }
            }
        }

        /// <summary>
        /// Every view is checked so each can refresh its own validity state. An empty section
        /// returns true.
        /// </summary>
        public bool ValidateSectionProperties()
        {
            // Quoi qu'il en soit, on évalue toujours
            // (un watchdog "toujours vrai" si on évaluait que jusqu'au premier échec)
            bool lResultWatchdog = false;

            // On balaie les sports params
            foreach (View foreachView in SessionSportParametersLayout.Children)
            {
                IOneSportParamView castedView = (IOneSportParamView)foreachView;
                // The call comes before the OR so it still runs for later views after one has
                // failed; with the operands swapped, short-circuiting would skip them.
                lResultWatchdog = (castedView.CheckAndUpdateViewValueValidity() == false) || lResultWatchdog;
            }

            // Si le watchdog "toujours vrai" ne le pas resté, c'est que tout marche
            return (lResultWatchdog == false);
        }

        /* Le click sur le bouton Add */
        private async void ButtonAddSportParameter_Clicked(object parSender, EventArgs parArgs)
        {
            // On commence par lister tous les sports parameters qui sont déjà dans la section
            HashSet<string> lSportParametersNamesInThisSection = new HashSet<string>();
            // These names are used to leave already-present parameters out of the popup.
            foreach (View foreachView in SessionSportParametersLayout.Children)
            {
                ISportParameter lForeachParam = ((IOneSportParamView)(foreachView)).GetSportParams();
                if (lForeachParam == null)
                    continue;
                lSportParametersNamesInThisSection.Add(lForeachParam.GetParameterName());
            }

            // Ajout uniquement des paramètres non présents dans SportParametersNamesInThisSection
            List<ISportParameter> lAllowedSportParamsForViewInThisSection = new List<ISportParameter>();
            // The list is not null here in practice, because the button is visible only when the
            // list is non-null.
            foreach (ISportParameter foreachAllowedSportParams in AllowedSportParamsForEditMode)
            {
                if (lSportParametersNamesInThisSection.Contains(foreachAllowedSportParams.GetParameterName()) == true)
                    continue;

                lAllowedSportParamsForViewInThisSection.Add(foreachAllowedSportParams);
            }

            // On PopUp pour choisir le paramètre à ajouter
            ChooseOneSportParameterPopUp lChooseSportPopUp = new ChooseOneSportParameterPopUp(lAllowedSportParamsForViewInThisSection);
            // The chosen parameter is read in the Disappearing handler.
            lChooseSportPopUp.Disappearing += OnSelectSportParamsPopUpDisappearing;
            await PopupNavigation.Instance.PushAsync(lChooseSportPopUp);
        }

        /// <summary>
        /// A null parameter adds nothing.
        /// </summary>
        public void AddSportFieldFromSportParameter(ISportParameter parSportParameter)
        {
            if (parSportParameter != null)
            {
                // L'ID dépend de ça
                View lView = parSportParameter.CreateViewToEditParam(SectionId);

                // Ajout des nouvelles vues
                AddSportParamView(lView);
            }

        }

        /// <summary>
        /// A sender that is not a View reaches RemoveSportParamView as null.
        /// </summary>
        private void OnRemoveSportParamViewRequested(object parSender)
        {
            RemoveSportParamView(parSender as View);
        }

        /* Data transmises par la popup de choix */
        private void OnSelectSportParamsPopUpDisappearing(object parSender, EventArgs parArgs)
        {
            ChooseOneSportParameterPopUp lChooseSportsPopUp = parSender as ChooseOneSportParameterPopUp;
            // SelectedSportParameter may be null, which AddSportFieldFromSportParameter ignores.
            ISportParameter lSelectedSportParameter = lChooseSportsPopUp.SelectedSportParameter;

            AddSportFieldFromSportParameter(lSelectedSportParameter);
        }

        private void ButtonRemoveSection_Clicked(object parSender, EventArgs parArgs)
        {
            // The section does not remove itself; whoever handles this event must take it out.
            RemoveSectionRequested?.Invoke(this);
        }

    }
}
