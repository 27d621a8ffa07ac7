/*
 * Checks how TimeConverter reads typed times into milliseconds and how it picks a step from a set
 * of values.
 */
using org.symefen.lumos.Kernel.Time;
using Xunit;

namespace Lumos.Tests.KernelContract
{
    public class TimeConverterTests
    {
        private readonly TimeConverter tc = new TimeConverter();

        [Theory]
        [InlineData("250ms", 250)]
        [InlineData("1.5s", 1500)]
        [InlineData("2", 2000)]
        [InlineData("2m", 120000)]
        [InlineData("1:30", 90000)]
        [InlineData("1:00:01.5", 3601500)]
        [InlineData("-0.5", -500)]
        public void TypedTimesAreReadAsMilliseconds(string text, long expected)
        {
            long ms;
            Assert.True(tc.TryParseString(text, out ms));
            Assert.Equal(expected, ms);
        }

        [Theory]
        [InlineData("")]
        [InlineData("abc")]
        [InlineData("1.5:00")]
        [InlineData("1:2:3:4")]
        public void UnreadableTimesAreRejected(string text)
        {
            long ms;
            Assert.False(tc.TryParseString(text, out ms));
        }

        [Fact]
        public void StepFollowsTheSmallestValueUpToTheBase()
        {
            // A smallest value of 2000 is above the base of 1000, so the step stays 1000; a
            // smallest value of 40 gives 10; no values give the base.
            Assert.Equal(1000, tc.CalculateMinimumTimeFactor(new long[] { 5000, 2000 }, 1000));
            Assert.Equal(10, tc.CalculateMinimumTimeFactor(new long[] { 5000, 40 }, 1000));
            Assert.Equal(1000, tc.CalculateMinimumTimeFactor(new long[0], 1000));
        }
    }
}
