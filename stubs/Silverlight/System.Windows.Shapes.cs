// A plain stand-in for the Silverlight runtime, which can't be had here: only what the
// library calls, doing for real what it relies on. It draws nothing.

using System.Windows.Media;

namespace System.Windows.Shapes
{
    public abstract class Shape : FrameworkElement
    {
        public Brush Fill { get; set; }

        public Brush Stroke { get; set; }

        public double StrokeThickness { get; set; }
    }

    public sealed class Polygon : Shape
    {
        public PointCollection Points { get; } = new PointCollection();
    }
}
