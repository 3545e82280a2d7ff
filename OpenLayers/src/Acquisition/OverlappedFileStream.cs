using System;
using System.Diagnostics;
using System.Threading;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;
using OpenLayers.Base;

namespace Acquisition {
	/// <summary>
	/// Calls Win32 ReadFile() with asynchronous callback semantics.
	/// </summary>
	class OverlappedFileStream {

		// constants
		private const UInt32 ERROR_OPERATION_ABORTED = 995;
		/// <summary>
		/// ReadFile reports this code through GetLastWin32Error when the read has been queued and
		/// will finish later; it counts as a successful start.
		/// </summary>
		private const UInt32 ERROR_IO_PENDING = 997;

		// instance variables
		private SafeFileHandle m_handle;
		/// <summary>
		/// The delegate is kept in a field so that every Pack in BeginReadCore shares one instance
		/// while this stream is alive.
		/// </summary>
		private IOCompletionCallback m_completionCallback;

		// OS handle of the file being read.
		private IntPtr m_readBuffer = new IntPtr(0);

		// methods
		[DllImport( "kernel32.dll", SetLastError = true )]
		private static extern Boolean CloseHandle( IntPtr handle );

		[DllImport( "kernel32.dll", SetLastError = true )]
		private static unsafe extern Boolean ReadFile( IntPtr handle, byte* bytes, Int32 numBytesToRead, Int32* numBytesRead,
			NativeOverlapped* overlapped );

		// constructor(s)

		/// <summary>
		/// Constructor, accepts a OS file handle.
		/// </summary>
		/// <param name="handle"></param>
		internal unsafe OverlappedFileStream( IntPtr handle ) {
			// The constructor stores the OS handle in m_readBuffer, and Handle and ReadFile both
			// read it from there.
			m_readBuffer = handle;

			// Wrapp the Win32 handle in a SafeFileHandle.
			m_handle = new SafeFileHandle( Handle, false );

			// Binding routes every overlapped completion on this handle to a thread-pool I/O
			// thread, which runs the callback given to Pack. The SafeFileHandle does not own the
			// handle, so the caller still closes it.
			ThreadPool.BindHandle( m_handle );

			// Allocate a new IOCompletionCallback delegate.
			m_completionCallback = new IOCompletionCallback( this.FileIOCompletionCallback );
		} // end of constructor()

		/// <summary>
		/// Handler for all IOCompletion events associated with the bound file handle,
		/// delegated via the "m_completionCallback" delegate.  Note that 
		/// threads are used from the "free-threaded" ThreadPool, so
		/// Control.Invoke( ) must be used to update any Form controls that
		/// aren't thread-safe.
		/// </summary>
		/// <param name="errorCode"></param>
		/// <param name="numBytes"></param>
		/// <param name="overlapped"></param>
		private unsafe void FileIOCompletionCallback( uint errorCode, uint numBytes, NativeOverlapped* overlapped ) {
			// Get the AsyncReadResult object that is "attached" to the NativeOverlapped struct.
			AsyncReadResult asyncResult = (AsyncReadResult) Overlapped.Unpack( overlapped ).AsyncResult;

			// store number of bytes read and error code
			asyncResult.BytesRead = (int) numBytes;
			// This copies the completion results before the user callback runs so the callback can
			// read them.
			asyncResult.ErrorCode = (int) errorCode;

			// read aborted?
			if ( errorCode == OverlappedFileStream.ERROR_OPERATION_ABORTED ) {
				// An aborted read reports IsCompleted as false. Every other error code, including
				// a failure, counts as completed.
				asyncResult.CompletionFlag = false;
			} else {
				asyncResult.CompletionFlag = true;
			}

			// call the user provided callback
			if ( asyncResult.Callback != null )
				asyncResult.Callback( asyncResult );

			// done w/ it
			asyncResult.Dispose();
			// Free comes last because overlapped is invalid afterwards, and Unpack above must run
			// before it.
			Overlapped.Free( overlapped );
		} // end of FileIOCompletionCallback


		/// <summary>
		/// OS handle of the file being read.
		/// </summary>
		public IntPtr Handle {
			get {
				return m_readBuffer;
			}
		}


		/// <summary>
		/// Starts an overlapped read into the given buffer.
		/// </summary>
		protected unsafe bool BeginReadCore( OlBuffer wcoBuff, int fromHeap, int numBytesToRead, AsyncCallback userCallback, Object stateObject ) {
			bool retval = true;
			// create an async result to return to the user
			AsyncReadResult asyncResult = new AsyncReadResult( this );
			// Start clears CompletionFlag and resets the event, so both begin unsignalled for this
			// read.
			asyncResult.Start( stateObject, userCallback, true );

			// save reference to the buffer so GC leaves it alone
			asyncResult.Buffer = wcoBuff;

			// default to signalling the user event.
			Boolean isComplete = true;

			// create an Overlapped struct, assign the completion routine's ID, and pack it
			Overlapped overlapped = new Overlapped( 0, 0, asyncResult.AsyncWaitHandle.SafeWaitHandle.DangerousGetHandle(),
				asyncResult );

			// declare vars
			byte* lpBuffer = (byte*) ( wcoBuff.BufferPointer ).ToPointer();
			// For an overlapped read the byte count arrives through the callback's numBytes, not
			// through this slot.
			int* bytesRead = stackalloc int[ 1 ]; // at 16 bytes or less, it's faster

			// call native function
			NativeOverlapped* nativeOverlapped = overlapped.Pack( m_completionCallback, null );
			// The event passed to the Overlapped is set by the kernel when the read completes. The
			// callback below then fires through the bound handle.
			isComplete = ReadFile( m_readBuffer, lpBuffer, numBytesToRead, bytesRead, nativeOverlapped );
			// Read this immediately after ReadFile, before any other call can overwrite the
			// thread's last error.
			int win32Hr = Marshal.GetLastWin32Error();

			// check hr
			if ( isComplete || win32Hr == OverlappedFileStream.ERROR_IO_PENDING ) { // success
				retval = true;
			} else {
				// Any other error means the read never started. The caller sees false here.
				System.Diagnostics.Trace.WriteLine( "Error reading pipe: " + win32Hr.ToString() );
				retval = false;
			}
			return retval;
		} // BeginReadCore()



