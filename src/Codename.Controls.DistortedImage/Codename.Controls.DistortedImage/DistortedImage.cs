/*
 * Warps a bitmap onto any four-cornered shape by cutting it into a grid of triangles and giving
 * each triangle its own affine matrix. Setting Source loads the bitmap into a hidden Image. When
 * its download reaches 100, the handler records the natural size, fills in Precision and
 * Quadrilateral if they were not set locally, and calls CreateTransform. CreateTransform builds
 * the triangles and ApplyTransform positions them. Afterwards, a Quadrilateral change only
 * recomputes the matrices, while a Precision change clears and rebuilds the mesh. CreateTransform
 * and ApplyTransform share the ImagePoints grid and depend on ElementRoot's children staying in
 * the order CreateTransform adds them.
 */
#region Using directives

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Markup;
using System.Windows.Media.Imaging;

#endregion

namespace Codename.Controls
{
    public sealed class DistortedImage : Control
    {
        /// <summary>
        /// The outer Canvas takes the control's Width, Height and Cursor. OriginalImage keeps the
        /// bitmap at natural size (Stretch None) and fully transparent, so it supplies the download
        /// events and its ActualWidth/ActualHeight without showing. ElementRoot receives the
        /// triangle polygons, drawn on top of it.
        /// </summary>
        private const string DistortImageDefaultTemplate =
                   "<ControlTemplate " +
                      "xmlns=\"http://schemas.microsoft.com/client/2007\" " +
                      "xmlns:x=\"http://schemas.microsoft.com/winfx/2006/xaml\" " +
                      "xmlns:controls=\"clr-namespace:Codename.Controls;assembly=Codename.Controls.DistortedImage\" " +
                      "TargetType=\"controls:DistortedImage\">" +
                       "<Canvas Width=\"{TemplateBinding Width}\"  " +
                               "Height=\"{TemplateBinding Height}\" " +
                               "Cursor=\"{TemplateBinding Cursor}\">" +
                            "<Image x:Name=\"OriginalImage\" Stretch=\"None\" Opacity=\"0.0\" />" +
                            "<Canvas x:Name=\"ElementRoot\"/>" +
                       "</Canvas>" +
                    "</ControlTemplate>";

        private const string OriginalImageName = "OriginalImage";
        private const string ElementRootName = "ElementRoot";

        private Image OriginalImage = null;
        private Canvas ElementRoot = null;

        private ControlTemplate ControlTemplate = null;

        /// <summary>
        /// Holds the undistorted and distorted mesh grids. It is null whenever no mesh exists,
        /// which makes ApplyTransform return at once.
        /// </summary>
        private ImagePoints Points = null;
        /// <summary>
        /// The Source setter sets this to false, and the download handler sets it to true after
        /// completion. The Precision and Quadrilateral callbacks skip mesh work while it is false.
        /// </summary>
        private bool IsImageLoaded = false;
        
        public DistortedImage()
        {
            ControlTemplate = XamlReader.Load(DistortImageDefaultTemplate) as ControlTemplate;
            Template = ControlTemplate;
            // The template is applied here rather than left to layout. This makes OriginalImage
            // and ElementRoot exist before the Source, OriginalImageOpacity and ImageFailed
            // members use them directly.
            this.ApplyTemplate();
        }

        public override void OnApplyTemplate()
        {
            // Any other template is swapped back for the built-in one before the named parts are
            // looked up, because the rest of the class needs both parts.
            if (Template != ControlTemplate)
            {
                Template = ControlTemplate;
            }

            base.OnApplyTemplate();
            OriginalImage = GetTemplateChild(OriginalImageName) as Image;
            ElementRoot = GetTemplateChild(ElementRootName) as Canvas;
        }


        #region Class ImagePoints

        /// <summary>
        /// Two parallel grids sized [columns + 1, rows + 1] and indexed [column, row].
        /// OriginalPoint holds the undistorted grid corners in image pixels, and Point holds the
        /// same corners after mapping into the Quadrilateral.
        /// </summary>
        private class ImagePoints
        {
            public Point[,] OriginalPoint = null;
            public Point[,] Point = null;

