#region Using directives

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Xunit;

#endregion

namespace Codename.Controls
{
    public class DistortedImageTests
    {
        private static readonly Quadrilateral Skewed =
            new Quadrilateral(new Point(10, 20), new Point(130, 0), new Point(150, 110), new Point(0, 90));

        [Fact]
        public void OriginalImageOpacityComesFromTheTemplateAndReachesTheInnerImage()
        {
            var image = new DistortedImage();
            Assert.Equal(0d, image.OriginalImageOpacity);

            image.OriginalImageOpacity = 0.5;

            var originalImage = (Image)VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(image, 0), 0);
            Assert.Equal(0.5, originalImage.Opacity);
        }

        [Theory]
        [InlineData(10, 11, 1, 2)]
        [InlineData(11, 10, 2, 1)]
        [InlineData(99, 100, 2, 3)]
        [InlineData(100, 99, 3, 2)]
        [InlineData(600, 601, 3, 4)]
        [InlineData(601, 600, 4, 3)]
        [InlineData(1001, 5, 6, 1)]
        public void GetDefaultPrecisionFollowsTheSizeBands(double width, double height, int horizontal, int vertical)
        {
            Precision precision = DistortedImage.GetDefaultPrecision(width, height);

            Assert.Equal(horizontal, precision.HorizontalPrecision);
            Assert.Equal(vertical, precision.VerticalPrecision);
        }

        [Fact]
        public void QuadrilateralAndPrecisionCompareByValue()
        {
            Assert.True(new Quadrilateral(Skewed).Equals(Skewed));
            var moved = new Quadrilateral(Skewed) { BottomLeftPoint = new Point(0, 91) };
            Assert.False(moved.Equals(Skewed));

            Assert.True(new Precision(3, 2).Equals(new Precision(3, 2)));
            Assert.False(new Precision(3, 2).Equals(new Precision(2, 3)));
        }
    }
}
