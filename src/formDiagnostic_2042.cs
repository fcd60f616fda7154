/*
 * Provides a Windows Forms diagnostic screen for an EtherNet/IP digital I/O module. On load, it
 * fills the MAC, IP, mask, gateway, version and output-setting fields from configuration and
 * identity data held by a MainForm. It also builds the data grids and resets the session counters.
 * SendEncapsulation builds encapsulation frames through StructToBytes and Combine, sends them over
 * eipSocketTcp and leaves each raw reply in the shared ReceiveMsgBufer. Failures are flagged in
 * eipEx. ConnectToserver opens a TCP socket with a bounded connect wait, and a connected socket
 * has to be in eipSocketTcp before SendEncapsulation can reach the module. Closing the form stops
 * the timers and shuts that socket down.
 */
namespace EIPDIOUtility
{
    using System;
    using System.ComponentModel;
    using System.Data;
    using System.IO;
    using System.Net;
    using System.Net.NetworkInformation;
    using System.Net.Sockets;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Windows.Forms;
    
    public partial class formDiagnostic_2042 : Form
    {
        // Constant Declaration
        private PictureBox[] PB;
        bool[] PB_Sta;

        private TextBox[] tBDIC;
        private Button[] btDICntrZ;
        private int DO_value = 0;
        private int Reboot_time;



        public bool connection_dir; //宣告無 DI/O pair
        public uint dir_ipaddr;
        private uint saveIPaddr = 0;

        private const bool USE_TCP_KEEP_ALIVE = false;

        /// <summary>
        /// Filled only by the constructor that takes an address string; the parameterless
        /// constructor leaves it null.
        /// </summary>
        string _ipAddress;


        // socket DCL (RDR:増加1接続のためにソケットの管理方法を変更)
        private ConnectedState eipConnectedState;
        /// <summary>
        /// Endpoints and sockets for the session; SendEncapsulation sends every command over
        /// eipSocketTcp, including unit data.
        /// </summary>
        private IPEndPoint eipIPEndPointTcp;
        private IPEndPoint eipIPEndPointUdp;
        private Socket eipSocketTcp = null;
        private Socket eipSocketUdp = null;
        /// <summary>
        /// Zero after load and after a RegisterSession reply that fails its checks; a reply that
        /// passes every check stores the module's handle here, and UnRegisterSession, SendRRData
        /// and SendUnitData copy it into their headers.
        /// </summary>
        private uint eipSessionHandle;
        /// <summary>
        /// Seeded on load and incremented on every SendEncapsulation call, whatever the command,
        /// though only SendRRData and SendUnitData headers carry it; the other commands send zero.
        /// </summary>
        private ulong SenderContext;
        private ushort eipSequenceCount;
        private uint eipSequenceNumber;
        private byte[] eipConnectionData;
        private ushort eipConnectionSerialNumber;
        private uint eipO2TNetworkConnectionID;
        private uint eipT2ONetworkConnectionID;
        private byte[] ExplictMessageBuffer;
        /// <summary>
        /// Shared with callers. Before SendRRData or SendUnitData, the caller puts the CIP payload
        /// in SendMsgBufer, which is then replaced by the wrapped frame. ReceiveMsgBufer gets a
        /// fresh 65535-byte array before each receive, so bytes past the reply stay zero.
        /// </summary>
        private byte[] SendMsgBufer, ReceiveMsgBufer;
        private ushort eipDeviceType;
        public byte eipMajorRevision;
        public byte eipMinorRevision;

        private uint eipRunIdleHandler;
        private ushort eipAliveTick;        

        /// <summary>
        /// Cleared on load and set to 0x01 when a RegisterSession, SendRRData or SendUnitData
        /// exchange throws; nothing in this form resets it between calls.
        /// </summary>
        private byte eipEx;

        private uint eipTimeout;

        /// <summary>
        /// Load reads configuration through
        /// mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData_2042 and revisions through
        /// mEipEncapsulationPack.mListIdentityData, so whatever MainForm this field holds at load
        /// must have those filled.
        /// </summary>
        public MainForm mMainForm = new MainForm();

