namespace RalreRel.Services
{
    /// <summary>
    /// Opens the platform store page of this app.
    /// </summary>
    public interface IDeviceAppStoreManager
    {
        /// <summary>
        /// Ask for this RalreRel app on the device application store
        /// </summary>
        void OpenCurrentAppOnAppStore();
    }
}
