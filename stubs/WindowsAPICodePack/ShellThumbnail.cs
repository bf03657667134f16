// Stand-in for the Windows API Code Pack's Microsoft.WindowsAPICodePack.Shell (the Windows shell is an OS
// component; the library is not served by any registry). Thumbnails are made from the file itself.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Media.Imaging;

namespace Microsoft.WindowsAPICodePack.Shell
{
    /// <summary>
    /// What a thumbnail may be made of.
    /// </summary>
    public enum ShellThumbnailFormatOption
    {
        /// <summary>
        /// The picture when the file is one, otherwise the icon of its file type.
        /// </summary>
        Default,
        /// <summary>
        /// The picture only; other files have no thumbnail.
        /// </summary>
        ThumbnailOnly
    }

    /// <summary>
    /// Thumbnail of a file: an image file scaled down to fit the size asked for (never enlarged),
    /// any other file the icon associated with its type.
    /// </summary>
    public class ShellThumbnail
    {
        private const int SmallSize = 32;
        private const int ExtraLargeSize = 1024;

        private readonly string path;

        internal ShellThumbnail(string path)
        {
            this.path = path;
            FormatOption = ShellThumbnailFormatOption.Default;
        }

        public ShellThumbnailFormatOption FormatOption { get; set; }

        public Bitmap SmallBitmap
        {
            get { return GetBitmap(SmallSize); }
        }

        public BitmapSource ExtraLargeBitmapSource
        {
            get
            {
                using (Bitmap bitmap = GetBitmap(ExtraLargeSize))
                using (MemoryStream stream = new MemoryStream())
                {
                    bitmap.Save(stream, ImageFormat.Png);
                    stream.Position = 0;
                    BitmapImage source = new BitmapImage();
                    source.BeginInit();
                    source.CacheOption = BitmapCacheOption.OnLoad;
                    source.StreamSource = stream;
                    source.EndInit();
                    source.Freeze();
                    return source;
                }
            }
        }

        /// <summary>
        /// Throws an <see cref="InvalidOperationException"/> for a file that is no image when only a
        /// thumbnail is wanted.
        /// </summary>
        private Bitmap GetBitmap(int size)
        {
            using (Image picture = ReadPicture())
            {
                if (picture != null)
                {
                    return Scale(picture, size);
                }
            }
            if (FormatOption == ShellThumbnailFormatOption.ThumbnailOnly)
            {
                throw new InvalidOperationException("The file is not a picture, so it has no thumbnail: " + path);
            }
            using (Icon icon = Icon.ExtractAssociatedIcon(path))
            using (Bitmap iconBitmap = icon.ToBitmap())
            {
                return Scale(iconBitmap, size);
            }
        }

        /// <summary>
        /// The file read as a picture, or null when it is none.
        /// </summary>
        private Image ReadPicture()
        {
            try
            {
                using (FileStream stream = File.OpenRead(path))
                using (Image image = Image.FromStream(stream))
                {
                    return new Bitmap(image);
                }
            }
            catch (ArgumentException)
            {
                return null;
            }
            catch (OutOfMemoryException)
            {
                return null;
            }
        }

        private static Bitmap Scale(Image image, int size)
        {
            double ratio = Math.Min(1.0, Math.Min((double)size / image.Width, (double)size / image.Height));
            int width = Math.Max(1, (int)Math.Round(image.Width * ratio));
            int height = Math.Max(1, (int)Math.Round(image.Height * ratio));
            Bitmap scaled = new Bitmap(width, height);
            using (Graphics graphics = Graphics.FromImage(scaled))
            {
                graphics.DrawImage(image, 0, 0, width, height);
            }
            return scaled;
        }
    }
}
