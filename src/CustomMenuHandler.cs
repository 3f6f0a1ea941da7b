/*
 * Replaces the browser's right-click menu with choices for the app's scale and language.
 * OnBeforeContextMenu builds the menu: scale check items at UserFirst+0 to +3, then one check item
 * per entry in mainForm.languages from UserFirst+11 upward. OnContextMenuCommand maps those ids
 * back to actions, so the numbering must stay the same in both methods. For languages, the chosen
 * id is turned back into a key by position, which relies on mainForm.languages listing its keys in
 * the same order both times.
 */
using CefSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace PhotoCollage
{
    public class CustomMenuHandler : IContextMenuHandler
    {
        public MainForm mainForm;

        public CustomMenuHandler(MainForm _mainForm)
        {
            mainForm = _mainForm;
        }

        public void OnBeforeContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model)
        {
            // With more than ten default items, the first six are kept and the rest removed. With
            // ten or fewer, everything is cleared.
            if (model.Count > 10)
            {
                // Ids are collected before removing anything, because removing while walking the
                // indices would shift later items and skip some of them.
                List<CefMenuCommand> menuCommands = new List<CefMenuCommand>();
                for (int i = 6; i < model.Count; i++)
                {
                    menuCommands.Add(model.GetCommandIdAt(i));
                }

                foreach (CefMenuCommand command in menuCommands)
                {
                    model.Remove(command);
                }
            }
            else
            {
                model.Clear();
            }

            model.AddCheckItem(CefMenuCommand.UserFirst + 0, Resources.Strings.DisplayMenuRightItem + " 90%");
            model.AddCheckItem(CefMenuCommand.UserFirst + 1, Resources.Strings.DisplayMenuRightItem + " 100%");
            model.AddCheckItem(CefMenuCommand.UserFirst + 2, Resources.Strings.DisplayMenuRightItem + " 110%");
            model.AddCheckItem(CefMenuCommand.UserFirst + 3, Resources.Strings.DisplayMenuRightItem + " 120%");

            // These are exact float comparisons, so a stored scale other than these four leaves no
            // scale item checked.
            model.SetChecked(CefMenuCommand.UserFirst + 0, mainForm.GetAppScale() == 0.9f);
            model.SetChecked(CefMenuCommand.UserFirst + 1, mainForm.GetAppScale() == 1.0f);
            model.SetChecked(CefMenuCommand.UserFirst + 2, mainForm.GetAppScale() == 1.1f);
            model.SetChecked(CefMenuCommand.UserFirst + 3, mainForm.GetAppScale() == 1.2f);

            model.AddSeparator();

            // Starting at 1 makes the first language UserFirst+11, which is above the
            // UserFirst+10 threshold that OnContextMenuCommand treats as a language.
            int idx = 1;
            foreach (KeyValuePair<string, string> entry in mainForm.languages)
            {
                model.AddCheckItem(CefMenuCommand.UserFirst + 10 + idx, entry.Value);
                // An entry is checked when its key equals the current UI culture's two-letter
                // name. For example, key "en" is checked under an English UI.
                model.SetChecked(CefMenuCommand.UserFirst + 10 + idx, entry.Key.Equals(System.Threading.Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName));
                idx++;
            }
        }

        public bool OnContextMenuCommand(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, CefMenuCommand commandId, CefEventFlags eventFlags)
        {
            if (commandId == CefMenuCommand.UserFirst + 0)
            {
                mainForm.SetAppScale(0.9f);
                mainForm.RestartAppMessage();
                return true;
            }
            else if (commandId == CefMenuCommand.UserFirst + 1)
            {
                mainForm.SetAppScale(1.0f);
                mainForm.RestartAppMessage();
                return true;
            }
            else if (commandId == CefMenuCommand.UserFirst + 2)
            {
                mainForm.SetAppScale(1.1f);
                mainForm.RestartAppMessage();
                return true;
            }
            else if (commandId == CefMenuCommand.UserFirst + 3)
            {
                mainForm.SetAppScale(1.2f);
                mainForm.RestartAppMessage();
                return true;
            }
            else if (commandId > (CefMenuCommand.UserFirst + 10))
            {
                // Undoes the +10+idx offset: UserFirst+11 gives index 0, UserFirst+13 gives
                // index 2.
                int langIndex = ((int)commandId - (int)CefMenuCommand.UserFirst) - 11; 
                // ElementAt walks Keys in enumeration order, matching the foreach that assigned
                // the ids when the menu was built.
                string key = mainForm.languages.Keys.ElementAt(langIndex);
                // Invoke runs the language change on the thread that owns mainForm and waits for
                // it to finish before returning true.
                mainForm.Invoke(new MethodInvoker(() => {
                    mainForm.SetLanguage(key, true);
                    mainForm.SetLanguageSwf();
                }));
                return true;

            }

            // Returning false leaves every other command, such as the six kept default items, to
            // the browser's own handling.
            return false;
        }

        public void OnContextMenuDismissed(IWebBrowser browserControl, IBrowser browser, IFrame frame)
        {

        }

        public bool RunContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model, IRunContextMenuCallback callback)
        {
            // Returning false lets CefSharp show the menu itself instead of a custom runner.
            return false;
        }
    }
}