            public ImagePoints(int hPoints, int vPoints)
            {
                OriginalPoint = new Point[hPoints, vPoints];
                Point = new Point[hPoints, vPoints];
            }
        }

        #endregion

        #region Template property

        /// <summary>
        /// Hides Control.Template behind a private setter, so code outside this class can read the
        /// template but not replace it through this type.
        /// </summary>
        public ControlTemplate Template
        {
            get { return base.Template; }
            private set { base.Template = value; }
        }

        #endregion

        #region Quadrilateral property

        public static readonly DependencyProperty QuadrilateralProperty =
             DependencyProperty.Register(
                "Quadrilateral",
                typeof(Quadrilateral),
                typeof(DistortedImage),
                new PropertyMetadata(default(Quadrilateral), OnQuadrilateralPropertyChanged));

        /// <summary>
        /// Sets where the image's four corners land, in the control's coordinates. The registered
        /// default puts every corner at (0,0); if still unset when the download completes, it
        /// becomes the image rectangle.
        /// </summary>
        public Quadrilateral Quadrilateral
        {
            get { return (Quadrilateral)GetValue(QuadrilateralProperty); }
            set { SetValue(QuadrilateralProperty, value); }
        }

        private static void OnQuadrilateralPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DistortedImage distortImage = d as DistortedImage;
            // The triangle count does not depend on the corners, so a loaded image only needs its
            // matrices recomputed.
            if (distortImage.IsImageLoaded)
            {
                distortImage.ApplyTransform();
            }
        }

        #endregion

        #region Precision property

        public static readonly DependencyProperty PrecisionProperty =
             DependencyProperty.Register(
                "Precision",
                typeof(Precision),
                typeof(DistortedImage),
                new PropertyMetadata(default(Precision), OnPrecisionPropertyChanged));

        /// <summary>
        /// Sets the number of grid cells across and down; each cell becomes two triangles, so (3,
        /// 2) gives 12 polygons. If left unset, it is filled in from GetDefaultPrecision when the
        /// download completes.
        /// </summary>
        public Precision Precision
        {
            get { return (Precision)GetValue(PrecisionProperty); }
            set { SetValue(PrecisionProperty, value); }
        }

