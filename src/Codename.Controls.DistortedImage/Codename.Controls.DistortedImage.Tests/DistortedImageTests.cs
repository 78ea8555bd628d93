/*
 * xUnit tests of DistortedImage: each test makes a control, points its Source at a file beside the
 * test assembly and drains the dispatcher so that loading completes before the assertions. The
 * tests then look inside the control's template, reading the inner Image and the mesh canvas of
 * triangles. Placement is checked by pushing the image's corners through the matrices of the
 * triangles that hold them. The triangles are indexed two per grid cell, cells column by column.
 * The sizes below are those of image.png, as one test asserts.
 */
#region Using directives

using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using Xunit;

#endregion

namespace Codename.Controls
{
    public class DistortedImageTests
    {
        /// <summary>
        /// The corner checks use these constants rather than the control's own size, so they hold
        /// only while image.png stays 120 x 80.
        /// </summary>
        private const double ImageWidth = 120;
        private const double ImageHeight = 80;

        // Not a rectangle: each corner elsewhere, so that a corner sent to the wrong place shows.
        private static readonly Quadrilateral Skewed =
            new Quadrilateral(new Point(10, 20), new Point(130, 0), new Point(150, 110), new Point(0, 90));

        [Fact]
        public void OriginalImageOpacityComesFromTheTemplateAndReachesTheInnerImage()
        {
            var image = new DistortedImage();
            Assert.Equal(0d, image.OriginalImageOpacity);

            image.OriginalImageOpacity = 0.5;

            // Child 0 of the template root is the inner Image; the assertion reads its Opacity
            // after the control's property is changed.
            var originalImage = (Image)VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(image, 0), 0);
            Assert.Equal(0.5, originalImage.Opacity);
        }

        /// <summary>
        /// Each pair straddles a band edge, with width giving the horizontal count and height the
        /// vertical one: 10 gives 1 and 11 gives 2, 99 gives 2 and 100 gives 3, 600 gives 3 and 601
        /// gives 4, and 1001 gives 6 while 5 gives 1.
        /// </summary>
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
            // A copy equals its source, while moving one corner by a single unit breaks equality;
            // for Precision the order counts, so 3 x 2 differs from 2 x 3.
            Assert.True(new Quadrilateral(Skewed).Equals(Skewed));
            var moved = new Quadrilateral(Skewed) { BottomLeftPoint = new Point(0, 91) };
            Assert.False(moved.Equals(Skewed));

