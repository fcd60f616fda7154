/*
 * Runs a diagnostic window for an EtherNet/IP device. On load it fills text boxes, check boxes and
 * two 34-by-15 grids from the configuration and identity data held by mMainForm, and resets the
 * connection fields to their starting values. Encapsulation frames are built by marshaling header
 * and command structs to bytes and joining them with any payload already in SendMsgBufer. They are
 * sent over eipSocketTcp; RegisterSession and the two data commands then read one reply into
 * ReceiveMsgBufer. SendMsgBufer, ReceiveMsgBufer, eipSessionHandle, SenderContext and eipEx are
 * the state shared between SendEncapsulation and its callers. Disconnecting in the IOMessage state
 * unregisters the session before closing both sockets, and closing the form runs that disconnect
 * and then shuts the TCP socket.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Forms;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.IO;

namespace EIPDIOUtility
{
    public partial class formDiagnostic_2055 : Form
    {
        private PictureBox[] PB;
        private bool[] PB_Sta;
        private TextBox[] tBDIC;
        private Button[] btDICntrZ;
        private int DO_value;
        private int Reboot_time;

        /// <summary>
        /// Load reads the MAC, IP, mask, gateway, output defaults and revision numbers from this
        /// object's packs, so a caller holding populated data must assign its own instance here
        /// before the form loads.
        /// </summary>
        public MainForm mMainForm = new MainForm();
        public bool connection_dir;
        public uint dir_ipaddr;
        private uint saveIPaddr;
        private int SetZero_Flag = -1;

        private const bool USE_TCP_KEEP_ALIVE = false;

        /// <summary>
        /// Leaves _ipAddress null; only the string overload sets it.
        /// </summary>
        public formDiagnostic_2055()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Stores the address string only; no socket is opened here.
        /// </summary>
        public formDiagnostic_2055(string ip)
        {
            InitializeComponent();
            this._ipAddress = ip;
        }

        private string _ipAddress;

        #region Eip

        /// <summary>
        /// Set to Unconnected in Load and by the disconnect handler, which unregisters and closes
        /// the sockets only when this equals IOMessage.
        /// </summary>
        private ConnectedState eipConnectedState;
        private IPEndPoint eipIPEndPointTcp;

        private IPEndPoint eipIPEndPointUdp;
        /// <summary>
        /// Carries every frame SendEncapsulation sends; if Send throws, the Nop and
        /// UnRegisterSession cases ignore it while the other cases set eipEx.
        /// </summary>
        private Socket eipSocketTcp;  // TCP append 2016-02-02
        /// <summary>
        /// Closed by the disconnect handler in the IOMessage state.
        /// </summary>
        private Socket eipSocketUdp;
        /// <summary>
        /// Zero until a RegisterSession reply passes every check in SendEncapsulation; after that
        /// it is written into the UnRegisterSession, SendRRData and SendUnitData headers.
        /// </summary>
        private uint eipSessionHandle;
        /// <summary>
        /// Seeded in Load and incremented on every SendEncapsulation call whatever the command, but
        /// only SendRRData and SendUnitData put it in the header; the other cases send zero.
        /// </summary>
        private ulong SenderContext;
        private UInt16 eipSequenceCount;
        private UInt32 eipSequenceNumber;
        private byte[] eipConnectionData;
        private UInt16 eipConnectionSerialNumber;
        private UInt32 eipO2TNetworkConnectionID;
        private UInt32 eipT2ONetworkConnectionID;
        /// <summary>
        /// Eight fixed bytes written once in Load.
        /// </summary>
        private byte[] ExplictMessageBuffer;
        /// <summary>
        /// Shared with callers: for SendRRData and SendUnitData the caller must place the payload
        /// here first, because those cases prepend the command-specific data and header to its
        /// current contents; every sending case then replaces it with the full frame.
        /// </summary>
        private byte[] SendMsgBufer;
        /// <summary>
        /// Replaced by a fresh 65535-byte buffer before each receive, so bytes past the reply are
        /// zero rather than leftovers; the byte count Receive returns is discarded, so a reader
        /// must take the reply length from its header.
        /// </summary>
        private byte[] ReceiveMsgBufer;
        private UInt16 eipDeviceType;
        public byte eipMajorRevision;
        public byte eipMinorRevision;
        private UInt32 eipRunIdleHandler;
        private UInt16 eipAliveTick;
        /// <summary>
        /// Cleared in Load; SendEncapsulation only ever sets it to 1, when a RegisterSession,
        /// SendRRData or SendUnitData send, receive or parse throws.
        /// </summary>
        private byte eipEx;
        private UInt32 eipTimeout;

        private DateTime myDate;
        /// <summary>
        /// Created in Load and bound to dgvOutputData and dgvInputData by ChangeInOutDataTableSize,
        /// which clears and rebuilds their columns and rows.
        /// </summary>
        private DataTable outDataTable;
        private DataTable inDataTable;
        private DataTable requestTable;
        private DataGridViewTextBoxEditingControl editingControl;

        private IContainer components;
        /// <summary>
        /// Started at 200 ms in Load and stopped by the disconnect handler.
        /// </summary>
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
        /// <summary>
        /// Stopped by the disconnect handler in the IOMessage state.
        /// </summary>
        private Timer timerReceive;
        private Label label5;
        private Label label7;
        private TextBox tbxRPIc1;
        private Label label8;
        /// <summary>
        /// Each tick sends a Nop frame; the disconnect handler stops it.
        /// </summary>
        private Timer timerNOP;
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
        /// <summary>
        /// Stopped first in FormClosed, before any socket is closed.
        /// </summary>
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
        private GroupBox groupBox6;
        private Button button6;
        private TextBox tBDIC7;
        private TextBox tBDIC6;
        private TextBox tBDIC5;
        private TextBox tBDIC4;
        private TextBox tBDIC3;
        private TextBox tBDIC2;
        private TextBox tBDIC1;
        private Button btDICntrZ7;
        private Button btDICntrZ6;
        private Button btDICntrZ5;
        private Button btDICntrZ4;
        private TextBox tBDIC0;
        private Button btDICntrZ3;
        private Button btDICntrZ2;
        private Button btDICntrZ1;
        private Button btDICntrZ0;
        /// <summary>
        /// Checked in Load only when the configured ByteOrder equals 1.
        /// </summary>
        private CheckBox ByteSwap;

        /// <summary>
        /// Socket connection
        /// </summary>
        /// <param name="endPoint">Connection IPEndPoint</param>
        /// <param name="timeoutMs">Connection timeout value</param>
        public static Socket ConnectToserver(IPEndPoint endPoint, int timeoutMs)
        {
            // ReceiveTimeout applies to blocking Receive calls on the returned socket, so a reply
            // slower than 100 ms makes Receive throw a SocketException.
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            socket.ReceiveTimeout = 100;
            try
            {
                // Non-blocking so Connect returns at once instead of waiting on the system's own
                // connect timeout; the catch then waits at most timeoutMs.
                socket.Blocking = false;

                // On a non-blocking socket this rarely completes at once; the success path here
                // restores blocking mode, like the path through the catch.
                socket.Connect(endPoint);
                socket.Blocking = true;

                return socket;
            }
            catch (SocketException ex)
            {
                //If the error is not WSAEWOULDBLOCK, an error occurs.
                if (ex.ErrorCode != (int)SocketError.WouldBlock)
                {
                    //Disconnect the socket if needed.
                    socket.Close();

                    // Any socket error other than would-block is rethrown unchanged after the
                    // socket is closed.
                    throw;
                }

                //Wait for timeout. The microsecond unit is used.
                int timeoutMicrosec = timeoutMs * 1000;
                //Waitting for connection.
                if (!socket.Poll(timeoutMicrosec, SelectMode.SelectWrite))
                {
                    //Disconnect the socket if needed.
                    socket.Close();

                    // Poll for writability returns false when the connect has not finished in
                    // time; timeoutMs 3000 becomes 3,000,000 µs. timeoutMs must stay below
                    // 2,147,484 so the product fits in an int. The caller gets a plain Exception
                    // here, not a SocketException.
                    throw new Exception("Fail to connect with the module.");
                }

                // Blocking is restored so later Send and Receive calls wait normally, with Receive
                // still bounded by the 100 ms ReceiveTimeout.
                socket.Blocking = true;
                return socket;
            }
        }

        /// <summary>
        /// The struct to byte
        /// </summary>
        private static byte[] StructToBytes(object structObj)
        {
            // The byte count is the struct's marshaled size, so the bytes follow the struct's
            // declared layout, with multi-byte fields in the machine's native byte order.
            int size = Marshal.SizeOf(structObj);

            IntPtr byteArrayPtr = Marshal.AllocHGlobal(size);

            try
            {
                // fDeleteOld is false because the freshly allocated block holds nothing to free.
                Marshal.StructureToPtr(structObj, byteArrayPtr, false);

                byte[] bytes = new byte[size];
                // Copied into a managed array before the finally block frees the unmanaged memory.
                Marshal.Copy(byteArrayPtr, bytes, 0, size);
                return bytes;
            }
            finally
            {
                //  Free the allocated HGlobal address.
                Marshal.FreeHGlobal(byteArrayPtr);
            }
        }

        /// <summary>
        /// The byte to struct
        /// </summary>
        private static object BytesToStruct(byte[] bytes, Type strcutType)
        {
            // Reads exactly the struct's marshaled size from the start of bytes: extra bytes are
            // ignored, and an array shorter than that size makes Marshal.Copy throw. The
            // 65535-byte receive buffers in SendEncapsulation are always long enough.
            Int32 size = Marshal.SizeOf(strcutType);

            IntPtr tmp = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.Copy(bytes, 0, tmp, size);
                return Marshal.PtrToStructure(tmp, strcutType);
            }
            finally
            {
                //  Free the allocated HGlobal address.
                Marshal.FreeHGlobal(tmp);
            }
        }

        /// <summary>
        /// Combine the input data to struct
        /// </summary>
        private static byte[] Combine(object a, object b)
        {
            byte[] tmpa;

            // An argument whose runtime type is byte[] is used as-is; anything else is marshaled
            // with StructToBytes. A null argument throws at GetType.
            if (a.GetType().Name == "Byte[]") tmpa = (byte[])a;
            else
                tmpa = StructToBytes(a);

            byte[] tmpb;
            if (b.GetType().Name == "Byte[]") tmpb = (byte[])b;
            else
                tmpb = StructToBytes(b);

            // Example: a 6-byte struct joined with a 4-byte array gives 10 bytes, with the struct
            // at 0–5 and the array at 6–9.
            byte[] result = new byte[tmpa.Length + tmpb.Length];

            Buffer.BlockCopy(tmpa, 0, result, 0, tmpa.Length);
            Buffer.BlockCopy(tmpb, 0, result, tmpa.Length, tmpb.Length);

            return result;
        }

        /// <summary>
        /// Switch of place data
        /// </summary>
        private static byte[] Separate(byte[] a, int offset)
        {
            // Returns the tail of a from offset on; a 65535-byte buffer with offset 24 yields
            // 65511 bytes starting at a[24]. An offset equal to a.Length gives an empty array, and
            // a larger one gives a negative size and throws.
            byte[] result = new byte[a.Length - offset];

            Buffer.BlockCopy(a, offset, result, 0, a.Length - offset);

            return result;
        }

        /// <summary>
        /// Send encapsulation for Eip
        /// </summary>
        private void SendEncapsulation(EncapsulationCommands command)
        {
            // All three structs start zeroed; each case fills only the fields its frame needs.
            EncapsulationHeader mEncapsulationHeader = new EncapsulationHeader();
            CommandSpecificData mCommandSpecific = new CommandSpecificData();
            SessionCommandSpecificData mSessionCommandSpecific = new SessionCommandSpecificData();

            // Advances on every call, even for commands that send zero as their context.
            SenderContext++;

            switch (command)
            {
                // Commands not listed send nothing, though SenderContext has already advanced.
                default:
                    break;
                case EncapsulationCommands.Nop://NOP
                    // Header-only frame with zero length and no session handle; nothing is read
                    // back, and send errors are swallowed so a timer tick never throws.
                    mEncapsulationHeader.Command = (UInt16)EncapsulationCommands.Nop;
                    mEncapsulationHeader.Length = 0;
                    mEncapsulationHeader.SessionHandle = 0;
                    mEncapsulationHeader.Status = 0;
                    mEncapsulationHeader.SenderContext = 0;
                    mEncapsulationHeader.Options = 0;

                    SendMsgBufer = StructToBytes(mEncapsulationHeader);

                    try
                    {
                        eipSocketTcp.Send(SendMsgBufer);
                    }
                    catch (Exception)
                    {
                    }
                    break;
                case EncapsulationCommands.RegisterSession: // RegisterSession
                    // The header Length of 0x04 must equal the marshaled size of
                    // SessionCommandSpecificData. The header's session handle is zero because the
                    // handle comes from the reply.
                    mSessionCommandSpecific.ProtocolVersion = 0x01;
                    mSessionCommandSpecific.OptionFlags = 0x00;

                    mEncapsulationHeader.Command = (UInt16)EncapsulationCommands.RegisterSession;
                    mEncapsulationHeader.Length = 0x04;
                    mEncapsulationHeader.SessionHandle = 0;
                    mEncapsulationHeader.Status = 0;
                    mEncapsulationHeader.SenderContext = 0;
                    mEncapsulationHeader.Options = 0;
                    SendMsgBufer = Combine(mEncapsulationHeader, mSessionCommandSpecific);

                    try
                    {
                        // One Send followed by one blocking Receive; the reply must arrive within
                        // the socket's receive timeout or the catch sets eipEx.
                        eipSocketTcp.Send(SendMsgBufer);
                        ReceiveMsgBufer = new byte[65535];
                        eipSocketTcp.Receive(ReceiveMsgBufer);
                        // The reply's leading bytes are read into the header struct, then the
                        // header's size is stripped so the session data is parsed from the bytes
                        // that follow it.
                        mEncapsulationHeader = (EncapsulationHeader)BytesToStruct(ReceiveMsgBufer, mEncapsulationHeader.GetType());
                        ReceiveMsgBufer = Separate(ReceiveMsgBufer, Marshal.SizeOf(mEncapsulationHeader));
                        mSessionCommandSpecific = (SessionCommandSpecificData)BytesToStruct(ReceiveMsgBufer, mSessionCommandSpecific.GetType());
                        // The handle is kept only when the reply echoes the request exactly: same
                        // command, length 4, status 0, zero context and options, version 1 and
                        // flags 0. A mismatch leaves eipSessionHandle unchanged without setting
                        // eipEx.
                        if (mEncapsulationHeader.Command == (UInt16)EncapsulationCommands.RegisterSession && mEncapsulationHeader.Length == 0x04 && mEncapsulationHeader.Status == 0x00 && mEncapsulationHeader.SenderContext == 0x00 && mEncapsulationHeader.Options == 0x00 && mSessionCommandSpecific.ProtocolVersion == 0x01 && mSessionCommandSpecific.OptionFlags == 0x00)
                        {
                            eipSessionHandle = mEncapsulationHeader.SessionHandle;
                        }
                    }
                    catch (Exception)
                    {
                        // A send, receive or parse failure leaves the previous handle in place.
                        eipEx = 1;
                    }
                    break;
                case EncapsulationCommands.UnRegisterSession: // UnRegisterSession
                    // Header-only and carries the current handle; no reply is read and send errors
                    // are ignored, so eipSessionHandle keeps its old value afterwards.
                    mEncapsulationHeader.Command = (UInt16)EncapsulationCommands.UnRegisterSession;
                    mEncapsulationHeader.Length = 0;
                    mEncapsulationHeader.SessionHandle = eipSessionHandle;
                    mEncapsulationHeader.Status = 0;
                    mEncapsulationHeader.SenderContext = 0;
                    mEncapsulationHeader.Options = 0;

                    SendMsgBufer = StructToBytes(mEncapsulationHeader);

                    try
                    {
                        eipSocketTcp.Send(SendMsgBufer);
                    }
                    catch (Exception)
                    {
                    }

                    break;
                case EncapsulationCommands.SendRRData: // SendRRData
                    // Wraps what SendMsgBufer already holds, first with the command-specific data
                    // in front and then with a header. The header Length counts only that combined
                    // body, not the header itself: a P-byte payload and a C-byte command struct
                    // give Length C+P.
                    mCommandSpecific.InterfaceHandle = 0x00;
                    mCommandSpecific.Timeout = 1024;
                    SendMsgBufer = Combine(mCommandSpecific, SendMsgBufer);

                    mEncapsulationHeader.Command = (UInt16)EncapsulationCommands.SendRRData;
                    // The UInt16 cast wraps silently past 65535, so the body must stay below that
                    // size.
                    mEncapsulationHeader.Length = (UInt16)SendMsgBufer.Length;
                    mEncapsulationHeader.SessionHandle = eipSessionHandle;
                    mEncapsulationHeader.Status = 0;
                    mEncapsulationHeader.SenderContext = SenderContext;
                    mEncapsulationHeader.Options = 0;
                    SendMsgBufer = Combine(mEncapsulationHeader, SendMsgBufer);

                    try
                    {
                        eipSocketTcp.Send(SendMsgBufer);
                        ReceiveMsgBufer = new byte[65535];
                        // The reply is left unparsed in ReceiveMsgBufer for the caller to read
                        // after this returns.
                        eipSocketTcp.Receive(ReceiveMsgBufer);
                    }
                    catch (Exception)
                    {
                        eipEx = 1;
                    }

                    break;
                case EncapsulationCommands.SendUnitData: // SendUnitData
                    // Built the same way as SendRRData, with only the command code differing; the
                    // reply is likewise left raw in ReceiveMsgBufer.
                    mCommandSpecific.InterfaceHandle = 0x00;
                    mCommandSpecific.Timeout = 1024;
                    SendMsgBufer = Combine(mCommandSpecific, SendMsgBufer);

                    mEncapsulationHeader.Command = (UInt16)EncapsulationCommands.SendUnitData;
                    mEncapsulationHeader.Length = (UInt16)SendMsgBufer.Length;
                    mEncapsulationHeader.SessionHandle = eipSessionHandle;
                    mEncapsulationHeader.Status = 0;
                    mEncapsulationHeader.SenderContext = SenderContext;
                    mEncapsulationHeader.Options = 0;
                    SendMsgBufer = Combine(mEncapsulationHeader, SendMsgBufer);

                    try
                    {
                        eipSocketTcp.Send(SendMsgBufer);
                        ReceiveMsgBufer = new byte[65535];
                        eipSocketTcp.Receive(ReceiveMsgBufer);
                    }
                    catch (Exception)
                    {
                        eipEx = 1;
                    }

                    break;
            }
        }

        /// <summary>
        /// Rebuilds dtable as one row of count byte-typed columns and binds it to dgv first. Each
        /// column's grid width is set to 50 right after it is added, which depends on the bound
        /// grid adding a matching column. A count of 0 leaves one row with no columns.
        /// </summary>
        private void ChangeInOutDataTableSize(DataGridView dgv, DataTable dtable, int count)
        {
            dtable.Columns.Clear();
            dtable.Rows.Clear();
            string byteText = "Byte ";

            dgv.DataSource = dtable;

            for (int i = 0; i < count; i++)
            {
                // Columns are named by index, e.g. "Byte 0", "Byte 1".
                dtable.Columns.Add(byteText + i.ToString(), typeof(byte));
                dgv.Columns[i].Width = 50;
            }

            // Exactly one data row.
            dtable.Rows.Add();
        }

        /// <summary>
        /// Builds the fixed grid Load uses for both input and output: 15 string columns named 0–14
        /// and 34 rows. MaxLength 2 means each cell holds at most two characters.
        /// </summary>
        private void ChangeInOutDataTableSize(DataGridView dgv, DataTable dtable)
        {
            dtable.Columns.Clear();
            dtable.Rows.Clear();

            {
                for (int i = 0; i < 15; ++i)
                {
                    DataColumn Column = new DataColumn(i.ToString(), typeof(string)); //D-0
                    Column.MaxLength = 2;
                    dtable.Columns.Add(Column);
                }
                // Mono's grid adds no column for a table column added after binding, so the table
                // gets all its columns before it is bound.
                dgv.DataSource = dtable;
                // Sorting is turned off so a header click cannot reorder rows, which would leave
                // the row-header labels out of step with row positions.
                for (int i = 0; i < 15; i++)
                {
                    dgv.Columns[i].Width = 23;
                    dtable.Columns[i].MaxLength = 2;  //D-0

                    dgv.Columns[i].SortMode = DataGridViewColumnSortMode.NotSortable;
                }
            }

            // Adding a row to the bound table adds the grid row at the same index, which
            // dgv.Rows[i] depends on; headers read 0 through 33.
            for (int i = 0; i < 34; i++)
            {
                dtable.Rows.Add();
                dgv.Rows[i].HeaderCell.Value = i.ToString(); //D-0
                dgv.Rows[i].Height = 15;
            }
        }

        #endregion

        /// <summary>
        /// Resets the connection fields, builds both grids and fills the network and output
        /// settings from mMainForm's packs; no socket is opened here.
        /// </summary>
        private void EIPScaner_Load(object sender, EventArgs e)
        {
            // Version suffixes used by the label branches below.
            string V = null, V2 = null;

            bool SpecialV = false;
            // Year, month and day are joined with '/' and no zero padding, so the date comparisons
            // below must use unpadded strings.
            string tmpDate = mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData_2042.Year.ToString() + "/" + mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData_2042.Month.ToString() + "/" + mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData_2042.Day.ToString();
            // Revision numbers as text, checked below for the case where both are "0".
            string tmpV = mMainForm.mEipEncapsulationPack.mListIdentityData.MajorRevision.ToString();
            string tmpV2 = mMainForm.mEipEncapsulationPack.mListIdentityData.MinorRevision.ToString();


            outDataTable = new DataTable();
            inDataTable = new DataTable();
            requestTable = new DataTable();

            // 200 ms system timer started with the form.
            timerSystem.Interval = 200;
            timerSystem.Enabled = true;

            // Default text for the requested packet interval.
            tbxRPIc1.Text = "100";
            // Current connection state.
            eipConnectedState = ConnectedState.Unconnected;
            // Session handle.
            eipSessionHandle = 0;
            // SenderContext.
            SenderContext = 0xFEDCBA9876543210;
            // Sequence count.
            eipSequenceCount = 0;
            // Sequence number.
            eipSequenceNumber = 0;
            // O->T network connection id.
            eipO2TNetworkConnectionID = 0;
            // T->O network connection id.
            eipT2ONetworkConnectionID = 0;
            // Connection data (option).
            eipConnectionData = new byte[4];
            // Explict message
            ExplictMessageBuffer = new byte[8];

            // Fixed byte sequence, set once per load.
            ExplictMessageBuffer[0] = 0x0E;
            ExplictMessageBuffer[1] = 0x03;
            ExplictMessageBuffer[2] = 0x20;
            ExplictMessageBuffer[3] = 0x01;
            ExplictMessageBuffer[4] = 0x24;
            ExplictMessageBuffer[5] = 0x01;
            ExplictMessageBuffer[6] = 0x30;
            ExplictMessageBuffer[7] = 0x01;

            // Preallocated so the buffer exists before any receive replaces it.
            ReceiveMsgBufer = new byte[65535];
            // Device type.
            eipDeviceType = 0;
            // Major revision.
            eipMajorRevision = 0;
            // Minor revision.
            eipMinorRevision = 0;
       
            if (SpecialV)
            {
                eipMajorRevision = 1;
                eipMinorRevision = 0;
            }
            else
            {
                // Copied into public fields that callers can read after the form has loaded.
                eipMajorRevision = mMainForm.mEipEncapsulationPack.mListIdentityData.MajorRevision;
                eipMinorRevision = mMainForm.mEipEncapsulationPack.mListIdentityData.MinorRevision;
            }
            // Cleared so only failures after this load are flagged.
            eipEx = 0;
            // Time out.
            eipTimeout = 0;


            // Defaults are written to the text boxes on every load, overwriting whatever they
            // held.
            tbxConnectClass.Text = "4";  // Data-4
            tbxConnectInstance.Text = "64";
            tbxOutputPoint.Text = "66";
            tbxInputPoint.Text = "65";
            tbxInputSize.Text = "34";

            // Both grids get the same 34-by-15 layout; the output size text set afterwards does
            // not change it.
            ChangeInOutDataTableSize(dgvInputData, inDataTable);
            ChangeInOutDataTableSize(dgvOutputData, outDataTable);
       

            tbxOutputSize.Text = "2";
            dgvOutputData.DisplayedRowCount(true);


            // Six bytes as two-digit uppercase hex joined by '-'; bytes 0x0A and 0x5 print as "0A"
            // and "05".
            tbMAC.Text = mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData.Mac[0].ToString("X2") + "-";
            tbMAC.Text += mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData.Mac[1].ToString("X2") + "-";
            tbMAC.Text += mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData.Mac[2].ToString("X2") + "-";
            tbMAC.Text += mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData.Mac[3].ToString("X2") + "-";
            tbMAC.Text += mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData.Mac[4].ToString("X2") + "-";
            tbMAC.Text += mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData.Mac[5].ToString("X2");

            // IP, mask and gateway are each split into four decimal boxes, byte 0 in the first
            // box.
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

            // When SpecialV is false, two fixed date strings get fixed suffixes, and both
            // revisions being 0 give two trailing spaces. Otherwise the label is the date plus "
            // v" and major.minor; revisions 2 and 5 give "... v2.5".
            if (SpecialV) lbVersion.Text = mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData_2042.Year.ToString() + "/" + mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData_2042.Month.ToString() + "/" + mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData_2042.Day.ToString() + " v" + "1.0";
            else if (tmpDate.Equals("2012/9/14")) { V = " V1"; V2 = ".2";lbVersion.Text = mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData_2042.Year.ToString() + "/" + mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData_2042.Month.ToString() + "/" + mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData_2042.Day.ToString() + V + V2; }
            else if (tmpDate.Equals("2021/9/15")) { V = " V2"; V2 = ".1"; lbVersion.Text = mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData_2042.Year.ToString() + "/" + mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData_2042.Month.ToString() + "/" + mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData_2042.Day.ToString() + V + V2; }
            else if (tmpV.Equals("0") && tmpV2.Equals("0")) { V = " "; V2 = " " ; lbVersion.Text = mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData_2042.Year.ToString() + "/" + mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData_2042.Month.ToString() + "/" + mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData_2042.Day.ToString() + V + V2; }
            else lbVersion.Text = mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData_2042.Year.ToString() + "/" + mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData_2042.Month.ToString() + "/" + mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData_2042.Day.ToString() + " v" + mMainForm.mEipEncapsulationPack.mListIdentityData.MajorRevision.ToString() + "." + mMainForm.mEipEncapsulationPack.mListIdentityData.MinorRevision.ToString();

            // Hex with a 0x prefix, padded only to two digits: 5 shows as "0x05", 0xAB as "0xAB",
            // and 0x1FF as "0x1FF".
            string sTmp = Convert.ToString(mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData.PWR_On_Value, 16);
            if (sTmp.Length == 1) tBPOV_.Text = "0x0" + sTmp.ToUpper();
            else tBPOV_.Text = "0x" + sTmp.ToUpper();

            // Only a ByteOrder of exactly 1 checks the box; any other value clears it.
            if (mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData.ByteOrder==1) ByteSwap.Checked = true;
			else ByteSwap.Checked = false;
			// A nonzero power-on value ticks the box and expands the group to 78 px; zero unticks
			// it and collapses the group to 21 px.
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
			// Same formatting and expand-or-collapse rule as the power-on value.
			sTmp = Convert.ToString(mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData.Safe_Value, 16);
			if (sTmp.Length == 1) tBSV_.Text = "0x0" + sTmp.ToUpper();
			else tBSV_.Text = "0x" + sTmp.ToUpper();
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
			// Values of 1 or less get the singular unit: 0 shows "0 second" and 3 shows "3
			// seconds".
			if (mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData.Safe_Delay <= 1) tBSD_.Text = mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData.Safe_Delay.ToString() + " second";
			else tBSD_.Text = mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData.Safe_Delay.ToString() + " seconds";

            // A positive DHCPEnable selects index 1 and makes all twelve address boxes read-only;
            // zero selects index 0 and makes them editable.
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
 
          
            // Restricts the combo box to its listed entries, so no free text can be typed.
            this.cbAddressType.DropDownStyle = ComboBoxStyle.DropDownList;
        }

        private void EIPScaner_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Stopped first so its tick cannot fire while the sockets are being closed.
            timerConnect.Enabled = false;
            // In the IOMessage state this unregisters and closes both sockets; otherwise it only
            // stops timers and resets the state, leaving the TCP socket to the steps below.
            buttonDisConnectForClass1_Click(sender, e);
            // close the socket.
            try
            {
                // Every close step is in one try; if the socket was never created or is already
                // closed, the exception is swallowed and the later steps are skipped, but finally
                // still closes the socket.
                eipSocketTcp.Shutdown(SocketShutdown.Both);
                // Disconnect(false) means the socket cannot be reused.
                eipSocketTcp.Disconnect(false);
                eipSocketTcp.Close();
            }
            catch 
            {
            }
            finally { eipSocketTcp?.Close(); }
        }

        private void timerNOP_Tick(object sender, EventArgs e)
        {
            // A failed send is swallowed inside SendEncapsulation, so the timer keeps ticking.
            SendEncapsulation(EncapsulationCommands.Nop);
        }

        /// <summary>
        /// Ends the Class 1 connection: unregistering the session makes the module stop sending,
        /// and the rest is undone as after three missed inputs. In any other state only the timers
        /// stop; FormClosed shuts the TCP socket.
        /// </summary>
        private void buttonDisConnectForClass1_Click(object sender, EventArgs e)
        {
            // Outside IOMessage the sockets are not touched, so null sockets do no harm there.
            if (eipConnectedState == ConnectedState.IOMessage)
            {
                // Unregistering goes first because it is sent over eipSocketTcp, which is closed
                // two lines later.
                SendEncapsulation(EncapsulationCommands.UnRegisterSession);
                eipSocketUdp.Close();
                eipSocketTcp.Close();
                // Button states swap so only connect is available again, and the connection text
                // boxes become editable.
                buttonDisConnectForClass1.Enabled = false;
                buttonClass1.Enabled = true;
                timerReceive.Enabled = false;
                tbxConnectClass.Enabled = true;
                tbxConnectInstance.Enabled = true;
                tbxOutputPoint.Enabled = true;
                tbxInputPoint.Enabled = true;
                tbxOutputSize.Enabled = true;
                tbxInputSize.Enabled = true;
            }
            // These run in every state, so a second call only repeats them.
            timerSystem.Enabled = false;
            timerNOP.Enabled = false;
            eipConnectedState = ConnectedState.Unconnected;
        }
    }
}
