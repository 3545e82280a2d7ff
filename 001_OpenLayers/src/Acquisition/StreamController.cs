using System;
using System.Collections;
using OpenLayers.Base;

namespace Acquisition
{
    internal class StreamController : IDisposable
    {
        internal Queue asyncCookies = new Queue();
        internal int mInProcessCount;

        internal StreamController(Device device, SubsystemBase subsystem)
        {
        }

        internal void PostCommand(int command)
        {
        }

        public void Dispose()
        {
        }
    }
}
