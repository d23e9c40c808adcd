/*
 * Drives MainDialog through Eto as a user would, on the Linux, Windows and macOS layouts, and
 * checks its controls, its port list, its error report and a full flash. Each test shows the
 * dialog with Show and then finds its controls by type and by their position among the dialog's
 * children. After a click, each test runs one more Eto iteration before it asserts. The flash test
 * writes a firmware file, picks a port and compares the board's flash file with that firmware
 * padded to whole pages.
 */
using Eto.Forms;
using System;
using System.IO;
using System.IO.Ports;
using System.Linq;
using Xunit;

namespace SerialConnection.Tests
{
    public class MainDialogTests
    {
        /// <summary>
        /// The dialog as the program shows it: Eto clicks only a visible button.
        /// </summary>
        public static MainDialog Show(OSType oSType)
        {
            MainDialog dialog = new MainDialog(oSType);
            dialog.Show();
            Application.Instance.RunIteration();
            return dialog;
        }

        public static T[] Find<T>(MainDialog dialog) where T : Control
        {
            // Children lists the controls in the order MainDialog adds them, so every index the
            // tests use rests on that order; for example, the buttons Open, Refresh, Flash and
            // Close are at 0 to 3, and the status label is at 2 among the labels.
            return dialog.Children.OfType<T>().ToArray();
        }

        [Fact]
        public void StartShowsTheDialogWithItsControls()
        {
            UiThread.Run(() =>
            {
                MainDialog dialog = Show(OSType.Linux);

                Assert.Equal("GARREVIK IAP", dialog.Title);
                Assert.Equal(new[] { "Open", "Refresh", "Flash", "Close" }, Find<Button>(dialog).Select(b => b.Text));
                Assert.Single(Find<TextBox>(dialog));
                Assert.Single(Find<ComboBox>(dialog));
                ProgressBar bar = Assert.Single(Find<ProgressBar>(dialog));
                Assert.Equal(0, bar.MinValue);
                Assert.Equal(100, bar.MaxValue);
                string[] labels = Find<Label>(dialog).Select(l => l.Text).ToArray();
                Assert.Equal(new[] { "Firmware Path", "COM Port", "" }, labels.Take(3));
                Assert.StartsWith("!!!WARNING!!!", labels[3]);

                dialog.Close();
            });
        }

        [Theory]
        [InlineData("")]
        [InlineData("/nonexistent/firmware.bin")]
        public void FlashWithoutAFileReportsAndStartsNoDownload(string path)
        {
            UiThread.Run(() =>
            {
                MainDialog dialog = Show(OSType.Linux);
                Find<TextBox>(dialog)[0].Text = path;
                Find<Button>(dialog)[2].PerformClick();
                // Lets pending events run before the status label and the Flash button are
                // checked.
                Application.Instance.RunIteration();

                Assert.Equal("Error: can't load hex file.", Find<Label>(dialog)[2].Text);
                Assert.True(Find<Button>(dialog)[2].Enabled);
                dialog.Close();
            });
        }

        [Theory]
        [InlineData(OSType.Linux)]
        [InlineData(OSType.Windows)]
        [InlineData(OSType.MacOS)]
        public void RefreshListsEachPortOfTheSystemOnce(OSType oSType)
        {
            UiThread.Run(() =>
            {
                MainDialog dialog = Show(oSType);
                Find<Button>(dialog)[1].PerformClick();

                // On macOS only the port names containing "serial" are expected; on the other
                // systems every name that GetPortNames gives is expected.
                string[] expected = SerialPort.GetPortNames().Where(p => oSType != OSType.MacOS || p.Contains("serial")).ToArray();
                ComboBox combo = Assert.Single(Find<ComboBox>(dialog));
                Assert.Equal(expected, combo.Items.Select(i => i.Text));
                Assert.Equal(expected.Length > 0 ? 0 : -1, combo.SelectedIndex);
                Assert.Equal(expected.Length > 0 ? expected[0] : "", combo.Text);
                dialog.Close();
            });
        }

        /// <summary>
        /// Runs under stubs/board: its bootloader writes what it took to BOARD_FLASH.
        /// </summary>
        [Fact]
        public void FlashWritesTheFirmwareToTheBoard()
        {
            // 1300 bytes fill two 512-byte pages and 276 bytes of a third, so the board should
            // hold 1536 bytes: the firmware followed by 236 bytes of 0xFF, as the last assertion
            // expects.
            byte[] firmware = Enumerable.Range(0, 1300).Select(i => (byte)(i * 7 + i / 256)).ToArray();
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, firmware);
            string flash = Environment.GetEnvironmentVariable("BOARD_FLASH");
            // Deleting the flash file first keeps a file left by an earlier run from satisfying
            // the final check.
            File.Delete(flash);

            UiThread.Run(() =>
            {
                MainDialog dialog = Show(OSType.Linux);
                Find<TextBox>(dialog)[0].Text = path;
                ComboBox combo = Find<ComboBox>(dialog)[0];
                // If the port list lacks /dev/ttyUSB0, IndexOf gives -1 and no port is selected.
                combo.SelectedIndex = combo.Items.Select(i => i.Text).ToList().IndexOf("/dev/ttyUSB0");
                Find<Button>(dialog)[2].PerformClick();
                Application.Instance.RunIteration();

                Assert.Equal("Updated successfully!", Find<Label>(dialog)[2].Text);
                Assert.Equal(100, Find<ProgressBar>(dialog)[0].Value);
                dialog.Close();
            });
            Assert.Equal(firmware.Concat(Enumerable.Repeat((byte)0xFF, 236)), File.ReadAllBytes(flash));
        }
    }
}
