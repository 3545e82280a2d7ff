using System;

namespace OpenLayers.DeviceCollection
{
	/// <summary>
	/// This class controls clock operation for input waveforms, output
	/// waveforms and waveform generators.
	/// </summary>
	/// <remarks>
	/// When setting the frequency and/or clock source, the Clock class will set 
	/// the clock settings for device collections.
	/// </remarks>
	public class Clock
	{
		/// <summary>
		/// Owner whose mDevSubsystems and Device.MasterIndex every member below reads and writes
		/// through.
		/// </summary>
		private SubsystemBase m_owner;
		private double m_frequency;
		private bool m_internalClockSupported = false;
		private bool m_externalClockSupported = false;
		private double m_minFrequency = 0.0;
		private double m_maxFrequency = 0.0;
		private double m_minExtClockDivider = 0.0;
		private double m_maxExtClockDivider = 0.0;
		private double m_baseClockFrequency = 0.0;
		private bool m_simulClocking = true;

		/// <summary>
		/// Limits are cached once here, so the combined Min/Max and Supports properties go stale if
		/// boards change until CacheClockLimits runs again.
		/// </summary>
		internal Clock(SubsystemBase owner)
		{
			this.m_owner = owner;				      
			// Placeholder only; CacheClockLimits overwrites it with the master board's current
			// frequency.
			m_frequency = 1000;
			this.CacheClockLimits();
		}

		#region Properties

		/// <summary>
		/// Gets or sets the sample clock frequency for the device.
		/// </summary>
		/// <remarks>Sets the same value for multiple devices as well.</remarks>
		public double Frequency
		{
			get
			{
				try 
				{
					// Reads only the master board; other boards are assumed to hold the same value
					// because the setter writes it to all of them.
					return ((OpenLayers.Base.SubsystemBase) m_owner.mDevSubsystems[ 
						m_owner.Device.MasterIndex]).Clock.Frequency;
				}
				catch (OpenLayers.Base.OlException oe) 
				{
					// Rewraps the board-level error so the caller sees this collection's subsystem
					// as the source, keeping only the error code.
					throw new OlException(new OlError((ErrorCode) oe.ErrorCode),m_owner);
				}
			}
			set
			{
				try 
				{                
					// Non-master boards are set first and the master last, so the master, which
					// leads the others, is configured only after they are ready.
					for (int i=0; i<m_owner.Device.NumberOfDevices; i++) 
					{
						// The master is skipped here and written once after the loop, so it is
						// never set twice.
						if (i != m_owner.Device.MasterIndex) 
						{
							((OpenLayers.Base.SubsystemBase) m_owner.mDevSubsystems[i]).Clock.Frequency = value;
						}
					}

					// Master device
					((OpenLayers.Base.SubsystemBase) m_owner.mDevSubsystems[m_owner.Device.MasterIndex]).Clock.Frequency = value;
				}
				catch (OpenLayers.Base.OlException oe)
				{
					throw new  OlException(new OlError((ErrorCode) oe.ErrorCode),m_owner);
				}
			}
		}

		/// <summary>
		/// Gets or sets the source for the clock signal.
		/// </summary>
		public ClockSource Source
		{
			get
			{
				try 
				{
					// The cast between the two ClockSource enums relies on both sharing the same
					// underlying values.
					return (ClockSource) ((OpenLayers.Base.SubsystemBase) m_owner.mDevSubsystems[
						m_owner.Device.MasterIndex]).Clock.Source;
				}
				catch (OpenLayers.Base.OlException oe)
				{
					throw new OlException(new OlError((ErrorCode) oe.ErrorCode),m_owner);
				} 
			}
			set
			{
				try 
				{
					// Unlike Frequency, every board is written in index order with no master-last
					// step; a failure partway leaves earlier boards changed.
					for (int i=0; i<m_owner.Device.NumberOfDevices; i++) 
					{
						((OpenLayers.Base.SubsystemBase) m_owner.mDevSubsystems[i]).Clock.Source = (OpenLayers.Base.ClockSource) value;
					}
				}
				catch (OpenLayers.Base.OlException oe)
				{
					throw new OlException(new OlError((ErrorCode) oe.ErrorCode),m_owner);
				}
			}
		}

		/// <summary>
		/// Gets or sets when to divide the external clock source.
		/// </summary>
		[CLSCompliant(false)]
		public uint ExtClockDivider
		{
			// No try/catch here, so a board-level OlException reaches the caller unwrapped.
			get
			{
				return ((OpenLayers.Base.SubsystemBase) m_owner.mDevSubsystems[m_owner.Device.MasterIndex]).Clock.ExtClockDivider;
			}
			set
			{
				try 
				{
					for (int i = 0; i <m_owner.Device.NumberOfDevices; i++) 
					{
						((OpenLayers.Base.SubsystemBase) m_owner.mDevSubsystems[i]).Clock.ExtClockDivider = value;
					}
				}
				catch (OpenLayers.Base.OlException oe) 
				{
					throw new OlException(new OlError((ErrorCode) oe.ErrorCode),m_owner);
				}
			}
		}

		#endregion