		/// <summary>
		/// Starts an overlapped read without a user state object.
		/// </summary>
		public Boolean BeginRead( OlBuffer wcoBuff, int fromHeap, int numBytesToRead, AsyncCallback userCallback ) {
			// The user callback receives the AsyncReadResult with AsyncState set to null.
			Boolean retval = BeginReadCore( wcoBuff, fromHeap, numBytesToRead, userCallback, null );
			return retval;
		} // BeginRead()


		/// <summary>
		/// implements an AsyncResult for the Win32 "piped" i/o
		/// </summary>
		internal class AsyncReadResult : IAsyncResult, IDisposable {
			// attributes
			private OlBuffer wcoBuff;
			private int m_NumBytes;
			private int m_ErrorCode;
			/// <summary>
			/// Start stores this flag, but CompletedSynchronously never reads it.
			/// </summary>
			internal Boolean StartedSynchronously;

			private Object m_StateObject;
			private Object m_AsyncObject;
			private ManualResetEvent isCompleteEvent;

			private AsyncCallback callback;
			private Boolean isDisposed;

			// used to signal completion of an asynchronous op
			internal Boolean CompletionFlag = true;


			// constructor(s)
			/// <summary>
			/// accepts the object that started the read; the user's state object
			/// is supplied later through Start()
			/// </summary>
			/// <param name="stateObject"></param>
			internal AsyncReadResult( Object stateObject ) {
				// The constructor stores the object that started the read, and Owner returns it.
				// The user's state arrives later through Start.
				m_AsyncObject = stateObject;
				isCompleteEvent = new ManualResetEvent( false );
			} // end of constructor()

			/// <summary>
			///   Prepares the AsyncResult for a new read: stores the user's state
			///   object and callback, and marks the I/O as not yet completed.
			/// </summary>
			/// <param name="userStateObject"></param>
			/// <param name="userCallback"></param>
			/// <param name="startedSynchronously"></param>
			internal void Start( Object userStateObject, AsyncCallback userCallback, Boolean startedSynchronously ) {
				m_StateObject = userStateObject;
				callback = userCallback;
				StartedSynchronously = startedSynchronously;
				// This stays false until FileIOCompletionCallback sets it.
				CompletionFlag = false;

				// when reusing an Async object, the event should be reset
				System.Boolean retval = isCompleteEvent.Reset();
				m_NumBytes = 0;
			} // end of Start()

			/// <summary>
			///  Sets the state of the AsyncResult appropriate for item reuse.
			/// </summary>
			internal void Recycle() {
				m_StateObject = null;
				callback = null;
				// A recycled item reports itself as completed, so it is not mistaken for a pending
				// read.
				CompletionFlag = true;

				// when reusing an Async object, the event should be reset
				System.Boolean retval = isCompleteEvent.Reset();
				m_NumBytes = 0;
			} // end of Recycle()

			//
			// accessor functions
			//
			internal OlBuffer Buffer {
				get { return wcoBuff; } set { wcoBuff = value; }
			}

			internal int BytesRead {
				get { return m_NumBytes; } set { m_NumBytes = value; }
			}

			internal int ErrorCode {
				get { return m_ErrorCode; } set { m_ErrorCode = value; }
			}


			//
			// interface implementation
			//
			public bool IsCompleted {
				get { return CompletionFlag; }
			}

			public bool CompletedSynchronously {
				// This always returns false, whatever value was passed to Start.
				get { return false; }
			}

			/// <summary>
			/// returns the object that started this operation
			/// </summary>
			public Object Owner {
				get { return m_AsyncObject; }
			}

			public Object AsyncState {
				get { return m_StateObject; }
			}

			/// <summary>
			/// returns wait handle for operation
			/// </summary>
			public WaitHandle AsyncWaitHandle {
				get { return isCompleteEvent; }
			}

			public AsyncCallback Callback {
				get { return callback; }
			}

			~AsyncReadResult() {
				// The finalizer closes the event if Dispose was never called.
				Dispose();
			}

			public void Dispose() {
				// The guard keeps a second call, from the completion path and then the finalizer,
				// from closing the event twice.
				if ( !isDisposed ) {
					//release resources held by "isCompleteEvent" ManualResetEvent object
					isCompleteEvent.Close();

					// done
					isDisposed = true;
				}
			} // end of Dispose()

		} // end of AsyncReadResult

	} // end class OverlappedFileStream

} // end namespace Acquisition
