/*
 * Opens a BoardLibrary by name and turns its unmanaged results into managed values.
 * LoadTableLayout has the library fill a zeroed buffer of seven pointer slots. It caches pointers
 * read from those slots and copies seven doubles. After that, the ReadIndex*, Copy* and
 * GetSampleValue readers work from the cached state, so LoadTableLayout must be called before any
 * of them. In the same way, TryQueryChannel fills channelMap, and FillSupportedChannels then
 * parses it. The Try* readers pass their arguments to BoardLibrary.GetValue or GetArray. Dispose
 * releases the library and the unmanaged buffers.
 */
namespace Acquisition
{
    using System;
    using System.Runtime.InteropServices;
    using System.ComponentModel;

    internal class DriverSession : IDisposable
    {
        /// <summary>
        /// Sets the length of sampleValues and how many doubles LoadTableLayout copies into it, so
        /// GetSampleValue accepts indexes 0 through 6 only.
        /// </summary>
        private const int MAX_FILTERS = 7;

        /// <summary>
        /// Every native call in this class goes through this object; the constructor creates it and
        /// ReleaseResources disposes it.
        /// </summary>
        private BoardLibrary boardLibrary;

        /// <summary>
        ///   Whether the object was already disposed.
        /// </summary>
        private bool disposed;

        /// <summary>
        ///   Name handed to the board library.
        /// </summary>
        private string libraryName;

        /// <summary>
        /// Pointer read from slot 5 of the table layout; the ReadIndex* methods treat it as an
        /// array of 4-byte entries.
        /// </summary>
        private IntPtr indexTable;

        /// <summary>
        /// Pointer read from slot 6 of the table layout; it is only used as the source of the
        /// sampleValues copy.
        /// </summary>
        private IntPtr sampleValuesPointer;

        /// <summary>
        /// Pointer read from slot 0 of the table layout; CopyPrimaryValues reads from it.
        /// </summary>
        private IntPtr primaryValues;

        /// <summary>
        /// Obtained by dereferencing the pointer in slot 1; stays IntPtr.Zero when that slot is
        /// zero or the read throws.
        /// </summary>
        private IntPtr firstSeries;

        /// <summary>
        /// Obtained by dereferencing the pointer in slot 2, with the same fallback to IntPtr.Zero.
        /// </summary>
        private IntPtr secondSeries;

        /// <summary>
        /// Pointer read from slot 4 of the table layout; CopyTertiaryValues reads from it.
        /// </summary>
        private IntPtr tertiaryValues;

        /// <summary>
        /// Filled by TryQueryChannel and parsed by FillSupportedChannels; each query frees the
        /// previous block and allocates a new one.
        /// </summary>
        private IntPtr channelMap;

        /// <summary>
        /// Owned by this class: it is freed and reallocated on each LoadTableLayout call and freed
        /// once more on Dispose.
        /// </summary>
        private IntPtr tableLayoutBuffer;

        /// <summary>
        /// Shared by TryQueryChannel, LoadTableLayout and ReadDeviceInfo; each of them frees the
        /// previous string first, so only the most recent one is held until Dispose.
        /// </summary>
        private IntPtr nameBuffer;

        private double[] sampleValues = new double[DriverSession.MAX_FILTERS];

        /// <summary>
        /// Used only with Marshal.SizeOf to size tableLayoutBuffer.
        /// </summary>
        private NativeTableLayout tableLayout = new NativeTableLayout();

        /// <summary>
        /// Used only with Marshal.SizeOf to size channelMap.
        /// </summary>
        private ChannelInfoLayout channelInfo = new ChannelInfoLayout();

        /// <summary>
        ///   Class constructor.
        /// </summary>
        /// <param name="name">Name handed to the board library.</param>
        public DriverSession(string name)
        {
            this.libraryName = name;
            // The name is marshalled as ANSI, and the copy lives only until the BoardLibrary
            // constructor returns.
            IntPtr ptr = Marshal.StringToHGlobalAnsi(this.libraryName);
            this.boardLibrary = new BoardLibrary(ptr);
            Marshal.FreeHGlobal(ptr);
        }