		/// <summary>
		/// Derives limits every board can meet: the highest minimum and lowest maximum, and a
		/// feature counts as supported only if all boards support it. Example: boards allowing
		/// 1..100000 Hz and 10..50000 Hz combine to 10..50000 Hz.
		/// </summary>
		internal void CacheClockLimits()
		{        
			double minFrequency;
			double maxFrequency;
			double minExtClockDivider;
			double maxExtClockDivider;
			bool internalClockSupported = false;
			bool externalClockSupported = false;
             
			// Board 0 seeds the values; with zero subsystems this index throws.
			minFrequency = ((OpenLayers.Base.SubsystemBase) m_owner.mDevSubsystems[0]).Clock.MinFrequency;
			maxFrequency = ((OpenLayers.Base.SubsystemBase) m_owner.mDevSubsystems[0]).Clock.MaxFrequency;
			minExtClockDivider = ((OpenLayers.Base.SubsystemBase) m_owner.mDevSubsystems[0]).Clock.MinExtClockDivider;
			maxExtClockDivider = ((OpenLayers.Base.SubsystemBase) m_owner.mDevSubsystems[0]).Clock.MaxExtClockDivider;
			// Board 0's own Supports flags seed the results; boards 1 and up can only clear them.
			internalClockSupported = ((OpenLayers.Base.SubsystemBase) m_owner.mDevSubsystems[0]).Clock.SupportsInternalClock;
			externalClockSupported = ((OpenLayers.Base.SubsystemBase) m_owner.mDevSubsystems[0]).Clock.SupportsExternalClock;
			m_simulClocking = ((OpenLayers.Base.SubsystemBase) m_owner.mDevSubsystems[0]).Clock.SupportsSimultaneousClocking;
 
			// Starts at 1 because board 0 already seeded the running values.
			for (int i = 1; i < m_owner.Device.NumberOfDevices; ++i) 
			{
				if (((OpenLayers.Base.SubsystemBase) m_owner.mDevSubsystems[i]).Clock.MinFrequency > minFrequency) 
				{
					minFrequency = ((OpenLayers.Base.SubsystemBase) m_owner.mDevSubsystems[i]).Clock.MinFrequency;
				}
				if (((OpenLayers.Base.SubsystemBase) m_owner.mDevSubsystems[i]).Clock.MaxFrequency < maxFrequency) 
				{
					maxFrequency = ((OpenLayers.Base.SubsystemBase) m_owner.mDevSubsystems[i]).Clock.MaxFrequency;
				}
				if (((OpenLayers.Base.SubsystemBase) m_owner.mDevSubsystems[i]).Clock.MinExtClockDivider > minExtClockDivider) 
				{
					minExtClockDivider = ((OpenLayers.Base.SubsystemBase) m_owner.mDevSubsystems[i]).Clock.MinExtClockDivider;
				}
				if (((OpenLayers.Base.SubsystemBase) m_owner.mDevSubsystems[i]).Clock.MaxExtClockDivider < maxExtClockDivider) 
				{
					maxExtClockDivider = ((OpenLayers.Base.SubsystemBase) m_owner.mDevSubsystems[i]).Clock.MaxExtClockDivider;
				}			
				if (!((OpenLayers.Base.SubsystemBase) m_owner.mDevSubsystems[i]).Clock.SupportsInternalClock) 
				{
					internalClockSupported = false;
				}
				if (!((OpenLayers.Base.SubsystemBase) m_owner.mDevSubsystems[i]).Clock.SupportsExternalClock) 
				{
					externalClockSupported = false;
				}
				if (!((OpenLayers.Base.SubsystemBase) m_owner.mDevSubsystems[i]).Clock.SupportsSimultaneousClocking) 
				{
					m_simulClocking = false;
				}
			}
		   
			m_internalClockSupported = internalClockSupported;
			m_externalClockSupported = externalClockSupported;

			m_minFrequency = minFrequency;
			m_maxFrequency = maxFrequency;
			m_minExtClockDivider = minExtClockDivider;
			m_maxExtClockDivider = maxExtClockDivider;

			// Base and current frequency come from the master alone, not combined.
			m_baseClockFrequency = 
				((OpenLayers.Base.SubsystemBase) m_owner.mDevSubsystems[m_owner.Device.MasterIndex]).Clock.BaseClockFrequency;
			m_frequency = 
				((OpenLayers.Base.SubsystemBase) m_owner.mDevSubsystems[m_owner.Device.MasterIndex]).Clock.Frequency;
		}                

		/// <summary>
		/// Gets whether an internal clock is supported. All Subsystems zippered together.
		/// </summary>
		public bool SupportsInternalClock
		{
			get {return m_internalClockSupported;}
		}

		/// <summary>
		/// Gets whether an external clock is supported. All Subsystems zippered together.
		/// </summary>
		public bool SupportsExternalClock
		{
			get {return m_externalClockSupported;}
		}

		/// <summary>
		/// Gets the minimum frequency. All Subsystems zippered together.
		/// </summary>
		public double MinFrequency
		{
			get {return m_minFrequency;}
		}

		/// <summary>
		/// Gets the maximum frequency. All Subsystems zippered together.
		/// </summary>
		public double MaxFrequency
		{
			get {return m_maxFrequency;}
		}

		/// <summary>
		/// Gets the minimum divider for an external clock. All Subsystems zippered together.
		/// </summary>
		public double MinExtClockDivider
		{
			get { return m_minExtClockDivider;}
		}

		/// <summary>
		/// Gets the maximum divider for an external clock. All Subsystems zippered together.
		/// </summary>
		public double MaxExtClockDivider
		{
			get {return m_maxExtClockDivider;}
		}

		/// <summary>
		/// Gets the base clock frequency for the device. All Subsystems zippered together.
		/// </summary>
		public double BaseClockFrequency
		{
			get {return m_baseClockFrequency;}
		}

		/// <summary>
		/// Gets whether the device supports simultaneous clocking. All Subsystems zippered together.
		/// </summary>
		public bool SupportsSimultaneousClocking
		{
			get {return m_simulClocking;}
		}
	}
}
