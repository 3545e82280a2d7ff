namespace OpenLayers.DeviceCollection {
	public class Range {
		/// <summary>
		/// Null for ranges built with the public constructor, so their setters only change the
		/// local fields.
		/// </summary>
		internal AnalogSubsystem subsystem;
		private double low;
		private double high;

		public Range(double low, double high) {
			this.low = low;
			this.high = high;
			subsystem = null;
		}

		internal Range(AnalogSubsystem subsystem, double low, double high) {
			this.low = low;
			this.high = high;
			this.subsystem = subsystem;
		}

		public double Low {
			get {
				return low;
			}
			set {
				// A bound range pushes the new value to the subsystem first, so if that setter
				// throws, low keeps its old value.
				if (subsystem != null) {
					subsystem.LowVolts = value;
				}
				low = value;
			}
		}

		public double High {
			get {
				return high;
			}
			set {
				if (subsystem != null) {
					subsystem.HighVolts = value;
				}
				high = value;
			}
		}
	}
}
