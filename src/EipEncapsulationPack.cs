/*
 * Builds and parses EtherNet/IP encapsulation frames for a device utility. SendEncapsulation lays
 * out a header and, per command, session data or common-packet items, then returns the byte frame.
 * ReceiveEncapsulation checks a reply against the same commands and stores what it decodes. Every
 * wire structure is a Pack = 1 struct turned to and from bytes by the Marshal helpers at the end,
 * and frames are assembled by prepending each layer with Combine. The instance carries state
 * between the two directions: the session handle learned from a RegisterSession reply and the
 * sender context of the latest send, both of which a SendRRData reply must match, so
 * RegisterSession has to succeed first and each reply is checked against the most recent send.
 */
using System;
using System.Runtime.InteropServices;
namespace EIPDIOUtility
{
    public class EipEncapsulationPack
    {
        public EipEncapsulationPack()
        {
            // Random.Next returns a non-negative int, so only the low 31 bits of the 64-bit
            // context can be set here; SendEncapsulation draws a new value on every call anyway.
            Random Random = new Random();
            mSenderContext = (UInt32)Random.Next();
        }
        /// <summary>
        /// Input and output lengths copied from the last 0xB2 configuration reply in
        /// ReceiveEncapsulation and read back through rtnDirEIPInFrame and rtnDirEIPOutFrame.
        /// </summary>
        public ushort gl_EIPInFrame;
        public ushort gl_EIPOutFrame;

        #region Encapsulation_Commands

        /// <summary>
        /// Fixed 24-byte header (2+2+4+4+8+4 with Pack = 1, so no padding) in front of every frame;
        /// Length counts only the bytes after it, and StructToBytes writes the fields in the host's
        /// byte order.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct EncapsulationHeader
        {
            public ushort Command;
            public ushort Length;
            public uint SessionHandle;
            public uint Status;
            public ulong SenderContext;
            public uint Options;
        }

        /// <summary>
        /// Packs to 20 bytes: a 4-byte type and length prefix followed by a 16-byte address block.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SocketAddressInfo
        {
            public ushort TypeID;
            public ushort Length;
            public ushort SinFamily;
            public ushort SinPort;
            public uint SinAddr;
            public ulong SinZero;
        }

        /// <summary>
        /// Decoded from a ListIdentity reply right after the header: 39 bytes taken in declared
        /// order, the last of which, NameLength, tells ReceiveEncapsulation how many name bytes
        /// follow into Data.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct ListIdentityData
        {
            public ushort TypeCode;
            public ushort Length;
            public ushort EncapsulationVersion;
            public ushort SocketAddress;
            public ushort SinFamily;
            public ushort SinPort;
            public uint SinAddr;
            public ulong SinZero;
            public ushort VendorID;
            public ushort DeviceType;
            public ushort ProductCode;
            public byte MajorRevision;
            public byte MinorRevision;
            public ushort Status;
            public uint SerialNumber;
            public byte NameLength;
        }


        /// <summary>    
        /// Session_Command_Specific_Data structure definition
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SessionCommandSpecificData
        {
            /// <summary>
            /// Four bytes, which is why RegisterSession sets the header Length to 0x04; a reply is
            /// accepted only with version 1 and flags 0.
            /// </summary>
            public ushort ProtocolVersion;
            public ushort OptionFlags;

        }

        /// <summary>
        /// Values go into EncapsulationHeader.Command as ushort; SendEncapsulation builds frames
        /// for Nop, ListIdentity, RegisterSession, UnRegisterSession, SendRRData and SendUnitData,
        /// and for the other two members returns the previous buffer.
        /// </summary>
        public enum EncapsulationCommands : int
        {
            Nop = 0,
            ListServices = 0x04,
            ListIdentity = 0x63,
            ListInterfaces = 0x64,
            RegisterSession = 0x65,
            UnRegisterSession = 0x66,
            SendRRData = 0x6F,
            SendUnitData = 0x70,
        }
        #endregion


