/*
 * Loads a native board library from an ANSI name and binds up to eleven stdcall exports to
 * delegates, then wraps each one in a method that turns caller IntPtr arguments into native
 * pointers and copies native results into managed values or arrays. The constructor picks one of
 * two sets of export names by process pointer size, and it binds each export on its own, so a
 * missing export only leaves its delegate null. Every wrapper checks its delegate first and
 * returns false or 0 when it is unbound, so callers can't tell an unbound export from a native
 * failure. Dispose frees the library handle; the finalizer only marks the instance disposed.
 */
using System;
using System.Runtime.InteropServices;

namespace Acquisition
{   
    partial class BoardLibrary
    {
        /// <summary>
        /// Per instance, so each instance holds its own reference to the loaded library and
        /// disposing one releases only that reference.
        /// </summary>
        private IntPtr libraryHandle;
        /// <summary>
        /// Stays null unless the constructor binds it; QueryBoardName returns 0 without calling
        /// native code while it is null.
        /// </summary>
        private GetBoardNameProc getBoardName;

        /// <summary>
        /// Char* here is a 2-byte UTF-16 character. The two double-pointer parameters let the
        /// native side replace a pointer, and QueryBoardName copies that pointer back to the
        /// caller.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private unsafe delegate Int32 GetBoardNameProc (UInt32 deviceType, Char* userBoardName, Char** returnedBoardName, UInt32** subsystemElementCounts);

        /// <summary>
        /// Like the other value and array delegates, this one returns a Byte status that the
        /// wrapper turns into a bool, where any nonzero byte counts as success.
        /// </summary>
        private GetBoolValueProc getBoolValue;
        /// <summary>
        /// The ref Boolean has no MarshalAs, so it uses the default 4-byte Win32 BOOL marshaling
        /// for delegate parameters.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate Byte GetBoolValueProc (UInt32 boardType, Int32 ss, UInt32 el, Int32 command, ref Boolean pValue);

        /// <summary>
        /// Same as GetBoolValueProc, but with a channel index placed between element and command.
        /// </summary>
        private GetChannelBoolValueProc getChannelBoolValue;
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate Byte GetChannelBoolValueProc (UInt32 boardType, Int32 ss, UInt32 el, UInt32 channel, Int32 command, ref Boolean pValue);
        
        /// <summary>
        /// Read through GetValue(..., ref Double), which writes to the caller's value only on
        /// success.
        /// </summary>
        private GetDoubleValueProc getDoubleValue;
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate Byte GetDoubleValueProc (UInt32 boardType, Int32 ss, UInt32 el, Int32 command, ref Double pValue);
        
        /// <summary>
        /// Read through GetValue(..., ref Int32), which writes to the caller's value only on
        /// success.
        /// </summary>
        private GetIntValueProc getIntValue;
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate Byte GetIntValueProc (UInt32 boardType, Int32 ss, UInt32 el, Int32 command, ref Int32 pValue);

        /// <summary>
        /// The native side writes an item count and a pointer to its own buffer. In unsafe code a
        /// C# Boolean is one byte, so GetArray reads the buffer one byte per item.
        /// </summary>
        private GetBoolArrayProc getBoolArray;
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private unsafe delegate Byte GetBoolArrayProc (UInt32 boardType, Int32 ss, UInt32 el, Int32 command, Int32 *numItems, Boolean** data);

        /// <summary>
        /// GetArray copies the buffer out with Marshal.Copy, using the returned item count.
        /// </summary>
        private GetDoubleArrayProc getDoubleArray;
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private unsafe delegate Byte GetDoubleArrayProc (UInt32 boardType, Int32 ss, UInt32 el, Int32 command, Int32 *numItems, Double** data);

        /// <summary>
        /// Same count-plus-buffer contract as the other array delegates, with 4-byte items.
        /// </summary>
        private GetIntArrayProc getIntArray;
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private unsafe delegate byte GetIntArrayProc (UInt32 boardType, Int32 ss, UInt32 el, Int32 command, Int32 *numItems, Int32 **data);

        /// <summary>
        /// Channel-scoped form of GetIntArrayProc, with the channel placed before command.
        /// </summary>
        private GetChannelIntArrayProc getChannelIntArray;
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private unsafe delegate byte GetChannelIntArrayProc (UInt32 boardType, Int32 ss, UInt32 el, UInt32 channel, Int32 command, Int32 *numItems, Int32 **data); 

