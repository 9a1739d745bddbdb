using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace MineLinDTM
{
    /// <summary>
    /// NI-FBUS Low-Level .NET wrapper.
    /// 
    /// This wrapper can be put around the NI-FBUS API to enforce bounds checking on some parameters and to make memory
    /// management somewhat easier to manage.  For instance, the current functions allocate the memory for callers necessary
    /// when the caller can't know ahead of time how much to allocate.
    /// 
    /// If you wish to use the low level DLL without the .NET framework or in an unmanaged application, then these
    /// structs and function templates from this code can serve as a basic primer.
    /// 
    /// Error handling is not performed here and must be taken care of in the calling code.
    /// </summary>
    public class CFFNIFB
    {
        #region DLL

        // May need to specify full path for some operating systems.
        // Good in 32-bit environment?
        [DllImport("nifb.dll")]
        internal static extern string makeItem(int i);

        /// <summary>
        /// Entry points are bound by name in nifb.dll; the private NI suffix lets the public
        /// wrappers reuse the driver's names.
        /// </summary>
        [DllImport("nifb.dll", EntryPoint = "nifClose")]
        private static extern int nifCloseNI(int ud); // Will not work in 64-bit.
        [DllImport("nifb.dll", EntryPoint = "nifOpenSession")]
        private static extern int nifOpenSessionNI([MarshalAs(UnmanagedType.AsAny)] object reserved, out int ud);
        [DllImport("nifb.dll", EntryPoint = "nifGetInterfaceList")]
        private static extern int nifGetInterfaceListNI(int ud, ref short numInterfaces, [Out] nifInterfaceInfo_NI[] info);
        [DllImport("nifb.dll", EntryPoint = "nifOpenLink")]
        private static extern int nifOpenLinkNI(int desc, byte intfOrDevID, [MarshalAs(UnmanagedType.LPStr)] string name, short linkID, out int outDesc);
        [DllImport("nifb.dll", EntryPoint = "nifOpenPhysicalDevice")]
        private static extern int nifOpenPhysicalDeviceNI(int ud, byte intfOrDevID, [MarshalAs(UnmanagedType.LPStr)] string name, out int outDesc);
        [DllImport("nifb.dll", EntryPoint = "nifOpenVfd")]
        private static extern int nifOpenVfdNI(int desc, [MarshalAs(UnmanagedType.LPStr)] string name, out int outDesc);
        [DllImport("nifb.dll", EntryPoint = "nifOpenBlock")]
        private static extern int nifOpenBlockNI(int desc, [MarshalAs(UnmanagedType.LPStr)] string name, out int outDesc);

        [DllImport("nifb.dll", EntryPoint = "nifReadObject")]
        private static extern int nifReadObjectNI(int ud, [MarshalAs(UnmanagedType.LPStr)] string name, [In, Out] byte[] buffer, ref byte length);
        [DllImport("nifb.dll", EntryPoint = "nifGetObjectDescription")]
        private static extern int nifGetObjectDescriptionNI(int ud, [MarshalAs(UnmanagedType.LPStr)] string name, [In, Out] byte[] buffer, ref byte length);
        [DllImport("nifb.dll", EntryPoint = "nifWriteObject")]
        private static extern int nifWriteObjectNI(int ud, [MarshalAs(UnmanagedType.LPStr)] string name, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex=3), In] byte[] buffer, byte length);
        [DllImport("nifb.dll", EntryPoint = "nifGetBlockList")]
        private static extern int nifGetBlockListNI(int desc, byte whichTypes, [Out] nifBlockInfo_NI[] info, ref short numBlocks);
        [DllImport("nifb.dll", EntryPoint = "nifGetDeviceList")]
        private static extern int nifGetDeviceListNI(int desc, [Out] nifDeviceInfo_NI[] devInfo, ref short numDevices, ref short revision);
        [DllImport("nifb.dll", EntryPoint = "nifGetVFDList")]
        private static extern int nifGetVFDListNI(int desc, [Out] nifVFDInfo_NI[] info, ref short numBuffers);


        // Not supporting events at this time.

        [DllImport("MSVCRT", EntryPoint = "free")]
        private static extern void free(IntPtr memblk);

        #endregion // DLL

        /// <summary>
        /// Result codes returned by every wrapper. Zero is success and every error is negative, so
        /// the numbers must stay as the driver defines them.
        /// </summary>
        public enum enumNiErrorCodes
        {
            E_OK = 0,
            E_INVALID_DESCRIPTOR = -1,
            E_NOT_FOUND = -2,
            E_MULTIPLE = -3,
            E_TIMEOUT = -4,
            E_BAD_ARGUMENT = -5,
            E_RESOURCES = -6,
            E_BUF_TOO_SMALL = -7,
            E_CONFIG_ERROR = -8,
            E_SYMBOL_FILE_NOT_FOUND = -9,
            E_CONCURRENCY_FULL = -10,
            E_COMM_ERROR = -11,
            E_OBSOLETE_DESC = -12,
            E_SERVER_NOT_RESPONDING = -13,
            E_OBSOLETE_DEVICE = -14,
            E_VCR_FULL = -15,
            E_LINKAGE_FULL = -16,
            E_TREND_FULL = -17,
            E_DEVICE_NOT_CLEARED = -18,
            E_PUB_VCR_NOT_CONFIGURED = -19,
            E_LAS_SCHED_FULL = -20,
            E_FB_SCHED_FULL = -21,
            E_DEVICE_IS_NOT_MASTER = -22,
            E_SCHED_NOT_IN_DEVICE = -23,
            E_DD_LOOKUP_FAILED = -24,
            E_DD_LOAD_FAILED = -25,
            E_DD_TYPE_UNSUPPORTED = -26,
            E_ORDINAL_NUM_OUT_OF_RANGE = -27,
            E_SM_NOT_OPERATIONAL = -28,
            E_SM_NOT_INITIALIZED = -29,
            E_OBJECT_UNDEFINED = -30,
            E_DEVICE_OUT_OF_MEMORY = -31,
            E_OBJECT_STATE_CONFLICT = -32,
            E_ILLEGAL_PARAMETER = -33,
            E_OBJECT_ACCESS_DENIED = -34,
            E_OBJECT_ACCESS_UNSUPPORTED = -35,
            E_ACC_ELEM_UNSUPPORTED = -36,
            E_PARAMETER_CHECK = -37,
            E_EXCEED_LIMIT = -38,
            E_WRONG_MODE_FOR_REQUEST = -39,
            E_WRITE_IS_PROHIBITED = -40,
            E_DATA_NEVER_WRITABLE = -41,
            E_BLOCK_INSTANTIATE_FAILURE = -42,
            E_BLOCK_DELETE_FAILURE = -43,
            E_ALARM_ACKNOWLEDGED = -44,
            E_SERVER_CONNECTION_LOST = -45,
            E_OTHER = -46,
            E_BAD_DEVICE_DATA = -47,
            E_TOO_MANY_ENTRIES_SPECIFIED = -48,
            E_PARTIAL_CONFIG = -49,
            E_DEVICE_CHANGED = -50,
            E_OBSOLETE_BLOCK = -51,
            E_APPLICATION_UNREACHABLE = -52,
            E_VFD_CHANGED = -53,
            E_NETWORK_DISTURBED = -54,
            E_METHOD_ALREADY_EXECUTING = -55,
            E_RUNTIME_ERROR = -56,
            E_BUF_TOO_LARGE = -57,
            E_ASSEMBLY_OBJECT_FULL = -58,
            E_INVALID_INTERFACE = -59,
            E_ACTION_OBJECTS_UNSUPPORTED = -60,
        };

        #region Defines

        /// <summary>
        /// Initial capacities for the first list call. The list wrappers grow beyond these when the
        /// driver reports E_BUF_TOO_SMALL; the VFD list does not.
        /// </summary>
        internal const short _sMaxNiInterfaces = 32;
        /// <summary>
        /// Also the capacity sent for reads, and it fits in the byte length parameter.
        /// </summary>
        internal const byte _bMaxBufferSize = 128;
        internal const short _sMaxBlocks = 32;
        /// <summary>
        /// 32 tag characters plus the NUL terminator.
        /// </summary>
        internal const byte _bMaxTagSize = 33;
        internal const byte _bMaxDevices = 16;
        internal const byte _bMaxVfds = 4;
        #endregion   // Defines

                   #region Structs

        internal struct nifInterfaceInfo_t
        {
            public string deviceID;
            public string interfaceName;
        }


        // Important that the .NET struct does NOT contain pointers as they will not necessarily be
        // stored in contiguous memory. (How the NI-FBUS calls expect the pointers to be.)
        // Have a mirror of this in the NI-FBUS Driver enum.
        [StructLayout(LayoutKind.Sequential)]
        private struct nifInterfaceInfo_NI
        {
            /// <summary>
            /// Without an explicit CharSet the struct marshals char as one ANSI byte. This array is
            /// therefore a 66-byte field in the native layout, and its size must match the driver's
            /// struct.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray,SizeConst=66)]
            public char[] interfaceName;   // May need to marshal into a pointer to a char array.  Definitely should consider using an array of bytes instead.
            [MarshalAs(UnmanagedType.ByValArray,SizeConst=33)]
            public char[] deviceID;      // May need to marshal into a pointer to a char array.  Definitely should consider using an array of bytes instead.
        }


        internal struct nifDeviceInfo_t
        {
            public string deviceID;
            public string pdTag;
            public byte nodeAddress;
            public int flags;

            public nifHseDeviceInfo_t HseDeviceInfo;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct nifDeviceInfo_NI
        {
 
            [MarshalAs(UnmanagedType.ByValArray,SizeConst=33)]
            public char[] deviceID;
            [MarshalAs(UnmanagedType.ByValArray,SizeConst=33)]
            public char[] pdTag;
            public byte nodeAddress;
           public int flags;
            /// <summary>
            /// Native pointer set by the driver. When non-zero, ConvertNIDevInfoList reads it and
            /// then frees it, so each list result may be converted only once.
            /// </summary>
            public System.IntPtr HseDeviceInfo;            // Pointer to the HSE Device Info struct, but we'll need to poll the pointer for it.
        }

        // Specific to HSE
        internal struct nifHseDeviceInfo_t
        {
            public int IpAddress;
            public short deviceIndex;
            public short maxDeviceIndex;
            public int hseRepeatTime;
            public byte state;
            public byte type;
            public byte deviceRedundancyState;
            public byte duplicateDetectionState;
            public short lanRedundancyPort;
            public short reserved;
            public int annunciationVersionNumber;
            public int hseDeviceVersionNumber;
            public int numH1Ports;
            public int[] h1VersionList;
        }

        /// <summary>
        /// Sequential layout read from driver memory via PtrToStructure. Field order and sizes must
        /// stay in step with the native HSE struct.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct nifHseDeviceInfo_NI
        {
            public int IpAddress;
            public short deviceIndex;
            public short maxDeviceIndex;
            public int hseRepeatTime;
            public byte state;
            public byte type;
            public byte deviceRedundancyState;
            public byte duplicateDetectionState;
            public short lanRedundancyPort;
            public short reserved;
            public int annunciationVersionNumber;
            public int hseDeviceVersionNumber;
            public Int32 numH1Ports;
            public System.IntPtr h1VersionList;            // Pointer to an array of Integers.
        }

        #region Block
        internal struct nifBlockInfo_t
        {
            public byte blockType;
            public uint ddItem;
            public uint ddName;
            public ushort ddRev;
            public uint executionTime;
            public string fbTag;
            public ushort nextFb;
            public ushort numParams;
            public byte numView3;
            public byte numView4;
            public ushort ordNum;
            public uint periodExecution;
            public ushort profile;
            public ushort profileRev;
            public ushort startIndex;
            public ushort startViewIndex;
        }

        /// <summary>
        /// Field order and types must match the driver's block info layout exactly, because
        /// marshalling is sequential and by position. The managed nifBlockInfo_t order does not
        /// matter.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        struct nifBlockInfo_NI
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 33)]
            public char[] fbTag;
            public ushort startIndex;
            public uint ddName;
            public uint ddItem;
            public ushort ddRev;
            public ushort profile;
            public ushort profileRev;
            public uint executionTime;
            public uint periodExecution;
            public ushort numParams;
            public ushort nextFb;
            public ushort startViewIndex;
            public byte numView3;
            public byte numView4;
            public ushort ordNum;
            public byte blockType;
        }
        #endregion   // Block

        #region VFD
        internal struct nifVFDInfo_t
        {
            /// VFD Instance Tag. NULL String if no Res Block is instantiated.
            public string vfdTag;

            /// <summary>
            /// Vendor Name
            /// </summary>
            public string vendor;

            /// <summary>
            /// Model Name
            /// </summary>
            public string model;

            /// <summary>
            /// Revision Level
            /// </summary>
            public string revision;

            /// <summary>
            /// Object Dictionary Version
            /// </summary>
            public short ODVersion;

            /// <summary>
            /// Number of Possible Transducer Blocks
            /// </summary>
            public short numTransducerBlocks;

            /// <summary>
            /// Number of Possible Function Block Objects
            /// </summary>
            public short numFunctionBlocks;

            /// <summary>
            /// Number of Possible Action Function Block Objects
            /// </summary>
            public short numActionObjects;

            /// <summary>
            /// Number of 64-byte Link Objects
            /// </summary>
            public short numLinkObjects;

            /// <summary>
            /// Number of Alert Objects
            /// </summary>
            public short numAlertObjects;

            /// <summary>
            /// Number of Trend Objects
            /// </summary>
            public short numTrendObjects;

            /// <summary>
            /// Number of Domain Objects
            /// </summary>
            public short numDomainObjects;

            /// <summary>
            /// Total of All Configurable Objects
            /// </summary>
            public short totalObjects;

            /// <summary>
            /// Flags
            /// </summary>
            public int flags;
        }

        // See that the VFDInfo_NI maps with NI-FBUS Driver counterpart.
        // Definitely have to declare chars exactly, otherwise, bad things happen.
        // Char arrays may have to be declared on input as there isn't a way to declare up front.
        [StructLayout(LayoutKind.Sequential)]
        private struct nifVFDInfo_NI
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 33)]
            public char[] vfdTag;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 33)]
            public char[] vendor;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 33)]
            public char[] model;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 33)]
            public char[] revision;
            public short ODVersion;
            public short numTransducerBlocks;
            public short numFunctionBlocks;
            public short numActionObjects;
            public short numLinkObjects;
            public short numAlertObjects;
            public short numTrendObjects;
            public short numDomainObjects;
            public short totalObjects;
            public int flags;
        }
        #endregion    // VFD
        #endregion   // Structs

        #region Low Level Wrapper Functions

        #region Utility Functions

        internal static string makeIndex(int Index)
        {
            // Builds an index-based object name; for example, 5 gives "ni-fbus:i5". The "D" format
            // writes negative values with a minus sign.
            return "ni-fbus:i" + Index.ToString("D");
        }

        internal static string makeIndexSubindex(int Index, int SubIndex)
        {
            // Index and subindex are separated by one space; for example, (5, 2) gives "ni-fbus:s5
            // 2".
            return "ni-fbus:s" + Index.ToString("D") + " " + SubIndex.ToString("D");
        }

        #endregion   // Utility Functions

        #region Straight Wrappers of the NI-FBUS API

        // May not be necessary to wrap this.
        internal static int nifClose(int ud)
        {
            return nifCloseNI(ud);
        }

        /// <summary>
        /// Open a session with NI-FBUS API.
        /// </summary>
        /// <param name="reserved"></param>
        /// <param name="ud"></param>
        /// <returns></returns>
        internal static int nifOpenSession(Object reserved, out int ud)
        {
            int result = nifOpenSessionNI(reserved, out ud);
            // A zero descriptor marks the session as not opened, whatever the driver left in ud.
            if (result != (int)enumNiErrorCodes.E_OK)
                ud = 0; // Null out so that later errors may be caught, and so that the caller doesn't assume successful init.
            return result;
        }


        internal static int nifGetInterfaceList(int ud, out nifInterfaceInfo_t[] info)
        {
            short numInfo = _sMaxNiInterfaces;
            nifInterfaceInfo_NI[] infoNI = new nifInterfaceInfo_NI[numInfo];

            // numInterfaces may need to be modified depending upon the actual number of interfaces.
            int error = nifGetInterfaceListNI(ud, ref numInfo, infoNI);
            // numInfo is in/out: capacity in, actual or required count out. The result array is
            // sized from the returned count, so an empty bus gives a zero-length array.
            info = new nifInterfaceInfo_t[numInfo];

            // Iniztialize everything
            for (int i = 0; i < numInfo; i++)
            {
                info[i] = new nifInterfaceInfo_t();
            }

            // For errors other than E_BUF_TOO_SMALL, info entries stay default, with null strings.
            if (error == (int)CFFNIFB.enumNiErrorCodes.E_OK)
            {
                for (int i = 0; i < numInfo; i++)
                {
                    // Will have to figure out all this dance to make .NET string work.  The pointer is supposed to terminate with a NUL.
                    info[i].deviceID = new string(infoNI[i].deviceID, 0, Array.IndexOf(infoNI[i].deviceID, '\0'));
                    info[i].interfaceName = new string(infoNI[i].interfaceName, 0, Array.IndexOf(infoNI[i].interfaceName, '\0'));
                }
            }
            else if (error == (int)CFFNIFB.enumNiErrorCodes.E_BUF_TOO_SMALL)
            {
                // Number of interfaces returned is correct, just need to reallocate to the null-terminated strings.
                infoNI = new nifInterfaceInfo_NI[numInfo];
                for (int i = 0; i < numInfo; i++)
                {
                    infoNI[i].deviceID = new char[_bMaxTagSize];
                    infoNI[i].interfaceName = new char[66];
                }
                // The retry's result replaces the first error. If it also fails, info keeps its
                // default entries with null strings.
                error = nifGetInterfaceListNI(ud, ref numInfo, infoNI);

               if (error == (int)CFFNIFB.enumNiErrorCodes.E_OK)
                {
                    for (int i = 0; i < numInfo; i++)
                    {
                        // Will have to figure out all this dance to make .NET string work.  The pointer is supposed to terminate with a NUL.
                        info[i].deviceID = new string(infoNI[i].deviceID, 0, Array.IndexOf(infoNI[i].deviceID, '\0'));
                        info[i].interfaceName = new string(infoNI[i].interfaceName, 0, Array.IndexOf(infoNI[i].interfaceName, '\0'));
                    }
                }
            }
            return error;
        }
        internal static int nifOpenLink(int desc, byte intfOrDevID, string name, short linkID, out int outDesc)
        {
            // Wrapper just to enforce NULL descriptor when the caller gets an error.
            int result = nifOpenLinkNI(desc, intfOrDevID, name, linkID, out outDesc);
            // On failure outDesc is forced to 0, so callers can test the descriptor instead of
            // tracking the result code.
            if (result != (int)enumNiErrorCodes.E_OK)
                outDesc = 0; // Null out so that later errors may be caught, and so that the caller doesn't assume successful init.
            return result;
        }

        internal static int nifOpenPhysicalDevice(int ud, byte intfOrDevID, string name, out int outDesc)
        {
            // Serialises opening physical devices across threads, so only one
            // nifOpenPhysicalDeviceNI call is in flight at a time.
            System.Threading.Monitor.Enter(_openPhysicalDeviceSynchronisationObject);
            int result = nifOpenPhysicalDeviceNI(ud, intfOrDevID, name, out outDesc);
            System.Threading.Monitor.Exit(_openPhysicalDeviceSynchronisationObject);
            
            // Wrapper just to enforce NULL descriptor when the caller gets an error.
            if (result != (int)enumNiErrorCodes.E_OK)
                outDesc = 0; // Null out so that later errors may be caught, and so that the caller doesn't assume successful init.
            return result;
        }
        // Wrapper just to enforce NULL descriptor when the caller gets an error.  Needed for error handling.
        internal static int nifOpenVfd(int desc, string name, out int outDesc)
        {
            int result = nifOpenVfdNI(desc, name, out outDesc);
            if (result != (int)enumNiErrorCodes.E_OK)
                outDesc = 0; // Null out so that later errors may be caught, and so that the caller doesn't assume successful init.
            return result;
        }

        internal static int nifOpenBlock(int desc, string name, out int outDesc)
        {
            // Wrapper just to enforce NULL descriptor when the caller gets an error.
            int result = nifOpenBlockNI(desc, name, out outDesc);
            if (result != (int)enumNiErrorCodes.E_OK)
                outDesc = 0; // Null out so that later errors may be caught, and so that the caller doesn't assume successful init.
            return result;
        }

        internal static int nifOpenBlock(int desc, int ordnumber, out int outDesc)
        {
            // Addresses the block by its index instead of its tag, through makeIndex.
            string name = makeIndex(ordnumber);
            // Wrapper just to enforce NULL descriptor when the caller gets an error.
            return nifOpenBlock(desc, name, out outDesc);
        }


        /// <summary>
        /// Reads an VFD,Block,or Parameter and Fills the buffer with a max length of 128bytes
        /// </summary>
        /// <param name="desc"></param>
        /// <param name="name"></param>
        /// <param name="buffer"></param>
        /// <returns></returns>
        public static int nifReadObject(int desc, string name, out byte[] buffer)
        {
            // May not need this level of wrapper as we can allocate the buffer from C#.
            byte length = _bMaxBufferSize;
            byte[] bufferNI = new byte[_bMaxBufferSize];
            // length goes in as the buffer capacity (128) and comes back as the data size. The
            // method returns whatever the driver reports, and on an error the buffer holds
            // whatever length was left.
            int result = nifReadObjectNI(desc, name, bufferNI, ref length);
            // On return the driver has rewritten length to the number of bytes it filled. Only
            // that prefix is copied out; for example, a 4-byte parameter gives a 4-byte buffer,
            // not 128.
            buffer = new byte[length];
            for (int i = 0; i < (int)length; i++) buffer[i] = bufferNI[i];
            return result;
        }

        /// <summary>
        /// Gets an Operational Description of the available Constraints for the Input Parameters.
        /// </summary>
        /// <param name="desc"></param>
        /// <param name="name">The Object Name/Tag of the Block/Parameter</param>
        /// <param name="buffer"></param>
        /// <returns></returns>
        public static int nifGetObjectDescription(int desc, string name, out byte[] buffer)
        {
            // May not need this level of wrapper as we can allocate the buffer from C#.
            byte length = _bMaxBufferSize;
            byte[] bufferNI = new byte[_bMaxBufferSize];
            // Same in/out length contract as nifReadObjectNI: capacity of 128 in, description size
            // out.
            int result = nifGetObjectDescriptionNI(desc, name, bufferNI, ref length);
            buffer = new byte[length];
            for (int i = 0; i < (int)length; i++) buffer[i] = bufferNI[i];
            return result;
        }

        public static int nifWriteObject(int desc, string name, byte[] buffer)
        {

            // May not need this level of wrapper as we can allocate the buffer from C#.
            // Optional length may not be supported as the wrapper is sending a full array.  If it's going to need to be length dynamic, with the fixed byte array, some function overload work would need to be done.
            return nifWriteObjectNI(desc, name, buffer, (byte)buffer.Length);
        }

        internal static int nifGetBlockList(int desc, byte whichTypes, out nifBlockInfo_t[] info)
        {
            short numInfo = _sMaxBlocks;
            nifBlockInfo_NI[] infoNI = new nifBlockInfo_NI[numInfo];
            // Fills every slot up to _sMaxBlocks so every element passed to the driver has its
            // 33-char tag buffer.
            for (int i = 0; i < _sMaxBlocks; i++) infoNI[i].fbTag = new char[_bMaxTagSize];

            // numInfo comes back as the number of blocks found, or the number needed when the
            // buffer is too small.
            int error = nifGetBlockListNI(desc, whichTypes, infoNI, ref numInfo);
            info = new nifBlockInfo_t[numInfo];
            // Iniztialize everything
            for (int i = 0; i < numInfo; i++)
            {
                info[i] = new nifBlockInfo_t();
            }
            if (error == (int)CFFNIFB.enumNiErrorCodes.E_OK)
            {
                for (int i = 0; i < numInfo; i++)
                {
                    // Same terminator rule: the tag must contain a NUL within 33 chars, otherwise
                    // IndexOf gives -1 and the constructor throws.
                    string fbtag = new string(infoNI[i].fbTag, 0, Array.IndexOf(infoNI[i].fbTag, '\0'));
                    info[i].fbTag = fbtag;
                    info[i].startIndex = infoNI[i].startIndex;
                    info[i].ddName = infoNI[i].ddName;
                    info[i].ddItem = infoNI[i].ddItem;
                    info[i].ddRev = infoNI[i].ddRev;
                    info[i].profile = infoNI[i].profile;
                    info[i].profileRev = infoNI[i].profileRev;
                    info[i].executionTime = infoNI[i].executionTime;
                    info[i].periodExecution = infoNI[i].periodExecution;
                    info[i].numParams = infoNI[i].numParams;
                    info[i].nextFb = infoNI[i].nextFb;
                    info[i].startViewIndex = infoNI[i].startViewIndex;
                    info[i].numView3 = infoNI[i].numView3;
                    info[i].numView4 = infoNI[i].numView4;
                    info[i].ordNum = infoNI[i].ordNum;
                    info[i].blockType = infoNI[i].blockType;
                }
            }
            else if (error == (int)CFFNIFB.enumNiErrorCodes.E_BUF_TOO_SMALL)
            {
                // Reallocated to the size the driver asked for; the tag buffers are recreated for
                // each new element.
                infoNI = new nifBlockInfo_NI[numInfo];
                for (int i = 0; i < numInfo; i++) infoNI[i].fbTag = new char[_bMaxTagSize];
                // If this retry still fails, the info entries keep their default values and the
                // retry's error is returned.
                error = nifGetBlockListNI(desc, whichTypes, infoNI, ref numInfo);
                if (error == (int)CFFNIFB.enumNiErrorCodes.E_OK)
                {
                    for (int i = 0; i < numInfo; i++)
                    {
                        string fbtag = new string(infoNI[i].fbTag, 0, Array.IndexOf(infoNI[i].fbTag, '\0'));
                        info[i].fbTag = fbtag;
                        info[i].startIndex = infoNI[i].startIndex;
                        info[i].ddName = infoNI[i].ddName;
                        info[i].ddItem = infoNI[i].ddItem;
                        info[i].ddRev = infoNI[i].ddRev;
                        info[i].profile = infoNI[i].profile;
                        info[i].profileRev = infoNI[i].profileRev;
                        info[i].executionTime = infoNI[i].executionTime;
                        info[i].periodExecution = infoNI[i].periodExecution;
                        info[i].numParams = infoNI[i].numParams;
                        info[i].nextFb = infoNI[i].nextFb;
                        info[i].startViewIndex = infoNI[i].startViewIndex;
                        info[i].numView3 = infoNI[i].numView3;
                        info[i].numView4 = infoNI[i].numView4;
                        info[i].ordNum = infoNI[i].ordNum;
                        info[i].blockType = infoNI[i].blockType;
                    }
                }
            }
            return error;
        }

        internal static int nifGetDeviceList(int desc, out nifDeviceInfo_t[] devInfo, ref short revision)
        {
            short numDevices = _bMaxDevices;
            // Keeps the caller's revision, because the first native call may overwrite it. The
            // retry must send the same requested value.
            short revisionSpecified = revision;
            // Unlike the other list wrappers, this leaves devInfo null on any failure instead of
            // an array of default entries.
            devInfo = null;
            // Each tag buffer is preallocated to _bMaxTagSize (33) to match the SizeConst of the
            // native struct fields.
            nifDeviceInfo_NI[] devInfoList = new nifDeviceInfo_NI[_bMaxDevices];
            for (int i = 0; i < _bMaxDevices; i++)
            {
                devInfoList[i].deviceID = new char[_bMaxTagSize];
                devInfoList[i].pdTag = new char[_bMaxTagSize];
            }

            // numDevices is in/out, as with the other list calls: capacity of 16 in, actual or
            // required count out.
            int error = nifGetDeviceListNI(desc, devInfoList, ref numDevices, ref revision);
            if (error == (int)CFFNIFB.enumNiErrorCodes.E_OK)
            {
                devInfo = ConvertNIDevInfoList(numDevices, devInfoList);
            }
            else if (error == (int)CFFNIFB.enumNiErrorCodes.E_BUF_TOO_SMALL)
            {
                // May need to reinit the NI-FBUS structure.
                devInfoList = new nifDeviceInfo_NI[numDevices];
                for (int i = 0; i < numDevices; i++)
                {
                    devInfoList[i].deviceID = new char[_bMaxTagSize];
                    devInfoList[i].pdTag = new char[_bMaxTagSize];
                }

                // Restores the requested revision before the second call.
                revision = revisionSpecified;
                error = nifGetDeviceListNI(desc, devInfoList, ref numDevices, ref revision);
                if (error == (int)CFFNIFB.enumNiErrorCodes.E_OK)
                {
                    devInfo = ConvertNIDevInfoList(numDevices, devInfoList);
                }
            }
            return error;
        }

        private static nifDeviceInfo_t[] ConvertNIDevInfoList(short MaxDevices, nifDeviceInfo_NI[] devInfoList)
        {
            nifDeviceInfo_t[] devInfo = new nifDeviceInfo_t[MaxDevices];
            // Iniztialize everything
            for (int i = 0; i < MaxDevices; i++)
            {
                devInfo[i] = new nifDeviceInfo_t();
            }

            for (int i = 0; i < MaxDevices; i++)
            {
                devInfo[i].deviceID = new string(devInfoList[i].deviceID, 0, Array.IndexOf(devInfoList[i].deviceID, '\0'));
                devInfo[i].pdTag = new string(devInfoList[i].pdTag, 0, Array.IndexOf(devInfoList[i].pdTag, '\0'));
                devInfo[i].nodeAddress = devInfoList[i].nodeAddress;
                devInfo[i].flags = devInfoList[i].flags;

                // Only if we have an HSE device.
                if (devInfoList[i].HseDeviceInfo != IntPtr.Zero)
                {
                    // PtrToStructure copies the native HSE block into a managed struct. Only
                    // non-zero pointers reach here; an H1-only device leaves HseDeviceInfo as the
                    // default struct with a null h1VersionList.
                    nifHseDeviceInfo_NI infoNI = (nifHseDeviceInfo_NI)System.Runtime.InteropServices.Marshal.PtrToStructure(devInfoList[i].HseDeviceInfo, typeof(nifHseDeviceInfo_NI));

                    devInfo[i].HseDeviceInfo = new nifHseDeviceInfo_t();
                    // Holds up to 8 entries, and Marshal.Copy below copies numH1Ports ints into
                    // it. A device must therefore report numH1Ports between 0 and 8, or the copy
                    // throws before either native block is freed.
                    devInfo[i].HseDeviceInfo.h1VersionList = new int[8];      // Contains the H1 module versions, and there should only be 4 at most.

                    devInfo[i].HseDeviceInfo.IpAddress = infoNI.IpAddress;
                    devInfo[i].HseDeviceInfo.deviceIndex = infoNI.deviceIndex;
                    devInfo[i].HseDeviceInfo.maxDeviceIndex = infoNI.maxDeviceIndex;
                    devInfo[i].HseDeviceInfo.hseRepeatTime = infoNI.hseRepeatTime;
                    devInfo[i].HseDeviceInfo.state = infoNI.state;
                    devInfo[i].HseDeviceInfo.type = infoNI.type;
                    devInfo[i].HseDeviceInfo.deviceRedundancyState = infoNI.deviceRedundancyState;
                    devInfo[i].HseDeviceInfo.duplicateDetectionState = infoNI.duplicateDetectionState;
                    devInfo[i].HseDeviceInfo.lanRedundancyPort = infoNI.lanRedundancyPort;
                    devInfo[i].HseDeviceInfo.reserved = infoNI.reserved;
                    devInfo[i].HseDeviceInfo.annunciationVersionNumber = infoNI.annunciationVersionNumber;
                    devInfo[i].HseDeviceInfo.hseDeviceVersionNumber = infoNI.hseDeviceVersionNumber;
                    devInfo[i].HseDeviceInfo.numH1Ports = infoNI.numH1Ports;
                    if (infoNI.h1VersionList != IntPtr.Zero)
                    {
                        // Copy ints based in size we'll need to allocate.
                        System.Runtime.InteropServices.Marshal.Copy(infoNI.h1VersionList, devInfo[i].HseDeviceInfo.h1VersionList, 0, infoNI.numH1Ports);

                        // The driver allocated this list with the C runtime, so it is released
                        // with MSVCRT free once its values are held in managed memory.
                        free(infoNI.h1VersionList);
                    }
                    // Releases the HSE struct itself. infoNI is a managed copy made by
                    // PtrToStructure, so reading its h1VersionList above does not depend on this
                    // block still being alive.
                    free(devInfoList[i].HseDeviceInfo);
                }
            }
            return devInfo;
        }

        internal static int nifGetVFDList(int desc, out nifVFDInfo_t[] info)
        {
            short numInfo = _bMaxVfds;
            nifVFDInfo_NI[] infoNI = new nifVFDInfo_NI[numInfo];
            int error = nifGetVFDListNI(desc, infoNI, ref numInfo);
            // Only a single call is made, with no retry on E_BUF_TOO_SMALL. In that case the
            // result has numInfo default entries with null strings.
            info = new nifVFDInfo_t[numInfo];
            // Iniztialize everything
            for (int i = 0; i < numInfo; i++)
            {
                info[i] = new nifVFDInfo_t();
            }

            // Strings are converted only on E_OK. Each of the four tag fields must contain a NUL
            // within 33 chars.
            if (error == (int)CFFNIFB.enumNiErrorCodes.E_OK)
            {
                for (int i = 0; i < numInfo; i++)
                {
                    info[i].vfdTag = new string(infoNI[i].vfdTag, 0, Array.IndexOf(infoNI[i].vfdTag, '\0'));
                    info[i].vendor = new string(infoNI[i].vendor, 0, Array.IndexOf(infoNI[i].vendor, '\0'));
                    info[i].model= new string(infoNI[i].model, 0, Array.IndexOf(infoNI[i].model, '\0'));
                    info[i].revision = new string(infoNI[i].revision, 0, Array.IndexOf(infoNI[i].revision, '\0'));
                    info[i].ODVersion = infoNI[i].ODVersion;
                    info[i].numTransducerBlocks = infoNI[i].numTransducerBlocks;
                    info[i].numFunctionBlocks = infoNI[i].numFunctionBlocks;
                    info[i].numActionObjects = infoNI[i].numActionObjects;
                    info[i].numLinkObjects = infoNI[i].numLinkObjects;
                    info[i].numAlertObjects = infoNI[i].numAlertObjects;
                    info[i].numTrendObjects = infoNI[i].numTrendObjects;
                    info[i].numDomainObjects = infoNI[i].numDomainObjects;
                    info[i].totalObjects = infoNI[i].totalObjects;
                    info[i].flags = infoNI[i].flags;
                }
            }
            return error;
        }
        #endregion   // Straight Wrappers

        #endregion  // Low Level Wrapper Functions

        /// <summary>
        /// Shared lock for nifOpenPhysicalDevice only; the other open calls are not serialised by
        /// it.
        /// </summary>
        private static object _openPhysicalDeviceSynchronisationObject = new object();
    }
}
