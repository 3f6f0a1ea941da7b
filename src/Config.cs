/*
 * Holds the program's names, version and the settings the other classes read: the licence server
 * URL from the app settings, the two sticker folders, one beside the program and one in the user's
 * roaming application data, the virtual host names they are served under, and the size limits for
 * imported pictures.
 */
using System;
using System.Configuration;
using System.IO;
using System.Windows.Forms;

namespace PhotoCollage
{
    public static class Config
    {
        public const string appName = "PhotoCollage";
        public const string appVersion = "1.0.0";
        public const string appRegistryName = "PhotoCollage";

        /// <summary>
        /// The editor page, served from the program's folder under http://embedded.com/.
        /// </summary>
        public const string swfFile = "index.html";

        /// <summary>
        /// Null when the setting is missing; the string concatenation in Activate.Register then
        /// treats it as empty, so the request URL starts with "?action=activate".
        /// </summary>
        public static string startupDistantURL = ConfigurationManager.AppSettings["startupDistantURL"];

        /// <summary>
        /// Static fields rather than constants, so ProgramTest can point them at its temporary
        /// folders.
        /// </summary>
        public static string stickersAppFolderPath = Path.Combine(Application.StartupPath, "stickers");
        public static string stickersUserFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), appName, "stickers");
        public const string stickersAppVirtualDomain = "stickers.embedded.com";
        public const string stickersUserVirtualDomain = "userstickers.embedded.com";

        public const int maxStickerImportWidth = 300;
        public const int maxStickerImportHeight = 300;
        /// <summary>
        /// ImportImages passes these to Util.ResizeImage, so a 4000 x 1000 picture arrives as 2000
        /// x 500.
        /// </summary>
        public const int maxImageImportWidth = 2000;
        public const int maxImageImportHeight = 2000;

        public const string crossFileContent =
            "<?xml version=\"1.0\"?>\n" +
            "<cross-domain-policy>\n" +
            "  <allow-access-from domain=\"*\" />\n" +
            "</cross-domain-policy>";
    }
}
