// A plain stand-in for the Silverlight runtime, which can't be had here: only what the
// library calls, doing for real what it relies on. It draws nothing.

using System.IO;
using StbImageSharp;

namespace System.Windows.Media.Imaging
{
    public sealed class BitmapImage : ImageSource
    {
        public BitmapImage(Uri uriSource)
        {
            UriSource = uriSource;
        }

        public Uri UriSource { get; }

        public int PixelWidth { get; private set; }

        public int PixelHeight { get; private set; }

        public event EventHandler<DownloadProgressEventArgs> DownloadProgress;

        /// <summary>
        /// Reads the file that UriSource names (an absolute file URI, or a path relative to the current folder) and takes its pixel size.
        /// </summary>
        internal void Decode()
        {
            // Relative URIs resolve against the current folder here; Silverlight resolves them
            // against the application package.
            string path = UriSource.IsAbsoluteUri ? UriSource.LocalPath : UriSource.OriginalString;
            ImageInfo? info;
            using (FileStream stream = File.OpenRead(path))
            {
                info = ImageInfo.FromStream(stream);
            }
            if (info == null)
            {
                throw new InvalidDataException(path + " is not an image.");
            }

            PixelWidth = info.Value.Width;
            PixelHeight = info.Value.Height;
        }

        internal void OnDownloadProgress(int progress)
        {
            if (DownloadProgress != null)
            {
                DownloadProgress(this, new DownloadProgressEventArgs(progress));
            }
        }
    }

    public sealed class DownloadProgressEventArgs : EventArgs
    {
        internal DownloadProgressEventArgs(int progress)
        {
            Progress = progress;
        }

        public int Progress { get; }
    }
}