        DateTime myDate = new DateTime();
        private DataTable outDataTable = null;
        private DataTable inDataTable = null;
        private DataTable requestTable = null;
        private DataGridViewTextBoxEditingControl editingControl = null;
        private IContainer components;
        private Timer timerSystem;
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
        private Timer timerReceive;
        private Label label5;
        private Label label7;
        private TextBox tbxRPIc1;
        private Label label8;
        private Timer timerNOP;
        private ImageList imageList;
        private GroupBox groupBox3;
        private Label label6;
        private Label label4;
        private TextBox tbxCIPResponse;
        private TextBox tbxCommonPacket;
        private TextBox tbMAC;
        private Label label2;
        private ComboBox cbAddressType;
        private Label labGateway;
        private Label labNet;
        private Label labIP;
        private TextBox tbGW0;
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
        private Label label9;
        private TextBox tBDObin;
        private TextBox tBDOhex;
        private Label label10;
        private Timer timerConnect;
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
        private ImageList imageList1;
        private PictureBox pictureBox16;
        private PictureBox pictureBox15;
        private PictureBox pictureBox14;
        private PictureBox pictureBox13;
        private PictureBox pictureBox12;
        private PictureBox pictureBox11;
        private PictureBox pictureBox10;
        private PictureBox pictureBox9;

        int SetZero_Flag = -1;
        private TextBox textBoxDOfeedback;
        private Label label12;
        private Label label11;

        /// <summary>
        /// Parameterless constructor; only builds the designer controls, leaving the address string
        /// null.
        /// </summary>
        public formDiagnostic_2042()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Builds the controls and keeps the given address string for later use.
        /// </summary>
        public formDiagnostic_2042(string ip)
        {
            InitializeComponent();
            _ipAddress = ip;
        }

        /// <summary>
        /// Bounds the connect time. The socket goes non-blocking, so Connect returns or throws at
        /// once, and Poll then waits for the handshake. The returned socket is back in blocking
        /// mode with a 100 ms receive timeout, and the caller owns it. On failure the socket is
        /// closed before the exception leaves.
        /// </summary>
        public static Socket ConnectToserver(IPEndPoint endPoint, int timeoutMs)
        {
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            // With a 100 ms receive timeout, a Receive that gets no data in time throws a
            // SocketException; SendEncapsulation catches that and sets eipEx.
            socket.ReceiveTimeout = 100;

            try
            {
                socket.Blocking = false;
                // If Connect completes at once, the socket is put back into blocking mode here, as
                // the delayed path below does.
                socket.Connect(endPoint);
                socket.Blocking = true;
                return socket;
            }
            catch (SocketException exception)
            {
                // WouldBlock is the code that a non-blocking Connect raises while the handshake
                // is still in progress. Any other socket error is a real failure, so the socket is
                // closed and the exception is rethrown.
                if (exception.ErrorCode != (int)SocketError.WouldBlock)
                {
                    socket.Close();
                    throw;
                }
                // Poll takes microseconds, so a timeoutMs of 3000 becomes 3,000,000.
                int microSeconds = timeoutMs * 1000;
                
                // Poll returning true for SelectWrite means the handshake finished. False means no
                // connection within the wait, so the socket is closed and a plain Exception, not a
                // SocketException, reaches the caller.
                if (!socket.Poll(microSeconds, SelectMode.SelectWrite))
                {
                    socket.Close();
                    throw new Exception("Fail to connect with the module.");
                }
                socket.Blocking = true;
                
                return socket;
            }
        }

        /// <summary>
        /// Produces the struct's marshalled layout as bytes, so each struct's declared layout is
        /// what goes on the wire. The size comes from Marshal.SizeOf, and the finally frees the
        /// unmanaged block even if marshalling throws.
        /// </summary>
        private static byte[] StructToBytes(object structObj)
        {
            int size = Marshal.SizeOf(structObj);
            IntPtr structPtr = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.StructureToPtr(structObj, structPtr, false);
                byte[] bytes = new byte[size];
                Marshal.Copy(structPtr, bytes, 0, size);
                return bytes;
            }
            finally
            {
                Marshal.FreeHGlobal(structPtr);
            }
        }

