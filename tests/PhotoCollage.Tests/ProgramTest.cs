/*
 * Base class for the UI tests: the constructor saves and clears the program's registry key, sets
 * English, makes a temporary folder for the sticker folders, aims the licence server URL at an
 * unused port and sends Console.Out into editor. Dispose undoes this: it restores the console,
 * disposes started forms and servers, deletes the key and writes the saved values back, then
 * removes the folder. The registry key, Console, Config and the working directory are shared by
 * every test, which is why the assembly runs them one at a time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PhotoCollage.Tests
{
    /// <summary>
    /// Each test gets its own sticker folders and editor output, starts in English at 100%, and
    /// leaves the program's registry key as it found it.
    /// </summary>
    public abstract class ProgramTest : IDisposable
    {
        protected const string RegPath = "Software\\" + Config.appRegistryName;

        /// <summary>
        /// A random name per test, created by the constructor and deleted with all its contents by
        /// Dispose.
        /// </summary>
        protected readonly string tempDir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        protected readonly StringWriter editor = new StringWriter();
        /// <summary>
        /// The values found under the key before the test, written back in Dispose.
        /// </summary>
        private readonly Dictionary<string, object> savedValues = new Dictionary<string, object>();
        /// <summary>
        /// Captured at field initialization, before the constructor body redirects the console.
        /// </summary>
        private readonly TextWriter savedOut = Console.Out;
        private readonly List<IDisposable> cleanups = new List<IDisposable>();

        protected ProgramTest()
        {
            using (RegistryKey rK = Registry.CurrentUser.OpenSubKey(RegPath, false))
            {
                foreach (string name in rK == null ? new string[0] : rK.GetValueNames())
                {
                    savedValues[name] = rK.GetValue(name);
                }
            }

            // The false argument means a missing key raises no error; with the key gone
            // Activate.Check returns null, so every test starts without activation.
            Registry.CurrentUser.DeleteSubKeyTree(RegPath, false);
            SetRegistry("Lang", "en");
            Directory.CreateDirectory(tempDir);
            Config.stickersAppFolderPath = Path.Combine(tempDir, "app");
            Config.stickersUserFolderPath = Path.Combine(tempDir, "user");
            // The port was free when checked and nothing is started on it, so calls to the licence
            // server fail unless StartServer replaces the URL.
            Config.startupDistantURL = "http://127.0.0.1:" + FreePort() + "/";
            if (Environment.GetEnvironmentVariable("COMSPEC") == null)
            {
                Environment.SetEnvironmentVariable("COMSPEC", "cmd.exe");
            }

            // From here every script the stub browser runs ends up in editor.
            Console.SetOut(editor);
        }

        public void Dispose()
        {
            Console.SetOut(savedOut);
            // Forms and server processes go before the registry is restored, so none of them
            // writes to the key afterwards.
            cleanups.ForEach(item => item.Dispose());
            Registry.CurrentUser.DeleteSubKeyTree(RegPath, false);
            // A key that did not exist before the test stays deleted.
            if (savedValues.Count > 0)
            {
                using (RegistryKey rK = Registry.CurrentUser.CreateSubKey(RegPath))
                {
                    foreach (KeyValuePair<string, object> entry in savedValues)
                    {
                        rK.SetValue(entry.Key, entry.Value);
                    }
                }
            }

            Directory.Delete(tempDir, true);
        }

        protected static void SetRegistry(string name, string value)
        {
            using (RegistryKey rK = Registry.CurrentUser.CreateSubKey(RegPath))
            {
                rK.SetValue(name, value);
            }
        }

        protected static object GetRegistry(string name)
        {
            using (RegistryKey rK = Registry.CurrentUser.OpenSubKey(RegPath, false))
            {
                return rK == null ? null : rK.GetValue(name);
            }
        }

        /// <summary>
        /// MainForm built and shown as Program builds it.
        /// </summary>
        protected MainForm StartMainForm()
        {
            MainForm form = new MainForm();
            cleanups.Add(form);
            form.Show();
            // A condition that never holds makes Pump run messages for the full 100 ms, so the
            // form's handle and first layout exist before the test continues.
            Pump(() => false, 100);
            return form;
        }

        /// <summary>
        /// Runs the UI thread's messages until the condition holds or the time runs out.
        /// </summary>
        protected static void Pump(Func<bool> done, int milliseconds = 3000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            // Returns as soon as the condition holds; running out of time fails nothing, so the
            // caller's assertions decide.
            while (!done() && watch.ElapsedMilliseconds < milliseconds)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Starts stubs/server.py on a free port with the given current version; returns the
        /// requests it prints.
        /// </summary>
        protected StreamReader StartServer(string version)
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the test binaries until stubs/server.py is found; past the root
            // GetDirectoryName gives null and Path.Combine throws.
            while (!File.Exists(Path.Combine(dir, "stubs", "server.py")))
            {
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            }

            int port = FreePort();
            // The -u flag keeps Python's output unbuffered, so each printed request can be read at
            // once.
            Process server = Process.Start(new ProcessStartInfo("python3", "-u server.py " + port + " " + version)
            {
                WorkingDirectory = Path.Combine(dir, "stubs"),
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            cleanups.Add(new Stopper(server));
            // Blocks until the server prints its first line, which is discarded, so reads on the
            // returned reader give only requests.
            server.StandardOutput.ReadLine();
            Config.startupDistantURL = "http://127.0.0.1:" + port + "/";
            return server.StandardOutput;
        }

        private static int FreePort()
        {
            // Port 0 lets the system choose a free port; stopping the listener releases it for the
            // server or for an unused URL.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Wraps a server process so Dispose kills it along with the forms.
        /// </summary>
        private class Stopper : IDisposable
        {
            private readonly Process process;

            public Stopper(Process _process)
            {
                process = _process;
            }

            public void Dispose()
            {
                process.Kill();
                process.Dispose();
            }
        }
    }
}
