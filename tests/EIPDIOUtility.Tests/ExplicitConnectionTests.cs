using System;
using System.Net.Sockets;
using System.Windows.Forms;
using Xunit;

namespace EIPDIOUtility.Tests
{
    /// <summary>
    /// The Class 3 buttons and the poll of timerSystem on the 2055 and 2060 forms.
    /// </summary>
    public class ExplicitConnectionTests
    {
        [Theory]
        [InlineData("2055")]
        [InlineData("2060")]
        public void OpensPollsAndCloses(string model)
        {
            Module.Start("name=EIP-" + model + " test", "input=A1 B2 C3", "input_size=3");
            using (MainForm main = new MainForm())
            {
                Form form = Ui.Connect(main);
                TextBox response = Ui.Get<TextBox>(form, "tbxCIPResponse");
                TextBox packet = Ui.Get<TextBox>(form, "tbxCommonPacket");

                Assert.Empty(Ui.Answering(() => Ui.Click(form, "buttonClass3_Click")));
                Assert.Equal("ExplictMessage", Ui.Get<object>(form, "eipConnectedState").ToString());
                Assert.Contains("General Status: 0x00", response.Text);
                Assert.Contains("O->T Connection ID: 0x", response.Text);
                Assert.False(Ui.Get<GroupBox>(form, "gpClass1").Enabled);

                Assert.Empty(Ui.Answering(() => Ui.Click(form, "timerSystem_Tick")));
                Assert.Equal("Sequence Count: 1\r\nData: A1 B2 C3 ", packet.Text);
                Assert.Empty(Ui.Answering(() => Ui.Click(form, "timerSystem_Tick")));
                Assert.Equal("Sequence Count: 2\r\nData: A1 B2 C3 ", packet.Text);

                Assert.Empty(Ui.Answering(() => Ui.Click(form, "buttonDisConnectForClass3_Click")));
                Assert.Equal("Unconnected", Ui.Get<object>(form, "eipConnectedState").ToString());
                Assert.Contains("Reply Service: 0xCE", response.Text);
                Assert.True(Ui.Get<GroupBox>(form, "gpClass1").Enabled);
                form.Close();
            }
        }

        [Theory]
        [InlineData("2055")]
        [InlineData("2060")]
        public void OnlyFiveMissesInARowEndThePollAndClosingReleasesABrokenLink(string model)
        {
            Module.Start("name=EIP-" + model + " test");
            using (MainForm main = new MainForm())
            {
                Form form = Ui.Connect(main);
                Ui.Click(form, "buttonClass3_Click");
                object id = Ui.Get<object>(form, "eipO2TNetworkConnectionID");
                // The module answers no poll on a connection that it does not hold.
                Action misses = () => { Ui.Set(form, "eipO2TNetworkConnectionID", 0u); Ui.Click(form, "timerSystem_Tick"); Ui.Set(form, "eipO2TNetworkConnectionID", id); };
                for (int miss = 0; miss < 4; miss++)
                    misses();
                Ui.Click(form, "timerSystem_Tick");
                misses();
                Assert.Equal("ExplictMessage", Ui.Get<object>(form, "eipConnectedState").ToString());

                Module.Stop();
                for (int tick = 0; tick < 3; tick++)
                    Ui.Click(form, "timerSystem_Tick");
                form.Close();
                Assert.Throws<ObjectDisposedException>(() => Ui.Get<Socket>(form, "eipSocketTcp").Available);
            }
        }

        [Fact]
        public void NoModuleAtTheFormsAddressGivesMessageAndStaysUnconnected()
        {
            Module.Start("name=EIP-2060 test");
            using (MainForm main = new MainForm())
            {
                Ui.Connect(main).Close();
                formDiagnostic_2060 form = new formDiagnostic_2060("127.0.0.9");
                form.mMainForm = main;
                form.Show();
                Assert.Single(Ui.Answering(() => Ui.Click(form, "buttonClass3_Click")));
                Assert.Equal("Unconnected", Ui.Get<object>(form, "eipConnectedState").ToString());
                Assert.True(Ui.Get<GroupBox>(form, "gpClass1").Enabled);
                form.Close();
            }
        }
    }
}
