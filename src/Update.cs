using System;
using System.Windows.Forms;
using System.Globalization;
using System.Diagnostics;

namespace EIPDIOUtility
{
    public partial class Update : Form
    {
        /// <summary>
        /// Each dialog creates its own MainForm. Load reads the MAC from this instance.
        /// </summary>
        public MainForm mMainForm = new MainForm();

        public Update()
        {
            InitializeComponent();
            // Defaults shown before Load. Each octet allows up to three decimal digits and each
            // MAC byte two hex digits.
            tbIP0.Text = "192";
            tbIP0.MaxLength = 3;
            tbIP1.Text = "168";
            tbIP1.MaxLength = 3;
            tbIP2.Text = "255";
            tbIP2.MaxLength = 3;
            tbIP3.Text = "1";
            tbIP3.MaxLength = 3;

            tbMAC0.Text = "00";
            tbMAC0.MaxLength = 2;
            tbMAC1.Text = "0D";
            tbMAC1.MaxLength = 2;
            tbMAC2.Text = "E0";
            tbMAC2.MaxLength = 2;
            tbMAC3.Text = "FF";
            tbMAC3.MaxLength = 2;
            tbMAC4.Text = "FF";
            tbMAC4.MaxLength = 2;
            tbMAC5.Text = "FF";
            tbMAC5.MaxLength = 2;
        }

