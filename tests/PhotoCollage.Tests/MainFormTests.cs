/*
 * Starts MainForm through ProgramTest and drives it the way the page and the user would: page
 * calls through the stub browser's CallFromPage, menu building and menu commands through the menu
 * handler, zoom and window sizes directly. Checks read back the scripts collected in the editor
 * writer, the registry values, the window title and the layout. Each test starts in English at
 * 100% zoom, so the expected defaults follow from that.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using CefSharp;
using Xunit;

namespace PhotoCollage.Tests
{
    public class MainFormTests : ProgramTest
    {
        [Fact]
        public void StartReadsTheSavedLanguageAndBuildsTheBrowser()
        {
            // Overwrites the "en" set by ProgramTest before the form starts, because the saved
            // language is read during start.
            SetRegistry("Lang", "fr");

            MainForm form = StartMainForm();

            Assert.Equal("fr", Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName);
            // The title comes from the localized strings, so "fr" gives the French suffix.
            Assert.Equal("PhotoCollage v1.0.0 - Version limitée", form.Text);
            Assert.Equal("http://embedded.com/" + Config.swfFile, form.browser.Address);
            Assert.IsType<CustomMenuHandler>(form.browser.MenuHandler);
            Assert.IsType<ChromeBrowserRequestHandler>(form.browser.RequestHandler);
            Assert.Contains(Cef.Settings.CefCustomSchemes, scheme => scheme.DomainName == "embedded.com");
            Assert.Contains(Cef.Settings.CefCustomSchemes, scheme => scheme.DomainName == Config.stickersUserVirtualDomain);
            // The browser area at 100% zoom; the zoom test gets 1133 x 792 at 110%, which is 1030
            // x 1.1 by 720 x 1.1.
            Assert.Equal(new Size(1030, 720), form.appContainer.Size);
            Assert.True(form.Controls["loading"].Visible);
        }

        [Fact]
        public void InitializedSendsTheStateToTheEditorAndHidesTheLoadingPicture()
        {
            MainForm form = StartMainForm();

            // CallFromPage runs the bound method on the test thread; Pump then processes messages
            // for up to three seconds until the loading picture is hidden.
            form.browser.CallFromPage("initialized {\"pluginID\": \"editor\"}");
            Pump(() => !form.Controls["loading"].Visible);

            // The stub writes each script it runs as one line to Console.Out, which ProgramTest
            // redirects into editor, so lines[0] to lines[2] are the first three scripts in order.
            string[] lines = editor.ToString().Split('\n');
            Assert.Equal("editor", form.pluginID);
            // The pluginID passed in "initialized" becomes the window property every later script
            // calls sendToSwf on.
            Assert.Contains("window['editor'].sendToSwf({\"method\":\"setFullVersion\",\"fullVersion\":false});", lines[0]);
            Assert.Contains("window['editor'].sendToSwf({\"method\":\"setLanguage\",\"language\":\"en\"});", lines[1]);
            Assert.StartsWith("window['editor'].sendToSwf({\"method\":\"setStickers\"", lines[2]);
            // ProgramTest points the startup URL at a free port with no server behind it, so no
            // new version is announced.
            Assert.DoesNotContain("setNewAppVersion", editor.ToString());
            Assert.Equal("PhotoCollage v1.0.0 - Limited version", form.Text);
            Assert.False(form.Controls["loading"].Visible);
        }

        [Fact]
        public void MenuKeepsSixDefaultEntriesAddsZoomAndLanguagesAndSwitchesLanguage()
        {
            MainForm form = StartMainForm();
            CustomMenuHandler handler = (CustomMenuHandler)form.browser.MenuHandler;

            // A menu with fewer than six default entries keeps none of them: "Back" is gone from
            // the result.
            MenuModel shortModel = new MenuModel();
            shortModel.Items.Add(new MenuItem { CommandId = (CefMenuCommand)100, Label = "Back" });
            handler.OnBeforeContextMenu(form.browser, null, null, null, shortModel);
            // The null label is the separator, which AddSeparator adds without a label; 100% and
            // English are checked because the test starts at that zoom and language.
            Assert.Equal(new[] { "Zoom 100%", "Zoom 110%", "Zoom 120%", null, "English", "Français" }, shortModel.Items.Select(item => item.Label));
            Assert.Equal(new[] { true, false, false, false, true, false }, shortModel.Items.Select(item => item.Checked));

            MenuModel longModel = new MenuModel();
            for (int i = 0; i < 12; i++)
            {
                longModel.Items.Add(new MenuItem { CommandId = (CefMenuCommand)(100 + i), Label = "Default " + i });
            }

            // With twelve default entries the first six stay, as "Default 5" at index 5 shows, and
            // 12 = 6 defaults + 3 zooms + 1 separator + 2 languages.
            handler.OnBeforeContextMenu(form.browser, null, null, null, longModel);
            Assert.Equal(12, longModel.Count);
            Assert.Equal("Default 5", longModel.Items[5].Label);
            Assert.Equal("Zoom 100%", longModel.Items[6].Label);

            // UserFirst + 12 is the command the handler maps to French, as the checks after it
            // show; it returns true, switches the culture, saves "fr", retitles the window and
            // sends setLanguage to the editor.
            Assert.True(handler.OnContextMenuCommand(form.browser, null, null, null, CefMenuCommand.UserFirst + 12, CefEventFlags.None));
            Assert.Equal("fr", Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName);
            Assert.Equal("fr", GetRegistry("Lang"));
            Assert.Equal("PhotoCollage v1.0.0 - Version limitée", form.Text);
            Assert.EndsWith(".sendToSwf({\"method\":\"setLanguage\",\"language\":\"fr\"});", editor.ToString().Trim());
            // A default command id such as 100 is not handled here, so the handler returns false.
            Assert.False(handler.OnContextMenuCommand(form.browser, null, null, null, (CefMenuCommand)100, CefEventFlags.None));
        }

        [Fact]
        public void ZoomIsSavedInPercentAndSizesTheBrowserArea()
        {
            MainForm form = StartMainForm();

            // The scale is saved as a whole percent string, 1.1 giving "110".
            form.SetAppScale(1.1f);
            Assert.Equal("110", GetRegistry("Zoom"));
            // Resetting the cached scale to -1 makes GetAppScale read the registry again instead
            // of returning the value already held.
            form.currentAppScale = -1;
            Assert.Equal(1.1f, form.GetAppScale());
            form.SetAppSize();
            Assert.Equal(new Size(1133, 792), form.appContainer.Size);

            // 90 and 201 lie outside the accepted range and "abc" is not a number; each gives 1
            // and leaves the cache at -1, so a bad value is never kept.
            foreach (string outside in new[] { "90", "201", "abc" })
            {
                SetRegistry("Zoom", outside);
                form.currentAppScale = -1;
                Assert.Equal(1f, form.GetAppScale());
                Assert.Equal(-1f, form.currentAppScale);
            }
        }

        [Fact]
        public void BrowserAreaIsCentredInALargerWindowAndScrollsInASmallerOne()
        {
            MainForm form = StartMainForm();

            form.ClientSize = new Size(1200, 800);
            Pump(() => form.appContainer.Location != Point.Empty);
            // Centred in the larger window: (1200 - 1030) / 2 = 85 and (800 - 720) / 2 = 40.
            Assert.Equal(new Point(85, 40), form.appContainer.Location);

            form.ClientSize = new Size(800, 600);
            // In a window smaller than the area, the area sits at the origin and the scroll
            // container shows scroll bars instead.
            Pump(() => form.appContainer.Location == Point.Empty);
            Assert.Equal(Point.Empty, form.appContainer.Location);
            Assert.True(form.scrollContainer.HorizontalScroll.Visible);
        }

        [Fact]
        public void OnlyHttpHttpsAndMailtoLinksGoToTheSystemHandler()
        {
            // Mono hands an address it has no handler for to the program of that name, so a
            // script at that relative path records each address that reached the handler.
            string log = Path.Combine(tempDir, "opened.log");
            string oldDirectory = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(tempDir);
            try
            {
                foreach (string name in new[] { "http:/example.com/page", "ftp:/example.com/page" })
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(name));
                    File.WriteAllText(name, "#!/bin/sh\necho " + name + " >> " + log + "\n");
                    // The scripts must be executable to be run as programs.
                    System.Diagnostics.Process.Start("chmod", "+x " + name).WaitForExit();
                }

                MainForm form = StartMainForm();
                form.browser.CallFromPage("openBrowserUrl {\"url\": \"ftp://example.com/page\"}");
                form.browser.CallFromPage("openBrowserUrl {\"url\": \"http://example.com/page\"}");
                Pump(() => File.Exists(log));
                // Leaves time for a late ftp run to append before the log is read.
                Thread.Sleep(300);

                Assert.Equal(new[] { "http:/example.com/page" }, File.ReadAllLines(log));
            }
            finally
            {
                // Restored because the working directory is shared by every later test.
                Directory.SetCurrentDirectory(oldDirectory);
            }
        }
    }
}
