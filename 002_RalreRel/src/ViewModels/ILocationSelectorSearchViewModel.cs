/*
 * Contract for searching locations through a command, reporting busy state, and receiving the
 * selection.
 */
using RalreRel.Models;
using Xamarin.Forms;

namespace RalreRel.ViewModels
{
    public interface ILocationSelectorSearchViewModel
    {
        bool IsBusyForLocationRequest { get; }

        Command SearchLocationCommand { get; }

        void OnLocationSelected(OneLocation parLocation);

    }
}
