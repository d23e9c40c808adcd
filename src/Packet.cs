/*
 * Decodes the incoming byte stream into two-byte replies. It waits for the two start bytes in
 * order, collects the next two bytes, raises DataReceived and then starts over. Parser state lives
 * in the instance, so one Packet must receive a single stream's bytes in order and from one caller
 * at a time.
 */
using System;

namespace SerialConnection
{
    public enum PS
    {
        START,
        HEAD,
        PAYLOAD
    }

    public class Packet
    {
        public const byte START_BYTE1 = 0xEB;
        public const byte START_BYTE2 = 0xA5;

        private const byte MAX_PACKET_PAYLOAD = 0xff;
        private byte length;
        private byte[] payload;

        private PS state;

        public event EventHandler DataReceived;
        public Packet()
        {
            // Room for 255 bytes, but only the first two are ever filled, because a reply
            // completes at length 2.
            payload = new byte[MAX_PACKET_PAYLOAD];
            Reset();
        }


        /// <summary>
        /// Returns a copy of the bytes collected so far, so a handler can keep it after the parser
        /// reuses its buffer.
        /// </summary>
        public byte[] Payload()
        {
            byte[] ret = new byte[length];
            for (int i = 0; i < length; i++)
            {
                ret[i] = payload[i];
            }
            return ret;
        }

        public PS State
        {
            get { return state; }
        }

        public void Reset()
        {
            length = 0;
            state = PS.START;
        }

        public void Receiver(byte data)
        {
            if (state == PS.START)
            {
                if (data == START_BYTE1)
                {
                    state = PS.HEAD;
                }
                else
                {
                    Reset();
                    return;
                }
            }
            else if (state == PS.HEAD)
            {
                if (data == START_BYTE2)
                {
                    state = PS.PAYLOAD;
                }
                else
                {
                    // The mismatched byte is dropped, not tried again as a first start byte.
                    Reset();
                    return;
                }
            }
            else if (state == PS.PAYLOAD)
            {
                payload[length] = data;
                length++;
                if (length >= 2)
                {
                    if (DataReceived != null)
                    {
                        // Raised before Reset so that the handler's Payload call still sees length
                        // 2; the event passes null arguments.
                        DataReceived(this, null);
                    }
                    Reset();
                }
            }
        }
    }
}
