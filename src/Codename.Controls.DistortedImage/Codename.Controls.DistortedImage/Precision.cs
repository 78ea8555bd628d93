/*
 * Holds how many grid cells across and down DistortedImage cuts its image into; the default value
 * is (0, 0). DistortedImage builds one cell per count pair and two triangles per cell, so (3, 3)
 * yields 18 polygons.
 */
namespace Codename.Controls
{
    /// <summary>
    ///  Precision.
    /// </summary>
    public struct Precision
    {
        private int _horizontalPrecision;
        private int _verticalPrecision;

        public Precision(int hPrecision, int vPrecision)
        {
            _horizontalPrecision = hPrecision;
            _verticalPrecision = vPrecision;
        }

        public Precision(Precision precision)
        {
            _horizontalPrecision = precision._horizontalPrecision;
            _verticalPrecision = precision._verticalPrecision;
        }

        public int HorizontalPrecision
        {
            get { return _horizontalPrecision; }
            set { _horizontalPrecision = value; }
        }

        public int VerticalPrecision
        {
            get { return _verticalPrecision; }
            set { _verticalPrecision = value; }
        }

        /// <summary>
        /// Compares both counts through the static overload, which C# picks over
        /// object.Equals(object, object) for two Precision arguments.
        /// </summary>
        public bool Equals(Precision p)
        {
            return Precision.Equals(this, p);
        }

        public static bool Equals(Precision p1, Precision p2)
        {
            if (p1.HorizontalPrecision == p2.HorizontalPrecision && p1.VerticalPrecision == p2.VerticalPrecision)
            {
                return true;
            }
            return false;
        }
    }
}