        /// <summary>
        /// Reads a struct from the first Marshal.SizeOf(strcutType) bytes of the array, and any
        /// bytes after that are ignored. The array must hold at least that many bytes, which the
        /// 65535-byte receive buffers always do.
        /// </summary>
        private static object BytesToStruct(byte[] bytes, System.Type strcutType)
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
        /// Concatenates two parts, a first then b, turning any argument that is not a byte array
        /// into bytes with StructToBytes. For example, a 2-byte array and a 3-byte array give a
        /// 5-byte array, with b starting at index 2.
        /// </summary>
        private static byte[] Combine(object a, object b)
        {
            byte[] a1;
            byte[] b1;

            // The type test is by name, so only a real byte[] is taken as is; every other object
            // goes through struct marshalling.
            if (a.GetType().Name == "Byte[]")
            {
                a1 = (byte[])a;
            }
            else
            {
                a1 = StructToBytes(a);
            }

            if (b.GetType().Name == "Byte[]")
            {
                b1 = (byte[])b;
            }
            else
            {
                b1 = StructToBytes(b);
            }

            byte[] c = new byte[a1.Length + b1.Length];

            Buffer.BlockCopy(a1, 0, c, 0, a1.Length);
            Buffer.BlockCopy(b1, 0, c, a1.Length, b1.Length);

            return c;
        }

        /// <summary>
        /// Returns a copy of everything from offset to the end, used to drop a parsed header. An
        /// offset equal to the length gives an empty array, and a larger offset makes the array
        /// size negative, so the allocation throws OverflowException.
        /// </summary>
        private static byte[] Separate(byte[] a, int offset)
        {
            byte[] c = new byte[a.Length - offset];

            Buffer.BlockCopy(a, offset, c, 0, a.Length - offset);

            return c;
        }

