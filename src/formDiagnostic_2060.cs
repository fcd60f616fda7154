/*
 * Runs a diagnostic window for an EtherNet/IP module: it shows the module's stored network and
 * output settings, and it exchanges encapsulation messages over one shared TCP socket.
 * ConnectToserver opens that socket with a bounded connect wait. SendEncapsulation builds headers
 * from marshaled structs through StructToBytes, Combine, Separate and BytesToStruct, then sends
 * them on eipSocketTcp and leaves any reply in ReceiveMsgBufer. RegisterSession has to run first
 * so that eipSessionHandle holds the module's handle for later SendRRData and SendUnitData frames,
 * and those two commands also expect the caller to have put the payload in SendMsgBufer. The Load
 * handler resets this state and fills the controls from mMainForm, while the disconnect and close
 * handlers stop the timers and release the sockets.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Net.Sockets;
using System.Net;
using System.Data;
using System.Text;
using System.Threading;
using System.IO;
using System.Runtime.CompilerServices;

namespace EIPDIOUtility
{
    public partial class formDiagnostic_2060 : Form
    {
        /// <summary>
        /// Leaves _ipAddress null, so anything that needs the module's address must come through
        /// the overload that takes it.
        /// </summary>
        public formDiagnostic_2060()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Stores the address text exactly as given; it isn't parsed or checked here.
        /// </summary>
        public formDiagnostic_2060(string ip)
        {
            InitializeComponent();
            _ipAddress = ip;
        }
        /// <summary>
        /// Connects with an upper bound on the wait. On a non-blocking socket, Connect either
        /// finishes at once or throws WouldBlock, and Poll then waits up to timeoutMs for the
        /// socket to become writable. The socket always comes back in blocking mode and belongs to
        /// the caller. When the wait runs out, the socket is closed and a plain Exception is
        /// thrown.
        /// </summary>
        public static Socket ConnectToserver(IPEndPoint endPoint, Int32 timeoutMs)
        {
            Socket sock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            // Later blocking Receive calls on this socket, such as those in SendEncapsulation,
            // fail with a SocketException after 100 ms without data.
            sock.ReceiveTimeout = 100;
            try
            {
                // Non-blocking mode makes Connect return straight away instead of waiting for the
                // system's own connect timeout.
                sock.Blocking = false;
                sock.Connect(endPoint);
                // Blocking is turned back on so that later Send and Receive calls wait for data,
                // bounded by ReceiveTimeout.
                sock.Blocking = true;
                return sock;
            }

            catch (SocketException ex)
            {
                // WouldBlock is the code for a non-blocking operation that could not finish at
                // once, which is the normal result of Connect on a non-blocking socket. Any other
                // error code means the connect really failed, so the socket is closed and the
                // exception is passed on.
                if (ex.ErrorCode != (int)SocketError.WouldBlock)
                {
                    sock.Close();
                    throw;
                }
                // Poll takes microseconds, so 3000 ms becomes 3,000,000 µs; timeoutMs must stay
                // below 2,147,484 for the product to fit in Int32.
                Int32 timeoutUs = timeoutMs * 1000;

                // Check if the connection is successful within the given period.
                if (!sock.Poll(timeoutUs, SelectMode.SelectWrite))
                {
                    // The socket is closed here so that its handle isn't left open when the
                    // connect never completes in time.
                    sock.Close();
                    throw new Exception("Fail to connect with the module.");
                }

                sock.Blocking = true;
                return sock;
            }
        }
        /// <summary>
        /// Produces the wire bytes of a struct by marshaling it into a temporary unmanaged block of
        /// Marshal.SizeOf bytes and copying that block out. The struct's layout attributes
        /// therefore decide field order and padding. The finally block frees the unmanaged memory
        /// even when marshaling throws.
        /// </summary>
        private static Byte[] StructToBytes(object structObj)
        {
            int size = Marshal.SizeOf(structObj);
            IntPtr ptr = Marshal.AllocHGlobal(size);
            try
            {
                // false because the block was just allocated and holds no earlier structure whose
                // references would need releasing.
                Marshal.StructureToPtr(structObj, ptr, false);
                Byte[] bytes = new byte[size];
                Marshal.Copy(ptr, bytes, 0, size);
                return bytes;
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }
        }
        /// <summary>
        /// Rebuilds a struct from the first Marshal.SizeOf(strcutType) bytes of the array and
        /// ignores any bytes after them. The array must be at least that long, or Marshal.Copy
        /// throws. The 65535-byte receive buffers always meet that size.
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
        /// Concatenates a followed by b. Each argument is either a byte array, used as is, or a
        /// struct, which is marshaled first. For example, if a marshals to 24 bytes and b is a
        /// 4-byte array, the result is 28 bytes with b starting at offset 24.
        /// </summary>
        private static byte[] Combine(object a, object b)
        {
            byte[] buffer1;
            // Only an object whose runtime type is exactly byte[] skips marshaling; any other
            // object goes to StructToBytes, which throws if it can't be marshaled. A null argument
            // fails at GetType.
            if (a.GetType().Name == "Byte[]")
            {
                buffer1 = (byte[])a;
            }
            else
            {
                buffer1 = StructToBytes(a);
            }

            byte[] buffer2;
            if (b.GetType().Name == "Byte[]")
            {
                buffer2 = (byte[])b;
            }
            else
            {
                buffer2 = StructToBytes(b);
            }

            // The new array is sized to hold both parts, and the second copy starts where the
            // first one ends.
            byte[] buffer3 = new byte[buffer1.Length + buffer2.Length];
            Buffer.BlockCopy(buffer1, 0, buffer3, 0, buffer1.Length);
            Buffer.BlockCopy(buffer2, 0, buffer3, buffer1.Length, buffer2.Length);
            return buffer3;
        }

        /// <summary>
        /// Returns the bytes from offset to the end as a new array, so a struct that followed a
        /// header can be read from index 0. An offset equal to the length gives an empty array, and
        /// a larger one gives a negative size, which throws.
        /// </summary>
        private static byte[] Separate(byte[] buffer, int offset)
        {
            byte[] result = new byte[buffer.Length - offset];
            Buffer.BlockCopy(buffer, offset, result, 0, buffer.Length - offset);
            return result;
        }
        ///<summary>
        /// Sends an encapsulated message to the target device.
        /// @param command Encapsulation protocol command to be transmitted.
        ///</summary>
        private void SendEncapsulation(EncapsulationCommands command)
        {
            // New structs start from default values on every call, so each command sets every
            // header field it sends.
            EncapsulationHeader eHeader = new EncapsulationHeader();
            CommandSpecificData eData = new CommandSpecificData();
            SessionCommandSpecificData sData = new SessionCommandSpecificData();
            // The counter grows on every call, whatever the command, but only SendRRData and
            // SendUnitData put it in the header; the others send 0. It is unsigned and unchecked,
            // so it wraps to 0 after its maximum.
            SenderContext++;
            switch (command)
            {
                // A command without a case sends nothing, although SenderContext has already been
                // bumped.
                default:
                    break;
                // Nop is a header-only frame with no reply read. Send failures are swallowed, so a
                // periodic caller keeps running when the link is down.
                case EncapsulationCommands.Nop:
                    eHeader.Command = (UInt16)EncapsulationCommands.Nop;
                    eHeader.Length = 0;
                    eHeader.SessionHandle = 0;
                    eHeader.Status = 0;
                    eHeader.SenderContext = 0;
                    eHeader.Options = 0;
                    SendMsgBufer = StructToBytes(eHeader);
                    try
                    {
                        eipSocketTcp.Send(SendMsgBufer);
                    }
                    catch (System.Exception)
                    {
                    }
                    break;
                // Length 4 declares the session data that Combine appends after the header.
                case EncapsulationCommands.RegisterSession:
                    sData.ProtocolVersion = 1;
                    sData.OptionFlags = 0;
                    eHeader.Command = (UInt16)EncapsulationCommands.RegisterSession;
                    eHeader.Length = 4;
                    eHeader.SessionHandle = 0;
                    eHeader.Status = 0;
                    eHeader.SenderContext = 0;
                    eHeader.Options = 0;
                    SendMsgBufer = Combine(eHeader, sData);
                    try
                    {
                        eipSocketTcp.Send(SendMsgBufer);
                        // A fresh 65535-byte buffer is used for each exchange, and one Receive
                        // call reads whatever bytes are available, up to that size.
                        ReceiveMsgBufer = new byte[65535];
                        eipSocketTcp.Receive(ReceiveMsgBufer);
                        // The header is parsed from the start of the reply, and Separate then
                        // drops its bytes so the session data can be parsed from index 0.
                        eHeader = (EncapsulationHeader)BytesToStruct(ReceiveMsgBufer, eHeader.GetType());
                        ReceiveMsgBufer = Separate(ReceiveMsgBufer, Marshal.SizeOf(eHeader));
                        sData = (SessionCommandSpecificData)BytesToStruct(ReceiveMsgBufer, sData.GetType());
                        
                        // The handle is accepted only if the reply echoes every field of the
                        // request. Otherwise eipSessionHandle keeps its previous value (0 after
                        // Load), and later frames carry that value.
                        if (eHeader.Command == (UInt16)EncapsulationCommands.RegisterSession
                        && eHeader.Length == 4
                            && eHeader.Status == 0
                            && eHeader.SenderContext == 0
                            && eHeader.Options == 0
                            && sData.ProtocolVersion == 1
                            && sData.OptionFlags == 0)
                        {
                            eipSessionHandle = eHeader.SessionHandle;
                        }
                    }
                    catch (System.Exception)
                    {
                        // Any failure in the send, receive or parse lands here. This method sets
                        // eipEx but never clears it; Load starts it at 0.
                        eipEx = 1;
                    }
                    break;
                // Sends the current session handle without reading a reply. eipSessionHandle isn't
                // reset here, and send errors are swallowed.
                case EncapsulationCommands.UnRegisterSession:
                    eHeader.Command = (UInt16)EncapsulationCommands.UnRegisterSession;
                    eHeader.Length = 0;
                    eHeader.SessionHandle = eipSessionHandle;
                    eHeader.Status = 0;
                    eHeader.SenderContext = 0;
                    eHeader.Options = 0;
                    SendMsgBufer = StructToBytes(eHeader);
                    try
                    {
                        eipSocketTcp.Send(SendMsgBufer);
                    }
                    catch (System.Exception)
                    {
                    }
                    break;

                // Requires the caller to have put the payload in SendMsgBufer. The method wraps it
                // in place, so after the call SendMsgBufer holds the whole frame: header, then
                // command-specific data, then payload.
                case EncapsulationCommands.SendRRData:
                    eData.InterfaceHandle = 0;
                    eData.Timeout = 1024;
                    // The command-specific data goes in front of the payload first, so that the
                    // header's Length covers both. For example, if eData marshals to 6 bytes and
                    // the payload is 20 bytes, Length is 26.
                    SendMsgBufer = Combine(eData, SendMsgBufer);
                    eHeader.Command = (UInt16)EncapsulationCommands.SendRRData;
                    // The cast to UInt16 keeps only the low 16 bits of a longer body.
                    eHeader.Length = (UInt16)SendMsgBufer.Length;
                    eHeader.SessionHandle = eipSessionHandle;
                    eHeader.Status = 0;
                    // Carries the counter that was incremented at the top of this call.
                    eHeader.SenderContext = SenderContext;
                    eHeader.Options = 0;
                    SendMsgBufer = Combine(eHeader, SendMsgBufer);
                    try
                    {
                        eipSocketTcp.Send(SendMsgBufer);
                        ReceiveMsgBufer = new byte[65535];
                        // The reply is left unparsed in ReceiveMsgBufer for the caller; its header
                        // isn't checked here.
                        eipSocketTcp.Receive(ReceiveMsgBufer);
                    }
                    catch (System.Exception)
                    {
                        eipEx = 1;
                    }
                    break;
                // Builds the same frame layout as SendRRData; only the command code differs.
                case EncapsulationCommands.SendUnitData:
                    eData.InterfaceHandle = 0;
                    eData.Timeout = 1024;
                    SendMsgBufer = Combine(eData, SendMsgBufer);
                    eHeader.Command = (UInt16)EncapsulationCommands.SendUnitData;
                    eHeader.Length = (UInt16)SendMsgBufer.Length;
                    eHeader.SessionHandle = eipSessionHandle;
                    eHeader.Status = 0;
                    eHeader.SenderContext = SenderContext;
                    eHeader.Options = 0;
                    SendMsgBufer = Combine(eHeader, SendMsgBufer);
                    try
                    {
                        eipSocketTcp.Send(SendMsgBufer);
                        ReceiveMsgBufer = new byte[65535];
                        eipSocketTcp.Receive(ReceiveMsgBufer);
                    }
                    catch (System.Exception)
                    {
                        eipEx = 1;
                    }
                    break;
            }
        }

        /// <summary>
        /// Rebuilds the table as a single row with count byte columns named "Byte 0" through "Byte
        /// count-1", each 50 px wide in the grid. Indexing dgv.Columns[i] relies on the bound grid
        /// having made a column for each table column. A count of 0 leaves no columns and one empty
        /// row.
        /// </summary>
        void ChangeInOutDataTableSize(DataGridView dgv, DataTable dtable, int count)
        {
            dtable.Columns.Clear();
            dtable.Rows.Clear();
            string header = "Byte ";
            dgv.DataSource = dtable;
            for (int i = 0; i < count; i++)
            {
                dtable.Columns.Add(header + i.ToString(), typeof(byte));
                dgv.Columns[i].Width = 50;
            }
            // The one row holds one value per byte column.
            dtable.Rows.Add();
        }
        /// <summary>
        /// Rebuilds the table as 15 string columns named "0" to "14", each limited to two
        /// characters, with 34 rows labeled 0 to 33 in the row headers: 510 cells in all. Clearing
        /// first lets the method be called again on the same table.
        /// </summary>
        void ChangeInOutDataTableSize(DataGridView dgv, DataTable dtable)
        {
            dtable.Columns.Clear();
            dtable.Rows.Clear();
            for (int i = 0; i < 15; i++)
            {
                DataColumn myDataColumn = new DataColumn(i.ToString(), typeof(String));
                myDataColumn.MaxLength = 2;
                dtable.Columns.Add(myDataColumn);
            }
            // Mono's grid adds no column for a table column added after binding, so the table
            // gets all its columns before it is bound.
            dgv.DataSource = dtable;
            for (int i = 0; i < 15; i++)
            {

                dgv.Columns[i].Width = 23;
                dtable.Columns[i].MaxLength = 2;
                // Sorting is turned off so that a header click can't reorder the rows and detach
                // them from their index labels.
                dgv.Columns[i].SortMode = DataGridViewColumnSortMode.NotSortable;

            }
            for (int j = 0; j < 34; j++)
            {
                dtable.Rows.Add();
                // The bound grid adds one row for each table row, so grid row j matches the row
                // that was just added.
                dgv.Rows[j].HeaderCell.Value = j.ToString();
                dgv.Rows[j].Height = 15;
            }
        }

        private PictureBox[] PB;
        private Boolean[] PB_Sta_2060;
        private TextBox[] tBDIC;
        private Button[] btDICntrZ;

        /// <summary>
        /// Load reads every device setting from this object; unless a caller assigns another
        /// MainForm before Load, those values come from this freshly constructed one.
        /// </summary>
        public MainForm mMainForm = new MainForm();
        private int DO_value;

        private int SetZero_Flag = -1;
        private int Reboot_time = 0;

        public Boolean connection_dir;
        public UInt32 dir_ipaddr;
        private UInt32 saveIPaddr;
        private const Boolean USE_TCP_KEEP_ALIVE = false;

        private String _ipAddress;

        private ConnectedState eipConnectedState;
        private IPEndPoint eipIPEndPointTcp;
        private IPEndPoint eipIPEndPointUdp;
        private Socket eipSocketTcp;
        private Socket eipSocketUdp;
        /// <summary>
        /// Filled by an accepted RegisterSession reply and copied into the headers of later frames.
        /// </summary>
        private UInt32 eipSessionHandle;
        private UInt64 SenderContext;
        private UInt16 eipSequenceCount;
        private UInt32 eipSequenceNumber;
        private Byte[] eipConnectionData;
        private UInt16 eipConnectionSerialNumber;
        private UInt32 eipO2TNetworkConnectionID;
        private UInt32 eipT2ONetworkConnectionID;
        private Byte[] ExplictMessageBuffer;
        /// <summary>
        /// Input and output at once: it holds the caller's payload before SendRRData or
        /// SendUnitData, and the complete sent frame afterwards.
        /// </summary>
        private Byte[] SendMsgBufer;
        /// <summary>
        /// Holds the last raw reply; SendEncapsulation replaces it with a new 65535-byte array for
        /// each exchange that reads one.
        /// </summary>
        private Byte[] ReceiveMsgBufer;
        private UInt16 eipDeviceType;
        public Byte eipMajorRevision;
        public Byte eipMinorRevision;
        private UInt32 eipRunIdleHandler;
        private UInt16 eipAliveTick;
        /// <summary>
        /// Set to 1 by SendEncapsulation when an exchange throws; reset to 0 in Load.
        /// </summary>
        private Byte eipEx;
        private UInt32 eipTimeout;
        DateTime myDate = new DateTime();
        private DataTable outDataTable;
        private DataTable inDataTable;
        private DataTable requestTable;
        private DataGridViewTextBoxEditingControl editingControl;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Timer timerSystem;
        public Button buttonClass1;
        private Label labelConnectClass;
        private TextBox tbxConnectClass;
        private Label labelConnectInstance;
        private TextBox tbxConnectInstance;
        private Label labelOutputPoint;
        private TextBox tbxOutputPoint;
        private TextBox tbxInputPoint;
        private Label labelInputPoint;
        public TextBox tbxOutputSize;
        private Label labelOutputSize;
        private Label labelInputSize;
        public TextBox tbxInputSize;
        private Button buttonOutputData;
        private TextBox tbxOutputCount;
        private Label label3;
        private TextBox tbxInputCount;
        private GroupBox gpClass1;
        public DataGridView dgvOutputData;
        public DataGridView dgvInputData;
        private Button buttonDisConnectForClass1;
        private System.Windows.Forms.Timer timerReceive;
        private Label label5;
        private Label label7;
        private TextBox tbxRPIc1;
        private Label label8;
        private System.Windows.Forms.Timer timerNOP;
        private ImageList imageList;
        private GroupBox groupBox3;
        private Label label6;
        private Label label4;
        private TextBox tbxCIPResponse;
        private TextBox tbxCommonPacket;
        private PictureBox pictureBox10;
        private TextBox tbMAC;
        private Label label2;
        private PictureBox pictureBox9;
        private ComboBox cbAddressType;
        private Label labGateway;
        private PictureBox pictureBox11;
        private Label labNet;
        private PictureBox pictureBox12;
        private Label labIP;
        private TextBox tbGW0;
        private GroupBox groupBox2;
        private PictureBox pictureBox13;
        private PictureBox pictureBox14;
        private PictureBox pictureBox15;
        private PictureBox pictureBox16;
        private Label labMac;
        private PictureBox pictureBox1;
        private TextBox tbGW3;
        private PictureBox pictureBox2;
        private TextBox tbGW2;
        private TextBox tbGW1;
        private TextBox tbMask0;
        private TextBox tbMask3;
        private TextBox tbMask2;
        private TextBox tbMask1;
        private TextBox tbIP0;
        private PictureBox pictureBox3;
        private TextBox tbIP3;
        private TextBox tbIP2;
        private GroupBox groupBox1;
        private PictureBox pictureBox5;
        private PictureBox pictureBox6;
        private PictureBox pictureBox7;
        private PictureBox pictureBox8;
        private PictureBox pictureBox4;
        private TextBox tbIP1;
        private Label label1;
        private GroupBox gbEthernet;
        private Button btnExit;
        private TextBox tBDIhex;
        private Label label9;
        private TextBox tBDIbin;
        private Label label11;
        private Label label12;
        private TextBox tBDObin;
        private TextBox tBDOhex;
        private Label label10;
        private Label label13;
        private TextBox tBDOAck;
        private System.Windows.Forms.Timer timerConnect;
        private TextBox tBStatus;
        private GroupBox groupBox4;
        private Button button1;
        private GroupBox gB_SV;
        private CheckBox cB_Safe_Value;
        private Button button2;
        private GroupBox gB_POV;
        private CheckBox cB_PWR_On_Value;
        private TextBox tBSV;
        private TextBox tBPOV;
        private TextBox textBox3;
        private TextBox textBox2;
        private TextBox tBSV_;
        private Label label15;
        private TextBox tBPOV_;
        private Label label14;
        private TextBox textBox4;
        private Button button3;
        private TextBox tBSD_;
        private Label label16;
        private TextBox textBox6;
        private TextBox tBSD;
        private Button button4;
        private GroupBox groupBox5;
        private Button button5;
        private Button btLoad;
        private OpenFileDialog openFileDialog1;
        private Label lbVersion_t;
        private Label lbVersion;
        public Button btSetting;
        private System.Windows.Forms.ImageList imageList1;
        private System.Windows.Forms.GroupBox groupBox6;
        private System.Windows.Forms.Button button6;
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

        /// <summary>
        /// Resets the connection state, builds both grids and copies the module's stored settings
        /// into the controls. The MAC, IP, mask and gateway, and the power-on, safe-value, delay,
        /// byte-order and DHCP settings come from mConfigureData; the date comes from
        /// mConfigureData_2042; and the revisions come from mListIdentityData. It starts
        /// timerSystem at 200 ms.
        /// </summary>
        void EIPScaner_Load(object sender, EventArgs e)
        {
            string Ymd_end = "";
            string Ymd_end_ = "";
            Boolean issue_version = false;
            // Month and day have no leading zeros here, so the date literals compared below must
            // not have them either.
            string yy_mm_dd = mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData_2042.Year.ToString() + "/" + mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData_2042.Month.ToString() + "/" + mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData_2042.Day.ToString();
            string MajorR = mMainForm.mEipEncapsulationPack.mListIdentityData.MajorRevision.ToString();
            string MinorR = mMainForm.mEipEncapsulationPack.mListIdentityData.MinorRevision.ToString();


            outDataTable = new DataTable();
            inDataTable = new DataTable();
            requestTable = new DataTable();



            timerSystem.Interval = 200;
            timerSystem.Enabled = true;

            tbxRPIc1.Text = "100";
            eipConnectedState = ConnectedState.Unconnected;
            eipSessionHandle = 0;
            // Starting value for the counter; each SendEncapsulation call adds one to it before
            // use.
            SenderContext = 18364758544493064720;
            eipSequenceCount = 0;
            eipSequenceNumber = 0;
            eipO2TNetworkConnectionID = 0;
            eipT2ONetworkConnectionID = 0;
            eipConnectionData = new Byte[4];
            ExplictMessageBuffer = new Byte[8] { 0xe, 0x03, 0x20, 0x01, 0x24, 0x01, 0x30, 0x01 };
            ReceiveMsgBufer = new Byte[65535];
            eipDeviceType = 0;
            eipMajorRevision = 0;
            eipMinorRevision = 0;

            if (issue_version)
            {
                eipMajorRevision = 1;
                eipMinorRevision = 0;
            }
            else
            {
                eipMajorRevision = mMainForm.mEipEncapsulationPack.mListIdentityData.MajorRevision;
                eipMinorRevision = mMainForm.mEipEncapsulationPack.mListIdentityData.MinorRevision;
            }
            
            eipEx = 0;
            eipTimeout = 0;
            tbxConnectClass.Text = "4";
            tbxConnectInstance.Text = "64";
            tbxOutputPoint.Text = "66";
            tbxInputPoint.Text = "65";
            tbxInputSize.Text = "26";
            // Both grids get the 15 × 34 string layout here, before the output size text is filled
            // in.
            ChangeInOutDataTableSize(dgvInputData, inDataTable);
            ChangeInOutDataTableSize(dgvOutputData, outDataTable);
            tbxOutputSize.Text = "2";
            dgvOutputData.DisplayedRowCount(true);

            // Each MAC byte is written as two uppercase hex digits joined by hyphens, so 0x0A
            // shows as "0A".
            tbMAC.Text = mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData.Mac[0].ToString("X2") + "-";
            tbMAC.Text += mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData.Mac[1].ToString("X2") + "-";
            tbMAC.Text += mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData.Mac[2].ToString("X2") + "-";
            tbMAC.Text += mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData.Mac[3].ToString("X2") + "-";
            tbMAC.Text += mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData.Mac[4].ToString("X2") + "-";
            tbMAC.Text += mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData.Mac[5].ToString("X2");
            // Each part of the address, mask and gateway goes in its own box as a decimal number.
            tbIP0.Text = mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData.IPAddress[0].ToString();
            tbIP1.Text = mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData.IPAddress[1].ToString();
            tbIP2.Text = mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData.IPAddress[2].ToString();
            tbIP3.Text = mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData.IPAddress[3].ToString();
            tbMask0.Text = mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData.IPNetMask[0].ToString();
            tbMask1.Text = mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData.IPNetMask[1].ToString();
            tbMask2.Text = mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData.IPNetMask[2].ToString();
            tbMask3.Text = mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData.IPNetMask[3].ToString();
            tbGW0.Text = mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData.IPGWAddr[0].ToString();
            tbGW1.Text = mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData.IPGWAddr[1].ToString();
            tbGW2.Text = mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData.IPGWAddr[2].ToString();
            tbGW3.Text = mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData.IPGWAddr[3].ToString();

            // The label is the date text plus a suffix. The two listed dates get fixed suffixes, a
            // 0.0 revision gets two spaces, and any other revision gets " v" then major.minor;
            // major 1 and minor 3 give " v1.3".
            if (issue_version)
            {
                lbVersion.Text = mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData_2042.Year.ToString() + "/" +
                mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData_2042.Month.ToString() + "/" +
                mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData_2042.Day.ToString() + " v1.0";
            }
            else if (yy_mm_dd.Equals("2019/7/1")){
                // These two parts join to give the suffix " V1.2".
                Ymd_end = " V1";
                Ymd_end_ = ".2";
                lbVersion.Text = mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData_2042.Year.ToString() + "/" +
                mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData_2042.Month.ToString() + "/" +
                mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData_2042.Day.ToString() + Ymd_end + Ymd_end_;
            }
            else if (yy_mm_dd.Equals("2021/8/31"))
            {
                Ymd_end = " V2";
                Ymd_end_ = ".2";
                lbVersion.Text = mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData_2042.Year.ToString() + "/" +
                mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData_2042.Month.ToString() + "/" +
                mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData_2042.Day.ToString() + Ymd_end + Ymd_end_;
            }
            else if (MajorR.Equals("0") && MinorR.Equals("0"))
            {
                // A 0.0 revision shows no version number, only two trailing spaces after the date.
                Ymd_end = " ";
                Ymd_end_ = " ";
                lbVersion.Text = mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData_2042.Year.ToString() + "/" +
                mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData_2042.Month.ToString() + "/" +
                mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData_2042.Day.ToString() + Ymd_end + Ymd_end_;
            }
            else
            {
                lbVersion.Text = mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData_2042.Year.ToString() + "/" +
                mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData_2042.Month.ToString() + "/" +
                mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData_2042.Day.ToString() +
                " v" + mMainForm.mEipEncapsulationPack.mListIdentityData.MajorRevision.ToString() + "." +
                mMainForm.mEipEncapsulationPack.mListIdentityData.MinorRevision.ToString();
            }

            // Convert.ToString with base 16 gives lowercase hex without padding, so single digits
            // get a leading 0: 5 shows as "0x05" and 171 as "0xAB".
            String hex_2B = System.Convert.ToString((int)(mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData.PWR_On_Value), 16);

            if (hex_2B.Length == 1)
            {
                tBPOV_.Text = "0x0" + hex_2B.ToUpper();
            }
            else
            {
                tBPOV_.Text = "0x" + hex_2B.ToUpper();
            }

            // Only a ByteOrder of exactly 1 ticks the box; any other value leaves it unticked.
            if (mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData.ByteOrder == 1)
            {
                ByteSwap.Checked = true;
            }
            else
            {
                ByteSwap.Checked = false;
            }
            // A nonzero power-on value ticks the box and sets the group to 78 px; zero unticks it
            // and sets the group to 21 px.
            if (mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData.PWR_On_Value != 0)
            {
                gB_POV.Height = 78;
                cB_PWR_On_Value.Checked = true;
            }
            else
            {
                cB_PWR_On_Value.Checked = false;
                gB_POV.Height = 21;
            }

            String hex_2C = System.Convert.ToString((int)(mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData.Safe_Value), 16);
            if (hex_2C.Length == 1)
            {
                tBSV_.Text = "0x0" + hex_2C.ToUpper();
            }
            else
            {
                tBSV_.Text = "0x" + hex_2C.ToUpper();
            }
            // Follows the same rule for the safe value: nonzero ticks the box and sets the group
            // to 78 px, zero unticks it and sets 21 px.
            if (mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData.Safe_Value != 0)
            {
                cB_Safe_Value.Checked = true;
                gB_SV.Height = 78;
            }
            else
            {

                cB_Safe_Value.Checked = false;
                gB_SV.Height = 21;
            }

            tBSD.Text = mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData.Safe_Delay.ToString();
            // Delays of 0 or 1 use the singular, so 1 shows as "1 second" and 2 as "2 seconds".
            if (mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData.Safe_Delay <= 1)
            {
                tBSD_.Text = mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData.Safe_Delay.ToString() + " second";
            }
            else
            {
                tBSD_.Text = mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData.Safe_Delay.ToString() + " seconds";
            }

            // A positive DHCPEnable selects entry 1 and makes the twelve IP, mask and gateway
            // boxes read-only; 0 selects entry 0 and makes them editable.
            if (mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData.DHCPEnable > 0)
            {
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
            // DropDownList allows only the listed entries to be picked; typed text isn't accepted.
            cbAddressType.DropDownStyle = ComboBoxStyle.DropDownList;
        }
        void EIPScaner_FormClosed(object sender, FormClosedEventArgs e)
        {
            // timerConnect is stopped first so that its tick can't run while the sockets are being
            // torn down.
            timerConnect.Enabled = false;
            // Reuses the disconnect handler, which sends UnRegisterSession and closes both sockets
            // only when in the IOMessage state.
            buttonDisConnectForClass1_Click(sender, e);
            // Each teardown step can throw, for example when the socket was never connected or is
            // already closed. The single empty catch skips whatever steps remain after a failure,
            // and finally still closes the socket.
            try { eipSocketTcp.Shutdown(SocketShutdown.Both); eipSocketTcp.Disconnect(false); eipSocketTcp.Close(); }
            catch { }
            finally { eipSocketTcp?.Close(); }
        }

        /// <summary>
        /// Each tick sends a header-only Nop on eipSocketTcp. SendEncapsulation swallows any
        /// failure, including a missing socket, so the tick never throws.
        /// </summary>
        private void timerNOP_Tick(object sender, EventArgs e)
        {
            SendEncapsulation(EncapsulationCommands.Nop);
        }

        /// <summary>
        /// Ends the Class 1 connection: unregistering the session makes the module stop sending,
        /// and the rest is undone as after three missed inputs. In any other state only the timers
        /// stop; FormClosed shuts the TCP socket.
        /// </summary>
        private void buttonDisConnectForClass1_Click(object sender, EventArgs e)
        {
            if (eipConnectedState == ConnectedState.IOMessage)
            {
                // UnRegisterSession has to go out before the sockets close, because it is sent on
                // eipSocketTcp.
                SendEncapsulation(EncapsulationCommands.UnRegisterSession);
                this.eipSocketUdp.Close();
                this.eipSocketTcp.Close();
                this.buttonDisConnectForClass1.Enabled = false;
                this.buttonClass1.Enabled = true;
                this.timerReceive.Enabled = false;
                // The connection parameter boxes are enabled again so that a new connection can be
                // set up.
                this.tbxConnectClass.Enabled = true;
                this.tbxConnectInstance.Enabled = true;
                this.tbxOutputPoint.Enabled = true;
                this.tbxInputPoint.Enabled = true;
                this.tbxOutputSize.Enabled = true;
                this.tbxInputSize.Enabled = true;
            }
            // The state is set to Unconnected in every case, so a second call, such as the one
            // from FormClosed, skips the branch above and doesn't close the sockets again.
            timerSystem.Enabled = false;
            timerNOP.Enabled = false;
            eipConnectedState = ConnectedState.Unconnected;
        }
    }
}