        /// <summary>
        ///   More cleaning ocurr here..
        /// </summary>
        /// <param name="disposing">If is false the object was discard by the Garbage collector, so do nothing.</param>
        public void ReleaseResources(bool disposing)
        {
            // disposed is set even on the finalizer path, so a later Dispose call does nothing.
            if (!this.disposed)
            {
                // On the finalizer path nothing is released here, not even the library or the
                // buffers.
                if (disposing)
                {
                    this.boardLibrary.Dispose();
                    if (this.tableLayoutBuffer != System.IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(tableLayoutBuffer);
                    }
                    if (this.nameBuffer != System.IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(nameBuffer);
                    }
                    if (this.channelMap != System.IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(channelMap);
                    }
                }
            }
            this.disposed = true;
        }

        public void Dispose()
        {
            this.ReleaseResources(true);
            // The finalizer is suppressed because the resources have already been released.
            GC.SuppressFinalize(this);
        }

        ~DriverSession()
        {
            this.ReleaseResources(false);
        }

        internal bool TryQueryChannel(uint deviceIndex, string name, OpenLayers.Base.SubsystemType subsystemType, int elementIndex)
        {
            // ChannelInfoLayout is an int plus an IntPtr with padding, which gives 8 bytes on a
            // 32-bit process and 16 on a 64-bit one.
            int val = Marshal.SizeOf(this.channelInfo);
            if (channelMap != System.IntPtr.Zero)
            {
                Marshal.FreeHGlobal(channelMap);
            }
            channelMap = Marshal.AllocHGlobal(val);
            if (nameBuffer != System.IntPtr.Zero)
            {
                Marshal.FreeHGlobal(nameBuffer);
            }
            // Uses the platform-default character set, unlike the ANSI string passed in the
            // constructor.
            nameBuffer = Marshal.StringToHGlobalAuto(name);
            int num = this.boardLibrary.QueryChannelMap(deviceIndex, nameBuffer, (int)subsystemType, (uint)elementIndex, channelMap);

            // Any nonzero result from QueryChannelMap counts as success.
            if (num != 0)
            {
                return true;
            }
            return false;
        }

        internal void FillSupportedChannels(OpenLayers.Base.SupportedChannels supportedChannels, int startIndex)
        {
            // The first int of channelMap holds the number of channel entries.
            int count = Marshal.ReadInt32(channelMap);

            var ec = new EnumConverter(typeof(OpenLayers.Base.SubsystemType));

            int sizeOfStruct = 16;
            // The entry pointer comes after the int field, aligned to pointer size: offset 4 on a
            // 32-bit process and 8 on a 64-bit one.
            int mul = System.IntPtr.Size == 8 ? 2 : 1;
            var p = Marshal.ReadIntPtr(channelMap, 4 * mul);

            // Writes Channels[startIndex] up to Channels[startIndex + count - 1]; for example,
            // startIndex 2 and count 3 fill indexes 2, 3 and 4. The caller's array must be large
            // enough to hold them.
            for (int i = startIndex; i < count + startIndex; i++)
            {
                // The raw int goes through its decimal text, so 1 becomes "1" and then the
                // SubsystemType whose value is 1.
                var type = (OpenLayers.Base.SubsystemType)ec.ConvertFromString(Marshal.ReadInt32(p).ToString());
                int value1 = Marshal.ReadInt32(p, 1 * 4);
                int value2 = Marshal.ReadInt32(p, 2 * 4);
                int value3 = Marshal.ReadInt32(p, 3 * 4);
                supportedChannels.Channels[i] = new OpenLayers.Base.SupportedChannelInfo(supportedChannels.subsystem, type, value1, value2, value3);
                // Each entry is 16 bytes, made of the type followed by the three int values.
                p = p + sizeOfStruct;
            }
        }

