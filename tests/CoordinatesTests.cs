/*
 * Checks CoordinatesHelper.DecimalPosToDegrees, which splits a signed decimal degree value into
 * degrees, minutes and seconds. The output is either a hemisphere letter with symbols or a bare
 * digit string in NMEA form. The tests cover sign handling, padding and rounding that carries into
 * the next unit.
 */
using Xunit;
using static PrinterSupport.CoordinatesHelper;

namespace PrinterSupport.Tests
{
    public class CoordinatesTests
    {
        const string Deg = "\u00f8";
        readonly CoordinatesHelper ch = new CoordinatesHelper();

        [Fact]
        public void DecimalPosToDegrees_FormatsCoordinates()
        {
            // 38.7225 gives 38 degrees, 0.7225 × 60 = 43.35 minutes, and 0.35 × 60 = 21 seconds.
            Assert.Equal("N 38" + Deg + "43'21\"", ch.DecimalPosToDegrees(38.7225, enumLongLat.Latitude, enumReturnformat.WithSigns, 3, false));
            // With the last argument true, the degree, minute and second fields are space-padded
            // as shown.
            Assert.Equal("E   9" + Deg + " 30'  0\"", ch.DecimalPosToDegrees(9.5, enumLongLat.Longitude, enumReturnformat.WithSigns, 3, true));
            // A negative value keeps the same magnitude and switches the letter to S, or W for
            // longitude.
            Assert.Equal("S 38" + Deg + "43'21\"", ch.DecimalPosToDegrees(-38.7225, enumLongLat.Latitude, enumReturnformat.WithSigns, 3, false));
            Assert.Equal("W 9" + Deg + "30'0\"", ch.DecimalPosToDegrees(-9.5, enumLongLat.Longitude, enumReturnformat.WithSigns, 3, false));
            // In NMEA form the degrees are zero-padded to three digits, and whole seconds print
            // without a fraction.
            Assert.Equal("0384321", ch.DecimalPosToDegrees(38.7225, enumLongLat.Latitude, enumReturnformat.NMEA, 3, false));
        }

        [Fact]
        public void DecimalPosToDegrees_PadsFractionsAndCarriesRoundedSeconds()
        {
            // 0.70142 × 60 = 42.0852 minutes, and 0.0852 × 60 = 5.112 seconds, written as 05.112.
            Assert.Equal("0384205.112", ch.DecimalPosToDegrees(38.70142, enumLongLat.Latitude, enumReturnformat.NMEA, 3, false));
            // The seconds come to about 59.99996 and round to 60 at three decimals, so they carry
            // into minutes and then degrees.
            Assert.Equal("N 39" + Deg + "0'0\"", ch.DecimalPosToDegrees(38.99999999, enumLongLat.Latitude, enumReturnformat.WithSigns, 3, false));
        }
    }
}
