/*
 * PayloadStruct.Buffer puts the two start bytes before a command byte, a char's code or a data
 * array. The array is copied at construction, so later changes to it don't show.
 */
using Xunit;

namespace SerialConnection.Tests
{
    public class PayloadStructTests
    {
        [Fact]
        public void CommandFrameIsStartBytesAndCommand()
        {
            Assert.Equal(new byte[] { 0xEB, 0xA5, 0x02 }, new PayloadStruct((byte)0x02).Buffer());
            Assert.Equal(new byte[] { 0xEB, 0xA5, 0x41 }, new PayloadStruct('A').Buffer());
        }

        [Fact]
        public void DataFrameCopiesTheCallersArray()
        {
            byte[] data = { 0x04, 0x03, 0x00, 0x00, 0x00 };
            PayloadStruct pay = new PayloadStruct(data);
            data[1] = 0x09;

            Assert.Equal(new byte[] { 0xEB, 0xA5, 0x04, 0x03, 0x00, 0x00, 0x00 }, pay.Buffer());
        }
    }
}