        #region CIP
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct CommandSpecificData
        {
            /// <summary>
            /// Six bytes that follow the header in SendRRData and SendUnitData frames; requests
            /// send Timeout 0x400, while an accepted SendRRData reply must carry 0 in both fields.
            /// </summary>
            public uint InterfaceHandle;
            public ushort Timeout;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct CommonPacketFormat
        {
            /// <summary>
            /// Four-byte item prefix; SendRRData uses one with TypeID 0 and Length 0 as the address
            /// item and one with TypeID 0xB2 for the data item.
            /// </summary>
            public ushort TypeID;
            public ushort Length;
        }


        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct CIPRequestFormat
        {
            public byte Service;
            public byte PathSize;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct CIPResposeFormat
        {
            /// <summary>
            /// Four bytes that open the data item of a SendRRData reply; the reply passes only when
            /// GeneralStatus and SizeofAdditionalStatus are both zero, and RService 0xB2 selects
            /// the configuration block decode.
            /// </summary>
            public byte RService;
            public byte Reserved;
            public byte GeneralStatus;
            public byte SizeofAdditionalStatus;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct ForwardOpenRequestCommandSpecificData
        {
            /// <summary>
            /// Packs to 36 bytes; the layouts that follow pack to 26, 12, 10, 2 and 10 bytes in
            /// declared order.
            /// </summary>
            public byte Time_tick;
            public byte Time_out_tick;
            public uint O2TNetworkConnectionID;
            public uint T2ONetworkConnectionID;
            public ushort ConnectionSerialNumber;
            public ushort OVendorID;
            public uint OSerialNumber;
            public byte ConnectionTimeoutMultiplier;
            public byte Reserved1;
            public byte Reserved2;
            public byte Reserved3;
            public uint O2TRPI;
            public ushort O2TNetworkConnectionParameters;
            public uint T2ORPI;
            public ushort T2ONetworkConnectionParameters;
            public byte TransportTypeTrigger;
            public byte ConnectionPathSize;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct ForwardOpenResponseCommandSpecificData
        {
            public uint O2TNetworkConnectionID;
            public uint T2ONetworkConnectionID;
            public ushort ConnectionSerialNumber;
            public ushort OVendorID;
            public uint OSerialNumber;
            public uint O2TAPI;
            public uint T2OAPI;
            public byte ApplicationReplySize;
            public byte Reserved;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct ForwardCloseRequestCommandSpecificData
        {
            public byte Time_tick;
            public byte Time_out_tick;
            public ushort ConnectionSerialNumber;
            public ushort OVendorID;
            public uint OSerialNumber;
            public byte ConnectionPathSize;
            public byte Reserved;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct ForwardCloseResponseCommandSpecificData
        {
            public ushort ConnectionSerialNumber;
            public ushort OVendorID;
            public uint OSerialNumber;
            public byte ApplicationReplySize;
            public byte Reserved;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PathData
        {
            public byte Segment;
            public byte Value;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct ElectronicKeySegment
        {
            public byte Segment;
            public byte KeyFormat;
            public ushort TVendorID;
            public ushort DeviceType;
            public ushort TProductCode;
            public byte MajorRevision;
            public byte MinorRevision;
        }
        #endregion



        #region Con_Ethernte
        /// <summary>
        /// Configure message
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct ConfigureData
        {
            /// <summary>
            /// Packs to 76 bytes: the ByValArray attributes fix Mac at 6 bytes, each address field
            /// at 4, AI_TC at 16 and ADC_CJCoffset at 8, all inline.
            /// </summary>
            public UInt16 Year;
            public Byte Month;
            public Byte Day;
            public UInt32 SerialNumber;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public byte[] Mac;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] IPAddress;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] IPNetMask;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] IPGWAddr;
            public Byte DHCPEnable;
            public UInt16 EIPInputLength;
            public UInt16 EIPOutputLength;
            public Byte HWMode;
            public Byte ByteOrder;
            public UInt16 Current_Value;
            public UInt16 PWR_On_Value;
            public UInt16 Safe_Value;
            public Byte Safe_Delay;
            public Byte QCflag;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public byte[] AI_TC;
            public Byte ADC_filter;
            public Byte ADC_chMD;
            public Byte ADC_readFunc;
            public Byte ADC_SEch;
            public Byte ADC_DIFFch;
            public Byte DC_BKD;
            public Byte ADC_shortCH;
            public Byte ADC_CJCsw;
            public Byte ADC_CJCinc;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] ADC_CJCoffset;
            /// <summary>
            /// Checksum over the preceding 74 bytes; SendEncapsulation fills it before sending, and
            /// ReceiveEncapsulation accepts a block only when Start over all 76 bytes, this field
            /// included, returns zero.
            /// </summary>
            public UInt16 Crc16;
        }
        #endregion

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct ConfigureData_2042
        {
            /// <summary>
            /// Same fields, order and 76-byte size as ConfigureData, so both can be decoded from
            /// the same reply bytes; SendRRData sends this one instead when its EIPInputLength is
            /// 0x02.
            /// </summary>
            public UInt16 Year;
            public Byte Month;
            public Byte Day;
            public UInt32 SerialNumber;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public byte[] Mac;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] IPAddress;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] IPNetMask;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] IPGWAddr;
            public Byte DHCPEnable;
            public UInt16 EIPInputLength;
            public UInt16 EIPOutputLength;
            public Byte HWMode;
            public Byte ByteOrder;
            public UInt16 Current_Value;
            public UInt16 PWR_On_Value;
            public UInt16 Safe_Value;
            public Byte Safe_Delay;
            public Byte QCflag;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public byte[] AI_TC;
            public Byte ADC_filter;
            public Byte ADC_chMD;
            public Byte ADC_readFunc;
            public Byte ADC_SEch;
            public Byte ADC_DIFFch;
            public Byte DC_BKD;
            public Byte ADC_shortCH;
            public Byte ADC_CJCsw;
            public Byte ADC_CJCinc;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] ADC_CJCoffset;
            public UInt16 Crc16;
        }