        /// <summary>
        ///   Reads the table layout of a subsystem from the board library.
        /// </summary>
        /// <param name="deviceIndex">Index of the device.</param>
        /// <param name="name">Name handed to the board library.</param>
        /// <param name="subsystemType">Type of the subsystem.</param>
        /// <param name="elementIndex">Index of the subsystem element.</param>
        /// <returns>The result code of the board library.</returns>
        internal int LoadTableLayout(
                                         uint deviceIndex,
                                         string name,
                                         OpenLayers.Base.SubsystemType subsystemType,
                                         int elementIndex
        )
        {
            int val = Marshal.SizeOf(this.tableLayout);
            if (tableLayoutBuffer != System.IntPtr.Zero)
            {
                Marshal.FreeHGlobal(tableLayoutBuffer);
            }
            tableLayoutBuffer = Marshal.AllocHGlobal(val);
            // The buffer is zero-filled so that any slot the library leaves unwritten reads as
            // IntPtr.Zero, which the null checks below depend on.
            byte[] init = new byte[val];
            Marshal.Copy(init, 0, tableLayoutBuffer, val);

            if (nameBuffer != System.IntPtr.Zero)
            {
                Marshal.FreeHGlobal(nameBuffer);
            }

            nameBuffer = Marshal.StringToHGlobalAuto(name);

            // The result code is returned to the caller, but the slots below are read whatever its
            // value.
            int r = Convert.ToInt32(this.boardLibrary.GetPersonality(
                                        deviceIndex,
                                        nameBuffer,
                                        (int)subsystemType,
                                        (uint)elementIndex,
                                        tableLayoutBuffer
            ));

            // Slot k sits at offset k * 4 * mul, so slot 5 is at offset 20 on a 32-bit process and
            // 40 on a 64-bit one. Slot 3 is never read.
            int mul = System.IntPtr.Size == 8 ? 2 : 1;
            this.indexTable = Marshal.ReadIntPtr(tableLayoutBuffer, 5 * 4 * mul);
            this.sampleValuesPointer = Marshal.ReadIntPtr(tableLayoutBuffer, 6 * 4 * mul);
            // Seven doubles are copied now when the slot is set, so GetSampleValue reads this copy
            // and not native memory.
            if (this.sampleValuesPointer != IntPtr.Zero)
            {
                Marshal.Copy(this.sampleValuesPointer, this.sampleValues, 0, DriverSession.MAX_FILTERS);
            }
            this.primaryValues = Marshal.ReadIntPtr(tableLayoutBuffer, 0);

            // Slot 1 holds a pointer to a pointer, so one more dereference is needed to reach the
            // series data.
            IntPtr tmp = Marshal.ReadIntPtr(tableLayoutBuffer, 1 * 4 * mul);
            try
            {
                firstSeries = (tmp != IntPtr.Zero) ? Marshal.ReadIntPtr(tmp, 0) : IntPtr.Zero;
            }
            catch (Exception)
            {
                this.firstSeries = IntPtr.Zero;
            }

            IntPtr tmp2 = Marshal.ReadIntPtr(tableLayoutBuffer, 2 * 4 * mul);
            try
            {
                secondSeries = (tmp2 != IntPtr.Zero) ? Marshal.ReadIntPtr(tmp2, 0) : IntPtr.Zero;
            }
            catch (Exception)
            {
                this.secondSeries = IntPtr.Zero;
            }

            // Slot 4 is read directly without a further dereference.
            tertiaryValues = Marshal.ReadIntPtr(tableLayoutBuffer, 4 * 4 * mul);

            return r;
        }