            Assert.True(new Precision(3, 2).Equals(new Precision(3, 2)));
            Assert.False(new Precision(3, 2).Equals(new Precision(2, 3)));
        }

        [Fact]
        public void LoadingAnImageLaysTheMeshOntoTheQuadrilateral()
        {
            var image = new DistortedImage();
            image.Quadrilateral = Skewed;
            int loaded = 0;
            image.ImageLoaded += delegate { loaded++; };

            Load(image, "image.png");

            Assert.Equal(1, loaded);
            Assert.Equal(ImageWidth, image.OriginalImageWidth);
            Assert.Equal(ImageHeight, image.OriginalImageHeight);
            // With no precision set, the default for 120 x 80 applies, which by the bands above is
            // 3 x 2.
            Assert.Equal(DistortedImage.GetDefaultPrecision(ImageWidth, ImageHeight), image.Precision);
            AssertMeshOnto(image, Skewed);
            // Grid point (1, 1), in the first triangle of cell (1, 1) of the 3 x 2 mesh,
            // lands a third of the way across the shape's middle line.
            AssertNear(new Point(50, 55), Through(Mesh(image)[(2 + 1) * 2], new Point(ImageWidth / 3, ImageHeight / 2)));
        }

        [Fact]
        public void AnImageLeftUnshapedKeepsItsOwnRectangle()
        {
            var image = new DistortedImage();

            Load(image, "image.png");

            var rectangle = new Quadrilateral(new Point(0, 0), new Point(ImageWidth, 0), new Point(ImageWidth, ImageHeight), new Point(0, ImageHeight));
            // With no quadrilateral set, loading makes it the image's own rectangle, and every
            // triangle's matrix is the identity to 9 decimal places.
            Assert.Equal(rectangle, image.Quadrilateral);
            foreach (UIElement polygon in Mesh(image))
            {
                Matrix matrix = ((MatrixTransform)polygon.RenderTransform).Matrix;
                Assert.All(new[] { matrix.M11 - 1, matrix.M12, matrix.M21, matrix.M22 - 1, matrix.OffsetX, matrix.OffsetY }, d => Assert.Equal(0, d, 9));
            }
        }

        [Fact]
        public void ANewQuadrilateralMovesTheLoadedMesh()
        {
            var image = new DistortedImage();
            Load(image, "image.png");

            // Set after loading and with no further dispatcher run, so the mesh must be moved at
            // once.
            image.Quadrilateral = Skewed;

            AssertMeshOnto(image, Skewed);
        }

        [Fact]
        public void PrecisionSetsTheDensityOfTheMesh()
        {
            var image = new DistortedImage();
            image.Quadrilateral = Skewed;
            Load(image, "image.png");

            // A 4 x 3 precision gives 2 * 4 * 3 = 24 triangles, rebuilt with no dispatcher run.
            image.Precision = new Precision(4, 3);

            Assert.Equal(24, Mesh(image).Count);
            AssertMeshOnto(image, Skewed);

            var preset = new DistortedImage();
            // A precision set before loading is kept rather than replaced by the size default, 5 x
            // 1 giving 10 triangles.
            preset.Precision = new Precision(5, 1);
            Load(preset, "image.png");

            Assert.Equal(new Precision(5, 1), preset.Precision);
            Assert.Equal(10, Mesh(preset).Count);
        }

        [Fact]
        public void GridStrokeReachesEveryTriangle()
        {
            var image = new DistortedImage();
            var before = new ImageBrush();
            image.GridStroke = before;
            image.GridStrokeThickness = 2;
            Load(image, "image.png");

            AssertStroke(image, before, 2);

            var after = new ImageBrush();
            // The brush set before loading reached the triangles made at load; this change must
            // reach the triangles that already exist.
            image.GridStroke = after;
            image.GridStrokeThickness = 0.5;

            AssertStroke(image, after, 0.5);
        }

        [Theory]
        [InlineData("missing.png")]
        [InlineData("Codename.Controls.DistortedImage.Tests.dll")] // a file, not an image
        public void AnImageThatCannotBeReadRaisesImageFailed(string fileName)
        {
            var image = new DistortedImage();
            Exception error = null;
            bool loaded = false;
            image.ImageFailed += (sender, e) => error = e.ErrorException;
            image.ImageLoaded += delegate { loaded = true; };

            Load(image, fileName);

            Assert.NotNull(error);
            Assert.False(loaded);
            Assert.Empty(Mesh(image));
        }

        [Fact]
        public void ClearingTheSourceClearsTheMesh()
        {
            var image = new DistortedImage();
            Load(image, "image.png");
            Assert.NotEmpty(Mesh(image));

            // Clearing needs a dispatcher run as well before the mesh is checked.
            image.Source = null;
            Dispatcher.RunPending();

            Assert.Empty(Mesh(image));
        }

        private static void Load(DistortedImage image, string fileName)
        {
            // An absolute path under AppContext.BaseDirectory keeps the result independent of the
            // current folder; the load is queued, and RunPending finishes it before the caller
            // asserts.
            image.Source = new BitmapImage(new Uri(Path.Combine(AppContext.BaseDirectory, fileName)));
            Dispatcher.RunPending();
        }

        /// <summary>
        /// The triangles of the mesh: the template's root canvas holds the original image, then the mesh canvas.
        /// </summary>
        private static Collection<UIElement> Mesh(DistortedImage image)
        {
            return ((Canvas)VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(image, 0), 1)).Children;
        }

        private static Point Through(UIElement polygon, Point point)
        {
            return ((MatrixTransform)polygon.RenderTransform).Matrix.Transform(point);
        }

        /// <summary>
        /// The image's four corners, each through a triangle that holds it, land on the quadrilateral's.
        /// </summary>
        private static void AssertMeshOnto(DistortedImage image, Quadrilateral quadrilateral)
        {
            int h = image.Precision.HorizontalPrecision;
            int v = image.Precision.VerticalPrecision;
            var mesh = Mesh(image);

            // Two triangles per cell.
            Assert.Equal(2 * h * v, mesh.Count);
            // Cell (c, r) starts at (c * v + r) * 2, so the top-right cell (h - 1, 0) gives (h -
            // 1) * v * 2, the bottom-left cell (0, v - 1) gives (v - 1) * 2, and the last
            // triangle, 2hv - 1, holds the bottom-right corner.
            AssertNear(quadrilateral.TopLeftPoint, Through(mesh[0], new Point(0, 0)));
            AssertNear(quadrilateral.TopRightPoint, Through(mesh[(h - 1) * v * 2], new Point(ImageWidth, 0)));
            AssertNear(quadrilateral.BottomLeftPoint, Through(mesh[(v - 1) * 2], new Point(0, ImageHeight)));
            AssertNear(quadrilateral.BottomRightPoint, Through(mesh[2 * h * v - 1], new Point(ImageWidth, ImageHeight)));
        }

        private static void AssertStroke(DistortedImage image, Brush stroke, double thickness)
        {
            Assert.All(Mesh(image), polygon =>
            {
                // Assert.Same demands the very brush instance that was set, not an equal one.
                Assert.Same(stroke, ((Polygon)polygon).Stroke);
                Assert.Equal(thickness, ((Polygon)polygon).StrokeThickness);
            });
        }

        private static void AssertNear(Point expected, Point actual)
        {
            // The 9 is decimal places: both values are rounded to nine places before comparing.
            Assert.Equal(expected.X, actual.X, 9);
            Assert.Equal(expected.Y, actual.Y, 9);
        }
    }
}
