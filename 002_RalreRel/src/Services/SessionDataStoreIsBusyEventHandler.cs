/*
 * Event signature passing the sender and whether the session store is busy.
 */
namespace RalreRel.Services
{
    public delegate void SessionDataStoreIsBusyEventHandler(object parSender, bool parIsBusy);
}
