// A plain stand-in for the Silverlight runtime, which can't be had here: only what the
// library calls, doing for real what it relies on. It draws nothing.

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
