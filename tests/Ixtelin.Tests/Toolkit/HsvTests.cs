using Ixtelin.Toolkit.Common;
using Xunit;

namespace Ixtelin.Tests.Toolkit
{
    // The RGB conversions can't run under Mono: ToRGB gives System.Windows.Media.Color (WPF), and calling
    // FromRGB(byte, byte, byte) loads its Color overload too. Nor do the converters load (IValueConverter
    // lives in PresentationFramework). Only the wrapping and clamping is tested here.
    public class HsvTests
    {
        [Theory]
        [InlineData(-30, 330)]
        [InlineData(360, 360)]
        [InlineData(370, 10)]
        public void Hue_WrapsIntoZeroTo360(double h, double expected)
        {
            Assert.Equal(expected, new HSV(h, 0.5, 0.5).H, 9);
        }

        [Fact]
        public void SaturationAndValue_AreClampedToZeroToOne()
        {
            var hsv = new HSV(0, 1.5, -0.2);
            Assert.Equal(1.0, hsv.S);
            Assert.Equal(0.0, hsv.V);

            hsv.S = -3;
            hsv.V = 0.25;
            Assert.Equal(0.0, hsv.S);
            Assert.Equal(0.25, hsv.V);
        }
    }
}