        /// <summary>
        /// Modbus Request Data field
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct MBRequestData
        {
            public Byte ucId;
            public Byte ucFunction;
            public UInt16 usAddress;
            public UInt16 usCount;
            public UInt16 usStartData;
        }

        /// <summary>
        /// Name bytes copied from the latest ListIdentity reply, NameLength long.
        /// </summary>
        public Byte[] Data;
        /// <summary>
        /// Sender context of the latest send; only SendRRData and SendUnitData put it in the
        /// header, and a SendRRData reply must echo it.
        /// </summary>
        public UInt64 mSenderContext;
        /// <summary>
        /// Frame built by the latest SendEncapsulation call; the same array is what that call
        /// returns.
        /// </summary>
        public Byte[] mSendMsgBufer;
        /// <summary>
        /// Zero until a RegisterSession reply is accepted; then carried in UnRegisterSession,
        /// SendRRData and SendUnitData headers and required in SendRRData replies.
        /// </summary>
        public UInt32 mSessionHandle;
        public EncapsulationHeader mEncapsulationHeader;
        /// <summary>
        /// Sent as 2 for the address item plus the data item; a received value is stored but not
        /// compared.
        /// </summary>
        public UInt16 mItemCount;
        /// <summary>
        /// Both item prefixes are reused across calls, but SendRRData reassigns both fields of each
        /// before use, so the += on the data length always starts from 8.
        /// </summary>
        public CommonPacketFormat mAdressCommonPacketFormat;
        public CommonPacketFormat mDataCommonPacketFormat;
        public CommandSpecificData mCommandSpecificData;
        public SessionCommandSpecificData mSessionCommandSpecificData;
        public ListIdentityData mListIdentityData;
        public CIPRequestFormat mCIPRequestFormat;
        public CIPResposeFormat mCIPResposeFormat;
        /// <summary>
        /// Configuration block appended to requests 0x33 and 0x99 and filled from a 0xB2 reply;
        /// mConfigureData_2042 holds the same bytes through its own struct.
        /// </summary>
        public ConfigureData mConfigureData;
        public ConfigureData_2042 mConfigureData_2042;
        public Crc16 mCrc16;