        /// <summary>
        /// Builds and sends one encapsulation command. Nop and UnRegisterSession only send and
        /// ignore every error. RegisterSession also parses the reply and may store the session
        /// handle. SendRRData and SendUnitData wrap the caller's payload in SendMsgBufer and leave
        /// the raw reply in ReceiveMsgBufer for the caller to read. Receive errors and timeouts in
        /// those three cases set eipEx instead of throwing.
        /// </summary>
        private void SendEncapsulation(EncapsulationCommands command)
        {
            EncapsulationHeader encapsulationHeader = new EncapsulationHeader();
            CommandSpecificData commandSpecificData = new CommandSpecificData();
            SessionCommandSpecificData sessionCommandSpecificData = new SessionCommandSpecificData();

            // Incremented before the switch, so even Nop and session commands advance the context
            // value that later data frames carry.
            SenderContext++;

            switch (command)
            {
                // A header-only frame with everything zero and no reply read; timerNOP sends it on
                // each tick, and any send error, including a null socket, is swallowed.
                case EncapsulationCommands.Nop:
                    encapsulationHeader.Command = 0x0000;
                    encapsulationHeader.Length = 0x0000;
                    encapsulationHeader.SessionHandle = 0x00000000;
                    encapsulationHeader.Status = 0x00000000;
                    encapsulationHeader.SenderContext = 0x0000000000000000;
                    encapsulationHeader.Options = 0x00000000;

                    SendMsgBufer = StructToBytes(encapsulationHeader);
                    try
                    {
                        eipSocketTcp.Send(SendMsgBufer);
                    }
                    catch (Exception)
                    {

                    }
                    break;

                // The header Length of 4 counts only the session data that follows the header. The
                // protocol version and option flags go out as 1 and 0, and the reply must echo
                // both.
                case EncapsulationCommands.RegisterSession:
                    sessionCommandSpecificData.ProtocolVersion = 0x0001;
                    sessionCommandSpecificData.OptionFlags = 0x00;

                    encapsulationHeader.Command = 0x0065;
                    encapsulationHeader.Length = 0x0004;
                    encapsulationHeader.SessionHandle = 0x00000000;
                    encapsulationHeader.Status = 0x00000000;
                    encapsulationHeader.SenderContext = 0x0000000000000000;
                    encapsulationHeader.Options = 0x00000000;

                    SendMsgBufer = Combine(encapsulationHeader, sessionCommandSpecificData);
                    try
                    {
                        eipSocketTcp.Send(SendMsgBufer);

                        ReceiveMsgBufer = new byte[65535];
                        eipSocketTcp.Receive(ReceiveMsgBufer);

                        // The reply is parsed in place. The header comes from the front, its
                        // marshalled size is cut off with Separate, and the session data is read
                        // from what remains.
                        encapsulationHeader = (EncapsulationHeader)BytesToStruct(ReceiveMsgBufer, encapsulationHeader.GetType());
                        ReceiveMsgBufer = Separate(ReceiveMsgBufer, Marshal.SizeOf(encapsulationHeader));
                        sessionCommandSpecificData = (SessionCommandSpecificData)BytesToStruct(ReceiveMsgBufer, sessionCommandSpecificData.GetType());

                        // Every field must match for the handle to be kept. A reply with a nonzero
                        // status or any other mismatch leaves eipSessionHandle unchanged without
                        // setting eipEx.
                        if ((encapsulationHeader.Command == 0x0065) &&
                            (encapsulationHeader.Length == 0x0004) &&
                            (encapsulationHeader.Status == 0x00000000) &&
                            (encapsulationHeader.SenderContext == 0x0000000000000000) &&
                            (encapsulationHeader.Options == 0x00000000) &&
                            (sessionCommandSpecificData.ProtocolVersion == 0x0001) &&
                            (sessionCommandSpecificData.OptionFlags == 0x0000))
                        {
                            eipSessionHandle = encapsulationHeader.SessionHandle;
                        }
                    }
                    catch (Exception)
                    {
                        eipEx = 0x01;
                    }
                    break;

                // Sends the current handle with no body and reads no reply. Errors are ignored,
                // and eipSessionHandle keeps its value afterward.
                case EncapsulationCommands.UnRegisterSession:
                    encapsulationHeader.Command = 0x0066;
                    encapsulationHeader.Length = 0x0000;
                    encapsulationHeader.SessionHandle = eipSessionHandle;
                    encapsulationHeader.Status = 0x00000000;
                    encapsulationHeader.SenderContext = 0x0000000000000000;
                    encapsulationHeader.Options = 0x00000000;

                    SendMsgBufer = StructToBytes(encapsulationHeader);
                    try
                    {
                        eipSocketTcp.Send(SendMsgBufer);
                    }
                    catch (Exception)
                    {

                    }
                    break;

                // The frame is built inside out: command-specific data (interface handle 0,
                // timeout 0x0400) is put in front of the payload, then the header in front of
                // both. Length counts everything after the header, so the body must fit the ushort
                // field.
                case EncapsulationCommands.SendRRData:
                    commandSpecificData.InterfaceHandle = 0x00000000;
                    commandSpecificData.Timeout = 0x0400;
                    SendMsgBufer = Combine(commandSpecificData, SendMsgBufer);

                    encapsulationHeader.Command = 0x006F;
                    encapsulationHeader.Length = (ushort)SendMsgBufer.Length;
                    encapsulationHeader.SessionHandle = eipSessionHandle;
                    encapsulationHeader.Status = 0x00000000;
                    encapsulationHeader.SenderContext = SenderContext;
                    encapsulationHeader.Options = 0x00000000;
                    SendMsgBufer = Combine(encapsulationHeader, SendMsgBufer);

                    try
                    {
                        eipSocketTcp.Send(SendMsgBufer);

                        ReceiveMsgBufer = new byte[65535];
                        // The byte count Receive returns is not kept, so the caller must take the
                        // reply length from the reply's own header.
                        eipSocketTcp.Receive(ReceiveMsgBufer);
                    }
                    catch (Exception)
                    {
                        eipEx = 0x01;
                    }
                    break;

                // Same layout as SendRRData, with command 0x0070 instead of 0x006F; it is also
                // sent over the TCP socket, and its reply is left raw in ReceiveMsgBufer.
                case EncapsulationCommands.SendUnitData:
                    commandSpecificData.InterfaceHandle = 0x00000000;
                    commandSpecificData.Timeout = 0x0400;
                    SendMsgBufer = Combine(commandSpecificData, SendMsgBufer);

                    encapsulationHeader.Command = 0x0070;
                    encapsulationHeader.Length = (ushort)SendMsgBufer.Length;
                    encapsulationHeader.SessionHandle = eipSessionHandle;
                    encapsulationHeader.Status = 0x00000000;
                    encapsulationHeader.SenderContext = SenderContext;
                    encapsulationHeader.Options = 0x00000000;
                    SendMsgBufer = Combine(encapsulationHeader, SendMsgBufer);

                    try
                    {
                        eipSocketTcp.Send(SendMsgBufer);

                        ReceiveMsgBufer = new byte[65535];
                        eipSocketTcp.Receive(ReceiveMsgBufer);
                    }
                    catch (Exception)
                    {
                        eipEx = 0x01;
                    }
                    break;

            }
        }

