using System;

namespace Oblatix.ManicTime.Shared.DeviceInformation
{
    public interface IDeviceInfoReader
    {
        string GetDeviceId();
    }

    /// <summary>
    /// Identifies this device by its machine name.
    /// </summary>
    public class DeviceInfoReader : IDeviceInfoReader
    {
        public string GetDeviceId() => Environment.MachineName;
    }
}
