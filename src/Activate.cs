using System;
using System.Collections.Generic;
using System.Net;
using System.Web;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PhotoCollage
{
    /// <summary>
    /// The full version's activation: an email and a serial that the licence server accepted, kept
    /// under the program's registry key.
    /// </summary>
    public static class Activate
    {
        private static string regPath = "Software\\" + Config.appRegistryName;

        /// <summary>
        /// Returns the saved "email" and "serial", or null when the program is not activated.
        /// </summary>
        public static Dictionary<string, object> Check()
        {
            using (RegistryKey rK = Registry.CurrentUser.OpenSubKey(regPath, false))
            {
                string email = rK == null ? null : rK.GetValue("Email") as string;
                string serial = rK == null ? null : rK.GetValue("Serial") as string;
                if (email == null || serial == null)
                {
                    return null;
                }

                return new Dictionary<string, object> { { "email", email }, { "serial", serial } };
            }
        }

        public static void Remove()
        {
            using (RegistryKey rK = Registry.CurrentUser.OpenSubKey(regPath, true))
            {
                if (rK != null)
                {
                    rK.DeleteValue("Email", false);
                    rK.DeleteValue("Serial", false);
                }
            }
        }

        /// <summary>
        /// Asks the licence server and saves the activation only when it answers {"success": true}.
        /// No answer or an unreadable one counts as a refusal.
        /// </summary>
        public static bool Register(string email, string serial)
        {
            string url = Config.startupDistantURL + "?action=activate" +
                "&appEmail=" + HttpUtility.UrlEncode(email) +
                "&appSerial=" + HttpUtility.UrlEncode(serial);
            try
            {
                using (WebClient client = new WebClient())
                {
                    JObject jsonObj = (JObject)JsonConvert.DeserializeObject(client.DownloadString(url));
                    if (jsonObj["success"] == null || !(bool)jsonObj["success"])
                    {
                        return false;
                    }
                }
            }
            catch (Exception e)
            {
                return false;
            }

            using (RegistryKey rK = Registry.CurrentUser.CreateSubKey(regPath))
            {
                rK.SetValue("Email", email);
                rK.SetValue("Serial", serial);
            }

            return true;
        }
    }
}
