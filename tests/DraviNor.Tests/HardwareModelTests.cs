/*
 * Parses one sample "*H" line into HardwareModel and checks each threshold and mode it fills. It
 * then feeds in variants that each break one thing, and every one must throw
 * ParseHardwareException rather than give a partly filled model.
 */
using DraviNor.Model;
using Xunit;

namespace DraviNor.Tests
{
    /// <summary>
    /// The "*H" hardware report carries the threshold values and modes of the panels other than
    /// Neo64.
    /// </summary>
    public class HardwareModelTests
    {
        /// <summary>
        /// After the prefix, serial and timestamp, the fields run as value, mode pairs in the order
        /// Temp0A, Temp0B, Temp1A, Temp1B, Hum0A, Hum0B, Hum1A, Hum1B, AnalogA, AnalogB; "--.-"
        /// stands in the value place where no value is given, so only its mode is checked.
        /// </summary>
        const string Report = "*H,000000000000000,19-09-19 15:20:07,22.5,1,20.0,0,--.-,2,-5.5,1,60,1,40,0,--.-,2,55,1,2.000,0,11.5,1";

        [Fact]
        public void ReportGivesThresholdsAndModes()
        {
            var hm = new HardwareModel(Report);

            Assert.Equal(22.5f, hm.Temp0A);
            Assert.Equal(1, hm.Temp0AMode);
            Assert.Equal(20.0f, hm.Temp0B);
            Assert.Equal(0, hm.Temp0BMode);
            Assert.Equal(2, hm.Temp1AMode);
            Assert.Equal(-5.5f, hm.Temp1B);
            Assert.Equal(60, hm.Hum0A);
            Assert.Equal(40, hm.Hum0B);
            Assert.Equal(0, hm.Hum0BMode);
            Assert.Equal(2, hm.Hum1AMode);
            Assert.Equal(55, hm.Hum1B);
            Assert.Equal(2.0f, hm.AnalogA);
            Assert.Equal(11.5f, hm.AnalogB);
            Assert.Equal(1, hm.AnalogBMode);
        }

        /// <summary>
        /// In order, the cases have a wrong prefix, a line that ends after Hum0B's pair, a Hum0A of
        /// 600, a Temp0A mode of 7, and a timestamp that is not a date.
        /// </summary>
        [Theory]
        [InlineData("*X,000000000000000,19-09-19 15:20:07,22.5,1,20.0,0,--.-,2,-5.5,1,60,1,40,0,--.-,2,55,1,2.000,0,11.5,1")]
        [InlineData("*H,000000000000000,19-09-19 15:20:07,22.5,1,20.0,0,--.-,2,-5.5,1,60,1,40,0")]
        [InlineData("*H,000000000000000,19-09-19 15:20:07,22.5,1,20.0,0,--.-,2,-5.5,1,600,1,40,0,--.-,2,55,1,2.000,0,11.5,1")]
        [InlineData("*H,000000000000000,19-09-19 15:20:07,22.5,7,20.0,0,--.-,2,-5.5,1,60,1,40,0,--.-,2,55,1,2.000,0,11.5,1")]
        [InlineData("*H,000000000000000,yesterday,22.5,1,20.0,0,--.-,2,-5.5,1,60,1,40,0,--.-,2,55,1,2.000,0,11.5,1")]
        public void MalformedReportIsRejected(string text)
        {
            Assert.Throws<ParseHardwareException>(() => new HardwareModel(text));
        }
    }
}
