/*
 * Declares the fixed-layout structures and enums that describe the encapsulation header, common
 * packet items, CIP request and response headers, connection open and close data, and a keep-alive
 * buffer, so the form can copy them to and from raw byte buffers. Each message struct uses
 * sequential layout with Pack = 1, so its marshalled size is exactly the sum of its fields and
 * fields sit back to back in declaration order. Changing a field's type, position or count changes
 * every later offset and the total size of that block.
 */
using System;
using System.Windows.Forms;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Runtime.InteropServices;

namespace EIPDIOUtility
{
    public partial class formDiagnostic_2055 : Form
    {
        /// <summary>
        /// Has no layout attribute, so the default sequential layout applies to its single int
        /// field.
        /// </summary>
        public unsafe struct share_check
        {
            public int funCode_check;
        };

        #region FormsGlobalVariables
        /// <summary>
        /// Pack = 1 keeps the marshalled size equal to the sum of the fields with no padding,
        /// 2+2+4+4+8+4 = 24 bytes; adding, removing or reordering a field changes every offset
        /// after it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct EncapsulationHeader
        {
            public UInt16 Command;
            public UInt16 Length;
            public UInt32 SessionHandle;
            public UInt32 Status;
            public UInt64 SenderContext;
            public UInt32 Options;
        };
        /// <summary>
        /// Marshals to 4 bytes. The nested enum adds no size, and its ushort base matches TypeID,
        /// so an item ID needs only a cast to be stored there.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct CommonPacketFormat
        {
            public UInt16 TypeID;
            public UInt16 Length;

            public enum CommonPacketItemIDNumber : ushort
            {
                NullAddressItem = 0x00,
                ConnectedAddressItem = 0xA1,
                ConnectedDataItem = 0xB1,
                UnconnectedDataItem = 0xB2
            }
        };

        /// <summary>
        /// Marshals to 20 bytes: a 4-byte item header, then 16 bytes whose family, port, address
        /// and 8-byte zero fields follow the sockaddr_in layout.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SocketAddressInfo
        {
            public UInt16 TypeID;
            public UInt16 Length;
            public UInt16 SinFamily;
            public UInt16 SinPort;
            public UInt32 SinAddr;
            public UInt64 SinZero;
        }

        /// <summary>
        /// Marshals to 4 bytes: two ushorts with no padding.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SessionCommandSpecificData
        {
            public UInt16 ProtocolVersion;
            public UInt16 OptionFlags;
        }

