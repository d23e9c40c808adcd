/*
 * Builds a fixed-size window that picks a firmware file and a serial port, and sends the file
 * through an STM32Downloader when Flash is clicked. The constructor needs AddUI to run before
 * InitSerialPort, because the port refresh that InitSerialPort triggers fills portCombo.
 * FlashClick reads the whole file and calls Download on the UI thread. The downloader reports back
 * through three delegates, and each of them lands in OnProgressChanged or OnMesChanged, which
 * queue label and progress-bar changes with AsyncInvoke. The OSType passed to the constructor
 * picks the font sizes and how the port list is filtered.
 */
using Eto.Drawing;
using Eto.Forms;
using System;
using System.IO;
using System.IO.Ports;

namespace SerialConnection
{
    /// <summary>
    /// Only Windows gets the smaller fonts; every other value, FreeBSD, Android and iOS included,
    /// takes the larger ones.
    /// </summary>
    public enum OSType
    {
        Windows,
        MacOS,
        Linux,
        FreeBSD,
        Android,
        iOS
    }

    /// <summary>
    /// Holds one downloader and one SerialPort for its whole life, so every Flash click reuses the
    /// same port object.
    /// </summary>
    public class MainDialog : Form
    {
        private STM32Downloader downloader;
        private OSType oSType;
        private Button CloseButton;
        private TextBox fPathTextbox;
        private Button openButton;
        private Button refreshButton;
        private ComboBox portCombo;
        private ProgressBar progressBar;
        private Button flashButton;
        private Label mesLabel;
        private ImageView imageBar;
        private Font labelFont;
        private Label warningLable;

        public MainDialog(OSType oSType)
        {
            this.oSType = oSType;

            Title = "GARREVIK IAP";
            // A fixed client area, since Resizable is false and AddUI places every control at
            // absolute pixel positions.
            ClientSize = new Size(400, 450);
            Maximizable = false;
            Minimizable = true;
            ShowActivated = true;
            ShowInTaskbar = true;
            Resizable = false;
            CanFocus = true;
            Location = new Point(300, 300);
            Icon = Icon.FromResource("SerialConnection.HardwareChip.ico");

            AddUI();

            InitSerialPort();
        }


        private void AddUI()
        {
            // Windows gets size 10 for labels and 12 for the warning; other systems get 12 and 14.
            if (oSType == OSType.Windows)
            {
                labelFont = new Font(SystemFont.Default, 10);
            }
            else
            {
                labelFont = new Font(SystemFont.Default, 12);
            }

            CloseButton = new Button { Text = "Close", Size = new Size(100, 28) };
            CloseButton.Click += CloseForm;

            fPathTextbox = new TextBox { Text = "", Width = 380 };

            openButton = new Button { Text = "Open", Size = new Size(100, 28) };
            openButton.Click += OpenClick;

            // ReadOnly limits the user to the listed ports. The combo's Text is passed straight to
            // Download as the port name.
            portCombo = new ComboBox { ReadOnly = true, Size = new Size(180, 30) };
            refreshButton = new Button { Text = "Refresh", Size = new Size(100, 28) };

            refreshButton.Click += RefreshPortClick;

            flashButton = new Button { Text = "Flash", Size = new Size(100, 28) };
            flashButton.Click += FlashClick;

            // The 0 to 100 range matches the whole-percent values the downloader reports after
            // each page.
            progressBar = new ProgressBar { Size = new Size(250, 18) };
            progressBar.Value = 0;
            progressBar.MinValue = 0;
            progressBar.MaxValue = 100;

            // Shared status line: progress, status and error callbacks all write here, so each new
            // message replaces the last one.
            mesLabel = new Label { TextColor = Colors.Red, Font = labelFont, Text = "" };

            imageBar = new ImageView();
            imageBar.Image = Bitmap.FromResource("SerialConnection.GARREVIK_COLOR_LOGO.jpg");
            imageBar.Width = 400;

            warningLable = new Label();
            warningLable.Text = "!!!WARNING!!!\r\nIf you use this software to download unofficial firmware, you will not be able to experience the full functionality of the 3D printer and may damage the hardware.\r\nHardware damage caused by the use of unofficial firmware will not enjoy the official warranty.";
            warningLable.TextAlignment = TextAlignment.Center;
            warningLable.TextColor = Colors.Red;
            warningLable.Size = new Size(380, 150);
            if (oSType == OSType.Windows)
            {
                warningLable.Font = new Font(SystemFont.Default, 12);
            }
            else
            {
                warningLable.Font = new Font(SystemFont.Default, 14);
            }

            // PixelLayout places each control at absolute (x, y) offsets; mesLabel at y=220 sits
            // just below the progress bar at y=200.
            var layout = new PixelLayout();
            layout.Add(imageBar, 0, 0);
            layout.Add(new Label { Text = "Firmware Path", Font = labelFont }, 10, 60);
            layout.Add(openButton, 290, 55);
            layout.Add(fPathTextbox, 10, 100);
            layout.Add(new Label { Text = "COM Port", Font = labelFont }, 10, 150);
            layout.Add(portCombo, 90, 146);
            layout.Add(refreshButton, 290, 145);
            layout.Add(progressBar, 15, 200);
            layout.Add(flashButton, 290, 200);
            layout.Add(CloseButton, 290, 260);
            layout.Add(mesLabel, 10, 220);
            layout.Add(warningLable, 10, 310);

            Content = layout;
        }