        /// <summary>
        /// Sending EIP Encapsulation Packet
        /// </summary>
        /// <param name="command">EIP Encapsulation Commands</param>
        /// <param name="data">Data</param>
        /// <returns></returns>
        public byte[] SendEncapsulation(EncapsulationCommands command, byte[] data)
        {
            // Each call starts from fresh header and command data and draws a new sender context,
            // so a SendRRData reply can only be matched against the most recent call.
            mEncapsulationHeader = new EncapsulationHeader();
            mCommandSpecificData = new CommandSpecificData();
            mSessionCommandSpecificData = new SessionCommandSpecificData();
            Random Random = new Random();
            mSenderContext = (UInt32)Random.Next();

            switch (command)
            {
                // Nop and ListIdentity frames are the 24-byte header alone, with Length, session
                // and context all zero.
                case EncapsulationCommands.Nop:
                    {
                        mEncapsulationHeader.Command = (ushort)EncapsulationCommands.Nop;
                        mEncapsulationHeader.Length = 0x00;
                        mEncapsulationHeader.SessionHandle = 0x00;
                        mEncapsulationHeader.Status = 0x00;
                        mEncapsulationHeader.SenderContext = 0x00;
                        mEncapsulationHeader.Options = 0x00;
                        mSendMsgBufer = StructToBytes(mEncapsulationHeader);
                    }
                    break;
                case EncapsulationCommands.ListIdentity:
                    {
                        mEncapsulationHeader.Command = (ushort)EncapsulationCommands.ListIdentity;
                        mEncapsulationHeader.Length = 0x00;
                        mEncapsulationHeader.SessionHandle = 0x00;
                        mEncapsulationHeader.Status = 0x00;
                        mEncapsulationHeader.SenderContext = 0x00;
                        mEncapsulationHeader.Options = 0x00;
                        mSendMsgBufer = StructToBytes(mEncapsulationHeader);
                    }
                    break;
                case EncapsulationCommands.RegisterSession:
                    {
                        // Produces a 28-byte frame; the sender context goes out as 0, which is
                        // also what the reply check expects.
                        mSessionCommandSpecificData.ProtocolVersion = 0x01;
                        mSessionCommandSpecificData.OptionFlags = 0x00;
                        mEncapsulationHeader.Command = (ushort)EncapsulationCommands.RegisterSession;
                        mEncapsulationHeader.Length = 0x04;
                        mEncapsulationHeader.SessionHandle = 0x00;
                        mEncapsulationHeader.Status = 0x00;
                        mEncapsulationHeader.SenderContext = 0x00;
                        mEncapsulationHeader.Options = 0x00;
                        mSendMsgBufer = Combine(mEncapsulationHeader, mSessionCommandSpecificData);
                    }
                    break;
                case EncapsulationCommands.UnRegisterSession:
                    {
                        mEncapsulationHeader.Command = (ushort)EncapsulationCommands.UnRegisterSession;
                        mEncapsulationHeader.Length = 0x00;
                        // Carries the handle kept from an accepted RegisterSession reply, or zero
                        // before one.
                        mEncapsulationHeader.SessionHandle = mSessionHandle;
                        mEncapsulationHeader.Status = 0x00;
                        mEncapsulationHeader.SenderContext = 0x00;
                        mEncapsulationHeader.Options = 0x00;
                        mSendMsgBufer = StructToBytes(mEncapsulationHeader);
                    }
                    break;
                case EncapsulationCommands.SendRRData:
                    {
                        // The frame is built inside out, each Combine prepending the next layer:
                        // data item, null address item, item count, command-specific data, then
                        // the header whose Length is measured last. Example with 8-byte data
                        // starting 0x32: 4+8 data item, +4 address item, +2 count, +6 gives 24
                        // body bytes, header Length 24, a 48-byte frame.
                        mDataCommonPacketFormat.TypeID = 0x00B2;
                        mDataCommonPacketFormat.Length = 0x08;
                        // data must hold at least one byte, since its first byte picks the
                        // payload. 0x33 and 0x99 append the configuration block with a fresh
                        // checksum; 0x32 and any other request send data as it is.
                        switch (data[0])
                        {
                            case 0x32:
                                mSendMsgBufer = Combine(mDataCommonPacketFormat, data);
                                break;
                            case 0x33:
                            case 0x99:
                                mCrc16 = new Crc16();
                                // An EIPInputLength of 0x02, stored from an earlier 0xB2 reply or
                                // set by the caller, picks the ConfigureData_2042 view; any other
                                // value sends mConfigureData.
                                if (mConfigureData_2042.EIPInputLength == 0x02)
                                {
                                    Byte[] buf = StructToBytes(mConfigureData_2042);
                                    // The checksum covers only the first 74 of 76 bytes, so the
                                    // old Crc16 left in buf does not affect it; Combine serializes
                                    // the struct again with the new value in its last two bytes.
                                    mConfigureData_2042.Crc16 = mCrc16.Start(buf, 0, Marshal.SizeOf(mConfigureData_2042) - 2);
                                    // Data item length becomes 8 + 76 = 84; with an 8-byte request
                                    // the body is 24 + 76 = 100 bytes and the whole frame 124.
                                    mDataCommonPacketFormat.Length += Convert.ToUInt16(Marshal.SizeOf(mConfigureData_2042));
                                    // Request bytes come first and the configuration block follows
                                    // them inside the data item.
                                    mSendMsgBufer = Combine(data, mConfigureData_2042);
                                    mSendMsgBufer = Combine(mDataCommonPacketFormat, mSendMsgBufer);
                                }
                                else
                                {
                                    Byte[] buf = StructToBytes(mConfigureData);
                                    mConfigureData.Crc16 = mCrc16.Start(buf, 0, Marshal.SizeOf(mConfigureData) - 2);
                                    mDataCommonPacketFormat.Length += Convert.ToUInt16(Marshal.SizeOf(mConfigureData));
                                    mSendMsgBufer = Combine(data, mConfigureData);
                                    mSendMsgBufer = Combine(mDataCommonPacketFormat, mSendMsgBufer);
                                }
                                break;
                            default:
                                mSendMsgBufer = Combine(mDataCommonPacketFormat, data);
                                break;
                        }
                        // A null address item (type 0, length 0) goes in front of the data item;
                        // the count of 2 covers these two items.
                        mAdressCommonPacketFormat.TypeID = 0x00;
                        mAdressCommonPacketFormat.Length = 0x00;
                        mSendMsgBufer = Combine(mAdressCommonPacketFormat, mSendMsgBufer);
                        mItemCount = 0x02;
                        mSendMsgBufer = Combine(mItemCount, mSendMsgBufer);
                        mCommandSpecificData.InterfaceHandle = 0x00;
                        mCommandSpecificData.Timeout = 0x400;
                        mSendMsgBufer = Combine(mCommandSpecificData, mSendMsgBufer);
                        mEncapsulationHeader.Command = (ushort)EncapsulationCommands.SendRRData;
                        // Convert.ToUInt16 throws OverflowException if the body grows past 65535
                        // bytes.
                        mEncapsulationHeader.Length = Convert.ToUInt16(mSendMsgBufer.Length);
                        mEncapsulationHeader.SessionHandle = mSessionHandle;
                        mEncapsulationHeader.Status = 0x00;
                        // Unlike the header-only commands, SendRRData and SendUnitData carry the
                        // random context drawn at the top of this call.
                        mEncapsulationHeader.SenderContext = mSenderContext;
                        mEncapsulationHeader.Options = 0x00;
                        mSendMsgBufer = Combine(mEncapsulationHeader, mSendMsgBufer);
                    }
                    break;
                case EncapsulationCommands.SendUnitData:
                    {
                        mCommandSpecificData.InterfaceHandle = 0x00;
                        mCommandSpecificData.Timeout = 0x400;
                        // data is placed unchanged after the 6 command-specific bytes; no item
                        // count or items are added here, so any item structure the frame needs
                        // comes from data.
                        mSendMsgBufer = Combine(mCommandSpecificData, data);
                        mEncapsulationHeader.Command = (ushort)EncapsulationCommands.SendUnitData;
                        mEncapsulationHeader.Length = Convert.ToUInt16(mSendMsgBufer.Length);
                        mEncapsulationHeader.SessionHandle = mSessionHandle;
                        mEncapsulationHeader.Status = 0x00;
                        mEncapsulationHeader.SenderContext = mSenderContext;
                        mEncapsulationHeader.Options = 0x00;
                        mSendMsgBufer = Combine(mEncapsulationHeader, mSendMsgBufer);
                    }
                    break;
            }
            // For a command with no case above, the buffer from the previous call is returned
            // unchanged, or null if none was built yet.
            return mSendMsgBufer;
        }