        /// <summary>
        /// Rebuilds the table as count byte columns named "Byte 0", "Byte 1" and so on, with one
        /// empty row. With a count of 0, the table has no columns and one row.
        /// </summary>
        private void ChangeInOutDataTableSize(DataGridView dgv, DataTable dtable, int count)
        {
            dtable.Columns.Clear();
            dtable.Rows.Clear();

            String Header = "Byte ";
            // The table is bound before its columns are added, and dgv.Columns[i] is read right
            // after each add, so this relies on the grid creating a matching column at once.
            dgv.DataSource = dtable;

            for (int i = 0; i < count; i++)
            {
                dtable.Columns.Add((Header + i.ToString()), typeof(byte));
                dgv.Columns[i].Width = 50;
            }
            dtable.Rows.Add();
        }

        /// <summary>
        /// Rebuilds the table as a fixed grid of 15 string columns limited to two characters each
        /// and 34 rows numbered 0 to 33 in the row headers.
        /// </summary>
        private void ChangeInOutDataTableSize(DataGridView dgv, DataTable dtable)
        {
            dtable.Columns.Clear();
            dtable.Rows.Clear();


            for (int i = 0; i < 15; i++)
            {
                DataColumn myDataColumn = new DataColumn(i.ToString(), typeof(string));
                myDataColumn.MaxLength = 2;

                dtable.Columns.Add(myDataColumn);
            }
            // Mono's grid adds no column for a table column added after binding, so the table
            // gets all its columns before it is bound.
            dgv.DataSource = dtable;
            // Widths, limits and sort mode are set after binding, because the grid's columns exist
            // only once the table is bound.
            for (int i = 0; i < 15; i++)
            {

                dgv.Columns[i].Width = 23;
                dtable.Columns[i].MaxLength = 2;       
                dgv.Columns[i].SortMode = DataGridViewColumnSortMode.NotSortable;

            }
            // Each table row is added before its grid row is indexed, so Rows[i] exists when its
            // header and height are set.
            for (int i = 0; i < 34; i++)
            {
                dtable.Rows.Add();
                dgv.Rows[i].HeaderCell.Value = i.ToString();
                dgv.Rows[i].Height = 15;                
            }

        }

