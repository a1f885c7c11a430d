/*
 * Event signature carrying the sender and whether GPS is now enabled.
 */
namespace RalreRel.Services
{
    public delegate void GpsStatusChangedEventHandler(object parSender, bool parIsGpsEnabled);
}
