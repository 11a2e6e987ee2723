using System;

namespace DRAVALIN.Device
{
    // A host finds a device's creator by the creator's Guid
    public interface UTDeviceCreatorInterface : IDisposable
    {
        /// <summary>
        /// Returns a new device, which stays usable after the creator is disposed.
        /// </summary>
        UTBaseDevice CreateInstance();
    }
}
