using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace EIPDIOUtility.Tests
{
    /// <summary>
    /// Class 1 I/O on the 2055 and 2060 forms, opened and ended by their buttons, sent by
    /// timerSystem and read by timerReceive.
    /// </summary>
    public class CyclicConnectionTests
    {
        private static string State(Form form)
        {
            return Ui.Get<object>(form, "eipConnectedState").ToString();
        }

        [Theory]
        [InlineData("2055")]
        [InlineData("2060")]
        public void OpensExchangesAndDisconnects(string model)
        {
            var device = Module.Start("name=EIP-" + model + " test", "input_size=17", "input=00 11 22 33 44 55 66 77 88 99 AA BB CC DD EE FF 5A");
            using (MainForm main = new MainForm())
            {
                Form form = Ui.Connect(main);
                Ui.Get<TextBox>(form, "tbxInputSize").Text = "17";
                Assert.Empty(Ui.Answering(() => Ui.Click(form, "buttonClass1_Click")));
                Assert.Equal("IOMessage", State(form));
                Assert.False(Ui.Get<Button>(form, "buttonClass1").Enabled);
                Assert.False(Ui.Get<TextBox>(form, "tbxInputSize").Enabled);
                Assert.True(Ui.Get<Button>(form, "buttonDisConnectForClass1").Enabled);

                int sent = device.OutputFramesReceived;
                TextBox count = Ui.Get<TextBox>(form, "tbxInputCount");
                Ui.Click(form, "timerSystem_Tick");
                Ui.Click(form, "timerReceive_Tick");
                int first = int.Parse(count.Text);
                Ui.Click(form, "timerSystem_Tick");
                Ui.Click(form, "timerReceive_Tick");
                Assert.True(int.Parse(count.Text) > first);
                DataGridView grid = Ui.Get<DataGridView>(form, "dgvInputData");
                Assert.Equal("00", grid.Rows[0].Cells[0].Value);
                Assert.Equal("EE", grid.Rows[0].Cells[14].Value);
                Assert.Equal("5A", grid.Rows[1].Cells[1].Value);
                Thread.Sleep(50);
                Assert.True(device.OutputFramesReceived >= sent + 2);

                Ui.Click(form, "buttonDisConnectForClass1_Click");
                Assert.Equal("Unconnected", State(form));
                Assert.True(Ui.Get<Button>(form, "buttonClass1").Enabled);
                Assert.True(Ui.Get<TextBox>(form, "tbxInputSize").Enabled);
                Assert.False(Ui.Get<Button>(form, "buttonDisConnectForClass1").Enabled);

                Assert.Empty(Ui.Answering(() => Ui.Click(form, "buttonClass1_Click")));
                form.Close();
                Assert.Equal("Unconnected", State(form));
                Assert.Throws<System.ObjectDisposedException>(() => Ui.Get<System.Net.Sockets.Socket>(form, "eipSocketUdp").Available);
            }
        }

        [Fact]
        public void WrongInputSizeIsRefusedAndShown()
        {
            Module.Start("name=EIP-2055 test");
            using (MainForm main = new MainForm())
            {
                Form form = Ui.Connect(main);
                Ui.Get<TextBox>(form, "tbxInputSize").Text = "5";
                Assert.Empty(Ui.Answering(() => Ui.Click(form, "buttonClass1_Click")));
                Assert.Equal("Unconnected", State(form));
                string response = Ui.Get<TextBox>(form, "tbxCIPResponse").Text;
                Assert.Contains("General Status: 0x01", response);
                Assert.Contains("Forward Open Failed", response);
                Assert.True(Ui.Get<Button>(form, "buttonClass1").Enabled);
                Assert.Throws<System.ObjectDisposedException>(() => Ui.Get<System.Net.Sockets.Socket>(form, "eipSocketTcp").Available);
                form.Close();
            }
        }

        [Fact]
        public void SilentModuleEndsTheConnectionAfterThreeMisses()
        {
            Module.Start("name=EIP-2060 test", "input_size=26");
            using (MainForm main = new MainForm())
            {
                Form form = Ui.Connect(main);
                Assert.Empty(Ui.Answering(() => Ui.Click(form, "buttonClass1_Click")));
                Module.Stop();
                for (int tick = 0; tick < 50 && State(form) == "IOMessage"; tick++)
                    Ui.Click(form, "timerReceive_Tick");
                Assert.Equal("Unconnected", State(form));
                Assert.Equal(3u, Ui.Get<uint>(form, "eipTimeout"));
                Assert.EndsWith("Fail to connect with the module.", Ui.Get<TextBox>(form, "tBStatus").Text);
                Assert.True(Ui.Get<Button>(form, "buttonClass1").Enabled);
                Assert.False(Ui.Get<System.Windows.Forms.Timer>(form, "timerReceive").Enabled);
                form.Close();
            }
        }
    }
}