        public void CloseForm(object s, EventArgs e)
        {
            Close();
        }

        public void RefreshPortClick(object s, EventArgs e)
        {

            string[] myPorts = SerialPort.GetPortNames();

            // Clearing first means a refresh after a device is unplugged drops its stale entry
            // instead of keeping it.
            portCombo.Items.Clear();
            foreach (var p in myPorts)
            {
                // Windows and Linux list every port and MacOS its serial ones; on FreeBSD, Android
                // and iOS the list stays empty, so Flash gets an empty port name.
                if (oSType == OSType.Windows || oSType == OSType.Linux)
                {
                    portCombo.Items.Add(p);
                }
                else if (oSType == OSType.MacOS)
                {
                    // Contains is case-sensitive, so only names holding a lowercase "serial" are
                    // kept.
                    if (p.Contains("serial"))
                    {
                        portCombo.Items.Add(p);
                    }
                }
            }

            if (portCombo.Items.Count > 0)
            {
                // Selects the first port, so Flash has a name to pass even if the user never opens
                // the list.
                portCombo.SelectedIndex = 0;
            }
        }

        public void FlashClick(object s, EventArgs e)
        {
            // An empty path is caught here; a missing or unreadable file throws when
            // DownloadSTM32 opens it, and is reported the same way.
            if (!string.IsNullOrEmpty(fPathTextbox.Text))
            {
                // Disabled before the download starts because Download pumps UI events with
                // RunIteration; without this, a second click could start a nested download on the
                // same port.
                flashButton.Enabled = false;

                progressBar.Value = 0;
                mesLabel.Text = "Begin to flash";

                try
                {
                    // The port name comes from the combo's Text. An empty name fails inside
                    // OpenSerialPort, which reports the failure through ErrorMesChanged rather
                    // than throwing.
                    DownloadSTM32(portCombo.Text);
                }
                catch (Exception)
                {
                    OnMesChanged("Error: can't load hex file.");
                }

                // Runs after Download returns, whether it succeeded or failed, and after a file that
                // could not be loaded.
                flashButton.Enabled = true;
            }
            else
            {
                OnMesChanged("Error: can't load hex file.");
            }
        }

        public void InitSerialPort()
        {
            // This single SerialPort is created once; Download opens it and closes it again on
            // each run.
            SerialPort mSerial = new SerialPort();
            downloader = new STM32Downloader(mSerial);

            downloader.DownloadProgressChanged += OnProgressChanged;
            // Both message delegates share OnMesChanged, so errors and status text go to the same
            // red label.
            downloader.EventDownloadMesage += OnMesChanged;
            downloader.ErrorMesChanged += OnMesChanged;

            // Fills the port list at startup with the same logic as the Refresh button.
            RefreshPortClick(null, null);
        }

        private void DownloadSTM32(string port)
        {
            byte[] buffer;
            FileInfo fileinfo;
            FileStream fs;
            BinaryReader bReader;
            long fileLength;

            // The whole file is read into memory. Its Length sizes the buffer and is also passed
            // on as the byte count that Download splits into 512-byte pages.
            fileinfo = new FileInfo(fPathTextbox.Text);
            fileLength = fileinfo.Length;

            progressBar.Value = 0;

            fs = new FileStream(fPathTextbox.Text, FileMode.Open, FileAccess.Read);
            bReader = new BinaryReader(fs);

            buffer = new byte[fileLength];
            bReader.Read(buffer, 0, buffer.Length);
            bReader.Close();
            fs.Close();

            // Download returns only after the whole session ends and blocks this handler until
            // then. Failures are already reported through the delegates, so only success needs a
            // message here.
            if (downloader.Download(port, buffer, fileLength))
            {
                Application.Instance.AsyncInvoke(() =>
                {
                    mesLabel.Text = "Updated successfully!";
                });
            }
        }

        private void OnProgressChanged(string mes, int progress)
        {
            // AsyncInvoke queues the change onto the UI thread. While Download holds that thread,
            // queued changes appear only when it calls RunIteration.
            Application.Instance.AsyncInvoke(() =>
            {
                mesLabel.Text = mes;
                progressBar.Value = progress;
            });
        }

        private void OnMesChanged(string mes)
        {
            Application.Instance.AsyncInvoke(() =>
            {
                mesLabel.Text = mes;
            });
        }

        public void OpenClick(object s, EventArgs e)
        {
            OpenFileDialog fileDialog = new OpenFileDialog();
            fileDialog.Filters.Add(new FileFilter("Bin", ".bin"));
            // The All filter allows any extension; the file's bytes are sent unchanged in either
            // case.
            fileDialog.Filters.Add(new FileFilter("All", ".*"));
            if (fileDialog.ShowDialog(this) == DialogResult.Ok)
            {
                // Cancelling the dialog leaves the previous path in place.
                fPathTextbox.Text = fileDialog.FileName;
            }
        }
    }
}
