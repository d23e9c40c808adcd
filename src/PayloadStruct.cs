/*
 * Builds outgoing frames: a command byte or a byte array is copied in, and Buffer puts the two
 * start bytes shared with Packet in front of it, with no length or checksum field.
 */
using System;

namespace SerialConnection
{
    public class PayloadStruct
    {
        static byte StartCode1 = Packet.START_BYTE1;
        static byte StartCode2 = Packet.START_BYTE2;

        private byte mCmd;
        private byte[] buffer;
        private int mLen;

        /// <summary>
        /// Copies data, so later changes to the caller's array don't reach the frame. Command stays
        /// 0 for this constructor because mCmd is never set.
        /// </summary>
        public PayloadStruct(byte[] data)
        {
            mLen = data.Length;
            buffer = new byte[mLen];

            for(int i=0;i< mLen; i++)
            {
                buffer[i] = data[i];
            }
        }

        public PayloadStruct(byte cmd)
        {
            mLen = 1;
            mCmd = cmd;

            buffer = new byte[mLen];
            buffer[0] = cmd;
        }

        public PayloadStruct(char cmd)
        {
            mLen = 1;
            mCmd = (byte)cmd;

            buffer = new byte[mLen];
            buffer[0] = (byte)cmd;
        }

        public byte Command
        {
            get { return mCmd; }
        }

        public int Length
        {
            get { return mLen; }
        }

        public byte[] Buffer()
        {
            // For new PayloadStruct(0x02) the result is EB A5 02, three bytes; a five-byte array
            // gives seven.
            byte[] package = new byte[mLen + 2];

            package[0] = StartCode1;
            package[1] = StartCode2;
            for(int i=0;i< mLen;i++)
            {
                package[i + 2] = buffer[i];
            }
            return package;
        }
    }
}
