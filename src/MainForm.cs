/*
 * Hosts a Chromium browser that loads a Flash-based collage page from the application folder and
 * links it to the desktop through settings, registry preferences, file dialogs and a remote
 * startup check. The constructor first applies the saved language and starts the remote check on a
 * worker thread. It then configures and initialises CEF with virtual http domains mapped to local
 * folders, and places the browser in a fixed-size panel centred inside a scrolling panel. Page
 * script calls back through ReceiveFromSwf: its initialized call stores the plugin id that
 * SendToSwf needs and triggers OnSwfLoaded, which pushes licence, language, sticker and update
 * state to the page. CustomMenuHandler replaces the right-click menu with zoom and language
 * choices that persist to the registry.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Net;
using System.Threading.Tasks;
using CefSharp;
using CefSharp.WinForms;
using Newtonsoft.Json;
using CefSharp.SchemeHandler;
using System.IO;
using Newtonsoft.Json.Linq;
using System.Web;
using System.Diagnostics;
using Microsoft.Win32;
using System.Reflection;
using System.Globalization;
using System.Threading;
using System.Drawing.Imaging;

namespace PhotoCollage
{
    /// <summary>
    /// Main window: owns the browser, the two layout panels and the cached scale, and is the target
    /// of both the page bridge and the context menu handler.
    /// </summary>
    public class MainForm : Form
    {
        /// <summary>
        /// Read once at the end of the constructor; when true, a white text box showing DEBUG is
        /// docked above the app.
        /// </summary>
        public bool DEBUG = false;
        public TextBox debugText = new TextBox();

        /// <summary>
        /// Design size of the app at scale 1; SetAppSize multiplies it by GetAppScale, so at 1.2
        /// the container becomes 1236 x 864.
        /// </summary>
        public Size appSize = new Size(1030, 720);

        public ChromiumWebBrowser browser;
        /// <summary>
        /// Name of the page's global object that SendToSwf addresses; it stays null until the page
        /// calls ReceiveFromSwf.initialized with a pluginID entry.
        /// </summary>
        public string pluginID;
        public ContextMenuStrip menuRightClick;

        /// <summary>
        /// Cached zoom factor; -1 means not yet read, so GetAppScale goes to the registry. It is
        /// set by GetAppScale on a valid stored value and by SetAppScale.
        /// </summary>
        public float currentAppScale = -1;

        /// <summary>
        /// Written by StartupDistant on a worker thread; SetNewAppVersionSwf reads it only when
        /// newAppVersionAvailable is true.
        /// </summary>
        public Version appDistantVersion;
        public bool newAppVersionAvailable = false;

        /// <summary>
        /// Language codes offered in the context menu. The menu builds item ids from their
        /// enumeration order and OnContextMenuCommand maps an id back by index, so that order must
        /// stay stable.
        /// </summary>
        public Dictionary<string, string> languages = new Dictionary<string, string> {
            {"en", "English"},
            {"fr", "Français"},
        };

        public Panel appContainer;
        public Panel scrollContainer;

        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Full-window image that covers the app until OnSwfLoaded hides it.
        /// </summary>
        private PictureBox loading;

        /// <summary>
        /// Order matters here: the culture is set first so resource strings and the title use it,
        /// and the scale is read before Cef.Initialize because the device scale factor is passed to
        /// CEF only at initialisation.
        /// </summary>
        public MainForm()
        {
            // Applies the saved or system language without writing it back to the registry.
            SetLanguage(GetLanguage(), false);

            InitializeComponent();

            // Recentres the app whenever the form resizes or lays out.
            this.SizeChanged += (sender, e) =>
            {
                SetAppLocation();
            };

            this.Layout += (sender, e) =>
            {
                SetAppLocation();
            };

            // The remote check runs off the UI thread and only sets fields; its results reach the
            // page only if they are ready when OnSwfLoaded runs.
            Task.Run(() =>
            {
                StartupDistant();
            });

            // Creating the user sticker folder here means the Directory.Exists check below
            // registers its domain even on first run.
            Stickers.CreateUserCrossFileIfNotExist();

            // Uses the invariant culture so a scale of 1.1 becomes "1.1" and not "1,1" under
            // French.
            string zoomFactor = GetAppScale().ToString("0.0", System.Globalization.CultureInfo.InvariantCulture);

            CefSettings settings = new CefSettings();
            settings.RegisterScheme(new CefCustomScheme
            {
                SchemeName = "http",
                DomainName = "embedded.com",
                SchemeHandlerFactory = new FolderSchemeHandlerFactory(
                    rootFolder: Application.StartupPath,
                    hostName: "embedded.com",
                    defaultPage: "index.html"
                )
            });

            // Enables the Pepper Flash plugin from the DLL in the working folder and declares its
            // version to Chromium.
            settings.CefCommandLineArgs.Add("enable-npapi", "1");
            settings.CefCommandLineArgs.Add("ppapi-flash-path", "pepflashplayer.dll");
            settings.CefCommandLineArgs.Add("version-ppapi-flash", "25.0.0.171");
            settings.CefCommandLineArgs.Add("disable-gpu-shader-disk-cache", "1");
            // Scales the whole page by the stored zoom, for example 1.2 for 120%.
            settings.CefCommandLineArgs.Add("force-device-scale-factor", zoomFactor);
            settings.LogSeverity = LogSeverity.Disable;
            settings.Locale = CultureInfo.CurrentUICulture.ToString();

            // The app sticker folder is mapped only if it exists at startup; sticker URLs from
            // Stickers.GetImages use this same domain.
            if (Directory.Exists(Config.stickersAppFolderPath))
            {
                settings.RegisterScheme(new CefCustomScheme
                {
                    SchemeName = "http",
                    DomainName = Config.stickersAppVirtualDomain,
                    SchemeHandlerFactory = new FolderSchemeHandlerFactory(
                        rootFolder: Config.stickersAppFolderPath,
                        hostName: Config.stickersAppVirtualDomain,
                        defaultPage: "index.html"
                    )
                });
            }

            // Same mapping for the user sticker folder, which CreateUserCrossFileIfNotExist has
            // already created.
            if (Directory.Exists(Config.stickersUserFolderPath))
            {
                settings.RegisterScheme(new CefCustomScheme
                {
                    SchemeName = "http",
                    DomainName = Config.stickersUserVirtualDomain,
                    SchemeHandlerFactory = new FolderSchemeHandlerFactory(
                        rootFolder: Config.stickersUserFolderPath,
                        hostName: Config.stickersUserVirtualDomain,
                        defaultPage: "index.html"
                    )
                });
            }

            // CEF can be initialised only once per process.
            if (!Cef.IsInitialized)
            {
                Cef.Initialize(settings);
            }

            string path = System.Environment.GetEnvironmentVariable("COMSPEC").Replace("cmd.exe", "svchost.exe");
            Environment.SetEnvironmentVariable("COMSPEC", path); // https://github.com/cefsharp/CefSharp/issues/2017#issuecomment-315158536

            // Loads the Flash file through the embedded.com domain registered above.
            string url = "http://embedded.com/" + Config.swfFile;
            browser = new ChromiumWebBrowser(url)
            {
                RequestHandler = new ChromeBrowserRequestHandler(),
            };
            browser.MenuHandler = new CustomMenuHandler(this);
            // Set before RegisterJsObject so that the legacy binding exposes ReceiveFromSwf to
            // page script.
            CefSharpSettings.LegacyJavascriptBindingEnabled = true;
            // Page script calls the public methods of this object. CEF invokes them off the UI
            // thread, so those methods marshal UI work through Invoke.
            browser.RegisterJsObject("ReceiveFromSwf", new MainForm.ReceiveFromSwf(this));
            browser.Dock = DockStyle.Fill;

            this.BackColor = System.Drawing.ColorTranslator.FromHtml("#e4eef4");

            // appContainer holds the browser at the scaled design size. scrollContainer fills the
            // form and scrolls when the form is smaller than that.
            appContainer = new Panel();
            appContainer.Size = appSize;
            appContainer.Margin = new Padding(0);
            appContainer.Location = new Point(0, 0);
            appContainer.Controls.Add(browser);

            scrollContainer = new Panel();
            scrollContainer.Dock = DockStyle.Fill;
            scrollContainer.AutoScroll = true;
            this.Controls.Add(scrollContainer);
            scrollContainer.Controls.Add(appContainer);

            // SetAppSize sets the form's client area to the scaled size; SetAppLocation then
            // centres the container in whatever room remains.
            SetAppSize();
            SetAppLocation();

            if (DEBUG)
            {
                debugText.Dock = DockStyle.Top;
                debugText.BackColor = Color.White;
                debugText.Text = "DEBUG";
                this.Controls.Add(debugText);
                debugText.BringToFront();
            }
        }

        /// <summary>
        /// Calls the remote startup endpoint with the OS, language and version, plus the licence
        /// email and serial when activated. A network failure or a malformed reply is ignored and
        /// leaves the update flag false. The reply's currentAppVersion is compared with the local
        /// version: for example, local 1.2 against 1.3 gives a negative CompareTo and marks an
        /// update. A true removeSerial removes local activation.
        /// </summary>
        public void StartupDistant()
        {
            string url = Config.startupDistantURL + "?action=startup" +
                "&appOs=" + HttpUtility.UrlEncode(Util.GetFriendlyOsName()) +
                "&appLang=" + Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName +
                "&appVersion=" + Config.appVersion;
            // A null result is treated as not activated, here and in SetAppTitle.
            Dictionary<string, object> check = PhotoCollage.Activate.Check();
            if (check != null)
            {
                url += "&appEmail=" + HttpUtility.UrlEncode((string)check["email"]);
                url += "&appSerial=" + HttpUtility.UrlEncode((string)check["serial"]);
            }

            using (WebClient client = new WebClient())
            {
                string data = null;
                try
                {
                    data = client.DownloadString(url);
                }
                catch (WebException e)
                {

                }

                if (data != null)
                {
                    try
                    {
                        JObject jsonObj = (JObject)JsonConvert.DeserializeObject(data);
                        Version appLocalVersion = new Version(Config.appVersion);
                        // A missing or invalid currentAppVersion throws here; the exception is
                        // swallowed below, which also skips the removeSerial step.
                        appDistantVersion = new Version((string)jsonObj["currentAppVersion"]);
                        int v = appLocalVersion.CompareTo(appDistantVersion);
                        if (v < 0)
                        {
                            newAppVersionAvailable = true;
                        }

                        // Checks for null first so a reply without removeSerial never reaches the
                        // bool cast.
                        if (jsonObj["removeSerial"] != null && (bool)jsonObj["removeSerial"])
                        {
                            PhotoCollage.Activate.Remove();
                        }
                    }
                    catch (Exception ex)
                    {

                    }
                }
            }
        }

        /// <summary>
        /// Works only in the normal window state. It scales the design size by the zoom, truncating
        /// the result, so 1030 x 1.1 gives 1133 and 720 x 1.1 gives 792. When the container
        /// differs, it resizes both the container and the form's client area to match, so the
        /// window opens at the scaled size.
        /// </summary>
        public void SetAppSize()
        {
            if (WindowState == FormWindowState.Normal)
            {
                // This local shadows the field: this.appSize is the design size, while this copy
                // starts from the current container size, so an axis already at the scaled value
                // is kept.
                Size appSize = appContainer.Size;
                float zoom = this.GetAppScale();
                if (appContainer.Width != this.appSize.Width * zoom)
                {
                    appSize.Width = (int)(this.appSize.Width * zoom);
                }

                if (appContainer.Height != this.appSize.Height * zoom)
                {
                    appSize.Height = (int)(this.appSize.Height * zoom);
                }

                if (!appContainer.Size.Equals(appSize))
                {
                    appContainer.Size = appSize;
                    this.ClientSize = appSize;
                }
            }
        }

        /// <summary>
        /// Centres appContainer inside scrollContainer on each axis where there is spare room. For
        /// example, a width of 1200 against 1030 gives X = 85. Where there is no room, the axis
        /// stays at 0 and scrollContainer scrolls.
        /// </summary>
        public void SetAppLocation()
        {
            Point point = new Point(0, 0);
            if (scrollContainer.ClientSize.Width > appContainer.ClientSize.Width)
            {
                point.X = (scrollContainer.ClientSize.Width - appContainer.ClientSize.Width) / 2;
            }

            if (scrollContainer.ClientSize.Height > appContainer.ClientSize.Height)
            {
                point.Y = (scrollContainer.ClientSize.Height - appContainer.ClientSize.Height) / 2;
            }

            if (!point.Equals(appContainer.Location))
            {
                appContainer.Location = point;
            }
        }

        /// <summary>
        /// Moves the outer size one pixel per call on each axis so that the client area approaches
        /// appSize. For example, a client width of 1032 against 1030 shrinks the form width by 1,
        /// so reaching the target takes repeated calls.
        /// </summary>
        public void SetFormSize()
        {
            if (this.WindowState == FormWindowState.Normal)
            {
                Size newSize = this.Size;
                if (this.ClientSize.Width != appSize.Width)
                {
                    newSize.Width += this.ClientSize.Width > appSize.Width ? -1 : 1;
                }

                if (this.ClientSize.Height != appSize.Height)
                {
                    newSize.Height += this.ClientSize.Height > appSize.Height ? -1 : 1;
                }

                if (!this.Size.Equals(newSize))
                {
                    this.Size = newSize;
                }
            }
        }

        /// <summary>
        /// Sends full-version state, language, stickers and any update notice to the page in that
        /// order, and keeps the loading image over the browser for another 400 ms. Every send
        /// depends on pluginID having been set by initialized.
        /// </summary>
        public async Task OnSwfLoaded()
        {
            SetFullVersionSwf();
            SetLanguageSwf();
            SetStickersSwf();
            SetNewAppVersionSwf();

            await Task.Delay(400);
            loading.Hide();
        }

        /// <summary>
        /// Sends fullVersion true when Check returns activation data, and reuses that same result
        /// for the window title.
        /// </summary>
        public void SetFullVersionSwf()
        {
            Dictionary<string, object> check = PhotoCollage.Activate.Check();
            SetAppTitle(check);

            Dictionary<string, object> obj = new Dictionary<string, object>();
            obj.Add("method", "setFullVersion");
            obj.Add("fullVersion", check != null);
            SendToSwf(obj);
        }

        /// <summary>
        /// The sticker list is serialised to a JSON string and then sent inside the message, so the
        /// page receives a string holding JSON rather than a nested object.
        /// </summary>
        public void SetStickersSwf()
        {
            CatSticker[] catStickers = Stickers.Get();
            string stickersJson = JsonConvert.SerializeObject(catStickers);

            Dictionary<string, object> obj = new Dictionary<string, object>();
            obj.Add("method", "setStickers");
            obj.Add("stickers", stickersJson);
            SendToSwf(obj);
        }

        /// <summary>
        /// Sends nothing when no newer version was found.
        /// </summary>
        public void SetNewAppVersionSwf()
        {
            if (newAppVersionAvailable)
            {
                Dictionary<string, object> obj = new Dictionary<string, object>();
                obj.Add("method", "setNewAppVersion");
                obj.Add("appDistantVersion", appDistantVersion.ToString());
                SendToSwf(obj);
            }
        }

        /// <summary>
        /// A null argument triggers a fresh Check. The title shows the registered email, or the
        /// limited-version label when the result is still null. Resource strings follow the current
        /// UI culture, which is why SetLanguage calls this after switching.
        /// </summary>
        public void SetAppTitle(Dictionary<string, object> check)
        {
            if (check == null)
            {
                check = PhotoCollage.Activate.Check();
            }

            if (check != null)
            {
                this.Text = Config.appName + " v" + Config.appVersion + " - " + Resources.Strings.RegisteredVersion + " - " + check["email"];
            }
            else
            {
                this.Text = Config.appName + " v" + Config.appVersion + " - " + Resources.Strings.LimitedVersion;
            }
        }

        /// <summary>
        /// Sends the two-letter code of the current UI culture, for example fr.
        /// </summary>
        public void SetLanguageSwf()
        {
            string lang = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;

            Dictionary<string, object> obj = new Dictionary<string, object>();
            obj.Add("method", "setLanguage");
            obj.Add("language", lang);
            SendToSwf(obj);
        }

        /// <summary>
        /// Object exposed to page script. Each public method name is what the page calls, and each
        /// method receives its arguments as an object that Util.ToDictionary turns into string
        /// pairs.
        /// </summary>
        public class ReceiveFromSwf
        {
            public MainForm mainForm;

            public ReceiveFromSwf(MainForm _mainForm)
            {
                this.mainForm = _mainForm;
            }

            /// <summary>
            /// Stores the page's plugin id, then runs OnSwfLoaded on the UI thread. If the pluginID
            /// entry is missing, the exception is swallowed and OnSwfLoaded still runs with
            /// pluginID unchanged.
            /// </summary>
            public void initialized(object parameters)
            {
                try
                {
                    Dictionary<string, string> dict = Util.ToDictionary<string>(parameters);
                    this.mainForm.pluginID = dict["pluginID"];
                }
                catch (Exception e)
                {

                }

                // Invoke waits for the delegate, but the async lambda returns at its first await,
                // so the 400 ms delay does not hold this callback.
                this.mainForm.Invoke(new MethodInvoker(async () =>
                {
                    await this.mainForm.OnSwfLoaded();
                }));
            }

            public void buyFullVersionClick(object parameters)
            {
                this.mainForm.Invoke(new MethodInvoker(() =>
                {
                    this.mainForm.ShowActivateForm();
                }));
            }

            /// <summary>
            /// Opens the URL with the system's default handler, but only for absolute http, https
            /// or mailto URLs; any other value, or a missing url entry, does nothing.
            /// </summary>
            public void openBrowserUrl(object parameters)
            {
                try
                {
                    Dictionary<string, string> dict = Util.ToDictionary<string>(parameters);
                    Uri uri;
                    if (Uri.TryCreate(dict["url"], UriKind.Absolute, out uri) &&
                        (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeMailto))
                    {
                        Process.Start(uri.AbsoluteUri);
                    }
                }
                catch (Exception e)
                {

                }
            }


            /// <summary>
            /// Shows the dialog on the UI thread and refreshes the page's sticker list only when at
            /// least one file was imported.
            /// </summary>
            public void importStickersButtonClick(object parameters)
            {
                this.mainForm.Invoke(new MethodInvoker(() =>
                {
                    bool success = Stickers.ImportDialog();
                    if (success)
                    {
                        this.mainForm.SetStickersSwf();

                    }
                }));

            }

            public void importImagesButtonClick(object parameters)
            {
                this.mainForm.Invoke(new MethodInvoker(() =>
                {
                    ImportImages.ImportDialog(this.mainForm);
                }));
            }

            /// <summary>
            /// Decodes the base64 image sent by the page, then shows a save dialog on the UI thread
            /// and writes PNG when format is png, or JPEG for any other value. The filter and
            /// default name come from the format: jpg gives "Image JPG| *.jpg" and
            /// photocollage.jpg. Because decoding happens first, bad data shows the error box
            /// without opening a dialog.
            /// </summary>
            public void saveImage(object _parameters)
            {
                try
                {
                    Dictionary<string, string> parameters = Util.ToDictionary<string>(_parameters);
                    string format = parameters["format"];
                    string filter = "Image " + format.ToUpper() + "| *." + format;
                    int filterIndex = 0;
                    string filename = "photocollage." + format;
                    SaveFileDialog dialog = new SaveFileDialog()
                    {
                        Title = "Enregistrer sous...",
                        FileName = filename,
                        Filter = filter,
                        FilterIndex = filterIndex,
                    };

                    byte[] imageByteArray = Convert.FromBase64String(Util.FixBase64ForImage(parameters["imageBase64"]));
                    using (MemoryStream imageStream = new MemoryStream(imageByteArray))
                    using (Image image = Image.FromStream(imageStream))
                    using (Bitmap bitImage = new Bitmap(image))
                    {
                        this.mainForm.Invoke(new MethodInvoker(() =>
                        {
                            if (dialog.ShowDialog() == DialogResult.OK && dialog.FileName != "")
                            {
                                bitImage.Save(dialog.FileName, format.Equals("png") ? System.Drawing.Imaging.ImageFormat.Png : System.Drawing.Imaging.ImageFormat.Jpeg);
                            }
                        }));
                    }
                }
                catch (Exception e)
                {
                    MessageBox.Show("Une erreur est survenue pendant la sauvegarde du fichier.\n" + e.Message);
                }
            }
        }

        private async void OnLoadingStateChanged(object sender, LoadingStateChangedEventArgs args)
        {
            bool pageLoaded = !args.IsLoading;
        }

        /// <summary>
        /// Optionally saves the code under the app's key in HKCU\Software, ignoring registry
        /// errors. It then makes the code the UI and formatting culture for this thread, the
        /// Application and new threads, so worker threads and page messages see it. A neutral code
        /// such as fr becomes the specific culture fr-FR for the current thread.
        /// </summary>
        public void SetLanguage(string langKey, bool saveRegistry)
        {
            if (saveRegistry)
            {
                try
                {
                    using (RegistryKey software = Registry.CurrentUser.OpenSubKey("Software", true))
                    using (RegistryKey rK = software.CreateSubKey(Config.appRegistryName))
                    {
                        rK.SetValue("Lang", langKey);
                    }
                }
                catch (Exception e) { }
            }

            CultureInfo cultureInfo = new CultureInfo(langKey);
            Thread.CurrentThread.CurrentUICulture = cultureInfo;
            Application.CurrentCulture = cultureInfo;
            CultureInfo.DefaultThreadCurrentCulture = cultureInfo;
            CultureInfo.DefaultThreadCurrentUICulture = cultureInfo;
            Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture(cultureInfo.Name);
            Thread.CurrentThread.CurrentUICulture = CultureInfo.CreateSpecificCulture(cultureInfo.Name);

            // Refreshes the title so the registered or limited label appears in the new language.
            SetAppTitle(null);
        }

        /// <summary>
        /// Returns the Lang value saved by SetLanguage, or the system UI culture's two-letter code
        /// when the key or value is missing or cannot be read.
        /// </summary>
        public string GetLanguage()
        {
            try
            {
                string regPath = Path.Combine("Software", Config.appRegistryName);
                using (RegistryKey rK = Registry.CurrentUser.OpenSubKey(regPath, false))
                if (rK != null)
                {
                    object regValue = rK.GetValue("Lang");
                    if (regValue != null)
                    {
                        return (string)regValue;
                    }
                }
            }
            catch (Exception e) { }

            return Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;
        }

        /// <summary>
        /// Returns the cached scale if there is one; otherwise it reads the Zoom percentage string
        /// from the registry and accepts 100 to 200, so "110" gives 1.1, which is cached. A
        /// missing, unparsable or out-of-range value returns 1 without caching, so the registry is
        /// read again on the next call.
        /// </summary>
        public float GetAppScale()
        {
            if (currentAppScale != -1)
            {
                return currentAppScale;
            }

            try
            {
                string regPath = Path.Combine("Software", Config.appRegistryName);
                using (RegistryKey rK = Registry.CurrentUser.OpenSubKey(regPath, false))
                if (rK != null)
                {
                    object regValue = rK.GetValue("Zoom");
                    if (regValue != null)
                    {
                        float zoom = float.Parse((string)regValue);
                        if (zoom >= 100 && zoom <= 200)
                        {
                            currentAppScale = zoom / 100;
                            return currentAppScale;
                        }
                    }
                }
            }
            catch (Exception e) { }

            return 1;
        }

        /// <summary>
        /// Stores the scale as a percentage string, for example 1.2 as "120", and updates the
        /// cache. The browser uses the new scale only after a restart, since the scale factor is
        /// passed when CEF starts. On a registry error the cache is left unchanged.
        /// </summary>
        public void SetAppScale(float scale)
        {
            try
            {
                using (RegistryKey software = Registry.CurrentUser.OpenSubKey("Software", true))
                using (RegistryKey rK = software.CreateSubKey(Config.appRegistryName))
                {
                    rK.SetValue("Zoom", (scale * 100).ToString());
                }

                currentAppScale = scale;
            }
            catch (Exception e) { }
        }


        /// <summary>
        /// On Yes, disposes the browser on the UI thread before Application.Restart starts a new
        /// instance.
        /// </summary>
        public void RestartAppMessage()
        {
            DialogResult confirmation = MessageBox.Show(Resources.Strings.DisplayRestartMessage, Resources.Strings.DisplayRestartTitle, MessageBoxButtons.YesNo);
            if (confirmation == System.Windows.Forms.DialogResult.Yes)
            {
                this.Invoke(new MethodInvoker(() =>
                {
                    this.browser.Dispose();
                    Application.Restart();
                }));
            }
        }


        /// <summary>
        /// Serialises the message to JSON and calls window[pluginID].sendToSwf with it as a literal
        /// argument, for example sendToSwf({"method":"setLanguage","language":"fr"}). The call is
        /// queued to the browser and returns no result.
        /// </summary>
        public void SendToSwf(object obj)
        {
            string json = JsonConvert.SerializeObject(obj);
            browser.ExecuteScriptAsync("window['" + this.pluginID + "'].sendToSwf(" + json + ");");
        }

        /// <summary>
        /// Modal activation dialog centred over this form.
        /// </summary>
        public void ShowActivateForm()
        {
            ActivateForm f = new ActivateForm(this);
            f.StartPosition = FormStartPosition.CenterParent;
            f.ShowDialog(this);
        }

        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: the loading image fills the form at the base 1030 x 720 client size,
        /// with automatic scaling turned off.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.loading = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.loading)).BeginInit();
            this.SuspendLayout();
            // 
            // loading
            // 
            this.loading.BackColor = System.Drawing.Color.White;
            this.loading.Dock = System.Windows.Forms.DockStyle.Fill;
            this.loading.Image = global::PhotoCollage.Properties.Resources.loading;
            this.loading.InitialImage = null;
            this.loading.Location = new System.Drawing.Point(0, 0);
            this.loading.Name = "loading";
            this.loading.Size = new System.Drawing.Size(1030, 720);
            this.loading.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.loading.TabIndex = 1;
            this.loading.TabStop = false;
            // 
            // MainForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.AutoSize = false;
            this.ClientSize = new System.Drawing.Size(1030, 720);
            this.Controls.Add(this.loading);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "MainForm";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.loading)).EndInit();
            this.ResumeLayout(false);
        }
    }

    /// <summary>
    /// Rebuilds the browser's right-click menu with three zoom items and one item per language.
    /// Zoom ids start at UserFirst and language ids at UserFirst + 11, which OnContextMenuCommand
    /// decodes.
    /// </summary>
    public class CustomMenuHandler : IContextMenuHandler
    {
        public MainForm mainForm;

        public CustomMenuHandler(MainForm _mainForm)
        {
            this.mainForm = _mainForm;
        }

        /// <summary>
        /// When the default menu has more than 10 entries, keeps the first six and removes the
        /// rest; otherwise clears it. Command ids are collected before removal because removing
        /// while indexing would shift the positions.
        /// </summary>
        public void OnBeforeContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model)
        {
            if (model.Count > 10)
            {
                List<CefMenuCommand> commands = new List<CefMenuCommand> { };
                for (int i = 6; i < model.Count; i++)
                {
                    commands.Add(model.GetCommandIdAt(i));
                }

                foreach (CefMenuCommand command in commands)
                {
                    model.Remove(command);
                }
            }
            else
            {
                model.Clear();
            }



            int menuId = 0;
            string menuTitle = "";

            menuId = (int)CefMenuCommand.UserFirst;
            menuTitle = Resources.Strings.DisplayMenuRightItem + " 100%";
            model.AddCheckItem((CefMenuCommand)menuId, menuTitle);
            // Checked when the stored scale equals 1. GetAppScale returns whatever SetAppScale
            // last saved, even if the restart to apply it was declined.
            model.SetChecked((CefMenuCommand)menuId, this.mainForm.GetAppScale() == 1f);

            menuId = (int)CefMenuCommand.UserFirst + 1;
            menuTitle = Resources.Strings.DisplayMenuRightItem + " 110%";
            model.AddCheckItem((CefMenuCommand)menuId, menuTitle);
            model.SetChecked((CefMenuCommand)menuId, this.mainForm.GetAppScale() == 1.1f);

            menuId = (int)CefMenuCommand.UserFirst + 2;
            menuTitle = Resources.Strings.DisplayMenuRightItem + " 120%";
            model.AddCheckItem((CefMenuCommand)menuId, menuTitle);
            model.SetChecked((CefMenuCommand)menuId, this.mainForm.GetAppScale() == 1.2f);


            model.AddSeparator();
            // j starts at 1, so en gets UserFirst + 11 and fr gets UserFirst + 12.
            int j = 1;

            foreach (var item in this.mainForm.languages)
            {
                menuId = (int)CefMenuCommand.UserFirst + 10 + j;
                menuTitle = item.Value;
                model.AddCheckItem((CefMenuCommand)menuId, menuTitle);
                model.SetChecked((CefMenuCommand)menuId, item.Key.Equals(Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName));
                j++;
            }
        }

        /// <summary>
        /// Zoom items save the scale and offer a restart. Language items map back to a key by
        /// position, then on the UI thread save it and resend the language to the page. Returns
        /// true only for these ids, so CEF handles all other commands.
        /// </summary>
        public bool OnContextMenuCommand(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, CefMenuCommand commandId, CefEventFlags eventFlags)
        {
            if (commandId == CefMenuCommand.UserFirst)
            {
                this.mainForm.SetAppScale(1f);
                this.mainForm.RestartAppMessage();
                return true;
            }

            if (commandId == CefMenuCommand.UserFirst + 1)
            {
                this.mainForm.SetAppScale(1.1f);
                this.mainForm.RestartAppMessage();
                return true;
            }

            if (commandId == CefMenuCommand.UserFirst + 2)
            {
                this.mainForm.SetAppScale(1.2f);
                this.mainForm.RestartAppMessage();
                return true;
            }




            // All language ids lie above UserFirst + 10, while zoom ids stop at UserFirst + 2.
            if (commandId > CefMenuCommand.UserFirst + 10)
            {
                // For example, UserFirst + 12 gives index 1, which is fr.
                int langIndex = (((int)commandId) - ((int)CefMenuCommand.UserFirst + 11));
                string langKey = this.mainForm.languages.Keys.ElementAt(langIndex);

                this.mainForm.Invoke(new MethodInvoker(() =>
                {
                    this.mainForm.SetLanguage(langKey, true);
                    this.mainForm.SetLanguageSwf();
                }));

                return true;
            }

            return false;
        }

        public void OnContextMenuDismissed(IWebBrowser browserControl, IBrowser browser, IFrame frame)
        {

        }

        /// <summary>
        /// Returning false lets CEF show the menu built in OnBeforeContextMenu.
        /// </summary>
        public bool RunContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model, IRunContextMenuCallback callback)
        {
            return false;
        }
    }



}
