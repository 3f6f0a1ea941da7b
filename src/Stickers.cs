/*
 * Builds the sticker catalogue sent to the page and imports user images into the user sticker
 * folder. Get lists image files from the app folder and the user folder as two categories, each
 * sticker carrying an http URL on that folder's virtual domain, which MainForm maps to the folder
 * when CEF starts. ImportDialog resizes chosen images and saves them under sequential zero-padded
 * numeric names. CreateUserCrossFileIfNotExist makes sure the user folder and its hidden
 * crossdomain.xml exist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Newtonsoft.Json;
using System.Web;
using System.Drawing;
using System.Windows.Forms;
using PhotoCollage.Utils;
using System.Text.RegularExpressions;

namespace PhotoCollage
{
    /// <summary>
    /// Static helpers; the instance constructor does nothing.
    /// </summary>
    public class Stickers
    {
        public Stickers()
        {

        }

        /// <summary>
        /// App stickers come first, in ascending name order. User stickers come second, in the
        /// default descending order, so the highest-numbered imports are listed first.
        /// </summary>
        public static CatSticker[] Get()
        {
            List<CatSticker> catList = new List<CatSticker>();

            Sticker[] stickersApp = GetImages(Config.stickersAppFolderPath, Config.stickersAppVirtualDomain, "asc");
            catList.Add(new CatSticker(Resources.Strings.VirtualAppStickersFolderName, stickersApp));

            Sticker[] stickersUser = GetImages(Config.stickersUserFolderPath, Config.stickersUserVirtualDomain);
            catList.Add(new CatSticker(Resources.Strings.VirtualUserStickersFolderName, stickersUser));

            return catList.ToArray();
        }

        public static Sticker[] GetImages(string directory, string virtualDomain, string order = "desc")
        {
            DirectoryInfo d = new DirectoryInfo(directory);
            if (!d.Exists)
            {
                return new Sticker[0];
            }

            FileInfo[] files = d.GetFilesByExtensions(new string[] { ".jpg", ".jpeg", ".gif", ".png" });

            Regex regex = new Regex("^[0-9a-z_\\-\\.]+$", RegexOptions.IgnoreCase);
            var validFiles = files.Where(file => regex.IsMatch(file.Name));

            if (order.Equals("desc"))
            {
                validFiles = validFiles.OrderByDescending(f => f.Name);
            }
            else
            {
                validFiles = validFiles.OrderBy(f => f.Name);
            }

            Sticker[] stickers = new Sticker[validFiles.Count()];
            int j = 0;

            foreach (var file in validFiles)
            {
                string url = "http://" + virtualDomain + "/" + HttpUtility.UrlPathEncode(file.Name);
                stickers[j] = new Sticker(file.Name, url);
                j++;
            }

            return stickers;
        }

        /// <summary>
        /// Returns true when at least one file was saved. The next free number is computed for each
        /// file, so files imported in one run get consecutive ids such as 00001 and 00002. A file
        /// that fails to load or save shows an error, and the loop moves on to the next file.
        /// </summary>
        public static bool ImportDialog()
        {
            int totalImported = 0;

            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Multiselect = true;
                dialog.Filter = "Images (*.jpg, *.jpeg, *.gif, *.png) | *.jpg; *.jpeg; *.gif; *.png";
                DialogResult result = dialog.ShowDialog();
                if (result == DialogResult.OK)
                {
                    DirectoryInfo directory = new DirectoryInfo(Config.stickersUserFolderPath);
                    if (!directory.Exists)
                    {
                        directory.Create();
                    }

                    CreateUserCrossFileIfNotExist();

                    foreach (string path in dialog.FileNames)
                    {
                        try
                        {
                            string id = GetNextIdFromDirectory(directory);
                            // Keeps the source extension, so photo.JPG becomes 00004.JPG.
                            string filename = id + Path.GetExtension(path);
                            string filePath = Path.Combine(Config.stickersUserFolderPath, filename);

                            using (Image img = Image.FromFile(path))
                            {
                                string ext = Path.GetExtension(path);
                                // The file is saved in the format the source was decoded from,
                                // whatever its extension.
                                var format = img.RawFormat;

                                using (Bitmap bmp = Util.ResizeImage(img, Config.maxStickerImportWidth, Config.maxStickerImportHeight, true))
                                {
                                    bmp.Save(filePath, format);
                                    totalImported++;
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            MessageBox.Show(Resources.Strings.ImportStickerErrorMessage);
                        }
                    }
                }
            }

            return totalImported > 0;
        }

        /// <summary>
        /// Finds the highest purely numeric name among the image files and returns it plus one,
        /// padded to five digits. For example, 00007.png and 00012.gif give 00013, and a folder
        /// with no numeric names gives 00001.
        /// </summary>
        public static string GetNextIdFromDirectory(DirectoryInfo d)
        {
            float id = 1;

            Regex regex = new Regex("^[0-9]+$", RegexOptions.IgnoreCase);
            var maxFileObj = d.GetFilesByExtensions(new string[] { ".jpg", ".jpeg", ".gif", ".png" })
                .Where(file => regex.IsMatch(Path.GetFileNameWithoutExtension(file.Name)))
                .Select(file => new
                {
                    FileName = file.Name,
                    FileNumber = Int64.Parse(Path.GetFileNameWithoutExtension(file.Name)),
                })
                .OrderByDescending(data => data.FileNumber)
                .FirstOrDefault();

            if (maxFileObj != null)
            {
                id = maxFileObj.FileNumber + 1;
            }

            return id.ToString().PadLeft(5, '0');
        }

        /// <summary>
        /// Creates the user sticker folder if needed, then writes Config.crossFileContent to a
        /// hidden crossdomain.xml only once; an existing file is left untouched.
        /// </summary>
        public static void CreateUserCrossFileIfNotExist()
        {
            if (!Directory.Exists(Config.stickersUserFolderPath))
            {
                Directory.CreateDirectory(Config.stickersUserFolderPath);
            }

            string crossPath = Path.Combine(Config.stickersUserFolderPath, "crossdomain.xml");
            if (!File.Exists(crossPath))
            {
                // Creates an empty file and closes it at once; the writer then fills it.
                File.Create(crossPath).Dispose();
                using (StreamWriter sw = new StreamWriter(crossPath))
                {
                    sw.WriteLine(Config.crossFileContent);
                }
                File.SetAttributes(crossPath, FileAttributes.Hidden);
            }
        }
    }

    /// <summary>
    /// Json.NET serialises public fields under their own names, so the page sees name and url.
    /// </summary>
    public class Sticker
    {
        public string name;
        public string url;

        public Sticker(string _name, string _url)
        {
            this.name = _name;
            this.url = _url;
        }
    }

    /// <summary>
    /// One category for the page: a display name from the resources plus its stickers.
    /// </summary>
    public class CatSticker
    {
        public string name;
        public Sticker[] stickers;

        public CatSticker(string _name, Sticker[] _stickers)
        {
            this.name = _name;
            this.stickers = _stickers;
        }
    }
}
