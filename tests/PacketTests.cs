/*
 * Each test feeds bytes one at a time into a fresh Packet's Receiver and records every payload
 * that DataReceived reports. The checks are that a start pair plus two bytes gives exactly one
 * payload, that stray or broken start bytes are dropped, and that a frame split across calls still
 * completes.
 */
using System.Collections.Generic;
using Xunit;

namespace SerialConnection.Tests
{
    public class PacketTests
    {
        private readonly Packet packet = new Packet();
        private readonly List<byte[]> frames = new List<byte[]>();

        public PacketTests()
        {
            // The payload is read inside the handler, at the moment the frame completes.
            packet.DataReceived += (s, e) => frames.Add(packet.Payload());
        }

        private void Feed(params byte[] data)
        {
            foreach (byte b in data)
            {
                packet.Receiver(b);
            }
        }

        [Fact]
        public void FrameRaisesDataReceivedOnceWithItsPayload()
        {
            Feed(0xEB, 0xA5, 0x01, 0xFF);

            Assert.Single(frames);
            Assert.Equal(new byte[] { 0x01, 0xFF }, frames[0]);
        }

        [Theory]
        [InlineData(new byte[] { 0x12, 0xEB, 0xA5, 0x02, 0xFF })]
        [InlineData(new byte[] { 0xEB, 0x00, 0xEB, 0xA5, 0x02, 0xFF })]
        public void WrongStartByteDropsPartialFrame(byte[] data)
        {
            // In the second case, 0xEB followed by 0x00 breaks the start pair, and the next 0xEB
            // begins a new frame.
            Feed(data);

            Assert.Single(frames);
            Assert.Equal(new byte[] { 0x02, 0xFF }, frames[0]);
        }

        [Fact]
        public void FrameSplitAcrossCallsJoinsUp()
        {
            Feed(0xEB, 0xA5, 0x55);
            Assert.Empty(frames);
            Feed(0xAA);

            Assert.Equal(new byte[] { 0x55, 0xAA }, Assert.Single(frames));
        }
    }
}
