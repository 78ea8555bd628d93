// A plain stand-in for the Silverlight runtime, which can't be had here: only what the
// library calls, doing for real what it relies on. It draws nothing.

using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Controls;

namespace System.Windows.Media
{
    public abstract class Brush
    {
        public Transform Transform { get; set; }
    }

    public abstract class ImageSource
    {
    }

    public sealed class ImageBrush : Brush
    {
        public ImageSource ImageSource { get; set; }

        /// <summary>
        /// This stub's only Stretch, AlignmentX and AlignmentY values make the defaults None, Left
        /// and Top, where Silverlight's ImageBrush defaults to Fill and centres on both axes.
        /// </summary>
        public Stretch Stretch { get; set; }

        public AlignmentX AlignmentX { get; set; }

        public AlignmentY AlignmentY { get; set; }
    }

    public enum Stretch
    {
        None
    }

    public enum AlignmentX
    {
        Left
    }

    public enum AlignmentY
    {
        Top
    }

    public abstract class Transform
    {
    }

    public sealed class TranslateTransform : Transform
    {
        public double X { get; set; }

        public double Y { get; set; }
    }

    public sealed class MatrixTransform : Transform
    {
        public Matrix Matrix { get; set; } = Matrix.Identity;
    }

    public struct Matrix
    {
        public Matrix(double m11, double m12, double m21, double m22, double offsetX, double offsetY)
        {
            M11 = m11;
            M12 = m12;
            M21 = m21;
            M22 = m22;
            OffsetX = offsetX;
            OffsetY = offsetY;
        }

        public double M11 { get; set; }

        public double M12 { get; set; }

        public double M21 { get; set; }

        public double M22 { get; set; }

        public double OffsetX { get; set; }

        public double OffsetY { get; set; }

        public static Matrix Identity
        {
            get { return new Matrix(1, 0, 0, 1, 0, 0); }
        }

        public Point Transform(Point point)
        {
            return new Point(point.X * M11 + point.Y * M21 + OffsetX, point.X * M12 + point.Y * M22 + OffsetY);
        }
    }

    public sealed class PointCollection : Collection<Point>
    {
    }

    public static class VisualTreeHelper
    {
        public static DependencyObject GetChild(DependencyObject reference, int childIndex)
        {
            return Children(reference)[childIndex];
        }

        public static int GetChildrenCount(DependencyObject reference)
        {
            return Children(reference).Count;
        }

        /// <summary>
        /// A Control's one child is its template root, a Canvas's are its Children.
        /// </summary>
        private static IList<UIElement> Children(DependencyObject reference)
        {
            Control control = reference as Control;
            if (control != null && control.TemplateRoot != null)
            {
                return new[] { control.TemplateRoot };
            }
            Canvas canvas = reference as Canvas;
            return canvas != null ? canvas.Children : (IList<UIElement>)new UIElement[0];
        }
    }
}
