/*
 * Contracts for sport parameter views: naming a parameter within a session section, validating the
 * entered value, building the parameter, and raising a removal request.
 */
using RalreRel.Models.SportParams;

namespace RalreRel.Views.SportParams
{
    public delegate void RemoveSportParamViewEventHandler(object parSender);

    public interface IViewSportParameter
    {
        int SessionSectionId { get; }

        string SportParameterName { get; }

        bool IsViewValueValid();
    }

    public interface IOneSportParamView
    {
        ISportParameter GetSportParams();

        bool CheckAndUpdateViewValueValidity();

        event RemoveSportParamViewEventHandler RemoveSportParamViewRequested;
    }
}
