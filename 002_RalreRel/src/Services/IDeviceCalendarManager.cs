using RalreRel.Models;
using System.Threading.Tasks;

namespace RalreRel.Services
{
    interface IDeviceCalendarManager
    {
        /// <summary>
        /// Add event to device calendar
        /// </summary>
        /// <param name="parSession">Session</param>
        /// <returns>Tuple with Success (true if it succeeds) and message (description of the error if it fails) and Id Event (returns -1 if the save failed,positive id if it succeeds)</returns>
        Task<(bool Success, string Message, long IdEvent)> AddEvent(OneSession parSession);
        /// <summary>
        /// Update existing event on device calendar
        /// </summary>
        /// <param name="parSession">Session</param>
        /// <returns>Tuple with Success (true if it succeeds) and message (description of the error if it fails)</returns>
        Task<(bool Success, string Message)> UpdateEvent(OneSession parSession);
        /// <summary>
        /// Remove existing event on device calendar
        /// </summary>
        /// <param name="parSession">Session</param>
        /// <returns>Tuple with Success (true if it succeeds) and message (description of the error if it fails)</returns>
        Task<(bool Success, string Message)> RemoveEvent(OneSession parSession);
    }
}
