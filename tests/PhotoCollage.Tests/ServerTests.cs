/*
 * Tests how the main form handles the app version reported by a test server started through the
 * ProgramTest base, and how a refused registration behaves. Each case builds the form, calls
 * StartupDistant and then checks the form's update flag, the request the server received and the
 * calls sent to the editor page.
 */
using System.IO;
using Xunit;

namespace PhotoCollage.Tests
{
    public class ServerTests : ProgramTest
    {
        [Fact]
        public void NewerVersionOnTheServerIsSentToTheEditor()
        {
            // The server reports 9.1.0, higher than the app's 1.0.0 that the request carries, so
            // an update should be flagged.
            StreamReader requests = StartServer("9.1.0");
            MainForm form = StartMainForm();

            form.StartupDistant();
            Assert.True(form.newAppVersionAvailable);
            string request = requests.ReadLine();
            Assert.Contains("\"action\": \"startup\"", request);
            Assert.Contains("\"appOs\": \"" + Util.GetFriendlyOsName() + "\"", request);
            Assert.Contains("\"appLang\": \"en\", \"appVersion\": \"1.0.0\"", request);

            // The setNewAppVersion call is checked only after the page reports the editor plugin
            // as initialized.
            form.browser.CallFromPage("initialized {\"pluginID\": \"editor\"}");
            Assert.Contains("window['editor'].sendToSwf({\"method\":\"setNewAppVersion\",\"appDistantVersion\":\"9.1.0\"});", editor.ToString());
        }

        [Fact]
        public void SameVersionOrNoServerLeavesNoUpdate()
        {
            // No server is started before this form, so StartupDistant runs with nothing to answer
            // it.
            MainForm offline = StartMainForm();
            offline.StartupDistant();
            Assert.False(offline.newAppVersionAvailable);

            StartServer(Config.appVersion);
            MainForm current = StartMainForm();
            current.StartupDistant();
            Assert.False(current.newAppVersionAvailable);
        }

        [Fact]
        public void RefusedActivationSavesNothingAndKeepsTheLimitedVersion()
        {
            // Registration is refused both before and after a server is running.
            Assert.False(PhotoCollage.Activate.Register("someone@example.com", "ABCD-1234"));

            StartServer(Config.appVersion);
            MainForm form = StartMainForm();
            Assert.False(PhotoCollage.Activate.Register("someone@example.com", "ABCD-1234"));

            // After the refusals Check gives null, so the window title shows the limited version.
            Assert.Null(PhotoCollage.Activate.Check());
            form.SetFullVersionSwf();
            Assert.Equal("PhotoCollage v1.0.0 - Limited version", form.Text);
        }
    }
}
