using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace PhotoCollage
{
    public static class ImportImages
    {
        /// <summary>
        /// Each chosen image is shrunk to the configured maximum size, kept in its own format and
        /// sent base64-encoded to the editor, all in one addImages message. A failing file shows a
        /// message and the loop moves on; nothing is sent when no image could be read.
        /// </summary>
        public static void ImportDialog(MainForm mainForm)
        {
            List<Dictionary<string, string>> images = new List<Dictionary<string, string>>();

            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Multiselect = true;
                dialog.Filter = "Images (*.jpg, *.jpeg, *.gif, *.png) | *.jpg; *.jpeg; *.gif; *.png";
                if (dialog.ShowDialog() != DialogResult.OK)
                {
                    return;
                }

                foreach (string path in dialog.FileNames)
                {
                    try
                    {
                        using (Image img = Image.FromFile(path))
                        using (Bitmap bmp = Util.ResizeImage(img, Config.maxImageImportWidth, Config.maxImageImportHeight, true))
                        using (MemoryStream stream = new MemoryStream())
                        {
                            bmp.Save(stream, img.RawFormat);
                            images.Add(new Dictionary<string, string>
                            {
                                { "name", Path.GetFileName(path) },
                                { "imageBase64", Convert.ToBase64String(stream.ToArray()) },
                            });
                        }
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show(Resources.Strings.ImportImageErrorMessage);
                    }
                }
            }

            if (images.Count > 0)
            {
                Dictionary<string, object> obj = new Dictionary<string, object>();
                obj.Add("method", "addImages");
                obj.Add("images", images);
                mainForm.SendToSwf(obj);
            }
        }
    }
}
