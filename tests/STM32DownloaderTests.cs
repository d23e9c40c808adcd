/*
 * Runs STM32Downloader.Download against serial lines that fail in different ways and checks the
 * error messages it reports and that it leaves its port closed. The lines are socat ptys: a path
 * that cannot be opened, a pty wired to /dev/null so nothing answers, and ptys running the
 * bootloader stub named by BOARD_BOOTLOADER with a chosen flash size. Each download runs on
 * UiThread, and messages are gathered from ErrorMesChanged, while EventDownloadMesage lets a test
 * act mid-download.
 */
using System;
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
        private static List<string> FailedDownload(string port, int length = 512, Action<string> onMessage = null)
        {
            List<string> messages = new List<string>();
            // The downloader is built and used on the shared UI thread; a failed assertion inside
            // is rethrown here by Run.
            UiThread.Run(() =>
            {
                STM32Downloader downloader = new STM32Downloader(new SerialPort());
                downloader.ErrorMesChanged += messages.Add;
                // When no onMessage is given, adding a null handler leaves the event as it was.
                downloader.EventDownloadMesage += onMessage;
                Assert.False(downloader.Download(port, new byte[length], length));
                // A failed download leaves the port closed, so the next one can open it.
                Assert.False(downloader.mSerial.IsOpen);
            });
            return messages;
        }

        /// <summary>
        /// Starts socat with the given arguments, the first address a pty linked at port; a link
        /// that an earlier line left is removed first.
        /// </summary>
        private static Process Line(string port, string arguments)
        {
            File.Delete(port);
            Process line = Process.Start("socat", arguments);
            // Polls every 50 ms until socat has made the link, so the test never opens a path that
            // isn't there yet.
            while (!File.Exists(port))
            {
                Thread.Sleep(50);
            }
            return line;
        }

        /// <summary>
        /// A line like the one stubs/board brings up, to a board whose flash holds flashPages pages.
        /// </summary>
        private static Process BoardLine(string port, int flashPages)
        {
            string bootloader = Environment.GetEnvironmentVariable("BOARD_BOOTLOADER");
            // wait-slave holds off starting the stub until the downloader opens the pty; the stub
            // gets a new temp file and the page count.
            return Line(port, "pty,link=" + port + ",raw,echo=0,wait-slave \"EXEC:mono " + bootloader + " " + Path.GetTempFileName() + " " + flashPages + "\"");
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
            // -u passes data one way only, from the pty to /dev/null, so nothing ever comes back.
            using (Process line = Line(port, "-u pty,link=" + port + ",raw,echo=0 OPEN:/dev/null"))
            {
                Stopwatch watch = Stopwatch.StartNew();
                Assert.Contains("Can't connect to bootloader", FailedDownload(port));
                // The downloader must have waited at least 15 seconds before giving up.
                Assert.True(watch.ElapsedMilliseconds >= 15000);
                line.Kill();
            }
        }

        [Fact]
        public void PageTheBoardRefusesFailsTheFlash()
        {
            string port = Path.Combine(Path.GetTempPath(), "small-board-line");
            using (Process line = BoardLine(port, 1))
            {
                // 2 * 512 bytes against a board given one page, so a page is refused.
                Assert.Contains("Flashing fail", FailedDownload(port, 2 * 512));
                // The line ends when the port is closed.
                line.WaitForExit();
            }
        }

        [Fact]
        public void LineLostDuringTheDownloadFailsAndClosesThePort()
        {
            string port = Path.Combine(Path.GetTempPath(), "lost-board-line");
            using (Process line = BoardLine(port, 1))
            {
                List<string> messages = FailedDownload(port, 512, message =>
                {
                    // Kills the line once the bootloader has answered, so the loss falls inside
                    // the download.
                    if (message == "bootloader connected")
                    {
                        line.Kill();
                        line.WaitForExit();
                    }
                });
                Assert.Contains(messages, message => message.StartsWith("Download fail"));
            }
        }
    }
}