        /// <summary>
        ///   Get the board name and six index values.
        /// </summary>
        /// <param name="deviceIndex">Index of the device.</param>
        /// <param name="category">Name handed to the board library.</param>
        /// <param name="boardName">Receives the board name.</param>
        /// <param name="indexes">Receives six index values.</param>
        /// <returns>The result code of the board library.</returns>
        internal int ReadDeviceInfo(
                                     uint deviceIndex,
                                     string category,
                                     out string boardName,
                                     ref int[] indexes
        )
        {
            if (nameBuffer != System.IntPtr.Zero)
            {
                Marshal.FreeHGlobal(nameBuffer);
            }

            nameBuffer = Marshal.StringToHGlobalAuto(category);
            // Two pointer-sized cells receive the library's outputs: the address of the name
            // string and the address of the int array. Both cells are freed before the method
            // returns.
            IntPtr pSTR = Marshal.AllocHGlobal(IntPtr.Size);
            IntPtr ppIntArray = Marshal.AllocHGlobal(IntPtr.Size);

            int r = Convert.ToInt32(this.boardLibrary.QueryBoardName(deviceIndex, nameBuffer, pSTR, ppIntArray));

            IntPtr szStrBSTR = (IntPtr)(Marshal.ReadIntPtr(pSTR));
            // The board name is read as an ANSI string from the address the library wrote into
            // pSTR.
            boardName = Marshal.PtrToStringAnsi(szStrBSTR);

            IntPtr szCharp = Marshal.ReadIntPtr(ppIntArray);
            // Exactly six ints are read, so indexes must have a length of at least 6.
            for (int i = 0; i < 6; i++)
            {
                indexes[i] = Marshal.ReadInt32(szCharp, i * Marshal.SizeOf(typeof(int)));
            }

            Marshal.FreeHGlobal(pSTR);
            Marshal.FreeHGlobal(ppIntArray);

            return r;
        }

        internal void ReadIndexValue(RegisterAddress address, ref int value)
        {
            // The entry lies at address times 4 bytes; for example, address 3 is read at offset
            // 12.
            value = Marshal.ReadInt32(indexTable, (int)address * (int)Marshal.SizeOf(typeof(int)));
        }

        internal void ReadIndexUShort(RegisterAddress address, ref ushort value)
        {
            // Reads only the first two bytes of the 4-byte entry, while the stride stays at 4.
            value = (ushort)Marshal.ReadInt16(indexTable, (int)address * (int)Marshal.SizeOf(typeof(int)));
        }

        internal void ReadIndexFlag(RegisterAddress address, ref bool value)
        {
            // Any positive entry is true; zero and negative entries are false.
            if (Marshal.ReadInt32(indexTable, (int)address * (int)Marshal.SizeOf(typeof(int))) > 0)
            {
                value = true;
            }
            else
            {
                value = false;
            }
        }

        internal void CopyPrimaryValues(ref double[] values, int count)
        {
            // Copies count doubles from the pointer cached by the last LoadTableLayout call, so
            // values must have room for count elements.
            Marshal.Copy(primaryValues, values, 0, count);
        }

        internal void GetSampleValue(MonthOfYear index, ref double value)
        {
            // Reads the managed copy made in LoadTableLayout, not native memory, so the value
            // stays the same until the next LoadTableLayout call.
            value = sampleValues[(int)index];
        }

        internal void CopyTertiaryValues(ref double[] values, int count)
        {
            Marshal.Copy(tertiaryValues, values, 0, count);
        }

        internal void CopySeriesPair(ref double[] firstValues, ref double[] secondValues, int count)
        {
            // When a series pointer is zero, its array is left unchanged and keeps whatever it
            // held before.
            if (firstSeries != IntPtr.Zero)
                Marshal.Copy(firstSeries, firstValues, 0, count);
            if (secondSeries != IntPtr.Zero)
                Marshal.Copy(secondSeries, secondValues, 0, count);
        }

        internal bool TryReadBool(
                                        uint deviceIndex,
                                        OpenLayers.Base.SubsystemType subsystemType,
                                        int elementIndex,
                                        ChannelIndex index,
                                        out bool value
        )
        {
            // Exceptions from the library are swallowed, so a failed call returns false with value
            // false.
            value = false;
            bool ret = false;
            try
            {
                ret = this.boardLibrary.GetValue(
                  deviceIndex,
                  (int)subsystemType,
                  (uint)elementIndex,
                  (int)index,
                  ref value
               );
            }
            catch (Exception)
            {
            }
            return ret;
        }

        internal bool TryReadIndexedBool(
                                       uint deviceIndex,
                                       OpenLayers.Base.SubsystemType subsystemType,
                                       int elementIndex,
                                       int subIndex,
                                       ChannelIndex index,
                                       out bool value
        )
        {
            value = false;
            bool ret = false;
            try
            {
                // This overload adds subIndex; as with TryReadBool, an exception yields false with
                // value false.
                ret = this.boardLibrary.GetValue(
                  deviceIndex,
                  (int)subsystemType,
                  (uint)elementIndex,
                  (uint)subIndex,
                  (int)index,
                  ref value
               );
            }
            catch (Exception)
            {
            }
            return ret;
        }

