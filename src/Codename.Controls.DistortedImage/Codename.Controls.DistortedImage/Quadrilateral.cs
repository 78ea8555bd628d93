/*
 * Holds the four target corners onto which DistortedImage maps the image's top-left, top-right,
 * bottom-right and bottom-left corners. DistortedImage interpolates its grid points between these
 * corners along the left and right edges. The corners can form any shape, including a
 * non-rectangular or crossed one, since nothing here checks them. A default instance has all four
 * corners at (0,0).
 */
#region Using directives

using System.Windows;

#endregion
namespace Codename.Controls
{
    /// <summary>
    ///  Quadrilateral.
    /// </summary>
    public struct Quadrilateral
    {
        private Point _topLeftPoint;
        private Point _topRightPoint;
        private Point _bottomRightPoint;
        private Point _bottomLeftPoint;

        /// <summary>
        /// Arguments go in clockwise order starting from the top left, which differs from the
        /// property order a reader might expect.
        /// </summary>
        public Quadrilateral(Point topLeft, Point topRight, Point bottomRight, Point bottomLeft)
        {
            _topLeftPoint = topLeft;
            _topRightPoint = topRight;
            _bottomRightPoint = bottomRight;
            _bottomLeftPoint = bottomLeft;
        }
        /// <summary>
        /// Copies all four corners, so changes to the copy do not affect the source value.
        /// </summary>
        public Quadrilateral(Quadrilateral quadrilateral)
        {
            _topLeftPoint = quadrilateral.TopLeftPoint;
            _topRightPoint = quadrilateral.TopRightPoint;
            _bottomRightPoint = quadrilateral.BottomRightPoint;
            _bottomLeftPoint = quadrilateral.BottomLeftPoint;
        }

        public Point TopLeftPoint
        {
            get { return _topLeftPoint; }
            set { _topLeftPoint = value; }
        }

        public Point TopRightPoint
        {
            get { return _topRightPoint; }
            set { _topRightPoint = value; }
        }

        public Point BottomRightPoint
        {
            get { return _bottomRightPoint; }
            set { _bottomRightPoint = value; }
        }

        public Point BottomLeftPoint
        {
            get { return _bottomLeftPoint; }
            set { _bottomLeftPoint = value; }
        }

        public bool Equals(Quadrilateral q)
        {
            return Quadrilateral.Equals(this, q);
        }

        /// <summary>
        /// Uses the == operator on Point, so the corners must match exactly in every coordinate;
        /// even a tiny floating-point difference in one coordinate makes two quadrilaterals
        /// unequal.
        /// </summary>
        public static bool Equals(Quadrilateral q1, Quadrilateral q2)
        {
            if (q1.TopLeftPoint == q2.TopLeftPoint &&
                q1.TopRightPoint == q2.TopRightPoint &&
                q1.BottomRightPoint == q2.BottomRightPoint &&
                q1.BottomLeftPoint == q2.BottomLeftPoint)
            {
                return true;
            }
            return false;
        }
    }
}
