/*
 * Loads, sizes, saves and decodes WPF bitmaps. GetPreviewImage reads only the header for the pixel
 * size, scales the decode down within limits, and hands off to LoadPreviewImage. GetImageByUrl and
 * GetResourceImage decode from a URI instead. The file-based loaders return null for a missing or
 * empty file and retry once with IgnoreColorProfile when decoding fails. GetSmallRect and
 * GetNormalRect only compute a display size and never touch pixels. SavePasteImage writes under
 * AppPaths.ImageDir, so AppPaths.Init must run first.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace GaldeTo
{
    public class ImageUtils
    {
        /// <summary>
        /// Upper bound on the longer side of a decoded preview, in pixels.
        /// </summary>
        public const int PreviewMaxPixelDimension = 8192;

        // Encoded images can decode to very large textures; bound resident preview memory.
        private const int PreviewMaxPixelCount = 8000000;

        public static BitmapImage GetPreviewImage(string path, int width)
        {
            if (!File.Exists(path) || new FileInfo(path).Length <= 0)
            {
                return null;
            }

            int sourceWidth;
            int sourceHeight;
            // DelayCreation lets the frame's pixel size be read without decoding the image, and
            // FileShare.ReadWrite allows reading a file another process still has open for
            // writing.
            using (var stream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                var decoder = BitmapDecoder.Create(
                    stream,
                    BitmapCreateOptions.DelayCreation | BitmapCreateOptions.IgnoreColorProfile,
                    BitmapCacheOption.None);
                sourceWidth = decoder.Frames[0].PixelWidth;
                sourceHeight = decoder.Frames[0].PixelHeight;
            }

            // Takes the smallest of three factors: fit the requested width without upscaling, cap
            // the longer side at 8192, and cap the area at 8,000,000 pixels. For example, a
            // 10000×6000 image with width 0 ends at about 0.365, which decodes to 3651×2190.
            var scale = width > 0 ? Math.Min(1d, width / (double)sourceWidth) : 1d;
            scale = Math.Min(scale, PreviewMaxPixelDimension / (double)Math.Max(sourceWidth, sourceHeight));
            scale = Math.Min(scale, Math.Sqrt(PreviewMaxPixelCount / ((double)sourceWidth * (double)sourceHeight)));
            // Floor can reach zero for very thin images, so each side is raised to at least one
            // pixel.
            var decodeWidth = Math.Max(1, (int)Math.Floor(sourceWidth * scale));
            var decodeHeight = Math.Max(1, (int)Math.Floor(sourceHeight * scale));

            try
            {
                return LoadPreviewImage(path, decodeWidth, decodeHeight, BitmapCreateOptions.None);
            }
            catch (Exception)
            {
                // The retry without colour profiles is the last attempt; a second failure
                // propagates to the caller.
                return LoadPreviewImage(path, decodeWidth, decodeHeight, BitmapCreateOptions.IgnoreColorProfile);
            }
        }

        /// <summary>
        /// Decodes to exactly the given width and height; both come from one scale factor, so the
        /// aspect ratio is preserved.
        /// </summary>
        private static BitmapImage LoadPreviewImage(
            string path,
            int width,
            int height,
            BitmapCreateOptions options)
        {
            using (var stream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                var image = new BitmapImage();
                image.BeginInit();
                // OnLoad reads all pixel data before the using block disposes the stream, and
                // Freeze makes the image usable from any thread.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.CreateOptions = options;
                image.DecodePixelWidth = width;
                image.DecodePixelHeight = height;
                image.StreamSource = stream;
                image.EndInit();
                image.Freeze();
                return image;
            }
        }

        /// <summary>
        /// Fits by height first and keeps the bitmap's proportions. For example, 400×400 inside
        /// 300×200 gives 200×200. If the width still overflows, as with 800×200 in 300×200, it
        /// delegates to GetNormalRect.
        /// </summary>
        public static Size GetSmallRect(double maxWidth, double maxHeight, double bitmapWidth, double bitmapHeight)
        {
            var tmpH = Math.Min(bitmapHeight, maxHeight);
            var tmpW = Math.Abs(tmpH - bitmapHeight) < 0.01
                ? bitmapWidth
                : bitmapWidth * tmpH / bitmapHeight;
            if (tmpW > maxWidth)
                return GetNormalRect(maxWidth, maxHeight, bitmapWidth, bitmapHeight);

            tmpW = Math.Max(0, tmpW);
            tmpH = Math.Max(0, tmpH);
            return new Size(tmpW, tmpH);
        }

        /// <summary>
        /// Works out a display size in three steps. It first shrinks both sides so the area is at
        /// most 6,000,000. Portrait or square images at least 500 tall, with a width/height ratio
        /// of 0.33–1, are then set to 500 high. Anything else fits to maxWidth. Finally it clamps
        /// to maxHeight. For example, 600×1000 in 400×800 becomes 300×500.
        /// </summary>
        public static Size GetNormalRect(double maxWidth, double maxHeight, double bitmapWidth, double bitmapHeight)
        {
            var totalPixel = bitmapWidth * bitmapHeight;
            if (totalPixel > 6000000)
            {
                var partition = Math.Sqrt(totalPixel / 6000000);

                bitmapWidth = bitmapWidth / partition;
                bitmapHeight = bitmapHeight / partition;
            }
            var tmpW = Math.Min(maxWidth, bitmapWidth);
            var tmpH = Math.Abs(tmpW - bitmapWidth) < 0.01
                ? bitmapHeight
                : bitmapHeight * tmpW / bitmapWidth;

            var adaption = bitmapWidth > maxWidth;

            // When the height is at least 500 but the ratio is outside 0.33–1, the width-fitted
            // size from above is kept.
            if (bitmapHeight >= 500)
            {
                var imageRatio = bitmapWidth / bitmapHeight;
                if (imageRatio >= 0.33 && imageRatio <= 1)
                {
                    tmpW = bitmapWidth * 500 / bitmapHeight;
                    tmpH = 500;
                }
            }
            else if (adaption)
            {
                tmpW = maxWidth;
                tmpH = bitmapHeight * maxWidth / bitmapWidth;
            }


            tmpW = Math.Max(0, tmpW);
            tmpH = Math.Max(0, tmpH);

            // The final clamp scales the width by the same factor, so the aspect ratio survives.
            if (tmpH > maxHeight)
            {
                tmpW = tmpW * maxHeight / tmpH;
                tmpH = maxHeight;
            }

            return new Size(tmpW, tmpH);
        }
        /// <summary>
        /// 根据路径获取图片
        /// </summary>
        public static BitmapImage GetImageByUrl(string path, int width, BitmapCacheOption option = BitmapCacheOption.Default)
        {
            if (File.Exists(path) && new FileInfo(path).Length > 0)
            {
                var bitmapimage = new BitmapImage();
                bitmapimage.BeginInit();
                bitmapimage.CacheOption = option;
                if (width > 0)
                {
                    bitmapimage.DecodePixelWidth = width;
                }
                bitmapimage.UriSource = new Uri(path);
                try
                {
                    bitmapimage.EndInit();
                    bitmapimage.Freeze();
                }
                catch (Exception)
                {
                    // The fallback rebuilds the image without the caller's cache option and lets a
                    // second failure propagate.
                    bitmapimage = new BitmapImage();
                    bitmapimage.BeginInit();
                    if (width > 0)
                    {
                        bitmapimage.DecodePixelWidth = width;
                    }
                    bitmapimage.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
                    bitmapimage.UriSource = new Uri(path);
                    bitmapimage.EndInit();
                    bitmapimage.Freeze();
                }
                return bitmapimage;
            }
            return null;
        }
        /// <summary>
        /// 获取内置资源图片
        /// </summary>
        public static BitmapImage GetResourceImage(string path, int width = -1)
        {
            var bitmapimage = new BitmapImage();
            bitmapimage.BeginInit();
            if (width > 0)
            {
                bitmapimage.DecodePixelWidth = width;
            }
            Uri uri;
            try
            {
                uri = new Uri(path);
            }
            catch (Exception)
            {
                return null;
            }
            bitmapimage.UriSource = uri;
            try
            {
                bitmapimage.EndInit();
                bitmapimage.Freeze();
            }
            catch (Exception)
            {

                return null;
            }

            return bitmapimage;
        }

        public static string SavePasteImage(BitmapSource image, string name)
        {
            // FileMode.Create overwrites any existing file of that name, and the image is always
            // BMP-encoded, whatever the name's extension.
            var fileName = AppPaths.ImageDir + name;
            using (var stream = new FileStream(fileName, FileMode.Create))
            {
                var encoder = new BmpBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(image));
                encoder.Save(stream);
            }

            return fileName;
        }
        public static ImageSource ConvertBase64ToImageSource(string base64String)
        {
            // 将Base64字符串转换为字节数组
            if (string.IsNullOrEmpty(base64String))
            {
                return null;
            }
            // Convert.FromBase64String throws on malformed input, so only null or empty strings
            // return null.
            byte[] bytes = Convert.FromBase64String(base64String);

            // 使用字节数组创建MemoryStream
            MemoryStream stream = new MemoryStream(bytes);

            // 将MemoryStream转换为ImageSource
            ImageSourceConverter converter = new ImageSourceConverter();
            return (ImageSource)converter.ConvertFrom(stream);
        }
    }
}
