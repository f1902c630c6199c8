using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;

namespace Manina.Windows.Forms
{
    /// <summary>
    /// For a file in folder D, thumbnails live in D\.gallery\thumb\ and temp extractions in
    /// D\.gallery\tmp\.
    /// </summary>
    class ThumbUtility
    {
        private const string CacheFolderName = ".gallery";
        private static readonly string ThumbFolder = Path.DirectorySeparatorChar + CacheFolderName
            + Path.DirectorySeparatorChar + "thumb" + Path.DirectorySeparatorChar;
        private static readonly string TempFolder = Path.DirectorySeparatorChar + CacheFolderName
            + Path.DirectorySeparatorChar + "tmp" + Path.DirectorySeparatorChar;
        private const int RatingPropertyItem = 18246;

        /// <summary>
        /// PropertyItem has no public constructor, so one is taken from the "rating" template
        /// resource and reused for every save.
        /// </summary>
        internal static PropertyItem ratingProperty;

        /// <summary>
        /// create a directory for thumbnails
        /// </summary>
        /// <param name="dirPath"></param>
        public static void InitializeCache(string dirPath)
        {
            // create a directory named ".gallery"
            Directory.CreateDirectory(dirPath + @"\" + CacheFolderName);

            // create thumbnail store
            Directory.CreateDirectory(dirPath + ThumbFolder);

            // create a temporary folder
            Directory.CreateDirectory(dirPath + TempFolder);
        }

        /// <summary>
        /// determine whether it is an image file
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static bool IsImageFile(string fileName)
        {
            string extension = Path.GetExtension(fileName);
            if (extension == null)
            {
                return false;
            }
            else
            {
                extension = extension.ToLowerInvariant();
            }
            return (extension == ".jpg" || extension == ".png" || extension == ".gif" || extension == ".jpeg");
        }

        /// <summary>
        /// determine whether this file has a thumbnail
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static bool CheckThumbnail(string filePath)
        {
            string cachePath = GetThumbPath(filePath);
            return File.Exists(cachePath);
        }

        /// <summary>
        /// creator of a thumbnail
        /// </summary>
        /// <param name="image"></param>
        /// <returns></returns>
        public static Image GetThumbnail(Image image)
        {
            return Utility.ResizeImage(image, 200, 200);
        }

        public static Image LoadThumbnail(string filePath)
        {
            string cachePath = GetThumbPath(filePath);
            Image result = null;
            try
            {
                using (Image image = Image.FromFile(cachePath))
                {
                    // The copy leaves the cache file unlocked, so SaveThumbnail can overwrite it.
                    // The rating item is set explicitly on the copy.
                    result = new Bitmap(image);
                    result.SetPropertyItem(image.GetPropertyItem(RatingPropertyItem));
                    return result;
                }
            }
            catch (ArgumentException) // thrown when the image is broken
            {
                SaveThumbnail(result, 0, filePath);
                return result;
            }
        }

        /// <summary>
        /// The rating is stored as the two bytes of a ushort, so 3 becomes {0x03, 0x00}. If the
        /// "rating" resource is missing, nothing is saved and no error is raised.
        /// </summary>
        public static void SaveThumbnail(Image thumb, ushort rating, string filePath)
        {
            if (ratingProperty == null)
            {
                System.ComponentModel.ComponentResourceManager resources;
                resources = new System.ComponentModel.ComponentResourceManager(typeof(ThumbUtility));
                Image template = (Image)resources.GetObject("rating");
                if (template != null)
                {
                    ratingProperty = template.GetPropertyItem(RatingPropertyItem);
                } else
                {
                    return;
                }
            }
            ratingProperty.Value = BitConverter.GetBytes(rating);
            thumb.SetPropertyItem(ratingProperty);

            string cachePath = GetThumbPath(filePath);
            thumb.Save(cachePath, ImageFormat.Jpeg);
        }

        public static string GetThumbPath(string filePath)
        {
            // C:\pics\a.zip maps to C:\pics\.gallery\thumb\a.zip.jpg.
            return Path.GetDirectoryName(filePath) + ThumbFolder + Path.GetFileName(filePath) + ".jpg";
        }

        public static string GetFilePath(string thumbPath)
        {
            // This is the inverse of GetThumbPath. It drops the 4 characters of ".jpg" and replaces
            // "\.gallery\thumb\" with one separator, which gives back C:\pics\a.zip.
            return thumbPath.Substring(0, thumbPath.Length - 4).Replace(ThumbFolder, Path.DirectorySeparatorChar.ToString());
        }

        public static string GetTempFolderPath(string filePath)
        {
            // The result ends with a directory separator, so callers append a file name directly.
            // A file already in a temp folder, such as a nested archive, keeps that folder.
            string folder = Path.GetDirectoryName(filePath) + Path.DirectorySeparatorChar;
            return folder.EndsWith(TempFolder) ? folder : Path.GetDirectoryName(filePath) + TempFolder;
        }
    }
}
