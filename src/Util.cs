/*
 * Helpers shared by the program: converting the editor's JSON object into a typed dictionary,
 * stripping whitespace from base64 text, shrinking images into a box, reading a readable Windows
 * name, and an extension method that lists a folder's files by extension.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using Microsoft.Win32;

namespace PhotoCollage
{
    public static class Util
    {
        /// <summary>
        /// The editor hands its JSON object over as a Dictionary of objects.
        /// </summary>
        public static Dictionary<string, T> ToDictionary<T>(object parameters)
        {
            // Each value goes through Convert.ChangeType, so with T as string a number 110 becomes
            // "110"; a value that cannot be converted throws, and an argument that is not a
            // string-keyed dictionary of objects throws on the cast.
            return ((IDictionary<string, object>)parameters).ToDictionary(entry => entry.Key, entry => (T)Convert.ChangeType(entry.Value, typeof(T)));
        }

        public static string FixBase64ForImage(string image)
        {
            // Drops every whitespace character, line breaks included, and keeps all other
            // characters in order.
            return new string(image.Where(c => !char.IsWhiteSpace(c)).ToArray());
        }

        /// <summary>
        /// A new Bitmap no larger than width x height. With keepRatio, both sides shrink by the same
        /// factor; an image already within the box keeps its size.
        /// </summary>
        public static Bitmap ResizeImage(Image image, int width, int height, bool keepRatio)
        {
            // Without keepRatio each side is clamped on its own, so a 3000 x 1000 image in a 2000
            // x 2000 box becomes 2000 x 1000 and is stretched to fit.
            int newWidth = Math.Min(image.Width, width);
            int newHeight = Math.Min(image.Height, height);
            if (keepRatio)
            {
                // The ratio is capped at 1 so an image is never enlarged; 3000 x 1000 in 2000 x
                // 2000 gives min(0.667, 2) = 0.667, which yields 2000 x 667.
                double ratio = Math.Min(1, Math.Min((double)width / image.Width, (double)height / image.Height));
                // Math.Max keeps a very thin image from rounding to a side of 0.
                newWidth = Math.Max(1, (int)Math.Round(image.Width * ratio));
                newHeight = Math.Max(1, (int)Math.Round(image.Height * ratio));
            }

            // The caller owns the new bitmap and must dispose it; the source image is only read.
            Bitmap bitmap = new Bitmap(newWidth, newHeight);
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                graphics.DrawImage(image, 0, 0, newWidth, newHeight);
            }

            return bitmap;
        }

        public static string GetFriendlyOsName()
        {
            try
            {
                // The using has no braces, so it covers the if below and the key is closed after
                // the value is read.
                using (RegistryKey rK = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion", false))
                if (rK != null && rK.GetValue("ProductName") != null)
                {
                    return (string)rK.GetValue("ProductName");
                }
            }
            catch (Exception e) { }

            // Used when the key or the ProductName value is missing, or reading the registry
            // throws.
            return Environment.OSVersion.ToString();
        }
    }
}

namespace PhotoCollage.Utils
{
    public static class DirectoryInfoExtensions
    {
        public static FileInfo[] GetFilesByExtensions(this DirectoryInfo directory, params string[] extensions)
        {
            // FileInfo.Extension includes the dot, so extensions are passed as ".png"; matching
            // ignores case and looks only at the folder itself, not its subfolders.
            return directory.GetFiles().Where(file => extensions.Contains(file.Extension, StringComparer.OrdinalIgnoreCase)).ToArray();
        }
    }
}