        /// <summary>
        /// Received EIP Encapsulation Packet
        /// </summary>
        /// <param name="rxbuf">Received Buffer</param>
        /// <returns>True for Correct data and false for lost or illegal data</returns>
        public bool ReceiveEncapsulation(Byte[] rxbuf)
        {
            // Starts true, so a reply whose command matches no case below is accepted after only
            // its header is decoded.
            bool mResult = true;
            // A frame shorter than the 24-byte header is rejected before any field is overwritten.
            if (rxbuf == null || rxbuf.Length < Marshal.SizeOf(mEncapsulationHeader))
            {
                return false;
            }
            // Overwrites mEncapsulationHeader, the same field SendEncapsulation fills, so the last
            // sent header is gone from here on.
            mEncapsulationHeader = (EncapsulationHeader)BytesToStruct(rxbuf, mEncapsulationHeader.GetType());

            // Each Separate drops the bytes just decoded, so rxbuf always begins at the next
            // structure.
            rxbuf = Separate(rxbuf, Marshal.SizeOf(mEncapsulationHeader));

            switch (mEncapsulationHeader.Command)
            {
                case (int)EncapsulationCommands.RegisterSession:
                    {
                        if (rxbuf.Length < Marshal.SizeOf(mSessionCommandSpecificData))
                        {
                            mResult = false;
                            break;
                        }
                        mSessionCommandSpecificData = (SessionCommandSpecificData)BytesToStruct(rxbuf, mSessionCommandSpecificData.GetType());

                        // The reply must echo what RegisterSession sent: Length 4, zero status,
                        // context and options, version 1 and flags 0; only then is the device's
                        // session handle kept. For example, a passing reply with handle 0x12 sets
                        // mSessionHandle to 0x12, and a failing one leaves the old handle in
                        // place.
                        if ((mEncapsulationHeader.Command == (ushort)EncapsulationCommands.RegisterSession) && (mEncapsulationHeader.Length == 0x04) && (mEncapsulationHeader.Status == 0x00) && (mEncapsulationHeader.SenderContext == 0x00) && (mEncapsulationHeader.Options == 0x00)
                             && (mSessionCommandSpecificData.ProtocolVersion == 0x01) && (mSessionCommandSpecificData.OptionFlags == 0x00))
                        {
                            mSessionHandle = mEncapsulationHeader.SessionHandle;
                        }
                        else
                        {
                            mResult = false;
                        }
                    }
                    break;
                case (int)EncapsulationCommands.ListIdentity:
                    {
                        // The 39-byte fixed part must be present before it is decoded; its last
                        // byte gives the name length checked next.
                        if (rxbuf.Length < Marshal.SizeOf(mListIdentityData))
                        {
                            mResult = false;
                            break;
                        }
                        mListIdentityData = (ListIdentityData)BytesToStruct(rxbuf, mListIdentityData.GetType());
                        rxbuf = Separate(rxbuf, Marshal.SizeOf(mListIdentityData));
                        if (rxbuf.Length < mListIdentityData.NameLength)
                        {
                            mResult = false;
                            break;
                        }
                        // Data is replaced with the name bytes before the header checks below, so
                        // it changes even when the result is false.
                        Data = new Byte[mListIdentityData.NameLength];
                        Buffer.BlockCopy(rxbuf, 0x00, Data, 0x00, mListIdentityData.NameLength);
                        rxbuf = Separate(rxbuf, mListIdentityData.NameLength);

                        if ((mEncapsulationHeader.Command != (ushort)EncapsulationCommands.ListIdentity) || (mEncapsulationHeader.SessionHandle != 0x00) || (mEncapsulationHeader.Status != 0x00) ||
                            (mEncapsulationHeader.SenderContext != 0x00) || (mEncapsulationHeader.Options != 0x00))
                        {
                            mResult = false;
                        }
                    }
                    break;
                case (int)EncapsulationCommands.SendRRData:
                    {
                        // At least 6 bytes of command-specific data must follow the header.
                        if (rxbuf.Length < Marshal.SizeOf(mCommandSpecificData))
                        {
                            mResult = false;
                            break;
                        }
                        mCommandSpecificData = (CommandSpecificData)BytesToStruct(rxbuf, mCommandSpecificData.GetType());
                        rxbuf = Separate(rxbuf, Marshal.SizeOf(mCommandSpecificData));

                        // The reply must carry the session from RegisterSession and the sender
                        // context of the latest SendEncapsulation call, with interface handle 0
                        // and timeout 0.
                        if ((mEncapsulationHeader.Command == (ushort)EncapsulationCommands.SendRRData) && (mEncapsulationHeader.SessionHandle == mSessionHandle) && (mEncapsulationHeader.Status == 0x00) &&
                            (mEncapsulationHeader.SenderContext == mSenderContext) && (mEncapsulationHeader.Options == 0x00) && (mCommandSpecificData.InterfaceHandle == 0x00) &&
                            (mCommandSpecificData.Timeout == 0x00))
                        {
                            // Needs 2 + 4 + 4 = 10 bytes for the item count and both item
                            // prefixes; the item count and the data item length are stored but not
                            // checked below.
                            if (rxbuf.Length < Marshal.SizeOf(mItemCount) + Marshal.SizeOf(mAdressCommonPacketFormat) + Marshal.SizeOf(mDataCommonPacketFormat))
                            {
                                mResult = false;
                                break;
                            }
                            mItemCount = (UInt16)BytesToStruct(rxbuf, mItemCount.GetType());
                            rxbuf = Separate(rxbuf, Marshal.SizeOf(mItemCount));
                            mAdressCommonPacketFormat = (CommonPacketFormat)BytesToStruct(rxbuf, mAdressCommonPacketFormat.GetType());
                            rxbuf = Separate(rxbuf, Marshal.SizeOf(mAdressCommonPacketFormat));
                            mDataCommonPacketFormat = (CommonPacketFormat)BytesToStruct(rxbuf, mDataCommonPacketFormat.GetType());
                            rxbuf = Separate(rxbuf, Marshal.SizeOf(mDataCommonPacketFormat));

                            // Only a null address item followed by a 0xB2 data item passes.
                            if ((mAdressCommonPacketFormat.TypeID == 0x00) && (mAdressCommonPacketFormat.Length == 0x00) && (mDataCommonPacketFormat.TypeID == 0xB2))
                            {
                                if (rxbuf.Length < Marshal.SizeOf(mCIPResposeFormat))
                                {
                                    mResult = false;
                                    break;
                                }
                                mCIPResposeFormat = (CIPResposeFormat)BytesToStruct(rxbuf, mCIPResposeFormat.GetType());
                                rxbuf = Separate(rxbuf, Marshal.SizeOf(mCIPResposeFormat));
                                // A nonzero general status or any additional status words fail the
                                // reply.
                                if ((mCIPResposeFormat.GeneralStatus == 0x00) && (mCIPResposeFormat.SizeofAdditionalStatus == 0x00))
                                {
                                    // Only RService 0xB2 decodes further; any other service code
                                    // ends here with the result still true.
                                    switch (mCIPResposeFormat.RService)
                                    {
                                        case 0xB2:
                                            {
                                                // Both structs are 76 bytes, so this asks for 76
                                                // bytes after the 4-byte response prefix.
                                                if (rxbuf.Length < Math.Max(Marshal.SizeOf(mConfigureData), Marshal.SizeOf(mConfigureData_2042)))
                                                {
                                                    mResult = false;
                                                    break;
                                                }
                                                mCrc16 = new Crc16();
                                                // Both views are decoded from the same leading 76
                                                // bytes, and the frame lengths are saved from the
                                                // ConfigureData_2042 view before the checksum is
                                                // tested, so they change even on failure.
                                                mConfigureData= (ConfigureData)BytesToStruct(rxbuf, mConfigureData.GetType());
                                                mConfigureData_2042 = (ConfigureData_2042)BytesToStruct(rxbuf, mConfigureData_2042.GetType());
                                                gl_EIPInFrame =mConfigureData_2042.EIPInputLength;
                                                gl_EIPOutFrame = mConfigureData_2042.EIPOutputLength;

                                                // Start over the whole block, stored checksum
                                                // included, must give zero; since both structs have
                                                // equal size, the two checks run over the same
                                                // bytes.
                                                if ((mCrc16.Start(rxbuf, 0, Marshal.SizeOf(mConfigureData))) != 0x00)
                                                {
                                                    mResult = false;
                                                }
                                                if ((mCrc16.Start(rxbuf, 0, Marshal.SizeOf(mConfigureData_2042))) != 0x00)
                                                {
                                                    mResult = false;
                                                }
                                            }
                                            break;
                                        default:
                                            break;
                                    }
                                }
                                else
                                {
                                    mResult = false;
                                }
                            }
                            else
                            {
                                mResult = false;
                            }
                        }
                        else
                        {
                            mResult = false;
                        }
                    }
                    break;
            }
            return (mResult);
        }
        /// <summary>
        /// Serializes a struct through a temporary unmanaged buffer of Marshal.SizeOf bytes, freed
        /// in finally even when marshaling throws.
        /// </summary>
        private static Byte[] StructToBytes(object structObj)
        {
            int size = Marshal.SizeOf(structObj);
            IntPtr buffer = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.StructureToPtr(structObj, buffer, false);
                Byte[] bytes = new byte[size];
                Marshal.Copy(buffer, bytes, 0, size);
                return bytes;
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }
        /// <summary>
        /// Decodes the first SizeOf(type) bytes and ignores the rest; callers check the length
        /// first because Marshal.Copy throws when bytes is shorter.
        /// </summary>
        private static object BytesToStruct(byte[] bytes, Type strcutType)
        {
            int size = Marshal.SizeOf(strcutType);
            IntPtr buffer = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.Copy(bytes, 0, buffer, size);
                return Marshal.PtrToStructure(buffer, strcutType);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }
        /// <summary>
        /// Returns a new array with a's bytes followed by b's; a byte array is taken as it is and
        /// anything else goes through StructToBytes, which is how each outer layer is prepended to
        /// a frame.
        /// </summary>
        private static Byte[] Combine(object a, object b)
        {
            Byte[] mBufferA = null;
            if (a.GetType().Name == "Byte[]")
            {
                mBufferA = (Byte[])a;
            }
            else
            {
                mBufferA = StructToBytes(a);
            }
            Byte[] mBufferB = null;
            if (b.GetType().Name == "Byte[]")
            {
                mBufferB = (Byte[])b;
            }
            else
            {
                mBufferB = StructToBytes(b);
            }

            Byte[] c = new Byte[mBufferA.Length + mBufferB.Length];
            System.Buffer.BlockCopy(mBufferA, 0, c, 0, mBufferA.Length);
            System.Buffer.BlockCopy(mBufferB, 0, c, mBufferA.Length, mBufferB.Length);

            return c;
        }
        /// <summary>
        /// Returns a copy of everything after the first offset bytes; an offset past the end gives
        /// a negative size and throws.
        /// </summary>
        private static Byte[] Separate(Byte[] a, int offset)
        {
            int buffercount = a.Length - offset;
            Byte[] b = new Byte[buffercount];
            System.Buffer.BlockCopy(a, offset, b, 0, a.Length - offset);

            return b;
        }

        /// <summary>
        /// Return the frame lengths saved from the latest decoded 0xB2 configuration reply, or
        /// whatever the caller assigned to the public fields.
        /// </summary>
        public UInt16 rtnDirEIPInFrame()
        {
            return (gl_EIPInFrame);
        }
        public UInt16 rtnDirEIPOutFrame()
        {
            return (gl_EIPOutFrame);
        }
    }
}
