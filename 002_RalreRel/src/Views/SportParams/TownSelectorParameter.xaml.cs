/*
 * Autocomplete town picker used as a sport parameter view. It binds to its own view model and
 * passes itself and that model to a location selector manager. When the selected item changes and
 * a location is set, it sends an update message with itself as the source.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using System.Net.Http;

using Xamarin.Auth;
using Newtonsoft.Json;
using RalreRel.Helpers;
using RalreRel.Models;
using RalreRel.ViewModels.SportParams;

namespace RalreRel.Views.SportParams
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TownSelectorParameter : AutoCompleteView, IViewSportParameter
    {
        TownSelectorParameterViewModel
            ViewModel;
        Helpers.LocationSelectorManager
            TownSelector;


        public int SessionSectionId { get; private set; }
        public string SportParameterName { get; private set; }

        public TownSelectorParameter(int parSessionSectionId, string parSportParameterName)
        {
            BindingContext = ViewModel = new TownSelectorParameterViewModel();
            InitializeComponent();

            SessionSectionId = parSessionSectionId;
            SportParameterName = parSportParameterName;

            // Built after the binding context and InitializeComponent, so the manager gets a built
            // view and the same view model instance the bindings use.
            TownSelector = new Helpers.LocationSelectorManager(this, ViewModel);

            SelectedItemChanged += TownSelectorParameter_SelectedItemChanged;
        }

        void TownSelectorParameter_SelectedItemChanged(object parSender, SelectedItemChangedEventArgs parArgs)
        {
            if (IsViewValueValid())
            {
                SportParamUpdateMessage.SendMessageFromSessionSectionIdIFN(this);
            }
        }

        public bool IsViewValueValid()
        {
            // The only check is that a location has been chosen; the selection handler uses it to
            // send no message while nothing is selected.
            return ViewModel.SelectedLocation != null;
        }

        /// <summary>
        /// Reads through SelectedLocation with no null check, so call IsViewValueValid first.
        /// </summary>
        public Models.OneTown SelectedTown { get { return ViewModel.SelectedLocation.town; } }

    }
}
