using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace EIPDIOUtility.Tests
{
    /// <summary>
    /// Connect on MainForm finds and reads the module, opens the form of its
    /// model, whose Load shows the stored settings; closing it ends cleanly.
    /// </summary>
    public class ReadAndViewTests
    {
        private static string Quad(Form form, string box)
        {
            return string.Join(".", Enumerable.Range(0, 4).Select(i => Ui.Get<TextBox>(form, box + i).Text));
        }

        [Theory]
        [InlineData("2042", "date=2012/12/6 revision=1.0 dhcp=0 power_on=00A5 safe_value=0000 safe_delay=1", "2012/12/6 V1.3", "0xA5", "0x00", "1 second", null)]
        [InlineData("2051", "date=2020/1/1 revision=0.0 dhcp=1 byte_order=1", "2020/1/1  ", null, null, null, true)]
        [InlineData("2055", "date=2022/5/4 revision=1.3 dhcp=0 power_on=0000 safe_value=0005 safe_delay=3 byte_order=0", "2022/5/4 v1.3", "0x00", "0x05", "3 seconds", false)]
        [InlineData("2060", "date=2021/8/31 revision=1.0 dhcp=1 power_on=01A5 safe_value=0000 safe_delay=0 byte_order=1", "2021/8/31 V2.2", "0x1A5", "0x00", "0 second", true)]
        public void EachModelOpensItsFormShowingTheStoredSettings(string model, string settings, string version,
            string powerOn, string safeValue, string safeDelay, bool? byteSwap)
        {
            // Each space-separated setting becomes one override, and the fixed name, MAC and
            // addresses are added after them. The name "EIP-2042 test" keeps its space because it
            // is a single array element.
            Module.Start(settings.Split(' ').Concat(new[] { "name=EIP-" + model + " test", "mac=02-00-00-AB-CD-EF",
                "ip=127.0.0.5", "mask=255.255.0.0", "gateway=127.0.0.1" }).ToArray());
            using (MainForm main = new MainForm())
            {
                Form form = Ui.Connect(main);
                Assert.Equal("formDiagnostic_" + model, form.Name);
                Assert.Same(main, Ui.Get<MainForm>(form, "mMainForm"));
                Assert.Equal("02-00-00-AB-CD-EF", Ui.Get<TextBox>(form, "tbMAC").Text);
                Assert.Equal("127.0.0.5", Quad(form, "tbIP"));
                Assert.Equal("255.255.0.0", Quad(form, "tbMask"));
                Assert.Equal("127.0.0.1", Quad(form, "tbGW"));
                // With dhcp=1 the address type shows index 1 and the address boxes become
                // read-only. With dhcp=0 it shows index 0 and the boxes stay editable.
                bool dhcp = settings.Contains("dhcp=1");
                Assert.Equal(dhcp ? 1 : 0, Ui.Get<ComboBox>(form, "cbAddressType").SelectedIndex);
                Assert.Equal(dhcp, Ui.Get<TextBox>(form, "tbIP0").ReadOnly);
                Assert.Equal(dhcp, Ui.Get<TextBox>(form, "tbGW3").ReadOnly);
                Assert.Equal(version, Ui.Get<Label>(form, "lbVersion").Text);
                if (powerOn != null)
                {
                    Assert.Equal(powerOn, Ui.Get<TextBox>(form, "tBPOV_").Text);
                    Assert.Equal(powerOn != "0x00", Ui.Get<CheckBox>(form, "cB_PWR_On_Value").Checked);
                    // A nonzero value checks its box and opens the group to height 78, while
                    // "0x00" leaves it collapsed at 21.
                    Assert.Equal(powerOn != "0x00" ? 78 : 21, Ui.Get<GroupBox>(form, "gB_POV").Height);
                    Assert.Equal(safeValue, Ui.Get<TextBox>(form, "tBSV_").Text);
                    Assert.Equal(safeValue != "0x00", Ui.Get<CheckBox>(form, "cB_Safe_Value").Checked);
                    Assert.Equal(safeValue != "0x00" ? 78 : 21, Ui.Get<GroupBox>(form, "gB_SV").Height);
                    Assert.Equal(safeDelay, Ui.Get<TextBox>(form, "tBSD_").Text);
                }
                // A null expectation skips the byte-order check, as in the 2042 row, whose
                // settings have no byte_order.
                if (byteSwap != null)
                    Assert.Equal(byteSwap, Ui.Get<CheckBox>(form, "ByteSwap").Checked);
                // Closing must also dispose the form, which the next assertion checks.
                form.Close();
                Assert.True(form.IsDisposed);
            }
        }

        [Fact]
        public void BadAddressSilentAddressAndUnknownModelOpenNothing()
        {
            Module.Start("name=EIP-9999 test");
            using (MainForm main = new MainForm())
            {
                var texts = Ui.Answering(() => Assert.Null(Ui.Connect(main, "127.0.5")));
                texts.AddRange(Ui.Answering(() => Assert.Null(Ui.Connect(main, "127.0.0.9"))));
                texts.AddRange(Ui.Answering(() => Assert.Null(Ui.Connect(main))));
                Assert.Equal(new[] { "Please enter the module's IP address, such as 192.168.255.1.",
                    "No module answered at 127.0.0.9.", "Unknown module: EIP-9999 test" }, texts);
            }
        }
    }
}
