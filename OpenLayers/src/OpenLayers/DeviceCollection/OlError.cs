namespace OpenLayers.DeviceCollection
{
	#region Using directives

	using System;
	using System.Resources;
	using System.ComponentModel;
	using System.Globalization;
	
	#endregion

	/// <summary>
	/// Error code with its localized message, looked up by the enum name in the
	/// OpenLayers.Base.OlError resources.
	/// </summary>
	public class OlError
	{
		private ErrorCode err;
		private string errorMessage;

		
		#region Error Constants

		// Error ranges
		internal const int LowRangeBase = 000;
		internal const int MidRangeBase = 200;
		internal const int HighRangeBase = 400;

		#endregion

		// Since we don't use default global error code we will never use this constructor.
		// But keep it anyway.
		private OlError():this(0)
		{}

		//
		// To get an error based on system code. 
		//
		internal OlError(int errCode)
		{
			err = (ErrorCode)errCode;
			// Uses the current UI culture, not ResourceCulture as the Code setter does.
			errorMessage = ResourceManager.GetString(err.ToString());
		}

		//
		// To report user error
		//
		public OlError(ErrorCode errorCode)
		{
			Code = errorCode;
		}

		
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		internal static ResourceManager ResourceManager
		{
			get
			{
				// Created lazily and without locking, so two threads may each build one; the last
				// assignment wins.
				if (object.ReferenceEquals(resourceManager, null))
				{
					ResourceManager temp = new ResourceManager("OpenLayers.Base.OlError", typeof(OlError).Assembly);
					resourceManager = temp;
				}
				return resourceManager;
			}
		}
		
		
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		internal static CultureInfo ResourceCulture
		{
			get
			{
				return resourceCulture;
			}
			set
			{
				resourceCulture = value;
			}
		}

		internal ErrorCode Code
		{
			get
			{
				return err;
			}
			set
			{
				err = value;
				try
				{
					// A failed lookup puts the exception text into the message instead of
					// throwing.
					errorMessage = (string)ResourceManager.GetObject(err.ToString(), resourceCulture);
				}
				catch(System.Exception ex)
				{
					errorMessage = ex.Message;
				}
			}
		}

		//
		// Set just the error string - don't parse since it's a string from the DR
		//
		internal string PrependMessage
		{
			set
			{
				// " Error: " is the separator GetErrorCode later splits on.
				errorMessage = value + " Error: " + errorMessage;
			}
		}

		//
		// Set just the error message
		//
		internal string RawMessage
		{
			set
			{
				errorMessage = value;
			}
		}

		//
		// Append to the error message
		//
		internal string AppendMessage
		{
			set
			{
				errorMessage = errorMessage + " Error: " + value;
			}
		}



		//
		// Get the error message
		//
		internal string MessageText
		{
			get
			{		
				return errorMessage;
			}
		}

	   public static ErrorCode GetErrorCode(string ErrString)
		{
			string currErrString;
			const string message = " Error: ";
			ErrorCode errid = ErrorCode.InvalidError;
			int errindex;

			errindex = ErrString.IndexOf(message);
			// Index 0 is not treated as a match, so a message starting with the separator is
			// compared whole.
			if (errindex > 0)
				ErrString = ErrString.Substring(errindex + message.Length);

			errid = ErrorCode.NoError;
			// Linear search over all codes comparing localized texts; codes with identical text
			// resolve to the lowest.
			while (errid < ErrorCode.LastError)
			{
				currErrString = ResourceManager.GetString(errid.ToString());
				if (currErrString == ErrString)
					break;
				errid++;
			}

			// No text matched, so the result falls back to InvalidError.
			if (errid == ErrorCode.LastError)
				errid = ErrorCode.InvalidError;

			return errid;
		}

		public static string GetErrorString(ErrorCode ErrCode)
		{
			string currErrString = ResourceManager.GetString(ErrCode.ToString());

			return currErrString;
		}


		#region Private
		
		static ResourceManager resourceManager;
		static CultureInfo resourceCulture;
		#endregion
	}
}