        internal bool TryReadDouble(
                                        uint deviceIndex,
                                        OpenLayers.Base.SubsystemType subsystemType,
                                        int elementIndex,
                                        ChannelIndex index,
                                        out double value
        )
        {
            value = 0.0;
            // Unlike the bool readers, this method catches nothing, so exceptions from the library
            // reach the caller.
            return this.boardLibrary.GetValue(
                  deviceIndex,
                  (int)subsystemType,
                  (uint)elementIndex,
                  (int)index,
                  ref value
            );
        }

        internal bool TryReadDoubleArray(
                                        uint deviceIndex,
                                        OpenLayers.Base.SubsystemType subsystemType,
                                        int elementIndex,
                                        ChannelIndex index,
                                        out double[] value
        )
        {
            value = null;
            // The GetArray overload is chosen by the type of the out array; value stays null
            // unless the library assigns it.
            return this.boardLibrary.GetArray(
                  deviceIndex,
                  (int)subsystemType,
                  (uint)elementIndex,
                  (int)index,
                  out value
            );
        }

        internal bool TryReadIntArray(
                                        uint deviceIndex,
                                        OpenLayers.Base.SubsystemType subsystemType,
                                        int elementIndex,
                                        ChannelIndex index,
                                        out int[] value
        )
        {
            value = null;
            // Same pattern as TryReadDoubleArray, using the int[] overload of GetArray.
            return this.boardLibrary.GetArray(
                  deviceIndex,
                  (int)subsystemType,
                  (uint)elementIndex,
                  (int)index,
                  out value
            );
        }

        internal bool TryReadIndexedIntArray(
                                        uint deviceIndex,
                                        OpenLayers.Base.SubsystemType subsystemType,
                                        int elementIndex,
                                        int subIndex,
                                        ChannelIndex index,
                                        out int[] value
        )
        {
            value = null;
            // Same as TryReadIntArray, but also passes subIndex to the library.
            return this.boardLibrary.GetArray(
                  deviceIndex,
                  (int)subsystemType,
                  (uint)elementIndex,
                  (uint)subIndex,
                  (int)index,
                  out value
            );
        }

        internal bool TryReadBoolArray(
                                        uint deviceIndex,
                                        OpenLayers.Base.SubsystemType subsystemType,
                                        int elementIndex,
                                        ChannelIndex index,
                                        out bool[] value
        )
        {
            value = null;
            // Same pattern as the other array readers, using the bool[] overload of GetArray.
            return this.boardLibrary.GetArray(
                  deviceIndex,
                  (int)subsystemType,
                  (uint)elementIndex,
                  (int)index,
                  out value
            );
        }

        internal bool TryReadInt(
                                     uint deviceIndex,
                                     OpenLayers.Base.SubsystemType subsystemType,
                                     int elementIndex,
                                     ChannelIndex index,
                                     out int value
        )
        {
            value = 0;
            // Like TryReadDouble, exceptions from the library are not caught here.
            return this.boardLibrary.GetValue(
                  deviceIndex,
                  (int)subsystemType,
                  (uint)elementIndex,
                  (int)index,
                  ref value
            );
        }

        /// <summary>
        /// Seven pointer-sized slots give 28 bytes on a 32-bit process and 56 on a 64-bit one;
        /// LoadTableLayout reads the slots by offset rather than through these fields.
        /// </summary>
        private struct NativeTableLayout
        {
            private IntPtr pointer0;

            private IntPtr pointer1;

            private IntPtr pointer2;

            private IntPtr pointer3;

            private IntPtr pointer4;

            private IntPtr pointer5;

            private IntPtr pointer6;
        }

        /// <summary>
        /// Only its size is used; FillSupportedChannels reads the count and the pointer by offset.
        /// </summary>
        private struct ChannelInfoLayout
        {
            public int channelType;

            public IntPtr channelPointer;
        }
    }
}
