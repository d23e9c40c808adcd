// Stand-in for the printer board's bootloader: it speaks on stdin and stdout the protocol that
// STM32Downloader, Packet and PayloadStruct define, and keeps its flash in a file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SerialConnection
{
    public static class Bootloader
    {
        private const int PAGE_SIZE = 512;
        private static readonly Stream input = Console.OpenStandardInput();
        private static readonly Stream output = Console.OpenStandardOutput();

        /// <summary>
        /// The flash file is named by the first argument or by BOARD_FLASH, and holds as many pages
        /// as the second argument gives, or any number without it. Run writes the pages taken since
        /// the last erase to it, in order; erase deletes it.
        /// </summary>
        public static void Main(string[] args)
        {
            string flashPath = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("BOARD_FLASH");
            int flashPages = args.Length > 1 ? int.Parse(args[1]) : int.MaxValue;
            List<byte[]> pages = new List<byte[]>();

            // The board has just been reset: the bootloader announces itself.
            Reply(0x55, 0xAA);
            while (true)
            {
                if (Read(1)[0] != 0xEB || Read(1)[0] != 0xA5)
                {
                    continue;
                }
                byte cmd = Read(1)[0];
                if (cmd == 0x01)
                {
                    Reply(0x01, 0xFF);
                }
                else if (cmd == 0x02)
                {
                    pages.Clear();
                    File.Delete(flashPath);
                    Reply(0x02, 0xFF);
                }
                else if (cmd == 0x04)
                {
                    // The page count, least significant byte first; the command itself has no reply.
                    // A page past the end of the flash is refused.
                    byte[] count = Read(4);
                    int totalPages = count[0] | count[1] << 8 | count[2] << 16 | count[3] << 24;
                    for (int i = 0; i < totalPages; i++)
                    {
                        byte[] page = Read(PAGE_SIZE);
                        if (pages.Count < flashPages)
                        {
                            pages.Add(page);
                            Reply(0x04, 0xFF);
                        }
                        else
                        {
                            Reply(0x04, 0x00);
                        }
                    }
                }
                else if (cmd == 0xF3)
                {
                    File.WriteAllBytes(flashPath, pages.SelectMany(p => p).ToArray());
                }
            }
        }

        /// <summary>
        /// Reads exactly length bytes; the bootloader ends when the line closes.
        /// </summary>
        private static byte[] Read(int length)
        {
            byte[] data = new byte[length];
            for (int done = 0; done < length;)
            {
                int read = input.Read(data, done, length - done);
                if (read == 0)
                {
                    Environment.Exit(0);
                }
                done += read;
            }
            return data;
        }

        private static void Reply(byte cmd, byte status)
        {
            output.Write(new byte[] { 0xEB, 0xA5, cmd, status }, 0, 4);
            output.Flush();
        }
    }
}
