/*
 * Factory that returns a new UTFocus, typed as UTBaseDevice, on each CreateInstance call and keeps
 * no state of its own.
 */
using System;

using System.IO.Ports;
using System.Runtime.InteropServices;

namespace DRAVALIN.Device
{
    [Guid("76306A34-84D1-4491-A816-E83BEC9F3ECB")]
    public class UTFocusCreator : UTDeviceCreatorInterface
    {
        public UTFocusCreator()
        {
        }

        public void Dispose() { }
        /// <summary>
        /// The finalizer only calls the empty Dispose, so nothing is released here.
        /// </summary>
        ~UTFocusCreator() { Dispose(); }

        public UTBaseDevice CreateInstance()
        {
            return new DRAVALIN.Device.UTFocus();
        }
    }
}
