using OpenLayers.ZenreLia;
using OpenLayers.ZenreLia.Util;

namespace OpenLayers.Base
{
    /// <summary>
    /// A single entry in the channel list
    /// </summary>
    public class ChannelListEntry
    {
        /// <summary>
        /// Initializes a new instance of the ChannelListEntry class.
        /// </summary>
        /// <param name="channelInfo">Channel information to initialize this ChannelListEntry object from.</param>
        public ChannelListEntry(SupportedChannelInfo channelInfo)
        {
            // Gain starts at 1 and the channel starts enabled, and neither is pushed to the
            // channel list until a setter runs.
            this.mSupportedChannelInfo = channelInfo;
            this.mGain = 1;
            this.mInhibit = false;
        }

        public SubsystemType SubsystemType
        {
            get { return this.mSupportedChannelInfo.SubsystemType; }
        }

        #region Internal members used by subsystem implementations

        internal double SensorGain
        {
            get { return this.mSupportedChannelInfo.SensorGain; }
        }
        internal double SensorOffset
        {
            get { return this.mSupportedChannelInfo.SensorOffset; }
        }
        internal int LogicalChannelNumber
        {
            get { return this.mSupportedChannelInfo.LogicalChannelNumber; }
        }
        internal int LogicalChannelWord
        {
            get { return this.mSupportedChannelInfo.LogicalChannelWord; }
        }

        #endregion Internal members used by subsystem implementations

        /// <summary>
        /// Physical channel
        /// </summary>
        public int PhysicalChannelNumber
        {
            get
            {
                return this.mSupportedChannelInfo.PhysicalChannelNumber;
            }
        }

        /// <summary>
        /// Sets and gets the gain for this channel.
        /// </summary>
        public double Gain
        {
            get
            {
                return this.mGain;
            }

            set
            {
                // For any subsystem that is neither analog input nor analog output, setting Gain
                // does nothing and the gain stays at 1.
                if (this.mSupportedChannelInfo.SubsystemType == SubsystemType.AnalogInput ||
                    this.mSupportedChannelInfo.SubsystemType == SubsystemType.AnalogOutput)
                {
                    AnalogSubsystem analogSubsystem = (AnalogSubsystem)
                        this.mSupportedChannelInfo.Subsystem;

                    // The requested gain is snapped to the nearest gain the subsystem supports, so
                    // reading Gain back can return a different value than was written.
                    this.mGain = analogSubsystem.FindClosestGain(value);
                    // The snapped gain, not the requested one, is what gets passed on to the
                    // channel list.
                    analogSubsystem.ChannelList.SetGain(this, this.mGain);
                }
            }
        }

        /// <summary>
        /// Sets and gets an indicator that determines if the channel is inhibited (disabled) or not.
        /// </summary>
        public bool Inhibit
        {
            get
            {
                return this.mInhibit;
            }

            set
            {
                this.mInhibit = value;
                // Unlike Gain, this setter forwards the value for every subsystem type.
                this.mSupportedChannelInfo.Subsystem.ChannelList.SetInhibit(this, this.mInhibit);
            }
        }
        
        /// <summary>
        /// Name of the input (physical) channel
        /// </summary>
        public string Name
        {
            get
            {
                return this.mSupportedChannelInfo.Name;
            }
        }

        #region Internal members used by subsystem implementations

        internal ThermocoupleType ThermocoupleType
        {
            get
            {
                return this.mSupportedChannelInfo.ThermocoupleType;
            }
        }

        #endregion Internal members used by subsystem implementations

        #region Private members

        /// <summary>
        /// Channel identity, sensor scaling and the owning subsystem all come from this object, and
        /// only gain and inhibit are held here.
        /// </summary>
        SupportedChannelInfo mSupportedChannelInfo;  
        double mGain;
        bool mInhibit;
        #endregion Private members
    }
}