        /// <summary>
        /// The order matters here. The tables are created before the grids are sized, and the
        /// session state is reset before any frame is built. After that, the configuration read
        /// through mMainForm fills the network fields, the version label and the output-setting
        /// groups.
        /// </summary>
        private void EIPScaner_Load(object sender, EventArgs e)
        {

            String partA = null;
            String partB = null;
            bool configFlag = false;
            // Year, month and day are joined with slashes and no zero padding, so a single-digit
            // month or day stays one digit; the string comparisons in the version branch depend on
            // that form.
            String date = mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData_2042.Year.ToString() + "/" + mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData_2042.Month.ToString() + "/" + mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData_2042.Day.ToString();
            String mMajorRevision = mMainForm.mEipEncapsulationPack.mListIdentityData.MajorRevision.ToString();
            String mMinorRevision = mMainForm.mEipEncapsulationPack.mListIdentityData.MinorRevision.ToString();
            
            outDataTable = new DataTable();
            inDataTable = new DataTable();
            requestTable = new DataTable();

            timerSystem.Interval = 200;
            timerSystem.Enabled = true;

            tbxRPIc1.Text = "100";

            eipConnectedState = ConnectedState.Unconnected;

            eipSessionHandle = 0x00000000;
            // Starting value for the sender context; the first SendEncapsulation call increments
            // it before any frame uses it.
            SenderContext = 0xFEDCBA9876543210;
            eipSequenceCount = 0x0000;
            eipSequenceNumber = 0x00000000;
            eipO2TNetworkConnectionID = 0x00000000;
            eipT2ONetworkConnectionID = 0x00000000;
            eipConnectionData = new byte[4];

            // Updated to the new Class 1 message (as captured by Wireshark)
            ExplictMessageBuffer = new byte[] { 0x0E, 0x03, 0x20, 0x01, 0x24, 0x01, 0x30, 0x01 };
            ReceiveMsgBufer = new byte[65535];

            eipDeviceType = 0x0000;
            eipMajorRevision = 0x00;
            eipMinorRevision = 0x00;

            // With configFlag declared false above, the revisions always come from the module's
            // list-identity data.
            if (configFlag)
            {
                eipMajorRevision = 0x01;
                eipMinorRevision = 0x00;
            }
            else
            {
                //***20120515 2042/2043 module v1.3
                eipMajorRevision = mMainForm.mEipEncapsulationPack.mListIdentityData.MajorRevision;
                eipMinorRevision = mMainForm.mEipEncapsulationPack.mListIdentityData.MinorRevision;
            }

            eipEx = 0x00;

            eipTimeout = 0x00000000;

            // Default connection class, instance and output and input point values shown in the
            // text boxes.
            tbxConnectClass.Text = "4";
            tbxConnectInstance.Text = "64";
            tbxOutputPoint.Text = "66";
            tbxInputPoint.Text = "65";

            tbxInputSize.Text = "2";
            // Both grids get the fixed 15-by-34 layout; the size text boxes set beside them do not
            // resize the grids here.
            ChangeInOutDataTableSize(dgvInputData, inDataTable);
            ChangeInOutDataTableSize(dgvOutputData, outDataTable);

            tbxOutputSize.Text = "2";
            dgvOutputData.DisplayedRowCount(true);

            // Shows the six MAC bytes as two-digit uppercase hex joined by hyphens, so bytes 0x0A
            // and 0xFF show as "0A-FF".
            tbMAC.Text = mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData_2042.Mac[0].ToString("X2") + "-";
            tbMAC.Text += (mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData_2042.Mac[1]).ToString("X2") + "-";
            tbMAC.Text += (mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData_2042.Mac[2]).ToString("X2") + "-";
            tbMAC.Text += (mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData_2042.Mac[3]).ToString("X2") + "-";
            tbMAC.Text += (mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData_2042.Mac[4]).ToString("X2") + "-";
            tbMAC.Text += (mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData_2042.Mac[5]).ToString("X2");

            // Each octet of the address, mask and gateway goes into its own box as a decimal
            // number.
            tbIP0.Text = mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData_2042.IPAddress[0].ToString();
            tbIP1.Text = mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData_2042.IPAddress[1].ToString();
            tbIP2.Text = mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData_2042.IPAddress[2].ToString();
            tbIP3.Text = mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData_2042.IPAddress[3].ToString();
            tbMask0.Text = mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData_2042.IPNetMask[0].ToString();
            tbMask1.Text = mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData_2042.IPNetMask[1].ToString();
            tbMask2.Text = mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData_2042.IPNetMask[2].ToString();
            tbMask3.Text = mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData_2042.IPNetMask[3].ToString();

            tbGW0.Text = mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData_2042.IPGWAddr[0].ToString();
            tbGW1.Text = mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData_2042.IPGWAddr[1].ToString();
            tbGW2.Text = mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData_2042.IPGWAddr[2].ToString();
            tbGW3.Text = mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData_2042.IPGWAddr[3].ToString();


            if(configFlag)
            {
                //mmmodule 2015/3/25 配合在WISE-2042中Identity的Revision設定 
                lbVersion.Text = mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData_2042.Year.ToString() + "/" + mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData_2042.Month.ToString() + "/" + mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData_2042.Day.ToString() + " v1.0";
            }
            else
            {
                // Two build dates set fixed version text. Otherwise, zero major and minor
                // revisions show the date followed by two spaces, and any other revisions show "
                // v" plus major.minor, so major 2 and minor 1 give " v2.1".
                if (date.Equals("2012/12/6"))
                {
                    partA = " V1";
                    partB = ".3";

                    lbVersion.Text = mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData_2042.Year.ToString() + "/" + mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData_2042.Month.ToString() + "/" + mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData_2042.Day.ToString() + partA + partB;
                }
                else if (date.Equals("2020/3/6"))
                {
                    partA = " V2";
                    partB = ".1";

                    lbVersion.Text = mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData_2042.Year.ToString() + "/" + mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData_2042.Month.ToString() + "/" + mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData_2042.Day.ToString() + partA + partB;
                }
                else if (mMajorRevision.Equals("0") && mMinorRevision.Equals("0"))
                {
                    partA = " ";
                    partB = " ";
                    lbVersion.Text = mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData_2042.Year.ToString() + "/" + mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData_2042.Month.ToString() + "/" + mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData_2042.Day.ToString() + partA + partB;
                }
                else
                {
                    lbVersion.Text = mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData_2042.Year.ToString() + "/" + mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData_2042.Month.ToString() + "/" + mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData_2042.Day.ToString() + " v" + mMainForm.mEipEncapsulationPack.mListIdentityData.MajorRevision.ToString() + "." + mMainForm.mEipEncapsulationPack.mListIdentityData.MinorRevision.ToString();
                }
            }

            // Convert.ToString with base 16 gives lowercase hex with no padding, so one digit is
            // padded: a value of 5 becomes "5" and shows as "0x05", while 0xAB becomes "ab" and
            // shows as "0xAB".
            string pow = Convert.ToString(mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData_2042.PWR_On_Value, 16);
            if (pow.Length == 1)
                tBPOV_.Text = "0x0" + pow.ToUpper();
            else
                tBPOV_.Text = "0x" + pow.ToUpper();
            // A nonzero power-on value ticks the box and opens the group to 78 pixels, while zero
            // collapses it to 21, leaving only the header row visible.
            if (mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData_2042.PWR_On_Value != 0)
            {
                gB_POV.Height = 78;
                cB_PWR_On_Value.Checked = true;
            }
            else
            {
                cB_PWR_On_Value.Checked = false;
                gB_POV.Height = 21;
            }

            // Same formatting and expand rule as the power-on value, applied to the safe value.
            pow = Convert.ToString(mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData_2042.Safe_Value, 16);
            if (pow.Length == 1)
                tBSV_.Text = "0x0" + pow.ToUpper();
            else
                tBSV_.Text = "0x" + pow.ToUpper();
            if (mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData_2042.Safe_Value != 0)
            {
                cB_Safe_Value.Checked = true;
                gB_SV.Height = 78;
            }
            else
            {
                cB_Safe_Value.Checked = false;
                gB_SV.Height = 21;
            }

            tBSD.Text = mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData_2042.Safe_Delay.ToString();
            // Values of 0 and 1 both take the singular "second"; 2 and up take "seconds".
            if (mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData_2042.Safe_Delay <= 1)
                tBSD_.Text = mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData_2042.Safe_Delay.ToString() + " second";
            else
                tBSD_.Text = mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData_2042.Safe_Delay.ToString() + " seconds";

            // When DHCP is enabled, the address type shows index 1 and all twelve address, mask
            // and gateway boxes become read-only; otherwise index 0 is shown and they stay
            // editable.
            if (mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData_2042.DHCPEnable > 0)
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
            // DropDownList limits the combo box to its listed items, so only the two indexes set
            // above can be shown.
            cbAddressType.DropDownStyle = ComboBoxStyle.DropDownList;
        }

        /// <summary>
        /// Stops the connect timer first and then runs the disconnect handler to stop the other
        /// timers. The socket is then shut down, disconnected and closed. Any exception, including
        /// one from a null socket, is ignored, and the finally closes the socket again if it
        /// exists.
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
            catch
            {

            }
            finally { eipSocketTcp?.Close(); }
        }

        /// <summary>
        /// Each tick sends a Nop over the TCP socket and ignores the result.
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
            timerSystem.Enabled = false;
            timerNOP.Enabled = false;
            // Only the state flag changes here; the socket stays open until the form closes.
            eipConnectedState = ConnectedState.Unconnected;
        }
    }
}