        private static void OnPrecisionPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DistortedImage distortImage = d as DistortedImage;
            if (distortImage.IsImageLoaded)
            {
                // The grid size decides how many polygons exist, so the mesh is cleared and
                // rebuilt instead of just re-matrixed.
                distortImage.RemoveTransform();
                distortImage.CreateTransform();
                distortImage.ApplyTransform();
            }
        }

        #endregion

        #region Source property

        /// <summary>
        /// Reuses Image.SourceProperty. The CLR property below stores its value on the hidden
        /// OriginalImage, not on this control.
        /// </summary>
        public static readonly DependencyProperty SourceProperty = Image.SourceProperty;

        public ImageSource Source
        {
            get { return (ImageSource)OriginalImage.GetValue(Image.SourceProperty); }
            set
            {
                // Cleared first so that Precision or Quadrilateral changes made while the new
                // bitmap downloads do no mesh work.
                IsImageLoaded = false;

                BitmapImage currentBitmap = OriginalImage.GetValue(Image.SourceProperty) as BitmapImage;
                if (currentBitmap != null)
                {
                    // Unsubscribing from the previous bitmap stops its download from later
                    // building a mesh for the new source.
                    currentBitmap.DownloadProgress -= DistortImage_DownloadProgress;
                }

                OriginalImage.SetValue(Image.SourceProperty, value);
                // Drops the old triangles; nothing distorted is drawn until the new download
                // completes.
                RemoveTransform();

                if (value != null)
                {
                    (value as BitmapImage).DownloadProgress += DistortImage_DownloadProgress;
                }
            }
        }

        private void DistortImage_DownloadProgress(object sender, DownloadProgressEventArgs e)
        {
            // Progress runs from 0 to 100, and every report below 100 is ignored.
            if (e.Progress == 100)
            {
                // The setup is queued on the Dispatcher, so it runs after this handler returns. It
                // reads ActualWidth and ActualHeight of the hidden image, which equal the bitmap's
                // pixel size because of Stretch None.
                Dispatcher.BeginInvoke(delegate
                {
                    this.OriginalImageWidth = OriginalImage.ActualWidth;
                    this.OriginalImageHeight = OriginalImage.ActualHeight;

                    // ReadLocalValue shows whether the caller set the value; only unset properties
                    // get defaults. For example, an 800x300 image gets Precision (4, 3) and
                    // corners (0,0), (800,0), (800,300), (0,300).
                    if (ReadLocalValue(DistortedImage.PrecisionProperty) == DependencyProperty.UnsetValue)
                    {
                        this.Precision = DistortedImage.GetDefaultPrecision(this.OriginalImageWidth, this.OriginalImageHeight);
                    }

                    if (ReadLocalValue(DistortedImage.QuadrilateralProperty) == DependencyProperty.UnsetValue)
                    {
                        this.Quadrilateral = new Quadrilateral(new Point(0, 0), new Point(this.OriginalImageWidth, 0), new Point(this.OriginalImageWidth, this.OriginalImageHeight), new Point(0, this.OriginalImageHeight));
                    }

                    // Set only after the defaults above, so their change callbacks skip mesh work
                    // and the mesh is built just once by the next call.
                    IsImageLoaded = true;
                    this.CreateTransform();
                    // Fires after the mesh exists, so handlers can read OriginalImageWidth/Height
                    // and any defaulted properties.
                    if (ImageLoaded != null)
                    {
                        ImageLoaded(this, new EventArgs());
                    }
                });

                (OriginalImage.Source as BitmapImage).DownloadProgress -= DistortImage_DownloadProgress;
            }
        }

        #endregion

        #region OriginalImageOpacity property

        /// <summary>
        /// Reuses Image.OpacityProperty and reads and writes it on the hidden image. Raising it
        /// above the template's 0 shows the undistorted bitmap beneath the triangles.
        /// </summary>
        public static readonly DependencyProperty OriginalImageOpacityProperty = Image.OpacityProperty;

        public double OriginalImageOpacity
        {
            get { return (double)OriginalImage.GetValue(Image.OpacityProperty); }
            set { OriginalImage.SetValue(Image.OpacityProperty, value); }
        }

        #endregion

        #region OriginalImageWidth and OriginalImageHeight  properties

        /// <summary>
        /// The bitmap's natural pixel size, recorded when the download completes and 0 before that.
        /// Grid spacing and interpolation ratios are computed from these two values.
        /// </summary>
        private double _originalImageWidth = 0;
        public double OriginalImageWidth
        {
            get { return _originalImageWidth; }
            private set { _originalImageWidth = value; }
        }

        private double _originalImageHeight = 0;
        public double OriginalImageHeight
        {
            get { return _originalImageHeight; }
            private set { _originalImageHeight = value; }
        }

        #endregion

        #region GridStrokeThickness property

        /// <summary>
        /// Sets the outline thickness of every triangle, so a nonzero value makes the mesh visible;
        /// the default 0 draws no outline.
        /// </summary>
        public static readonly DependencyProperty GridStrokeThicknessProperty =
            DependencyProperty.Register("GridStrokeThickness", typeof(double), typeof(DistortedImage), new PropertyMetadata(0d, OnGridStrokeThicknessPropertyChanged));

        public double GridStrokeThickness
        {
            get { return (double)GetValue(GridStrokeThicknessProperty); }
            set { SetValue(GridStrokeThicknessProperty, value); }
        }

        private static void OnGridStrokeThicknessPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // An unchanged value needs no pass over the polygons.
            if ((double)e.OldValue == (double)e.NewValue)
            {
                return;
            }

            (d as DistortedImage).ApplyGridStrokeThickness();
        }

        #endregion

        #region GridStroke property

        /// <summary>
        /// Brush for the triangle outlines. Its metadata gives no default, so it stays null until
        /// set.
        /// </summary>
        public static readonly DependencyProperty GridStrokeProperty =
            DependencyProperty.Register("GridStroke", typeof(Brush), typeof(DistortedImage), new PropertyMetadata(OnGridStrokePropertyChanged));
        public Brush GridStroke
        {
            get { return (Brush)GetValue(GridStrokeProperty); }
            set { SetValue(GridStrokeProperty, value); }
        }

        private static void OnGridStrokePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as DistortedImage).ApplyGridStroke();
        }

        #endregion


        #region Functions

        /// <summary>
        /// Create transform matrix.
        /// </summary>
        private void CreateTransform()
        {
            // The grid needs the image's natural size, which exists only after the download
            // completes.
            if (!IsImageLoaded)
            {
                return;
            }

            Precision precision = this.Precision;
            ImageSource source = this.Source;

            // A precision of (H, V) gives H×V cells bounded by (H+1)×(V+1) grid points.
            Points = new ImagePoints(precision.HorizontalPrecision + 1, precision.VerticalPrecision + 1);
            Point[,] originalPoints = Points.OriginalPoint;

            // Cell size in image pixels; for example, a 300x200 image at precision (3, 2) gives
            // 100x100 cells.
            double widthStep = OriginalImageWidth / precision.HorizontalPrecision;
            double heightStep = OriginalImageHeight / precision.VerticalPrecision;
            // The distance from a cell corner to the cell's diagonal, w·h/√(w²+h²); for 100x100
            // cells this is about 70.71.
            double halfOfDiagonalLength = widthStep * heightStep / Math.Sqrt(widthStep * widthStep + heightStep * heightStep);

            double widthCorrection = widthStep / halfOfDiagonalLength + widthStep;
            double heightCorrection = heightStep / halfOfDiagonalLength + heightStep;

            // How far each triangle reaches past its diagonal into its partner, so the two halves
            // overlap and no gap shows along the seam. For 100x100 cells, widthCorrection =
            // 100/70.71 + 100 ≈ 101.41 and widthAngleCorrection = (102.41/101.41)·101.41 − 100 ≈
            // 2.41 px; the height value comes out the same.
            double widthAngleCorrection = (heightCorrection + 1) / heightCorrection * widthCorrection - widthStep;
            double heightAngleCorrection = (widthCorrection + 1) / widthCorrection * heightCorrection - heightStep;

            for (int i = 0; i < (precision.HorizontalPrecision + 1); i++)
            {
                for (int j = 0; j < (precision.VerticalPrecision + 1); j++)
                {
                    // Builds the undistorted grid; for 100x100 cells, point [2, 1] is (200, 100).
                    originalPoints[i, j].X = i * widthStep;
                    originalPoints[i, j].Y = j * heightStep;
                }
            }

            // Children are added cell by cell with the row index changing fastest, two per cell.
            // Cell (i, j) therefore owns child indices (j + i·V)·2 and the next one, the order
            // ApplyTransform indexes by.
            for (int i = 0; i < precision.HorizontalPrecision; i++)
            {
                for (int j = 0; j < precision.VerticalPrecision; j++)
                {
                    var polygon1 = new Polygon();
                    // The upper-left triangle uses the top-left, bottom-left and top-right
                    // corners. Each is pushed 1 px outward on its outer sides, and the diagonal
                    // ends are stretched by the angle corrections.
                    polygon1.Points.Add(new Point(originalPoints[i, j].X - 1, originalPoints[i, j].Y - 1));
                    polygon1.Points.Add(new Point(originalPoints[i, j + 1].X - 1, originalPoints[i, j + 1].Y + heightAngleCorrection));
                    polygon1.Points.Add(new Point(originalPoints[i + 1, j].X + widthAngleCorrection, originalPoints[i + 1, j].Y - 1));
                    polygon1.RenderTransform = new MatrixTransform();
                    // The brush is placed relative to the polygon's bounds, whose top-left here is
                    // (x − 1, y − 1). Translating by −x + 1 puts image pixel (x, y) back at (x,
                    // y), so the triangle shows its own part of the bitmap before its matrix moves
                    // it.
                    polygon1.Fill = new ImageBrush()
                    {
                        ImageSource = source,
                        Stretch = Stretch.None,
                        AlignmentX = AlignmentX.Left,
                        AlignmentY = AlignmentY.Top,
                        Transform = new TranslateTransform() { X = -i * widthStep + 1, Y = -j * heightStep + 1 }

                    };
                    ElementRoot.Children.Add(polygon1);

                    var polygon2 = new Polygon();
                    // The lower-right triangle uses the bottom-right, top-right and bottom-left
                    // corners, padded the same way, and overlaps polygon1 along their shared
                    // diagonal.
                    polygon2.Points.Add(new Point(originalPoints[i + 1, j + 1].X + 1, originalPoints[i + 1, j + 1].Y + 1));
                    polygon2.Points.Add(new Point(originalPoints[i + 1, j].X + 1, originalPoints[i + 1, j].Y - heightAngleCorrection));
                    polygon2.Points.Add(new Point(originalPoints[i, j + 1].X - widthAngleCorrection, originalPoints[i, j + 1].Y + 1));
                    polygon2.RenderTransform = new MatrixTransform();
                    // This triangle's bounds start at (x − widthAngleCorrection, y −
                    // heightAngleCorrection), which is why the brush translation uses those
                    // offsets.
                    polygon2.Fill = new ImageBrush()
                    {
                        ImageSource = source,
                        Stretch = Stretch.None,
                        AlignmentX = AlignmentX.Left,
                        AlignmentY = AlignmentY.Top,
                        Transform = new TranslateTransform() { X = -i * widthStep + widthAngleCorrection, Y = -j * heightStep + heightAngleCorrection }

                    };
                    ElementRoot.Children.Add(polygon2);

                }
            }

            // Gives newly created polygons the current stroke settings, then their matrices.
            ApplyGridStroke();

            ApplyGridStrokeThickness();

            ApplyTransform();
        }

        /// <summary>
        /// Convert the image according to the conversion parameters.
        /// </summary>
        private void ApplyTransform()
        {
            // Returns early after RemoveTransform and before the first CreateTransform, when there
            // is no grid.
            if (Points == null)
            {
                return;
            }

            Precision precision = this.Precision;
            Quadrilateral quadrilateral = this.Quadrilateral;
            Point[,] originalPoints = Points.OriginalPoint;
            Point[,] points = Points.Point;

            // The left and right edge vectors of the target shape, from each top corner down to
            // the bottom corner.
            double dLeftX = quadrilateral.BottomLeftPoint.X - quadrilateral.TopLeftPoint.X;
            double dLeftY = quadrilateral.BottomLeftPoint.Y - quadrilateral.TopLeftPoint.Y;
            double dRightX = quadrilateral.BottomRightPoint.X - quadrilateral.TopRightPoint.X;
            double dRightY = quadrilateral.BottomRightPoint.Y - quadrilateral.TopRightPoint.Y;

            double xRatio, yRatio, leftX, leftY, acrossX, acrossY;
            for (int i = 0; i < (precision.HorizontalPrecision + 1); i++)
            {
                for (int j = 0; j < (precision.VerticalPrecision + 1); j++)
                {
                    // Places each grid point by bilinear interpolation: move down the left and
                    // right edges by yRatio, then across between them by xRatio. For example, with
                    // TL (0,0), TR (100,0), BR (120,100) and BL (0,100), the ratios (0.5, 0.5)
                    // give left (0, 50) and across (110, 0), so the point lands at (55, 50).
                    xRatio = originalPoints[i, j].X / OriginalImageWidth;
                    yRatio = originalPoints[i, j].Y / OriginalImageHeight;

                    leftX = quadrilateral.TopLeftPoint.X + yRatio * dLeftX;
                    leftY = quadrilateral.TopLeftPoint.Y + yRatio * dLeftY;
                    acrossX = quadrilateral.TopRightPoint.X + yRatio * dRightX - leftX;
                    acrossY = quadrilateral.TopRightPoint.Y + yRatio * dRightY - leftY;

                    points[i, j].X = leftX + xRatio * acrossX;
                    points[i, j].Y = leftY + xRatio * acrossY;
                }
            }

            // Matrix maps a row vector (x, y) to (x·M11 + y·M21 + OffsetX, x·M12 + y·M22 +
            // OffsetY).
            Matrix originalPointsMatrix = new Matrix();
            Matrix pointsMatrix = new Matrix();

            for (int k = 0; k < precision.HorizontalPrecision; k++)
            {
                for (int l = 0; l < precision.VerticalPrecision; l++)
                {
                    // This matrix sends (0,0) to corner [k, l], (1,0) to [k, l+1] and (0,1) to
                    // [k+1, l]. The distorted points give a second matrix built the same way.
                    // Inverting the first and then applying the second gives the affine map that
                    // carries the source triangle's three corners onto the target triangle's.
                    originalPointsMatrix.OffsetX = originalPoints[k, l].X;
                    originalPointsMatrix.OffsetY = originalPoints[k, l].Y;
                    originalPointsMatrix.M11 = originalPoints[k, l + 1].X - originalPoints[k, l].X;
                    originalPointsMatrix.M12 = originalPoints[k, l + 1].Y - originalPoints[k, l].Y;
                    originalPointsMatrix.M21 = originalPoints[k + 1, l].X - originalPoints[k, l].X;
                    originalPointsMatrix.M22 = originalPoints[k + 1, l].Y - originalPoints[k, l].Y;

                    pointsMatrix.OffsetX = points[k, l].X;
                    pointsMatrix.OffsetY = points[k, l].Y;
                    pointsMatrix.M11 = points[k, l + 1].X - points[k, l].X;
                    pointsMatrix.M12 = points[k, l + 1].Y - points[k, l].Y;
                    pointsMatrix.M21 = points[k + 1, l].X - points[k, l].X;
                    pointsMatrix.M22 = points[k + 1, l].Y - points[k, l].Y;

                    ((ElementRoot.Children[(l + k * precision.VerticalPrecision) * 2] as Polygon).RenderTransform as MatrixTransform).Matrix = Concat(Invert(originalPointsMatrix), pointsMatrix);


                    // The same construction is repeated for the lower-right triangle, anchored at
                    // [k+1, l+1] with edges to [k+1, l] and [k, l+1], and its result is written to
                    // the cell's second child.
                    originalPointsMatrix.OffsetX = originalPoints[k + 1, l + 1].X;
                    originalPointsMatrix.OffsetY = originalPoints[k + 1, l + 1].Y;
                    originalPointsMatrix.M11 = originalPoints[k + 1, l].X - originalPoints[k + 1, l + 1].X;
                    originalPointsMatrix.M12 = originalPoints[k + 1, l].Y - originalPoints[k + 1, l + 1].Y;
                    originalPointsMatrix.M21 = originalPoints[k, l + 1].X - originalPoints[k + 1, l + 1].X;
                    originalPointsMatrix.M22 = originalPoints[k, l + 1].Y - originalPoints[k + 1, l + 1].Y;

                    pointsMatrix.OffsetX = points[k + 1, l + 1].X;
                    pointsMatrix.OffsetY = points[k + 1, l + 1].Y;
                    pointsMatrix.M11 = points[k + 1, l].X - points[k + 1, l + 1].X;
                    pointsMatrix.M12 = points[k + 1, l].Y - points[k + 1, l + 1].Y;
                    pointsMatrix.M21 = points[k, l + 1].X - points[k + 1, l + 1].X;
                    pointsMatrix.M22 = points[k, l + 1].Y - points[k + 1, l + 1].Y;

                    ((ElementRoot.Children[1 + (l + k * precision.VerticalPrecision) * 2] as Polygon).RenderTransform as MatrixTransform).Matrix = Concat(Invert(originalPointsMatrix), pointsMatrix);
                }
            }
        }

        private void RemoveTransform()
        {
            // With Points null, ApplyTransform does nothing until CreateTransform builds a new
            // grid.
            Points = null;

            ElementRoot.Children.Clear();
        }

        private void ApplyGridStrokeThickness()
        {
            double gridStrokeThickness = GridStrokeThickness;
            // Casts each child of ElementRoot to Shape; CreateTransform adds only polygons there.
            foreach (var child in ElementRoot.Children)
            {
                Shape shape = child as Shape;
                shape.StrokeThickness = gridStrokeThickness;
            }
        }

        private void ApplyGridStroke()
        {
            // Runs both when GridStroke changes and from CreateTransform, so polygons created
            // later still get the current brush.
            Brush gridStroke = GridStroke;
            foreach (var child in ElementRoot.Children)
            {
                Shape shape = child as Shape;
                shape.Stroke = gridStroke;
            }
        }

        /// <summary>
        /// Get the default precision according to width and height of the original image. 
        /// </summary>
        /// <param name="width">Width of the original image.</param>
        /// <param name="height">Height of the original image.</param>
        /// <returns>The default precision.</returns>
        public static Precision GetDefaultPrecision(double width, double height)
        {
            // Each axis is chosen separately. Up to 10 px gives 1 cell, above 10 and below 100
            // gives 2, from 100 to 600 gives 3, and above 600 gives one cell per started 200 px.
            // For example, 601 gives 4 and 1000 gives 5.
            Precision defaultPrecision = new Precision();
            if (width <= 10)
                defaultPrecision.HorizontalPrecision = 1;
            if (width > 10 && width < 100)
                defaultPrecision.HorizontalPrecision = 2;
            if (width >= 100 && width <= 600)
                defaultPrecision.HorizontalPrecision = 3;
            if (width > 600)
                defaultPrecision.HorizontalPrecision = (int)Math.Ceiling(width / 200);

            if (height <= 10)
                defaultPrecision.VerticalPrecision = 1;
            if (height > 10 && height < 100)
                defaultPrecision.VerticalPrecision = 2;
            if (height >= 100 && height <= 600)
                defaultPrecision.VerticalPrecision = 3;
            if (height > 600)
                defaultPrecision.VerticalPrecision = (int)Math.Ceiling(height / 200);

            return defaultPrecision;
        }

        /// <summary>
        /// Gets the inverse of a specified Matrix structure.
        /// </summary>
        /// <param name="m">The specified Matrix structure to invert.</param>
        /// <returns>The inverted Matrix structure.</returns>
        private static Matrix Invert(Matrix m)
        {
            // Computes the closed-form inverse of the 2x2 part, with the translation handled
            // separately. A zero determinant, as for a cell of zero width or height, returns the
            // identity instead of dividing.
            double determinant = (m.M11 * m.M22) - (m.M12 * m.M21);

            double i11 = m.M22;
            double i12 = -m.M12;
            double i21 = -m.M21;
            double i22 = m.M11;
            double i31 = (m.M21 * m.OffsetY) - (m.M22 * m.OffsetX);
            double i32 = (m.M12 * m.OffsetX) - (m.M11 * m.OffsetY);

            if (determinant == 0)
            {
                return Matrix.Identity;
            }
            else
            {
                return new Matrix(i11 / determinant, i12 / determinant, i21 / determinant, i22 / determinant, i31 / determinant, i32 / determinant);
            }
        }

        /// <summary>
        /// Applies m1 first and then m2, under the row-vector convention. For example, translating
        /// by (5,0) and then scaling by 2 moves (1,0) to (12,0).
        /// </summary>
        private static Matrix Concat(Matrix m1, Matrix m2)
        {
            var matrix = new Matrix();
            matrix.M11 = m1.M11 * m2.M11 + m1.M12 * m2.M21;
            matrix.M12 = m1.M11 * m2.M12 + m1.M12 * m2.M22;
            matrix.M21 = m1.M21 * m2.M11 + m1.M22 * m2.M21;
            matrix.M22 = m1.M21 * m2.M12 + m1.M22 * m2.M22;
            matrix.OffsetX = m1.OffsetX * m2.M11 + m1.OffsetY * m2.M21 + m2.OffsetX;
            matrix.OffsetY = m1.OffsetX * m2.M12 + m1.OffsetY * m2.M22 + m2.OffsetY;
            return matrix;
        }

        #endregion

        #region Event

        public event EventHandler<ExceptionRoutedEventArgs> ImageFailed
        {
            // Forwards subscriptions to the hidden image, so handlers receive its load failures.
            add { OriginalImage.ImageFailed += value; }
            remove { OriginalImage.ImageFailed -= value; }
        }

        /// <summary>
        /// Raised after a new Source's download completes and its mesh has been built.
        /// </summary>
        public event EventHandler ImageLoaded;

        #endregion
    }
}
