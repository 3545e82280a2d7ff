/*
 * Gives each AmpModule instance its own DriverEventForwarder plus one object of each of twelve
 * per-event types, all created by field initializers while the module is being constructed.
 */
using Acquisition;

namespace OpenLayers.Base
{
    public partial class AmpModule
    {
        /// <summary>
        /// Because the forwarder's handler lists are instance fields, handlers added to this
        /// module's forwarder are held only by this module.
        /// </summary>
        private DriverEventForwarder m_eventSource = new DriverEventForwarder();
        /// <summary>
        /// One object per notification kind, listed in the same order as the forwarder's sections,
        /// from buffer done through measure done.
        /// </summary>
        private AmpModuleBufferDoneEvent m_AmpModuleBufferDoneEventSource = new AmpModuleBufferDoneEvent();
        private AmpModuleBufferReusedEvent m_AmpModuleBufferReusedEventSource = new AmpModuleBufferReusedEvent();
        private AmpModuleRunTimeErrorEvent m_AmpModuleRunTimeErrorEventSource = new AmpModuleRunTimeErrorEvent();
        private AmpModuleQueueDoneEvent m_AmpModuleQueueDoneEventSource = new AmpModuleQueueDoneEvent();
        private AmpModuleQueueStoppedEvent m_AmpModuleQueueStoppedEventSource = new AmpModuleQueueStoppedEvent();
        private AmpModulePreTriggerBufferDoneEvent m_AmpModulePreTriggerBufferDoneEventSource = new AmpModulePreTriggerBufferDoneEvent();
        private AmpModuleIOCompleteEvent m_AmpModuleIOCompleteEventSource = new AmpModuleIOCompleteEvent();
        private AmpModuleGeneralFailureEvent m_AmpModuleGeneralFailureEventSource = new AmpModuleGeneralFailureEvent();
        private AmpModuleDeviceRemovedEvent m_AmpModuleDeviceRemovedEventSource = new AmpModuleDeviceRemovedEvent();
        private AmpModuleEventDoneEvent m_AmpModuleEventDoneEventSource = new AmpModuleEventDoneEvent();
        private AmpModuleInterruptOnChangeEvent m_AmpModuleInterruptOnChangeEventSource = new AmpModuleInterruptOnChangeEvent();
        private AmpModuleMeasureDoneEvent m_AmpModuleMeasureDoneEventSource = new AmpModuleMeasureDoneEvent();
    }
}
