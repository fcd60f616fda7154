/*
 * Declares the byte-exact layouts and code values for EtherNet/IP encapsulation and CIP messaging
 * packets, plus a Windows TCP keep-alive block. Sequential structs with Pack = 1 have no padding,
 * so each size is the sum of its fields and Marshal can map them onto a packet buffer field for
 * field. Fields hold values in host order, which is little-endian on x86, so any field the wire
 * needs in another order must be swapped separately. Variable-length parts such as paths or a
 * device name have no field here; only counts such as ConnectionPathSize or NameLength are held.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;

using System.IO.Ports;                  //載入SerialPort狀態
using System.Runtime.InteropServices;   //載入Structure狀態
using System.Net;

namespace EIPDIOUtility
{
    public partial class formDiagnostic_2060 : Form
    {
        /// <summary>
        /// Two bytes: the service code, then the request path size.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]               //構造體枋位排序和對界模式(Pack=1)為[0]和[1]
        public struct CIPRequestFormat
        {
            public byte Service;
            public byte PathSize;
        }

        /// <summary>
        /// Exactly four single-byte fields, so byte order never matters here.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct CIPResposeFormat
        {
            public byte RService;
            public byte Reserved;
            public byte GeneralStatus;
            public byte SizeofAdditionalStatus;
        }

        /// <summary>
        /// Six bytes: without Pack = 1, the UInt32 would give the struct 4-byte alignment and pad
        /// it to 8.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct CommandSpecificData
        {
            public UInt32 InterfaceHandle;
            public UInt16 Timeout;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct CommonPacketFormat
        {
            public UInt16 TypeID;
            public UInt16 Length;
        }

        public enum ConnectedState
        {
            Unconnected = 00,           //未連線
            ExplictMessage = 01,        //連線類型:ExpliCIPMessaging
            IOMessage = 02              //連線類型:Class1IOMessaging
        }

        /// <summary>
        /// Ten bytes: 1 + 1 + 2 + 2 + 2 + 1 + 1.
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
        /// <summary>
        /// Every value fits the 16-bit Command field of EncapsulationHeader.
        /// </summary>
        public enum EncapsulationCommands
        {
            Nop = 0x00,
            RegisterSession = 0x65,
            UnRegisterSession = 0x66,
            SendRRData = 0x6F,
            SendUnitData = 0x70
        }

        /// <summary>
        /// 2 + 2 + 4 + 4 + 8 + 4 gives the 24-byte encapsulation header, and Length counts only the
        /// bytes after it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct EncapsulationHeader
        {
            public UInt16 Command;
            public UInt16 Length;               //CIP Message longer byte count
            public UInt32 SessionHandle;        //UInt32, Be focus on Byte Order
            public UInt32 Status;               //For Session started using 00.00.00.00
            public UInt64 SenderContext;        //Client generated value(echo) for matching response, normally using 00.00.00.00
                                                //In Forward_open using Device Serial Number and VendorId
            public UInt32 Options;              //Must use in 00.00.00.00
                                                //Byte Field have to transform their byte order.
                                                //Forward_open Data Byte Order is BIG-ENDIAN
        }

        /// <summary>
        /// Twelve bytes: two tick bytes, the connection serial, the originator vendor and serial,
        /// the path size and a reserved byte.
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

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct ForwardCloseResponseCommandSpecificData
        {
            public UInt16 ConnectionSerialNumber;
            public UInt16 OVendorID;
            public UInt32 OSerialNumber;
            public byte ApplicationReplySize;
            public byte Reserved;
        }

        /// <summary>
        /// 36 bytes: 2 tick bytes, 8 of connection IDs, 8 of serial and vendor data, 4 for the
        /// multiplier and reserved bytes, 12 of RPI and parameters for both directions, then the
        /// trigger and path size.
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
            /// <summary>
            /// The three reserved bytes after the multiplier put O2TRPI at offset 22.
            /// </summary>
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
        /// 26 bytes: O2TAPI and T2OAPI follow the serial data at offsets 16 and 20, and
        /// ApplicationReplySize is at 24.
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

        /// <summary>
        /// 39 bytes up to NameLength; only the length of the product name is held here, not its
        /// characters.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct ListIdentityData
        {
            public UInt16 TypeCode;
            public UInt16 Length;
            public UInt16 EncapsulationVersion;
            public UInt16 SocketAddress;
            public UInt16 SinFamily;
            public UInt16 SinPort;
            public UInt32 SinAddr;
            /// <summary>
            /// The 8 zero bytes that pad a sockaddr_in out to 16 bytes.
            /// </summary>
            public UInt64 SinZero;
            public UInt16 VendorID;
            public UInt16 DeviceType;
            public UInt16 ProductCode;
            public byte MajorRevision;
            public byte MinorRevision;
            public UInt16 Status;
            public UInt32 SerialNumber;
            public byte NameLength;
        }
        /// <summary>
        /// Two bytes: a segment type byte and its one-byte value.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PathData
        {
            public byte Segment;
            public byte Value;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SessionCommandSpecificData
        {
            public UInt16 ProtocolVersion;
            public UInt16 OptionFlags;
        }

        /// <summary>
        /// 20 bytes: a 4-byte item header followed by a 16-byte sockaddr_in.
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
        /// Explicit offsets overlay the three uints on the 12-byte array, with On_Off at 0-3, the
        /// time at 4-7 and the interval at 8-11. Bytes therefore gives the Winsock tcp_keepalive
        /// layout as raw bytes in host order. The fixed buffer requires the project to allow unsafe
        /// code.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        private struct TcpKeepAlive
        {
            [FieldOffset(0), MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
            public unsafe fixed byte Bytes[12];

            [FieldOffset(0)]
            public uint On_Off;
            [FieldOffset(4)]
            public uint KeepaLiveTime;
            [FieldOffset(8)]
            public uint KeepaLiveInterval;
        }

        /// <summary>
        /// Ten bytes, laid out like the Forward_Close reply, with RemainingPathSize in place of the
        /// reply size.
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

        /// <summary>
        /// This struct has no StructLayout attribute, unlike the others, and with a single int
        /// field its layout is the same either way.
        /// </summary>
        public struct share_check
        {
            public int funCode_check;
        }
    }
}
