/*
 * Implements a diagnostic window for an EtherNet/IP device. On load it resets the session state,
 * lays out two byte grids, and fills the MAC, address, mask, gateway, version, byte-order and DHCP
 * controls from configuration and identity data read through mMainForm. Outgoing encapsulation
 * messages are built by marshalling header and command structs to bytes with StructToBytes,
 * joining them with Combine and writing them to eipSocketTcp. Replies land in ReceiveMsgBufer and
 * are read back with BytesToStruct after Separate strips the header. RegisterSession has to
 * succeed first, because the handle it stores in eipSessionHandle goes into the headers of
 * UnRegisterSession, SendRRData and SendUnitData. timerNOP sends Nop messages, the disconnect
 * handler stops the timers, and closing the form shuts down and closes the TCP socket.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Text;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Net.Sockets;
using System.Net;
using System.IO;
using static EIPDIOUtility.EipEncapsulationPack;

namespace EIPDIOUtility
{
    public partial class formDiagnostic_2051 : Form
    {

        /// <summary>
        /// The configuration and identity data shown on load are read from this instance's
        /// mTcpSocketHoster and mEipEncapsulationPack members. The field starts out as a newly
        /// constructed MainForm, so the shown values come from another form only if the field is
        /// assigned before Load runs.
        /// </summary>
        public MainForm mMainForm = new MainForm();

        private PictureBox[] PB;
        private bool[] PB_Sta;
        private TextBox[] tBDIC;

        private Button[] btDICntrZ;
        private int DO_value;
        private int Reboot_time;

        public bool connection_dir;
        public UInt32 dir_ipaddr;
        private UInt32 saveIPaddr;


        private int SetZero_Flag = -1;

        private const bool USE_TCP_KEEP_ALIVE = false;

        // Private member variables
        private string _ipAddress;
        public enum ConnectedState : int
        {
            Unconnected = 0,
            ExplictMessage = 1,
            IOMessage = 2
        }
        /// <summary>
        /// Set to Unconnected on load and by the disconnect handler.
        /// </summary>
        private ConnectedState eipConnectedState;
        private IPEndPoint eipIPEndPointTcp;
        private IPEndPoint eipIPEndPointUdp;
        private Socket eipSocketTcp;
        private Socket eipSocketUdp;
        /// <summary>
        /// Stays at zero until a RegisterSession reply passes every field check. The stored value
        /// is then copied into the headers of UnRegisterSession, SendRRData and SendUnitData.
        /// </summary>
        private UInt32 eipSessionHandle;
        /// <summary>
        /// Incremented at the start of every SendEncapsulation call, whatever the command. It is
        /// written into the header only for SendRRData and SendUnitData; the other commands send a
        /// zero context.
        /// </summary>
        private UInt64 SenderContext;
        private UInt16 eipSequenceCount;
        private UInt32 eipSequenceNumber;
        private byte[] eipConnectionData;
        private UInt16 eipConnectionSerialNumber;
        private UInt32 eipO2TNetworkConnectionID;
        private UInt32 eipT2ONetworkConnectionID;
        private byte[] ExplictMessageBuffer;
        /// <summary>
        /// Holds the outgoing bytes. For SendRRData and SendUnitData it must already contain the
        /// payload when SendEncapsulation is called, and afterwards it holds the whole framed
        /// message.
        /// </summary>
        private byte[] SendMsgBufer;
        /// <summary>
        /// Allocated at 131070 bytes on load. Each RegisterSession, SendRRData and SendUnitData
        /// call then replaces it with a new 65535-byte buffer before reading the reply into it.
        /// </summary>
        private byte[] ReceiveMsgBufer;
        private UInt16 eipDeviceType;

        public byte eipMajorRevision;
        public byte eipMinorRevision;
        private uint eipRunIdleHandler;
        private ushort eipAliveTick;
        /// <summary>
        /// Set to 1 when sending, receiving or parsing throws during RegisterSession, SendRRData or
        /// SendUnitData. It is reset to 0 only on load, so after the first failure it stays set.
        /// </summary>
        private byte eipEx;
        private UInt32 eipTimeout;

        private DateTime myDate = new DateTime();
        private DataTable outDataTable;
        private DataTable inDataTable;
        private DataTable requestTable;
        private DataGridViewTextBoxEditingControl editingControl;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Timer timerSystem;
        public System.Windows.Forms.Button buttonClass1;
        private System.Windows.Forms.Label labelConnectClass;
        private System.Windows.Forms.TextBox tbxConnectClass;
        private System.Windows.Forms.Label labelConnectInstance;
        private System.Windows.Forms.TextBox tbxConnectInstance;
        private System.Windows.Forms.Label labelOutputPoint;
        private System.Windows.Forms.TextBox tbxOutputPoint;
        private System.Windows.Forms.TextBox tbxInputPoint;
        private System.Windows.Forms.Label labelInputPoint;
        public System.Windows.Forms.TextBox tbxOutputSize;
        private System.Windows.Forms.Label labelOutputSize;
        private System.Windows.Forms.Label labelInputSize;
        public System.Windows.Forms.TextBox tbxInputSize;
        private System.Windows.Forms.Button buttonOutputData;
        private System.Windows.Forms.TextBox tbxOutputCount;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox tbxInputCount;
        private System.Windows.Forms.GroupBox gpClass1;
        public System.Windows.Forms.DataGridView dgvOutputData;
        public System.Windows.Forms.DataGridView dgvInputData;
        private System.Windows.Forms.Button buttonDisConnectForClass1;
        private System.Windows.Forms.Timer timerReceive;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.TextBox tbxRPIc1;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Timer timerNOP;
        private System.Windows.Forms.ImageList imageList;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox tbxCIPResponse;
        private System.Windows.Forms.TextBox tbxCommonPacket;
        private System.Windows.Forms.PictureBox pictureBox10;
        private System.Windows.Forms.TextBox tbMAC;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.PictureBox pictureBox9;
        private System.Windows.Forms.ComboBox cbAddressType;
        private System.Windows.Forms.Label labGateway;
        private System.Windows.Forms.PictureBox pictureBox11;
        private System.Windows.Forms.Label labNet;
        private System.Windows.Forms.PictureBox pictureBox12;
        private System.Windows.Forms.Label labIP;
        private System.Windows.Forms.TextBox tbGW0;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.PictureBox pictureBox13;
        private System.Windows.Forms.PictureBox pictureBox14;
        private System.Windows.Forms.PictureBox pictureBox15;
        private System.Windows.Forms.PictureBox pictureBox16;
        private System.Windows.Forms.Label labMac;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.TextBox tbGW3;
        private System.Windows.Forms.PictureBox pictureBox2;
        private System.Windows.Forms.TextBox tbGW2;
        private System.Windows.Forms.TextBox tbGW1;
        private System.Windows.Forms.TextBox tbMask0;
        private System.Windows.Forms.TextBox tbMask3;
        private System.Windows.Forms.TextBox tbMask2;
        private System.Windows.Forms.TextBox tbMask1;
        private System.Windows.Forms.TextBox tbIP0;
        private System.Windows.Forms.PictureBox pictureBox3;
        private System.Windows.Forms.TextBox tbIP3;
        private System.Windows.Forms.TextBox tbIP2;
        private System.Windows.Forms.PictureBox pictureBox5;
        private System.Windows.Forms.PictureBox pictureBox6;
        private System.Windows.Forms.PictureBox pictureBox7;
        private System.Windows.Forms.PictureBox pictureBox8;
        private System.Windows.Forms.PictureBox pictureBox4;
        private System.Windows.Forms.TextBox tbIP1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.GroupBox gbEthernet;
        private System.Windows.Forms.Button btnExit;
        private System.Windows.Forms.TextBox tBDIhex;
        private System.Windows.Forms.TextBox tBDIbin;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.Timer timerConnect;
        private System.Windows.Forms.TextBox tBStatus;
        private System.Windows.Forms.GroupBox groupBox4;
        private System.Windows.Forms.GroupBox groupBox5;
        private System.Windows.Forms.Button button5;
        private System.Windows.Forms.Button btLoad;
        private System.Windows.Forms.OpenFileDialog openFileDialog1;
        private System.Windows.Forms.Label lbVersion_t;
        private System.Windows.Forms.Label lbVersion;
        public System.Windows.Forms.Button btSetting;
        private System.Windows.Forms.ImageList imageList1;
        private System.Windows.Forms.GroupBox groupBox6;
        private System.Windows.Forms.TextBox tBDIC7;
        private System.Windows.Forms.TextBox tBDIC6;
        private System.Windows.Forms.TextBox tBDIC5;
        private System.Windows.Forms.TextBox tBDIC4;
        private System.Windows.Forms.TextBox tBDIC3;
        private System.Windows.Forms.TextBox tBDIC2;
        private System.Windows.Forms.TextBox tBDIC1;
        private System.Windows.Forms.Button btDICntrZ7;
        private System.Windows.Forms.Button btDICntrZ6;
        private System.Windows.Forms.Button btDICntrZ5;
        private System.Windows.Forms.Button btDICntrZ4;
        private System.Windows.Forms.TextBox tBDIC0;
        private System.Windows.Forms.Button btDICntrZ3;
        private System.Windows.Forms.Button btDICntrZ2;
        private System.Windows.Forms.Button btDICntrZ1;
        private System.Windows.Forms.Button btDICntrZ0;
        private System.Windows.Forms.CheckBox ByteSwap;
        private System.Windows.Forms.TextBox tBDIC15;
        private System.Windows.Forms.TextBox tBDIC14;
        private System.Windows.Forms.TextBox tBDIC13;
        private System.Windows.Forms.TextBox tBDIC12;
        private System.Windows.Forms.TextBox tBDIC11;
        private System.Windows.Forms.TextBox tBDIC10;
        private System.Windows.Forms.TextBox tBDIC9;
        private System.Windows.Forms.TextBox tBDIC8;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Button btDICntrZ15;
        private System.Windows.Forms.Button btDICntrZ14;
        private System.Windows.Forms.Button btDICntrZ13;
        private System.Windows.Forms.Button btDICntrZ12;
        private System.Windows.Forms.Button btDICntrZ11;
        private System.Windows.Forms.Button btDICntrZ10;
        private System.Windows.Forms.Button btDICntrZ9;
        private System.Windows.Forms.Button btDICntrZ8;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.Label label9;

        public formDiagnostic_2051()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Stores the given address in _ipAddress; the parameterless constructor leaves it null.
        /// </summary>
        public formDiagnostic_2051(string ip)
        {
            InitializeComponent();
            _ipAddress = ip;
        }

        /// <summary>
        /// server socket에 논블럭 방식으로 연결한다.
        /// </summary>
        public static Socket ConnectToserver(IPEndPoint endPoint, int timeoutMs)
        {

            // Each later blocking Receive on the returned socket is bounded to 100 ms, after which
            // Receive throws a SocketException.
            Socket mSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            mSocket.ReceiveTimeout = 100;

            try
            {
                // With blocking off, Connect either completes at once, in which case blocking is
                // restored and the socket returned, or throws WouldBlock while the connection
                // attempt continues.
                mSocket.Blocking = false; mSocket.Connect(endPoint);
                mSocket.Blocking = true;
                return mSocket;
            }
            catch (SocketException se)
            {
                // Any error other than WouldBlock is a connect failure: the socket is closed and
                // the original exception is rethrown to the caller.
                if (se.ErrorCode != (int)SocketError.WouldBlock)
                {
                    mSocket.Close(); throw; // if it is any other error, terminate
                }
                else
                {
                    // Poll takes microseconds, so a timeoutMs of 3000 becomes 3,000,000. timeoutMs
                    // must stay at or below 2,147,483 for the product to fit in an int.
                    int microSeconds = timeoutMs * 1000;

                    // Poll with SelectWrite waits until the pending connect completes and the
                    // socket becomes writable. If the wait runs out, the socket is closed and a
                    // generic Exception reports the failure.
                    if (!mSocket.Poll(microSeconds, SelectMode.SelectWrite))
                    {
                        mSocket.Close();
                        throw new Exception("Fail to connect with the module.");
                    }
                    else
                    {
                        //blocking mode로 변경한다.
                        mSocket.Blocking = true;
                        return mSocket;
                    }
                }
            }
        }

        /// <summary>
        /// Copies a marshalable struct into a new byte array of exactly Marshal.SizeOf bytes by way
        /// of an unmanaged buffer. Byte order and field packing are whatever the struct's
        /// marshalling layout produces; nothing is swapped here.
        /// </summary>
        static byte[] StructToBytes(object structObj)
        {
            //得到结构体的大小
            int size = Marshal.SizeOf(structObj);
            //分配结构体大小的内存空间
            IntPtr structPtr = Marshal.AllocHGlobal(size);
            // The finally block frees the unmanaged buffer even when StructureToPtr or Copy
            // throws, so the allocation does not leak.
            try
            {
                //将结构体拷到分配好的内存空间
                Marshal.StructureToPtr(structObj, structPtr, false);
                //创建byte数组
                byte[] bytes = new byte[size];
                //从内存空间拷到byte数组
                Marshal.Copy(structPtr, bytes, 0, size);
                //返回byte数组
                return bytes;
            }
            finally
            {
                //释放内存空间
                Marshal.FreeHGlobal(structPtr);
            }
        }

        /// <summary>
        /// Reads the first Marshal.SizeOf(strcutType) bytes of the array into a new struct instance
        /// and ignores any bytes beyond them. An array shorter than the struct makes Marshal.Copy
        /// throw, and the buffer is still freed by finally.
        /// </summary>
        private static object BytesToStruct(byte[] bytes, Type strcutType)
        {
            //得到结构体的大小
            int size = Marshal.SizeOf(strcutType);
            //分配结构体大小的内存空间
            IntPtr structPtr = Marshal.AllocHGlobal(size);
            try
            {
                //将byte数组拷到分配好的内存空间
                Marshal.Copy(bytes, 0, structPtr, size);
                //将内存空间转换为目标结构体
                return Marshal.PtrToStructure(structPtr, strcutType);
            }
            finally
            {
                //释放内存空间
                Marshal.FreeHGlobal(structPtr);
            }
        }

        /// <summary>
        /// Concatenates two values into one byte array, a first and then b. An operand whose
        /// runtime type is byte[] is used directly; anything else is marshalled with StructToBytes.
        /// For example, a 4-byte array followed by a 2-byte array gives 6 bytes, with the second
        /// array starting at index 4. A null operand throws at GetType.
        /// </summary>
        private static byte[] Combine(object a, object b)
        {
            byte[] c;
            byte[] d;

            if (a.GetType().Name == "Byte[]")
                c = (Byte[])a;
            else
                c = StructToBytes(a);

            if (b.GetType().Name == "Byte[]")
                d = (Byte[])b;
            else
                d = StructToBytes(b);

            byte[] newB = new byte[c.Length + d.Length];
            Buffer.BlockCopy(c, 0, newB, 0, c.Length);
            Buffer.BlockCopy(d, 0, newB, c.Length, d.Length);
            return newB;
        }

        /// <summary>
        /// Returns a copy of everything from offset to the end, so a 100-byte array with offset 10
        /// gives 90 bytes. An offset equal to the length gives an empty array. An offset beyond it
        /// makes the length negative, and the allocation throws.
        /// </summary>
        private static byte[] Separate(byte[] a, int offset)
        {
            byte[] newB = new byte[a.Length - offset];

            Buffer.BlockCopy(a, offset, newB, 0, a.Length - offset);
            return newB;
        }

        /// <summary>
        /// Builds one encapsulation message for the given command and sends it on eipSocketTcp. For
        /// RegisterSession, SendRRData and SendUnitData it then reads one reply into
        /// ReceiveMsgBufer with a single Receive call. Only RegisterSession parses its reply; the
        /// two data commands leave the raw reply for the caller, and any command outside the
        /// handled cases sends nothing.
        /// </summary>
        private void SendEncapsulation(EncapsulationCommands command)
        {
            EncapsulationHeader header = new EncapsulationHeader();
            CommandSpecificData RRSend = new CommandSpecificData();
            SessionCommandSpecificData SessionCommandSpecificData = new SessionCommandSpecificData();

            // Advanced before the switch, so Nop, the session commands and unhandled commands each
            // consume a value too.
            SenderContext++;

            switch (command)
            {
                // Nop carries no data and no session handle. No reply is read and send errors are
                // discarded, so a broken connection does not surface here.
                case EncapsulationCommands.Nop:
                    {
                        header.Command = (ushort)EncapsulationCommands.Nop;
                        header.Length = 0;
                        header.SessionHandle = 0;
                        header.Status = 0;
                        header.SenderContext = 0;
                        header.Options = 0;
                        SendMsgBufer = StructToBytes(header);
                        try
                        {
                            eipSocketTcp.Send(SendMsgBufer);
                        }
                        catch (Exception)
                        {
                        }
                        break;
                    }

                case EncapsulationCommands.RegisterSession:
                    {
                        SessionCommandSpecificData.ProtocolVersion = 1;
                        SessionCommandSpecificData.OptionFlags = 0;

                        // The header Length of 4 counts only the command data that follows the
                        // header, which is the protocol version and option flags set just above.
                        header.Command = (ushort)EncapsulationCommands.RegisterSession;
                        header.Length = 4;
                        header.SessionHandle = 0;
                        header.Status = 0;
                        header.SenderContext = 0;
                        header.Options = 0;
                        SendMsgBufer = Combine(header, SessionCommandSpecificData);
                        try
                        {
                            eipSocketTcp.Send(SendMsgBufer);
                            // A fresh zeroed buffer on each call means that bytes the device did
                            // not send read back as zeros when parsed.
                            ReceiveMsgBufer = new byte[65535];
                            eipSocketTcp.Receive(ReceiveMsgBufer);
                            // The reply is taken to start with an encapsulation header. Separate
                            // then drops Marshal.SizeOf(header) bytes so the session data can be
                            // read from offset zero of what remains.
                            header = (EncapsulationHeader)BytesToStruct(ReceiveMsgBufer, header.GetType());
                            ReceiveMsgBufer = Separate(ReceiveMsgBufer, Marshal.SizeOf(header));
                            SessionCommandSpecificData = (SessionCommandSpecificData)BytesToStruct(ReceiveMsgBufer, SessionCommandSpecificData.GetType());
                            // The handle is adopted only when the reply echoes the command, a
                            // length of 4, zero status, context and options, and the same protocol
                            // version and flags. If any check fails, eipSessionHandle keeps its
                            // previous value and eipEx is not touched.
                            if (header.Command.Equals((ushort)EncapsulationCommands.RegisterSession) && header.Length.Equals(4) && header.Status.Equals(0) && header.SenderContext.Equals(0) && header.Options.Equals(0) && SessionCommandSpecificData.ProtocolVersion.Equals(1) && SessionCommandSpecificData.OptionFlags.Equals(0))
                            {
                                eipSessionHandle = header.SessionHandle;
                            }
                        }
                        catch
                        {
                            // Any send, receive or parse exception is swallowed and recorded only
                            // in eipEx.
                            eipEx = 1;
                        }
                        break;
                    }

                case EncapsulationCommands.UnRegisterSession:
                    {
                        // Unregistering uses the stored handle and reads no reply. Errors are
                        // ignored, and eipSessionHandle is not cleared here.
                        header.Command = (ushort)EncapsulationCommands.UnRegisterSession;
                        header.Length = 0;
                        header.SessionHandle = eipSessionHandle;
                        header.Status = 0;
                        header.SenderContext = 0;
                        header.Options = 0;
                        SendMsgBufer = StructToBytes(header);
                        try
                        {
                            eipSocketTcp.Send(SendMsgBufer);
                        }
                        catch { }
                        break;
                    }

                // SendMsgBufer must already hold the payload. It is prefixed with the
                // command-specific fields (interface handle 0 and the Timeout value) and then with
                // the header, so the wire order is header, command fields, payload.
                case EncapsulationCommands.SendRRData:
                    {
                        RRSend.InterfaceHandle = 0;
                        RRSend.Timeout = 0x0400;
                        SendMsgBufer = Combine(RRSend, SendMsgBufer);
                        header.Command = (ushort)EncapsulationCommands.SendRRData;
                        // Length covers everything after the header, meaning the command fields
                        // plus the payload: with a command-field struct of S bytes and a 10-byte
                        // payload it is S + 10. The cast to ushort keeps only the low 16 bits of a
                        // larger length.
                        header.Length = (ushort)SendMsgBufer.Length;
                        header.SessionHandle = eipSessionHandle;
                        header.Status = 0;
                        header.SenderContext = SenderContext;
                        header.Options = 0;
                        SendMsgBufer = Combine(header, SendMsgBufer);
                        try
                        {
                            eipSocketTcp.Send(SendMsgBufer);
                            // One Receive call reads whatever bytes are available, up to 65535.
                            // The returned count is discarded, so callers see the reply followed
                            // by zeros.
                            ReceiveMsgBufer = new byte[65535];

                            eipSocketTcp.Receive(ReceiveMsgBufer);
                        }
                        catch
                        {
                            eipEx = 1;
                        }
                        break;
                    }
                // Built the same way as SendRRData; only the command code written to the header
                // differs.
                case EncapsulationCommands.SendUnitData:
                    {

                        RRSend.InterfaceHandle = 0;
                        RRSend.Timeout = 0x0400;
                        SendMsgBufer = Combine(RRSend, SendMsgBufer);
                        header.Command = (ushort)EncapsulationCommands.SendUnitData;
                        header.Length = (ushort)SendMsgBufer.Length;
                        header.SessionHandle = eipSessionHandle;
                        header.Status = 0;
                        header.SenderContext = SenderContext;
                        header.Options = 0;
                        SendMsgBufer = Combine(header, SendMsgBufer);
                        try
                        {
                            eipSocketTcp.Send(SendMsgBufer);
                            ReceiveMsgBufer = new byte[65535];

                            eipSocketTcp.Receive(ReceiveMsgBufer);
                        }
                        catch
                        {
                            eipEx = 1;
                        }
                        break;
                    }
                default:
                    break;
            }
        }

        /// <summary>
        /// Rebuilds the table as count byte columns named "Byte 0" to "Byte count-1", with one
        /// empty row. The table is bound before the columns are added, so setting
        /// dgv.Columns[i].Width right after each Add depends on the bound grid creating a matching
        /// column at once. With count 0 the table ends with no columns and one row.
        /// </summary>
        private void ChangeInOutDataTableSize(DataGridView dgv, DataTable dtable, int count)
        {
            dtable.Columns.Clear();
            dtable.Rows.Clear();
            String str = "Byte ";
            dgv.DataSource = dtable;
            for (int i = 0; i < count; i++)
            {
                dtable.Columns.Add((str + i).ToString(), typeof(byte));
                dgv.Columns[i].Width = 50;
            }
            dtable.Rows.Add();
        }
        /// <summary>
        /// Lays out a fixed grid of 15 string columns named "0" to "14" and 66 rows, 990 cells in
        /// all, each limited to two characters. Row headers are labelled 0 to 65.
        /// </summary>
        private void ChangeInOutDataTableSize(DataGridView dgv, DataTable dtable)
        {
            dtable.Columns.Clear();
            dtable.Rows.Clear();

            for (int i = 0; i < 15; i++)
            {
                DataColumn column = new DataColumn((i).ToString(), typeof(string));
                column.MaxLength = 2;
                dtable.Columns.Add(column);
            }
            // Mono's grid adds no column for a table column added after binding, so the table
            // gets all its columns before it is bound.
            dgv.DataSource = dtable;
            for (int i = 0; i < 15; i++)
            {
                dgv.Columns[i].Width = 23;
                dtable.Columns[i].MaxLength = 2;
                // Sorting is turned off so a header click cannot reorder rows away from the index
                // labels set below.
                dgv.Columns[i].SortMode = DataGridViewColumnSortMode.NotSortable;
            }
            for (int i = 0; i < 66; i++)
            {
                dtable.Rows.Add();
                // Each table row is added and the grid row with the same index is labelled right
                // away, which depends on the bound grid creating its row as soon as the table row
                // appears.
                dgv.Rows[i].HeaderCell.Value = i.ToString();
                dgv.Rows[i].Height = 15;
            }
        }

        /// <summary>
        /// Runs when the form loads. It resets every session and sequence field, builds both grids
        /// with the fixed 15 by 66 layout, fills the default connection fields, and copies the
        /// network settings, version data and byte order into the controls. ByteSwap ends up
        /// checked only for a ByteOrder of exactly 1. The configuration members of mMainForm are
        /// read directly, so they must already hold data when the form loads.
        /// </summary>
        private void EIPScaner_Load(object sender, EventArgs e)
        {
            string version_em = "";
            string version_em_2 = "";
            Boolean FogFlag = false;

            // The firmware date is built as year/month/day without zero padding, so the string
            // comparisons further down match only the unpadded form.
            string FW_Version = mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData_2042.Year.ToString() + "/" + mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData_2042.Month.ToString() + "/" + mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData_2042.Day.ToString();
            string FW_MajorRevision = mMainForm.mEipEncapsulationPack.mListIdentityData.MajorRevision.ToString();
            string FW_MinorRevision = mMainForm.mEipEncapsulationPack.mListIdentityData.MinorRevision.ToString();

            outDataTable = new DataTable();
            inDataTable = new DataTable();
            requestTable = new DataTable();
            timerSystem.Interval = 200;
            timerSystem.Enabled = true;
            tbxRPIc1.Text = "100";
            // Session state starts from scratch on every load: no connection, no session handle,
            // and zeroed sequence and connection identifiers.
            eipConnectedState = ConnectedState.Unconnected;
            eipSessionHandle = 0x00000000;
            SenderContext = 0xFEDCBA9876543210;
            eipSequenceCount = 0x0000;
            eipSequenceNumber = 0x00000000;
            eipO2TNetworkConnectionID = 0x00000000;
            eipT2ONetworkConnectionID = 0x00000000;
            eipConnectionData = new byte[4];
            ExplictMessageBuffer = new byte[] { 0x0E, 0x03, 0x20, 0x01, 0x24, 0x01, 0x30, 0x01 };
            ReceiveMsgBufer = new byte[131070];
            eipDeviceType = 0x0000;
            //컨트롤러로 부터 서버 버전정보를 가져온다.
            eipMajorRevision = 0x00;
            eipMinorRevision = 0x00;
            // FogFlag is a local set to false, so the revisions read here from the identity data
            // are the ones that remain in eipMajorRevision and eipMinorRevision.
            eipMajorRevision = mMainForm.mEipEncapsulationPack.mListIdentityData.MajorRevision;
            eipMinorRevision = mMainForm.mEipEncapsulationPack.mListIdentityData.MinorRevision;           
            if (FogFlag == true)
            {
                eipMajorRevision = 0x01;
                eipMinorRevision = 0x00;
            }
            else
            {
                eipMajorRevision = mMainForm.mEipEncapsulationPack.mListIdentityData.MajorRevision;
                eipMinorRevision = mMainForm.mEipEncapsulationPack.mListIdentityData.MinorRevision;
            }

            

            eipEx = 0;
            eipTimeout = 0;
            // The default connection and size values are only written to the text boxes. The grids
            // below use their fixed layout whatever these fields say.
            tbxConnectClass.Text = "4";
            tbxConnectInstance.Text = "64";
            tbxOutputPoint.Text = "66";
            tbxInputPoint.Text = "65";
            tbxInputSize.Text = "66";
            ChangeInOutDataTableSize(dgvInputData, inDataTable);
            ChangeInOutDataTableSize(dgvOutputData, outDataTable);
            tbxOutputSize.Text = "2";
            dgvOutputData.DisplayedRowCount(true);


            //MAC
            tbMAC.Text = mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData.Mac[0].ToString("X2") + "-";
            // Together with the line before it, this shows the MAC as six two-digit uppercase hex
            // bytes joined by dashes, so bytes 0, 26 and 255 appear as 00, 1A and FF. Mac needs at
            // least six entries.
            tbMAC.Text += mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData.Mac[1].ToString("X2") + "-";
            tbMAC.Text += mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData.Mac[2].ToString("X2") + "-";
            tbMAC.Text += mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData.Mac[3].ToString("X2") + "-";
            tbMAC.Text += mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData.Mac[4].ToString("X2") + "-";
            tbMAC.Text += mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData.Mac[5].ToString("X2");

            //IP ADDRESS
            tbIP0.Text = mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData.IPAddress[0].ToString();
            // Each octet of the address, mask and gateway is shown in decimal in its own box,
            // index 0 first. Each array needs at least four entries.
            tbIP1.Text = mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData.IPAddress[1].ToString();
            tbIP2.Text = mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData.IPAddress[2].ToString();
            tbIP3.Text = mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData.IPAddress[3].ToString();

            //IPNetMask
            tbMask0.Text = mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData.IPNetMask[0].ToString();
            tbMask1.Text = mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData.IPNetMask[1].ToString();
            tbMask2.Text = mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData.IPNetMask[2].ToString();
            tbMask3.Text = mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData.IPNetMask[3].ToString();

            //IPGWAddr
            tbGW0.Text = mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData.IPGWAddr[0].ToString();
            tbGW1.Text = mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData.IPGWAddr[1].ToString();
            tbGW2.Text = mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData.IPGWAddr[2].ToString();
            tbGW3.Text = mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData.IPGWAddr[3].ToString();


            if (FogFlag == true)
            {
                lbVersion.Text = mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData_2042.Year.ToString() + "/" + mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData_2042.Month.ToString() + "/" + mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData_2042.Day.ToString() + " " + "v" + "1.0";
            }
            else
            {
                // The two firmware-date checks run before the revision check, so a matching date
                // wins even when both revisions are 0. Otherwise, revisions of 0 and 0 show the
                // date followed by two spaces. In every other case the date is followed by " v"
                // and the revisions: major 3 and minor 2 give "v3.2", and minor 10 gives "v3.10",
                // since neither part is padded.
                if (FW_Version.Equals("2012/11/20"))
                {
                    version_em = " V1";
                    version_em_2 = ".0";
                    lbVersion.Text = mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData_2042.Year.ToString() + "/" + mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData_2042.Month.ToString() + "/" + mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData_2042.Day.ToString() + version_em + version_em_2;
                }
                else if (FW_Version.Equals("2021/9/15"))
                {
                    version_em = " V2";
                    version_em_2 = ".1";
                    lbVersion.Text = mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData_2042.Year.ToString() + "/" + mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData_2042.Month.ToString() + "/" + mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData_2042.Day.ToString() + version_em + version_em_2;
                }
                else if ((FW_MajorRevision.Equals("0")) && (FW_MinorRevision.Equals("0")))
                {
                    version_em = " ";
                    version_em_2 = " ";
                    lbVersion.Text = mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData_2042.Year.ToString() + "/" + mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData_2042.Month.ToString() + "/" + mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData_2042.Day.ToString() + version_em + version_em_2;
                }
                else
                {
                    lbVersion.Text = mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData_2042.Year.ToString() + "/" + mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData_2042.Month.ToString() + "/" + mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData_2042.Day.ToString() + " " + "v" + mMainForm.mEipEncapsulationPack.mListIdentityData.MajorRevision.ToString() + "." + mMainForm.mEipEncapsulationPack.mListIdentityData.MinorRevision.ToString();

                }
            }

            //Ethernet/IP MODE SET
            if (mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData.ByteOrder == 1)
                    ByteSwap.Checked = true;
                else ByteSwap.Checked = false;
            //Ethernet/IP DHCP SET
            if (mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData.DHCPEnable > 0)
            {
                // Any nonzero DHCPEnable selects the second address type and makes all twelve
                // address, mask and gateway boxes read-only. A zero value selects the first type
                // and leaves them editable.
                cbAddressType.SelectedIndex = 1;
                tbIP0.ReadOnly = true;
                tbIP1.ReadOnly = true;
                tbIP2.ReadOnly = true;
                tbIP3.ReadOnly = true;
                tbMask0.ReadOnly = true;
                tbMask1.ReadOnly = true;
                tbMask2.ReadOnly = true;
                tbMask3.ReadOnly = true;
                tbGW0.ReadOnly = true;
                tbGW1.ReadOnly = true;
                tbGW2.ReadOnly = true;
                tbGW3.ReadOnly = true;
            }
            else
            {
                cbAddressType.SelectedIndex = 0;
                tbIP0.ReadOnly = false;
                tbIP1.ReadOnly = false;
                tbIP2.ReadOnly = false;
                tbIP3.ReadOnly = false;
                tbMask0.ReadOnly = false;
                tbMask1.ReadOnly = false;
                tbMask2.ReadOnly = false;
                tbMask3.ReadOnly = false;
                tbGW0.ReadOnly = false;
                tbGW1.ReadOnly = false;
                tbGW2.ReadOnly = false;
                tbGW3.ReadOnly = false;
            }

            // Set last, after SelectedIndex. DropDownList lets the user pick only the listed
            // entries and not type free text.
            cbAddressType.DropDownStyle = ComboBoxStyle.DropDownList;
        }

        /// <summary>
        /// On close, this stops timerConnect, reuses the disconnect handler to stop the other
        /// timers, then shuts down, disconnects and closes the TCP socket. Every socket error is
        /// swallowed so closing the form cannot fail on it, including the NullReferenceException
        /// when no socket exists. The null-conditional Close in finally also covers that case.
        /// </summary>
        private void EIPScaner_FormClosed(object sender, FormClosedEventArgs e)
        {
            timerConnect.Enabled = false;
            buttonDisConnectForClass1_Click(sender, e);

            try
            {
                eipSocketTcp.Shutdown(SocketShutdown.Both);
                eipSocketTcp.Disconnect(false);
                eipSocketTcp.Close();
            }
            catch { }
            finally { eipSocketTcp?.Close(); }
        }

        /// <summary>
        /// Each tick sends a Nop on the TCP socket. It carries no session handle, waits for no
        /// reply and ignores send errors, so it runs whether or not a session is registered.
        /// </summary>
        private void timerNOP_Tick(object sender, EventArgs e)
        {
            SendEncapsulation(EncapsulationCommands.Nop);
        }

        /// <summary>
        /// Ends the Class 1 connection. This form opens none, so only the timers stop.
        /// </summary>
        private void buttonDisConnectForClass1_Click(object sender, EventArgs e)
        {
            // Stopping timerNOP here ends the periodic Nop traffic. The socket and session handle
            // are left as they are; the form's close handler is what shuts the socket.
            timerSystem.Enabled = false;
            timerNOP.Enabled = false;
            eipConnectedState = ConnectedState.Unconnected;
        }
    }
}
