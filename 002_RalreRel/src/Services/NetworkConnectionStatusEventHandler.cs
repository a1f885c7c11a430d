/*
 * Event signature for network status changes, passing only the sender.
 */
namespace RalreRel.Services
{
    public delegate void NetworkConnectionStatusEventHandler(object parSender);
}
