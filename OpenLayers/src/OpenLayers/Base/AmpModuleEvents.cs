/*
 * Declares twelve empty internal classes with no fields, methods or base type beyond object; their
 * names match the twelve notifications the stream controller raises through the event hub.
 */
namespace OpenLayers.Base
{
    /// <summary>
    /// Each class here is empty, so an instance carries no data and only its type tells it apart.
    /// </summary>
    internal class AmpModuleBufferDoneEvent { }
    internal class AmpModuleBufferReusedEvent { }
    internal class AmpModuleRunTimeErrorEvent { }
    internal class AmpModuleQueueDoneEvent { }
    internal class AmpModuleQueueStoppedEvent { }
    internal class AmpModulePreTriggerBufferDoneEvent { }
    internal class AmpModuleIOCompleteEvent { }
    internal class AmpModuleGeneralFailureEvent { }
    internal class AmpModuleDeviceRemovedEvent { }
    internal class AmpModuleEventDoneEvent { }
    internal class AmpModuleInterruptOnChangeEvent { }
    internal class AmpModuleMeasureDoneEvent { }
}
