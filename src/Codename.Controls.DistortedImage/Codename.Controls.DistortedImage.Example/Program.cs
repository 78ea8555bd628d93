/*
 * Checks the command line, builds a DistortedImage, optionally shaped onto four corner points,
 * sets its source and drains the dispatcher queue, so the load and its handlers finish before Main
 * returns. The exit code is 2 for bad arguments, 1 if ImageFailed fired and 0 otherwise. Each
 * image corner's landing point is read back through the render transform of a mesh triangle that
 * holds it, picked by index from the template's mesh canvas.
 */
#region Using directives

using System;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

#endregion

namespace Codename.Controls.Example
{
    /// <summary>
    /// Plays the host's part: loads an image into a DistortedImage, onto the quadrilateral given if any,
    /// runs the dispatcher and prints where the image's corners land.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            var corners = new Point[4];
            // Accepts exactly one argument, or five whose last four all parse: "img.png 1,2" (two
            // arguments) or a corner such as "1;2" prints the usage.
            if (args.Length != 1 && (args.Length != 5 || !TryParseCorners(args, corners)))
            {
                Console.Error.WriteLine("usage: Example IMAGE [TOPLEFT TOPRIGHT BOTTOMRIGHT BOTTOMLEFT], each corner as x,y");
                return 2;
            }

            var image = new DistortedImage();
            if (args.Length == 5)
            {
                image.Quadrilateral = new Quadrilateral(corners[0], corners[1], corners[2], corners[3]);
            }

            int exitCode = 0;
            image.ImageLoaded += delegate { Print(image); };
            image.ImageFailed += (sender, e) =>
            {
                Console.Error.WriteLine("Image failed: " + e.ErrorException.Message);
                // The lambda captures exitCode, so this write is what Main returns once RunPending
                // has raised the event.
                exitCode = 1;
            };
            image.Source = new BitmapImage(new Uri(args[0], UriKind.RelativeOrAbsolute));
            // Runs the queued work started by setting Source, so any ImageLoaded or ImageFailed
            // handler runs inside this call, before exitCode is read.
            Dispatcher.RunPending();
            return exitCode;
        }

        private static bool TryParseCorners(string[] args, Point[] corners)
        {
            for (int i = 0; i < 4; i++)
            {
                // With the invariant culture, "1.5,20" reads as 1.5 and 20 on any machine, and a
                // comma only splits x from y, so "1,5,20" gives three parts and fails.
                string[] xy = args[i + 1].Split(',');
                double x, y;
                if (xy.Length != 2 ||
                    !double.TryParse(xy[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x) ||
                    !double.TryParse(xy[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y))
                {
                    return false;
                }
                corners[i] = new Point(x, y);
            }
            return true;
        }

        private static void Print(DistortedImage image)
        {
            double width = image.OriginalImageWidth;
            double height = image.OriginalImageHeight;
            int h = image.Precision.HorizontalPrecision;
            int v = image.Precision.VerticalPrecision;
            // The template's root canvas holds the original image, then the mesh canvas.
            DependencyObject mesh = VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(image, 0), 1);

            Console.WriteLine("Image: {0} x {1}", width, height);
            Console.WriteLine("Precision: {0} x {1}", h, v);
            Console.WriteLine("Triangles: {0}", VisualTreeHelper.GetChildrenCount(mesh));
            // The indices take two triangles per grid cell, cells column by column: with h = 3 and
            // v = 2, the corners use triangles 0, 8, 11 and 2 of 12.
            PrintCorner("top-left", VisualTreeHelper.GetChild(mesh, 0), new Point(0, 0));
            PrintCorner("top-right", VisualTreeHelper.GetChild(mesh, (h - 1) * v * 2), new Point(width, 0));
            PrintCorner("bottom-right", VisualTreeHelper.GetChild(mesh, 2 * h * v - 1), new Point(width, height));
            PrintCorner("bottom-left", VisualTreeHelper.GetChild(mesh, (v - 1) * 2), new Point(0, height));
        }

        private static void PrintCorner(string name, DependencyObject triangle, Point corner)
        {
            Point landed = ((MatrixTransform)((UIElement)triangle).RenderTransform).Matrix.Transform(corner);
            // The third format section prints values that round to zero, such as -0.001, as 0
            // rather than -0.
            Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0} ({1},{2}) -> ({3:0.##;-0.##;0},{4:0.##;-0.##;0})", name, corner.X, corner.Y, landed.X, landed.Y));
        }
    }
}
