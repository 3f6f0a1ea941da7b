// Stand-in for CefSharp.WinForms' browser control. The editor page cannot run here, so the control
// takes the page's part: each script the program runs is written as a line to standard output, and
// each line of standard input of the form `methodName {json object}` calls that method on the
// object the program bound with RegisterJsObject. A right-click shows the menu the program's menu
// handler builds.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Newtonsoft.Json;

namespace CefSharp.WinForms
{
    public class ChromiumWebBrowser : Control, IWebBrowser
    {
        private readonly Dictionary<string, object> boundObjects = new Dictionary<string, object>();
        private Thread pageThread;

        public string Address { get; private set; }
        public IRequestHandler RequestHandler { get; set; }
        public IContextMenuHandler MenuHandler { get; set; }

        public ChromiumWebBrowser(string address)
        {
            Address = address;
        }

        public void RegisterJsObject(string name, object objectToBind)
        {
            boundObjects[name] = objectToBind;
        }

        public void ExecuteScriptAsync(string script)
        {
            Console.Out.WriteLine(script);
            Console.Out.Flush();
        }

        /// <summary>
        /// Calls a bound object's method as the page would: `methodName {json object}`, the object
        /// handed over as a Dictionary, on the calling thread.
        /// </summary>
        public void CallFromPage(string line)
        {
            string[] parts = line.Trim().Split(new[] { ' ' }, 2);
            Dictionary<string, object> parameters = JsonConvert.DeserializeObject<Dictionary<string, object>>(parts.Length > 1 ? parts[1] : "{}");
            foreach (object bound in boundObjects.Values)
            {
                MethodInfo method = bound.GetType().GetMethod(parts[0]);
                if (method != null)
                {
                    method.Invoke(bound, new object[] { parameters });
                    return;
                }
            }

            throw new MissingMethodException("No bound object has a method " + parts[0]);
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            if (pageThread != null)
            {
                return;
            }

            // Chromium calls bound objects on a thread of its own, never on the UI thread.
            pageThread = new Thread(() =>
            {
                string line;
                while ((line = Console.In.ReadLine()) != null)
                {
                    if (line.Trim().Length == 0)
                    {
                        continue;
                    }

                    try
                    {
                        CallFromPage(line);
                    }
                    catch (Exception ex)
                    {
                        Console.Error.WriteLine((ex.InnerException ?? ex).Message);
                    }
                }
            });
            pageThread.IsBackground = true;
            pageThread.Start();
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (e.Button != MouseButtons.Right || MenuHandler == null)
            {
                return;
            }

            MenuModel model = new MenuModel();
            MenuHandler.OnBeforeContextMenu(this, null, null, null, model);
            if (MenuHandler.RunContextMenu(this, null, null, null, model, null))
            {
                return;
            }

            ContextMenuStrip menu = new ContextMenuStrip();
            foreach (MenuItem item in model.Items)
            {
                if (item.IsSeparator)
                {
                    menu.Items.Add(new ToolStripSeparator());
                    continue;
                }

                CefMenuCommand commandId = item.CommandId;
                ToolStripMenuItem entry = new ToolStripMenuItem(item.Label) { Checked = item.Checked };
                entry.Click += (sender, args) => MenuHandler.OnContextMenuCommand(this, null, null, null, commandId, CefEventFlags.None);
                menu.Items.Add(entry);
            }

            menu.Closed += (sender, args) => MenuHandler.OnContextMenuDismissed(this, null, null);
            menu.Show(this, e.Location);
        }
    }
}