        /// <summary>
        /// Marshals to 6 bytes. Without Pack = 1 the struct would be padded to 8, because it would
        /// round up to the 4-byte alignment of InterfaceHandle.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct CommandSpecificData
        {
            public UInt32 InterfaceHandle;
            public UInt16 Timeout;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct CIPRequestFormat
        {
            public byte Service;
            public byte PathSize;
        }

        /// <summary>
        /// Marshals to 4 single-byte fields, so packing cannot change its layout. The order of the
        /// fields is what sets their offsets.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct CIPResposeFormat
        {
            public byte RService;
            public byte Reserved;
            public byte GeneralStatus;
            public byte SizeofAdditionalStatus;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PathData
        {
            public byte Segment;
            public byte Value;
        }

        //Listidentity Data
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct ListIdentityData
        {
            /// <summary>
            /// The whole struct marshals to 39 bytes, from TypeCode at offset 0 to NameLength at
            /// offset 38.
            /// </summary>
            public UInt16 TypeCode;
            public UInt16 Length;
            public UInt16 EncapsulationVersion;
            public UInt16 SocketAddress;
            public UInt16 SinFamily;
            public UInt16 SinPort;
            public UInt32 SinAddr;
            public UInt64 SinZero;
            public UInt16 VendorID;
            public UInt16 DeviceType;
            public UInt16 ProductCode;
            public byte MajorRevision;
            public byte MinorRevision;
            public UInt16 Status;
            public UInt32 SerialNumber;
            /// <summary>
            /// Only the length byte is part of the struct. Any name bytes that follow, and anything
            /// after them, must be read from the buffer past these 39 bytes.
            /// </summary>
            public byte NameLength;
        }

        /// <summary>
        /// The base type is int while EncapsulationHeader.Command is UInt16. A value must be cast
        /// to store it, and these values all fit in 16 bits.
        /// </summary>
        public enum EncapsulationCommands : int
        {
            Nop = 0x00,
            RegisterSession = 0x65,
            UnRegisterSession = 0x66,
            SendRRData = 0x6F,
            SendUnitData = 0x70
        }
        #endregion

        #region UCMMData
        #region ForwardOpen
        /// <summary>
        /// Marshals to 36 bytes. O2TNetworkConnectionID sits at offset 2 only because of Pack = 1.
        /// Default alignment would move it to offset 4 and shift every later field.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct ForwardOpenRequestCommandSpecificData
        {
            public byte Time_tick;
            public byte Time_out_tick;
            public UInt32 O2TNetworkConnectionID;
            public UInt32 T2ONetworkConnectionID;
            public UInt16 ConnectionSerialNumber;
            public UInt16 OVendorID;
            public UInt32 OSerialNumber;
            public byte ConnectionTimeoutMultiplier;
            public byte Reserved1;
            public byte Reserved2;
            public byte Reserved3;
            public UInt32 O2TRPI;
            public UInt16 O2TNetworkConnectionParameters;
            public UInt32 T2ORPI;
            public UInt16 T2ONetworkConnectionParameters;
            public byte TransportTypeTrigger;
            public byte ConnectionPathSize;
        }

        /// <summary>
        /// Marshals to 26 bytes: 4+4+2+2+4+4+4+1+1.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct ForwardOpenResponseCommandSpecificData
        {
            public UInt32 O2TNetworkConnectionID;
            public UInt32 T2ONetworkConnectionID;
            public UInt16 ConnectionSerialNumber;
            public UInt16 OVendorID;
            public UInt32 OSerialNumber;
            public UInt32 O2TAPI;
            public UInt32 T2OAPI;
            public byte ApplicationReplySize;
            public byte Reserved;
        }
        #endregion

        #region ForwardClose
        /// <summary>
        /// Marshals to 12 bytes. The two tick bytes come before the ushort serial number, so a
        /// 2-byte alignment would not add padding here either.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct ForwardCloseRequestCommandSpecificData
        {
            public byte Time_tick;
            public byte Time_out_tick;
            public UInt16 ConnectionSerialNumber;
            public UInt16 OVendorID;
            public UInt32 OSerialNumber;
            public byte ConnectionPathSize;
            public byte Reserved;
        }

        /// <summary>
        /// Marshals to 10 bytes: 2+2+4+1+1.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct ForwardCloseResponseCommandSpecificData
        {
            public UInt16 ConnectionSerialNumber;
            public UInt16 OVendorID;
            public UInt32 OSerialNumber;
            public byte ApplicationReplySize;
            public byte Reserved;
        }
        #endregion

        #region UnsuccessfulForwardOpenClose
        /// <summary>
        /// Has the same 10-byte shape as the close response. Only the meaning of the ninth byte
        /// differs, as RemainingPathSize.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct UnsuccessfulForwardResponseCommandSpecificData
        {
            public UInt16 ConnectionSerialNumber;
            public UInt16 OVendorID;
            public UInt32 OSerialNumber;
            public byte RemainingPathSize;
            public byte Reserved;
        }
        #endregion
        #endregion

        #region ClassSegment
        /// <summary>
        /// Marshals to 10 bytes: two single-byte header fields, three ushorts and two revision
        /// bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct ElectronicKeySegment
        {
            public byte Segment;
            public byte KeyFormat;
            public UInt16 TVendorID;
            public UInt16 DeviceType;
            public UInt16 TProductCode;
            public byte MajorRevision;
            public byte MinorRevision;
        }
        #endregion

        #region TCP KeepAlive Structure
        /// <summary>
        /// Bytes overlays the three uints at the same offsets, so the 12-byte array and the fields
        /// always hold the same data.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        struct TcpKeepAlive
        {
            /// <summary>
            /// A fixed buffer is only allowed in an unsafe context, so the project must be built
            /// with unsafe code enabled.
            /// </summary>
            [FieldOffset(0)]
            public unsafe fixed byte Bytes[12];

            /// <summary>
            /// The three uints follow the order of the Windows tcp_keepalive structure: an on/off
            /// flag, then the idle time and the interval, both in milliseconds.
            /// </summary>
            [FieldOffset(0)]
            public uint On_Off;
            [FieldOffset(4)]
            public uint KeepaLiveTime;
            [FieldOffset(8)]
            public uint KeepaLiveInterval;
        }
        #endregion

        /// <summary>
        /// The base type is uint while CIPResposeFormat.GeneralStatus is a byte. A comparison needs
        /// a cast, and a status byte of 0 equals Success.
        /// </summary>
        public enum GeneralStatusCode : uint
        {
            Success = 0
        }

        /// <summary>
        /// Unconnected is the first member and so has value 0. A field of this type that is never
        /// assigned starts as Unconnected.
        /// </summary>
        public enum ConnectedState
        {
            Unconnected,
            ExplictMessage,
            IOMessage
        }
    }
}