        /// <summary>
        /// Unlike the Byte-returning delegates, this one returns an int status, and it writes into
        /// a ChannelMapEntry buffer that the caller supplies.
        /// </summary>
        private GetChannelMapProc getChannelMap;
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private unsafe delegate int GetChannelMapProc (UInt32 boardType, Char* userBoardName, Int32 ss, UInt32 el, ChannelMapEntry *ChannelMapListIntPtr);

        /// <summary>
        /// Fills a caller-supplied PersonalityInfo, so the caller owns and sizes that memory.
        /// </summary>
        private GetPersonalityProc getPersonality;
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private unsafe delegate int GetPersonalityProc (UInt32 boardType, Char* userBoardName, Int32 ss, UInt32 el, PersonalityInfo *pPersonality);

        /// <summary>
        /// Set by either Dispose path, so later calls to Dispose(bool) skip the FreeLibrary branch.
        /// </summary>
        private bool disposed = false;

        #region Memory and Garbage Collector stuff
        /// <summary>
        /// Finalizer. Marks the object as disposed without touching the library.
        /// </summary>
        ~BoardLibrary()
        {
            // Passing false skips FreeLibrary. Only the explicit Dispose() path releases the
            // library handle.
            Dispose(false);
        }

        /// <summary>
        /// Partly based on the Dispose(bool) pattern, this method is called by the 
        /// ~BoardLibrary() destructor method and the Dispose() method. 
        /// If 'disposing' is false, we are trying to execute this code without 
        /// going through normal deterministic channels. 
        /// </summary>
        /// <param name="disposing">Is this being called from Dispose or ~BoardLibrary?</param>
        public void Dispose(bool disposing)
        {
            // If the object has not yet been disposed, proceed. This will
            // stop us from repeatedly trying to free the unmanaged resources.
            if (disposed == false)
            {
                // This is the only place the handle is freed. A finalizer run reaches the flag
                // update below without freeing it.
                if (disposing)
                {
                    // This should be called from the globalized Dispose()
                    // method, not from the destructor. We should presume
                    // that the library still exists at this point to avoid
                    // creating a resource problem when the process shuts down.
                    NativeLibraryApi.FreeLibrary(libraryHandle);
                }
            }

            // Set outside the check, so a second Dispose, or the finalizer after a Dispose without
            // suppression, changes nothing.
            disposed = true;
            
        }
        /// <summary>
        /// Used by clients to gracefully release any resources.
        /// </summary>
        public void Dispose()
        {
            // Frees the handle through the disposing branch before finalization is suppressed.
            Dispose(true);
            // Takes this instance off the finalization queue, so ~BoardLibrary will not call
            // Dispose(false) later.
            GC.SuppressFinalize(this);
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Expects a pointer to a null-terminated ANSI string. If LoadLibrary returns zero, no
        /// delegate is bound, and every wrapper then returns false or 0.
        /// </summary>
        internal BoardLibrary(IntPtr libraryNamePtr)
        {
            String libraryName = Marshal.PtrToStringAnsi(libraryNamePtr);
            libraryHandle = NativeLibraryApi.LoadLibrary(libraryName);
			
            // A zero handle skips all binding and leaves all eleven delegates null.
            if (libraryHandle != IntPtr.Zero)
            {
                // An 8-byte IntPtr means a 64-bit process. Each branch binds the same eleven
                // delegates, but it reads the export names from different StringTable indices.
                if (IntPtr.Size == 8)
                {
                    #region Binding to new functions on 64-bit systems
                    // Each binding sits in its own try. When an export is missing, GetProcAddress
                    // yields zero and GetDelegateForFunctionPointer throws ArgumentNullException.
                    // The empty catch then leaves only that delegate null, and binding goes on
                    // with the next one.
                    try
                    {
                        // Reads the export name from StringTable by index, looks up its address in
                        // the loaded module, and wraps that address in the matching delegate type.
                        getBoardName = (GetBoardNameProc)
                            (Marshal.GetDelegateForFunctionPointer(NativeLibraryApi.GetProcAddress(libraryHandle, 
                                                                                                   StringTable.ReadString(6633))
                            , typeof(GetBoardNameProc)));
                    }
                    catch {}
                    // Failures here and in each later block behave the same way: the field stays
                    // null, and its wrapper reports failure without calling native code.
                    try
                    {
                        getBoolValue = (GetBoolValueProc)
                            (Marshal.GetDelegateForFunctionPointer(NativeLibraryApi.GetProcAddress(libraryHandle, 
                                                                                                   StringTable.ReadString(6664))
                            , typeof(GetBoolValueProc)));
                    }
                    catch {}
                    try
                    {
                        getDoubleValue = (GetDoubleValueProc)
                            (Marshal.GetDelegateForFunctionPointer(NativeLibraryApi.GetProcAddress(libraryHandle, 
                                                                                                   StringTable.ReadString(6701))
                            , typeof(GetDoubleValueProc)));
                    }
                    catch {}
                    try
                    {
                        getIntValue = (GetIntValueProc)
                            (Marshal.GetDelegateForFunctionPointer(NativeLibraryApi.GetProcAddress(libraryHandle, 
                                                                                                   StringTable.ReadString(6736))
                            , typeof(GetIntValueProc)));
                    }
                    catch { }
                    // Binds the bool array export read by the byte-per-item copy in GetArray(...,
                    // out Boolean[]).
                    try
                    {
                        getBoolArray = (GetBoolArrayProc) 
                            (Marshal.GetDelegateForFunctionPointer(NativeLibraryApi.GetProcAddress(libraryHandle, 
                                                                                                   StringTable.ReadString(6765))
                            , typeof(GetBoolArrayProc)));
                    }
                    catch {}
                    try 
                    {
                        getDoubleArray = (GetDoubleArrayProc)
                            (Marshal.GetDelegateForFunctionPointer(NativeLibraryApi.GetProcAddress(libraryHandle, 
                                                                                                   StringTable.ReadString(6804))
                            , typeof(GetDoubleArrayProc)));
                    } 
                    catch {}
                    try
                    {
                        getIntArray = (GetIntArrayProc)
                            (Marshal.GetDelegateForFunctionPointer(NativeLibraryApi.GetProcAddress(libraryHandle, 
                                                                                                   StringTable.ReadString(6841))
                            , typeof(GetIntArrayProc)));
                    }
                    catch {}
                    // Binds the channel map export, whose int status QueryChannelMap reduces to 1
                    // or 0.
                    try
                    {
                        getChannelMap = (GetChannelMapProc)
                            (Marshal.GetDelegateForFunctionPointer(NativeLibraryApi.GetProcAddress(libraryHandle, 
                                                                                                   StringTable.ReadString(6872))
                            , typeof(GetChannelMapProc)));
                    }
                    catch {}
                    try
                    {
                        getPersonality = (GetPersonalityProc)
                            (Marshal.GetDelegateForFunctionPointer(NativeLibraryApi.GetProcAddress(libraryHandle, 
                                                                                                   StringTable.ReadString(6907))
                            , typeof(GetPersonalityProc)));
                    }
                    catch {}         
                    try
                    {
                        getChannelIntArray = (GetChannelIntArrayProc)
                            (Marshal.GetDelegateForFunctionPointer(NativeLibraryApi.GetProcAddress(libraryHandle, 
                                                                                                   StringTable.ReadString(6942))
                            , typeof(GetChannelIntArrayProc)));
                    }
                    catch {}
                    // The last binding in this branch. All eleven fields have now been tried once.
                    try {
                        getChannelBoolValue = (GetChannelBoolValueProc)
                            (Marshal.GetDelegateForFunctionPointer(NativeLibraryApi.GetProcAddress(libraryHandle, 
                                                                                                   StringTable.ReadString(6987))
                            , typeof(GetChannelBoolValueProc)));
                    }
                    catch {}
                    #endregion
                }
                else
                {
                    #region Binding to old functions on 32-bit systems
                    // Same per-export try pattern and the same field order as the 64-bit branch,
                    // using the other set of StringTable indices.
                    try
                    {
                        getBoardName = (GetBoardNameProc)
                            (Marshal.GetDelegateForFunctionPointer(NativeLibraryApi.GetProcAddress(libraryHandle, 
                                                                                                   StringTable.ReadString(7038))
                            , typeof(GetBoardNameProc)));
                    }
                    catch {}
                    try
                    {
                        getBoolValue = (GetBoolValueProc)
                            (Marshal.GetDelegateForFunctionPointer(NativeLibraryApi.GetProcAddress(libraryHandle, 
                                                                                                   StringTable.ReadString(7077))
                            , typeof(GetBoolValueProc)));
                    }
                    catch {}
                    try
                    {
                        getDoubleValue = (GetDoubleValueProc)
                            (Marshal.GetDelegateForFunctionPointer(NativeLibraryApi.GetProcAddress(libraryHandle, 
                                                                                                   StringTable.ReadString(7122))
                            , typeof(GetDoubleValueProc)));
                    }
                    catch {}
                    try
                    {
                        getIntValue = (GetIntValueProc)
                            (Marshal.GetDelegateForFunctionPointer(NativeLibraryApi.GetProcAddress(libraryHandle, 
                                                                                                   StringTable.ReadString(7165))
                            , typeof(GetIntValueProc)));
                    }
                    catch { }
                    // Binds the bool array export for 32-bit processes. GetArray(..., out
                    // Boolean[]) reads its buffer the same way on either branch.
                    try
                    {
                        getBoolArray = (GetBoolArrayProc)
                            (Marshal.GetDelegateForFunctionPointer(NativeLibraryApi.GetProcAddress(libraryHandle, 
                                                                                                   StringTable.ReadString(7202))
                            , typeof(GetBoolArrayProc)));
                    }
                    catch {}
                    try
                    {
                        getDoubleArray = (GetDoubleArrayProc)
                            (Marshal.GetDelegateForFunctionPointer(NativeLibraryApi.GetProcAddress(libraryHandle, 
                                                                                                   StringTable.ReadString(7249))
                            , typeof(GetDoubleArrayProc)));
                    }
                    catch {}
                    try
                    {
                        getIntArray = (GetIntArrayProc)
                            (Marshal.GetDelegateForFunctionPointer(NativeLibraryApi.GetProcAddress(libraryHandle, 
                                                                                                   StringTable.ReadString(7294))
                            , typeof(GetIntArrayProc)));
                    }
                    catch {}                    
                    try
                    {
                        getChannelMap = (GetChannelMapProc)
                            (Marshal.GetDelegateForFunctionPointer(NativeLibraryApi.GetProcAddress(libraryHandle, 
                                                                                                   StringTable.ReadString(7333))
                            , typeof(GetChannelMapProc)));
                    }
                    catch {}
                    try
                    {
                        getPersonality = (GetPersonalityProc)
                            (Marshal.GetDelegateForFunctionPointer(NativeLibraryApi.GetProcAddress(libraryHandle, 
                                                                                                   StringTable.ReadString(7376))
                            , typeof(GetPersonalityProc)));
                    }
                    catch {}                 
                    try
                    {
                        getChannelIntArray = (GetChannelIntArrayProc)
                            (Marshal.GetDelegateForFunctionPointer(NativeLibraryApi.GetProcAddress(libraryHandle,
                                                                                                   StringTable.ReadString(7419))
                            , typeof(GetChannelIntArrayProc)));
                    }
                    catch {}
                    // The last 32-bit binding. Any export not found here simply stays null.
                    try
                    {
                        getChannelBoolValue = (GetChannelBoolValueProc)
                            (Marshal.GetDelegateForFunctionPointer(NativeLibraryApi.GetProcAddress(libraryHandle,
                                                                                                   StringTable.ReadString(7472))
                            , typeof(GetChannelBoolValueProc)));
                    }
                    catch {}
                    #endregion
                }               
            }            

        }

        #endregion

        #region StdCall Functions

        /// <summary>
        /// Returns the native int status, or 0 when unbound. Both returnedBoardNamePtr and
        /// subsystemElementCountsPtr serve two roles: each gives the starting pointer value, and
        /// each is the address where the final pointer is written back. So each must point to
        /// memory of at least IntPtr.Size bytes.
        /// </summary>
        internal Int32 QueryBoardName(UInt32 deviceType, IntPtr userBoardNamePtr, IntPtr returnedBoardNamePtr, IntPtr subsystemElementCountsPtr)
        {
            Int32 retVal = 0;
            if (getBoardName != null)
            {
                unsafe
                {
                    // userBoardNamePtr is passed through as a UTF-16 string pointer, and this
                    // wrapper does no conversion or copy.
                    Char* userBoardName = (Char*)userBoardNamePtr.ToPointer();
                    Char* returnedBoardName = (Char*)returnedBoardNamePtr.ToPointer();
                    UInt32* returnSubsystemElementCounts = (UInt32*)subsystemElementCountsPtr.ToPointer();

                    // The native function gets the addresses of these locals. Example: if it sets
                    // returnedBoardName to a buffer it owns, the local now holds that address, and
                    // the next steps store it at returnedBoardNamePtr.
                    retVal = getBoardName(deviceType, userBoardName, &returnedBoardName, &returnSubsystemElementCounts);

                    IntPtr pReturnedBoardName = new IntPtr(returnedBoardName);
                    // Writes pointer-sized data into the caller's memory, which is 8 bytes in a
                    // 64-bit process.
                    Marshal.WriteIntPtr(returnedBoardNamePtr, pReturnedBoardName);

                    IntPtr pReturnSubsystemElementCounts = new IntPtr(returnSubsystemElementCounts);
                    // Copies the possibly replaced counts pointer back in the same way, regardless
                    // of retVal.
                    Marshal.WriteIntPtr(subsystemElementCountsPtr, pReturnSubsystemElementCounts);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Goes through a local, so value keeps whatever the caller passed unless the native call
        /// reports success. Example: with value true and a native status of 0, value stays true and
        /// the result is false.
        /// </summary>
        internal bool GetValue(UInt32 boardType, Int32 subsystem, UInt32 element, Int32 command, ref Boolean value)
        {
            bool retVal = false;
            if (getBoolValue != null)
            {
                Boolean outTest = false;
                // Convert.ToBoolean on the Byte status maps 0 to false and any other byte, such as
                // 1 or 255, to true.
                retVal = Convert.ToBoolean(getBoolValue(boardType, subsystem, element, command, ref outTest));
                if (retVal)
                {
                    value = outTest;
                } 
            }
            return retVal;
        }

        /// <summary>
        /// Channel-scoped form of the bool GetValue. It uses the same write-only-on-success rule,
        /// and returns false without touching value when that export is unbound.
        /// </summary>
        internal bool GetValue(UInt32 boardType, Int32 subsystem, UInt32 element, UInt32 channel, Int32 command, ref Boolean value)
        {
            bool retVal = false;
            if (getChannelBoolValue != null)
            {
                Boolean outTest = false;
                retVal = Convert.ToBoolean(getChannelBoolValue(boardType, subsystem, element, channel, command, ref outTest));
                if (retVal)
                {
                    value = outTest;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Double overload. The caller's value changes only when the native status is nonzero.
        /// </summary>
        internal bool GetValue(UInt32 boardType, Int32 subsystem, UInt32 element, Int32 command, ref Double value)
        {
            bool retVal = false;
            if (getDoubleValue != null)
            {
                Double outTest = 0.0;
                retVal = Convert.ToBoolean(getDoubleValue(boardType, subsystem, element, command, ref outTest));
                if (retVal)
                {
                    value = outTest;
                }              
            }
            return retVal;
        }

        /// <summary>
        /// Int32 overload. It follows the same status conversion and keeps value unchanged on
        /// failure or when unbound.
        /// </summary>
        internal bool GetValue(UInt32 boardType, Int32 subsystem, UInt32 element, Int32 command, ref Int32 value)
        {
            bool retVal = false;
            if (getIntValue != null)
            {
                Int32 outTest = 0;
                retVal = Convert.ToBoolean(getIntValue(boardType, subsystem, element, command, ref outTest));
                if (retVal)
                {
                    value = outTest;
                }              
            }
            return retVal;
        }

        /// <summary>
        /// On success, data holds a new managed copy with one element per native byte. On failure
        /// or when unbound, data is null, so callers must check the result before using data.
        /// </summary>
        internal unsafe bool GetArray(UInt32 boardType, Int32 subsystem, UInt32 element, Int32 command, out Boolean[] data)
        {
            bool retVal = false;
            Int32 retNumItems = 0;
            data = null;
            if (getBoolArray != null)
            {
                Boolean* outTest;
                retVal = Convert.ToBoolean(getBoolArray(boardType, subsystem, element, command, &retNumItems, &outTest));
                if (retVal)
                {
                    // A count of 0 gives an empty array. A negative count makes array creation
                    // throw OverflowException.
                    Boolean[] temp = new Boolean[retNumItems];
                    temp.Initialize();
                    data = temp;
                    IntPtr boolPointer = new IntPtr(outTest);
                    Byte[] rArrayBool = new Byte[retNumItems];
                    Marshal.Copy(boolPointer, rArrayBool, 0, retNumItems);
                    for (Int32 i = 0; i < retNumItems; i++)
                    {
                        // Reads each item straight from the native buffer. Example: bytes {0, 1,
                        // 2} become {false, true, true}, because any nonzero byte is true.
                        data[i] = Convert.ToBoolean(Marshal.ReadByte(boolPointer, i));
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// On success, data is a managed copy of retNumItems doubles. Otherwise data is null.
        /// </summary>
        internal unsafe bool GetArray(UInt32 boardType, Int32 subsystem, UInt32 element, Int32 command, out Double[] data)
        {
            bool retVal = false;
            Int32 retNumItems = 0;
            data = null;
            if (getDoubleArray != null)
            {
                Double* outTest;
                retVal = Convert.ToBoolean(getDoubleArray(boardType, subsystem, element, command, &retNumItems, &outTest));
                if (retVal)
                {
                    Double[] value = new Double[retNumItems];
                    value.Initialize();
                    data = value;
                    IntPtr pDouble = new IntPtr(outTest);
                    // Copies retNumItems times 8 bytes from the native buffer, so the buffer must
                    // hold at least that many doubles.
                    Marshal.Copy(pDouble, data, 0, retNumItems);
                }
            }
            return retVal;
        }
        
        /// <summary>
        /// Int32 array overload. It keeps the same null-on-failure contract for data and copies 4
        /// bytes per item.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)] 
        internal unsafe bool GetArray(UInt32 boardType, Int32 subsystem, UInt32 element, Int32 command, out Int32[] data)
        {
            bool retVal = false;
            Int32 retNumItems = 0;
            data = null;
            if (getIntArray != null)
            {
                Int32* outTest;
                retVal = Convert.ToBoolean(getIntArray(boardType, subsystem, element, command, &retNumItems, &outTest));
                if (retVal)
                {
                    Int32[] value = new Int32[retNumItems];
                    value.Initialize();
                    data = value;
                    IntPtr myInt = new IntPtr(outTest);
                    // Example: a count of 3 copies 12 bytes into a 3-element array.
                    Marshal.Copy(myInt, data, 0, retNumItems);
                }
            }
            return retVal;
            
        }

        /// <summary>
        /// Channel-scoped Int32 array read. The channel index is passed through unchanged, and on
        /// failure or when unbound data stays null.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        internal unsafe bool GetArray(UInt32 boardType, Int32 subsystem, UInt32 element, UInt32 channel, Int32 command, out Int32[] data)
        {
            bool retVal = false;
            Int32 retNumItems = 0;
            data = null;
            if (getChannelIntArray != null)
            {
                Int32* outTest;
                retVal = Convert.ToBoolean(getChannelIntArray(boardType, subsystem, element, channel, command, &retNumItems, &outTest));
                if (retVal)
                {
                    Int32[] chArray = new Int32[retNumItems];
                    chArray.Initialize();
                    data = chArray;
                    IntPtr channelPointer = new IntPtr(outTest);
                    // Copies only the returned count. Any items past it in the native buffer are
                    // ignored.
                    Marshal.Copy(channelPointer, data, 0, retNumItems);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Reduces the native int status to 1 for any nonzero value or 0 otherwise, and also
        /// returns 0 when unbound. Example: a native return of 5 yields 1.
        /// </summary>
        internal unsafe Int32 QueryChannelMap(UInt32 boardType, IntPtr userBoardNamePtr, Int32 subsystem, UInt32 element, IntPtr channelMapPtr)
        {
            bool retVal = false;
            if (getChannelMap != null)
            {
                // Casts the caller's buffer in place; the native side decides how many
                // ChannelMapEntry items it writes there.
                ChannelMapEntry* mycm = (ChannelMapEntry*)channelMapPtr.ToPointer();
                Char* userBoardName = (Char*)userBoardNamePtr.ToPointer();

                retVal = Convert.ToBoolean(getChannelMap(boardType, userBoardName, subsystem, element, mycm));        
            }
            return Convert.ToInt32(retVal);
        }

        /// <summary>
        /// Returns true only when the export is bound and reports a nonzero status. The native side
        /// writes the PersonalityInfo straight into the caller's buffer at personalityPtr.
        /// </summary>
        internal unsafe bool GetPersonality(UInt32 boardType, IntPtr userBoardNamePtr, Int32 subsystem, UInt32 element, IntPtr personalityPtr)
        {
            bool retVal = false;
            if (getPersonality != null)
            {
                PersonalityInfo* mypsi = (PersonalityInfo*)personalityPtr.ToPointer();
                // The board name is passed through as a UTF-16 pointer, as in QueryChannelMap and
                // QueryBoardName.
                Char* userBoardName = (Char *)userBoardNamePtr.ToPointer();
                retVal = Convert.ToBoolean(getPersonality(boardType, userBoardName, subsystem, element, mypsi));
            }
            return retVal;
        }

        #endregion
    }
}
