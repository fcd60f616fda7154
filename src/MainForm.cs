using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;

namespace EIPDIOUtility
{
    /// <summary>
    /// Start window: finds the module at the typed address, reads its stored configuration and
    /// opens the diagnostic form of its model. Every dialog creates one of these in a field
    /// initializer, so the constructor does no more than build the controls.
    /// </summary>
    public class MainForm : Form
    {
        public EipEncapsulationPack mEipEncapsulationPack = new EipEncapsulationPack();
        public TcpSocketHoster mTcpSocketHoster = new TcpSocketHoster();

        private Label labIP;
        private TextBox tbIP;
        private Button btConnect;
        private Button btDownload;

        public MainForm()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.labIP = new System.Windows.Forms.Label();
            this.tbIP = new System.Windows.Forms.TextBox();
            this.btConnect = new System.Windows.Forms.Button();
            this.btDownload = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // labIP
            // 
            this.labIP.AutoSize = true;
            this.labIP.Location = new System.Drawing.Point(12, 17);
            this.labIP.Name = "labIP";
            this.labIP.Text = "Module IP";
            // 
            // tbIP
            // 
            this.tbIP.Location = new System.Drawing.Point(83, 14);
            this.tbIP.Name = "tbIP";
            this.tbIP.Size = new System.Drawing.Size(120, 20);
            // 
            // btConnect
            // 
            this.btConnect.Location = new System.Drawing.Point(209, 12);
            this.btConnect.Name = "btConnect";
            this.btConnect.Size = new System.Drawing.Size(75, 23);
            this.btConnect.Text = "Connect";
            this.btConnect.Click += new System.EventHandler(this.btConnect_Click);
            // 
            // btDownload
            // 
            this.btDownload.Location = new System.Drawing.Point(83, 44);
            this.btDownload.Name = "btDownload";
            this.btDownload.Size = new System.Drawing.Size(201, 23);
            this.btDownload.Text = "Firmware Download";
            this.btDownload.Click += new System.EventHandler(this.btDownload_Click);
            // 
            // MainForm
            // 
            this.AcceptButton = this.btConnect;
            this.ClientSize = new System.Drawing.Size(300, 80);
            this.Controls.Add(this.labIP);
            this.Controls.Add(this.tbIP);
            this.Controls.Add(this.btConnect);
            this.Controls.Add(this.btDownload);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "MainForm";
            this.Text = "EtherNet/IP DIO Utility";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Sends ListIdentity over UDP to ip:44818 and parses the first reply into
        /// mEipEncapsulationPack. No reply within a second gives false.
        /// </summary>
        private bool ListIdentity(IPAddress ip)
        {
            using (UdpClient udp = new UdpClient())
            {
                udp.Client.ReceiveTimeout = 1000;
                Byte[] request = mEipEncapsulationPack.SendEncapsulation(EipEncapsulationPack.EncapsulationCommands.ListIdentity, null);
                IPEndPoint from = new IPEndPoint(ip, 44818);
                try
                {
                    udp.Send(request, request.Length, from);
                    return mEipEncapsulationPack.ReceiveEncapsulation(udp.Receive(ref from));
                }
                catch (SocketException)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Finds and reads the module, then opens the diagnostic form that the model number in its
        /// identity name picks. Each failure shows a message and opens nothing.
        /// </summary>
        private void btConnect_Click(object sender, EventArgs e)
        {
            IPAddress ip;
            if (tbIP.Text.Split('.').Length != 4 || !IPAddress.TryParse(tbIP.Text, out ip))
            {
                MessageBox.Show("Please enter the module's IP address, such as 192.168.255.1.", "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }
            if (!ListIdentity(ip))
            {
                MessageBox.Show("No module answered at " + ip + ".", "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }
            if (!mTcpSocketHoster.ReadConfiguration(ip))
            {
                MessageBox.Show("Fail to read the configuration of the module.", "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }

            string name = Encoding.ASCII.GetString(mEipEncapsulationPack.Data);
            if (name.Contains("2042"))
            {
                formDiagnostic_2042 form = new formDiagnostic_2042(ip.ToString());
                form.mMainForm = this;
                form.Show();
            }
            else if (name.Contains("2051"))
            {
                formDiagnostic_2051 form = new formDiagnostic_2051(ip.ToString());
                form.mMainForm = this;
                form.Show();
            }
            else if (name.Contains("2055"))
            {
                formDiagnostic_2055 form = new formDiagnostic_2055(ip.ToString());
                form.mMainForm = this;
                form.Show();
            }
            else if (name.Contains("2060"))
            {
                formDiagnostic_2060 form = new formDiagnostic_2060(ip.ToString());
                form.mMainForm = this;
                form.Show();
            }
            else
            {
                MessageBox.Show("Unknown module: " + name, "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }

        private void btDownload_Click(object sender, EventArgs e)
        {
            using (Update update = new Update())
            {
                update.mMainForm = this;
                update.ShowDialog(this);
            }
        }
    }
}
