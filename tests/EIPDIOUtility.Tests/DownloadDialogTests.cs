using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace EIPDIOUtility.Tests
{
    /// <summary>
    /// The firmware download dialog as MainForm opens it, and the reboot progress dialog.
    /// </summary>
    public class DownloadDialogTests
    {
        /// <summary>
        /// Presses Firmware Download, hands the open dialog to inspect, then closes it. Message
        /// boxes are answered; their texts are returned.
        /// </summary>
        private static List<string> OpenDownload(MainForm main, Action<Update> inspect)
        {
            Exception failure = null;
            List<string> texts;
            using (Timer timer = new Timer { Interval = 50 })
            {
                timer.Tick += delegate
                {
                    Update update = Application.OpenForms.OfType<Update>().FirstOrDefault(f => f.Visible);
                    if (update == null || inspect == null)
                        return;
                    Action<Update> once = inspect;
                    inspect = null;
                    try { once(update); }
                    catch (Exception e) { failure = e; }
                    update.Close();
                };
                timer.Start();
                texts = Ui.Answering(() => Ui.Click(main, "btDownload_Click"));
            }
            if (failure != null)
                throw failure;
            return texts;
        }

        private static bool Swallowed(Update update, string handler, char key)
        {
            KeyPressEventArgs e = new KeyPressEventArgs(key);
            Ui.Call(update, handler, update, e);
            return e.Handled;
        }

        private static string Left(Update update, string box, string text)
        {
            Ui.Get<TextBox>(update, box).Text = text;
            Ui.Click(update, box + "_Validated");
            return Ui.Get<TextBox>(update, box).Text;
        }

        [Fact]
        public void PrefillsTheReadMacAndFiltersAndClampsTheBoxes()
        {
            Module.Start("name=EIP-2055 test", "mac=02-00-00-AB-CD-EF");
            using (MainForm main = new MainForm())
            {
                Ui.Connect(main).Close();
                Update seen = null;
                List<string> texts = OpenDownload(main, update =>
                {
                    seen = update;
                    Assert.Equal("02.00.00.AB.CD.EF", string.Join(".", Enumerable.Range(0, 6).Select(i => Ui.Get<TextBox>(update, "tbMAC" + i).Text)));

                    Assert.True(Swallowed(update, "tbIP0_KeyPress", 'a'));
                    Assert.True(Swallowed(update, "tbIP2_KeyPress", '.'));
                    Assert.False(Swallowed(update, "tbIP3_KeyPress", '7'));
                    Assert.False(Swallowed(update, "tbIP1_KeyPress", (char)8));
                    Assert.True(Swallowed(update, "tbMAC0_KeyPress", 'g'));
                    Assert.False(Swallowed(update, "tbMAC5_KeyPress", 'f'));

                    Assert.Equal("255", Left(update, "tbIP0", "300"));
                    Assert.Equal("0", Left(update, "tbIP3", ""));
                    Assert.Equal("007", Left(update, "tbIP1", "007"));
                    Assert.Equal("00", Left(update, "tbMAC2", ""));
                    Assert.Equal("A", Left(update, "tbMAC4", "A"));

                    Ui.Click(update, "btProgram_Click");
                });
                Assert.Equal(new[] { "Please select the firmware file location." }, texts);
                // Mono finalizes an undisposed dialog off the UI thread and dies laying out its owner.
                Assert.True(seen.IsDisposed);
            }
        }

        [Fact]
        public void WithNoModuleReadTheDialogSaysSoAndCloses()
        {
            using (MainForm main = new MainForm())
            {
                Assert.Equal(new[] { "Please connect the EIP-2000 device directly." }, OpenDownload(main, null));
                Assert.Empty(Application.OpenForms.OfType<Update>());
            }
        }

        [Fact]
        public void ProgressDialogOpensWithItsIcon()
        {
            using (ProgressForm progress = new ProgressForm())
            {
                progress.Show();
                Assert.Equal(16, progress.Icon.Width);
                progress.pBar.Value = 50;
            }
        }
    }
}
