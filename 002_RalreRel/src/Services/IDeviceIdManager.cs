/*
 * Platform-implemented contract that returns a unique identifier as a string.
 */
namespace RalreRel.Services
{
    interface IDeviceIdManager
    {
        string GetUniqueId();
    }
}
