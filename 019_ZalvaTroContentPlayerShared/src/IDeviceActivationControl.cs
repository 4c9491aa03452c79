namespace ZalvaTro.ContentPlayerShared
{
    /// <summary>
    /// The window in which the player asks for device activation (054's DeviceActivationDialog), shown while the device
    /// has no licence.
    /// </summary>
    public interface IDeviceActivationControl
    {
        void Show();
    }
}