        private void Programmer_Load(object sender, EventArgs e)
        {
            try
            {
                // Any exception while reading the six MAC bytes lands in the catch below. The
                // boxes then keep the constructor defaults, and the dialog is closed.
                tbMAC0.Text = mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData.Mac[0].ToString("X2");
                tbMAC1.Text = mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData.Mac[1].ToString("X2");
                tbMAC2.Text = mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData.Mac[2].ToString("X2");
                tbMAC3.Text = mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData.Mac[3].ToString("X2");
                tbMAC4.Text = mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData.Mac[4].ToString("X2");
                tbMAC5.Text = mMainForm.mTcpSocketHoster.tcpEipEncapsulationPack.mConfigureData.Mac[5].ToString("X2");
            }
            catch
            {
                MessageBox.Show("Please connect the EIP-2000 device directly.", " ", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                // Closing from Load ends the dialog before the user can enter anything.
                Close();
                return;
            }
        }

        private void btProgram_Click(object sender, EventArgs e)
        {
            // Only emptiness is checked. The text box is read-only, so any non-empty value came
            // from the file dialog.
            if (this.tbFileDialog.Text != "")
            {
                // The flashing tool is expected in the same folder as this application's
                // executable.
                ProcessStartInfo startInfo = new ProcessStartInfo(System.Windows.Forms.Application.StartupPath + "\\eflash.exe");
                startInfo.Arguments = ("-i " + tbIP0.Text + "." + tbIP1.Text + "." + tbIP2.Text + "." + tbIP3.Text + " -m " + tbMAC0.Text + "." + tbMAC1.Text + "." + tbMAC2.Text + "." + tbMAC3.Text + "." + tbMAC4.Text + "." + tbMAC5.Text + " \"" + tbFileDialog.Text + "\"");

                // Start does not wait for the flasher to finish. Disposing the Process object
                // releases only its handle, not the started program.
                using (var process = new Process())
                {
                    process.StartInfo = startInfo;
                    process.Start();
                }
            }
            else
            {
                MessageBox.Show("Please select the firmware file location.", "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }

        private void btSelectFile_Click(object sender, EventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();

            openFileDialog.RestoreDirectory = false;
            // Only .dat files are offered in the file dialog.
            openFileDialog.Filter = "DAT Files (*.dat)|*.dat";
            openFileDialog.FilterIndex = 1;
            openFileDialog.Multiselect = false;
            openFileDialog.Title = "Select File";

            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                tbFileDialog.Text = openFileDialog.FileName;
            }
            openFileDialog.Dispose();
       }

        #region tbIP

        //For IP
        private void tbIP0_KeyPress(object sender, KeyPressEventArgs e)
        {
            // (char)0x8 is Backspace, kept so digits can still be deleted while every other key is
            // swallowed.
            if (("1234567890"+(char)0x8).IndexOf(e.KeyChar) == -1)
                e.Handled = true;

            // The dot is never inserted. If this octet already has text, the dot moves focus to
            // the next octet, as in a typed address. In an empty box it does nothing.
            if (".".IndexOf(e.KeyChar) != -1)
            {
                e.Handled = true;
                if (tbIP0.Text.Length > 0)
                    tbIP1.Focus();
            }
        }

        private void tbIP1_KeyPress(object sender, KeyPressEventArgs e)
        {

            if (("1234567890"+(char)0x8).IndexOf(e.KeyChar) == -1)
                e.Handled = true;

            if (".".IndexOf(e.KeyChar) != -1)
            {
                e.Handled = true;
                if (tbIP1.Text.Length > 0)
                    tbIP2.Focus();
            }

        }

        private void tbIP2_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (("1234567890"+(char)0x8).IndexOf(e.KeyChar) == -1)
                e.Handled = true;

            if (".".IndexOf(e.KeyChar) != -1)
            {
                e.Handled = true;
                if (tbIP2.Text.Length > 0)
                    tbIP3.Focus();
            }

        }

        /// <summary>
        /// The last octet has no next box, so a dot here is only swallowed.
        /// </summary>
        private void tbIP3_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (("1234567890"+(char)0x8).IndexOf(e.KeyChar) == -1)
                e.Handled = true;
        }

        /// <summary>
        /// Focus jumps to the next octet once three digits are in, matching MaxLength 3.
        /// </summary>
        private void tbIP0_TextChanged(object sender, EventArgs e)
        {
            if (tbIP0.Text.Length >= 3)
                tbIP1.Focus();
        }

        private void tbIP1_TextChanged(object sender, EventArgs e)
        {
            if (tbIP1.Text.Length >= 3)
                tbIP2.Focus();
        }

        private void tbIP2_TextChanged(object sender, EventArgs e)
        {
            if (tbIP2.Text.Length >= 3)
                tbIP3.Focus();
        }


        private void tbIP3_TextChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Runs after focus leaves the box. An empty box becomes "0", and a value above 255 is
        /// clamped, e.g. "300" becomes "255". Leading zeros such as "007" are left as typed.
        /// </summary>
        private void tbIP0_Validated(object sender, EventArgs e)
        {
            if (tbIP0.Text.Length > 0)
            {
                int value = Int32.Parse(tbIP0.Text, NumberStyles.Number);
                if (value > 255)
                {
                    tbIP0.Text = "255";                   
                    return;
                }
            }
            else
            {
                tbIP0.Text = "0";
            }
        }
                
        private void tbIP1_Validated(object sender, EventArgs e)
        {
            if (tbIP1.Text.Length > 0)
            {
                int value = Int32.Parse(tbIP1.Text, NumberStyles.Number);
                if (value > 255)
                {
                    tbIP1.Text = "255";
                    return;
                }
            }
            else
            {
                tbIP1.Text = "0";
            }
        }

        private void tbIP2_Validated(object sender, EventArgs e)
        {
            if (tbIP2.Text.Length > 0)
            {
                int value = Int32.Parse(tbIP2.Text, NumberStyles.Number);
                if (value > 255)
                {
                    tbIP2.Text = "255";
                    return;
                }
            }
            else
            {
                tbIP2.Text = "0";
            }
        }

        private void tbIP3_Validated(object sender, EventArgs e)
        {
            if (tbIP3.Text.Length > 0)
            {
                int value = Int32.Parse(tbIP3.Text, NumberStyles.Number);
                if (value > 255)
                {
                    tbIP3.Text = "255";
                    return;
                }
            }
            else
            {
                tbIP3.Text = "0";
            }
        }        
        #endregion        

        #region tbMAC
        /// <summary>
        /// Focus jumps to the next MAC byte after two hex digits. The last box has no next box to
        /// jump to.
        /// </summary>
        private void tbMAC0_TextChanged(object sender, EventArgs e)
        {
           if (tbMAC0.Text.Length >= 2)
                tbMAC1.Focus();
        }

        private void tbMAC1_TextChanged(object sender, EventArgs e)
        {
            if (tbMAC1.Text.Length >= 2)
                tbMAC2.Focus();
        }

        private void tbMAC2_TextChanged(object sender, EventArgs e)
        {
           if (tbMAC2.Text.Length >= 2)
                tbMAC3.Focus();
        }

        private void tbMAC3_TextChanged(object sender, EventArgs e)
        {
            if (tbMAC3.Text.Length >= 2)
                tbMAC4.Focus();
        }

        private void tbMAC4_TextChanged(object sender, EventArgs e)
        {
           if (tbMAC4.Text.Length >= 2)
                tbMAC5.Focus();
        }

        private void tbMAC5_TextChanged(object sender, EventArgs e)
        {

        }

        private void tbMAC0_KeyPress(object sender, KeyPressEventArgs e)
        {

            // Hex digits in either case plus Backspace. The case is not normalised, so "0d" is
            // passed on as typed.
            if (("0123456789ABCDEFabcdef" + (char)0x8).IndexOf(e.KeyChar) == -1)
                e.Handled = true;
        }

        private void tbMAC1_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (("0123456789ABCDEFabcdef" + (char)0x8).IndexOf(e.KeyChar) == -1)
                e.Handled = true;
        }

