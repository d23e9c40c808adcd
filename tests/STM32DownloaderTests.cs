using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Threading;
using Xunit;

namespace SerialConnection.Tests
{
    public class STM32DownloaderTests
    {
        private static List<string> FailedDownload(string port)
        {
            List<string> messages = new List<string>();
            UiThread.Run(() =>
            {
                STM32Downloader downloader = new STM32Downloader(new SerialPort());
                downloader.ErrorMesChanged += messages.Add;
                Assert.False(downloader.Download(port, new byte[512], 512));
            });
            return messages;
        }

        [Fact]
        public void PortThatCannotBeOpenedFails()
        {
            Assert.Contains("Can't open port /dev/ttyUSB9", FailedDownload("/dev/ttyUSB9"));
        }

        [Fact]
        public void PortWhereNothingAnswersFailsAfterTheWait()
        {
            string port = Path.Combine(Path.GetTempPath(), "silent-line");
            using (Process line = Process.Start("socat", "-u pty,link=" + port + ",raw,echo=0 OPEN:/dev/null"))
            {
                while (!File.Exists(port))
                {
                    Thread.Sleep(50);
                }
                Stopwatch watch = Stopwatch.StartNew();
                Assert.Contains("Can't connect to bootloader", FailedDownload(port));
                Assert.True(watch.ElapsedMilliseconds >= 15000);
                line.Kill();
            }
        }
    }
}
