using System.Collections;

namespace Acquisition {
	/// <summary>
	/// Queue of pending requests.
	/// </summary>
	internal class RequestQueue : Queue {
		/// <summary>
		/// This is a plain Queue. It adds no typing or locking of its own.
		/// </summary>
		public RequestQueue() {
		}
	} // end class RequestQueue

} // end namespace Acquisition