        private void tbMAC2_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (("0123456789ABCDEFabcdef" + (char)0x8).IndexOf(e.KeyChar) == -1)
                e.Handled = true;
        }

        private void tbMAC3_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (("0123456789ABCDEFabcdef" + (char)0x8).IndexOf(e.KeyChar) == -1)
                e.Handled = true;
        }

        private void tbMAC4_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (("0123456789ABCDEFabcdef"+(char)0x8).IndexOf(e.KeyChar) == -1)
                e.Handled = true;
        }

        private void tbMAC5_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (("0123456789ABCDEFabcdef" + (char)0x8).IndexOf(e.KeyChar) == -1)
                e.Handled = true;
        }

        /// <summary>
        /// An empty box becomes "00". A single digit such as "A" is kept as one character, not
        /// padded to "0A".
        /// </summary>
        private void tbMAC0_Validated(object sender, EventArgs e)
        {
            if (tbMAC0.Text.Length > 0)
            {
                int value = Int32.Parse(tbMAC0.Text, NumberStyles.HexNumber);
                if (value > 255)
                {
                    tbMAC0.Text = "FF";
                    return;
                }
            }
            else
            {
                tbMAC0.Text = "00";
            }
        }

        private void tbMAC1_Validated(object sender, EventArgs e)
        {
            if (tbMAC1.Text.Length > 0)
            {
                int value = Int32.Parse(tbMAC1.Text, NumberStyles.HexNumber);
                if (value > 255)
                {
                    tbMAC1.Text = "FF";
                    return;
                }
            }
            else
            {
                tbMAC1.Text = "00";
            }
        }

        private void tbMAC2_Validated(object sender, EventArgs e)
        {
            if (tbMAC2.Text.Length > 0)
            {
                int value = Int32.Parse(tbMAC2.Text, NumberStyles.HexNumber);
                if (value > 255)
                {
                    tbMAC2.Text = "FF";
                    return;
                }
            }
            else
            {
                tbMAC2.Text = "00";
            }
        }

        private void tbMAC3_Validated(object sender, EventArgs e)
        {
            if (tbMAC3.Text.Length > 0)
            {
                int value = Int32.Parse(tbMAC3.Text, NumberStyles.HexNumber);
                if (value > 255)
                {
                    tbMAC3.Text = "FF";
                    return;
                }
            }
            else
            {
                tbMAC3.Text = "00";
            }
        }

        private void tbMAC4_Validated(object sender, EventArgs e)
        {
            if (tbMAC4.Text.Length > 0)
            {
                int value = Int32.Parse(tbMAC4.Text, NumberStyles.HexNumber);
                if (value > 255)
                {
                    tbMAC4.Text = "FF";
                    return;
                }
            }
            else
            {
                tbMAC4.Text = "00";
            }
        }

        private void tbMAC5_Validated(object sender, EventArgs e)
        {
            if (tbMAC5.Text.Length > 0)
            {
                int value = Int32.Parse(tbMAC5.Text, NumberStyles.HexNumber);
                if (value > 255)
                {
                    tbMAC5.Text = "FF";
                    return;
                }
            }
            else
            {
                tbMAC5.Text = "00";
            }
        }
        #endregion        
    }
}
