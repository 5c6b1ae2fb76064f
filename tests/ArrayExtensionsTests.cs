/*
 * Checks Slice on byte arrays: a slice at offset 5 of length 3 returns those three bytes, a
 * full-length slice is an equal but separate copy, and slicing null gives null.
 */
using Xunit;

namespace Kit_Studio_2018.Tests
{
    public class ArrayExtensionsTests
    {
        [Fact]
        public void SliceReturnsTheWindowAtTheOffset()
        {
            byte[] record = { 0x65, 0x00, 0x00, 0x00, 0x02, 0x20, 0x03, 0xFF, 0x00, 0x00 };

            Assert.Equal(new byte[] { 0x20, 0x03, 0xFF }, record.Slice(5, 3));
            Assert.Equal(record, record.Slice(0, record.Length));
            Assert.NotSame(record, record.Slice(0, record.Length));
        }

        [Fact]
        public void SliceOfNullIsNull()
        {
            byte[] none = null;

            Assert.Null(none.Slice(0, 4));
        }
    }
}
