// Stand-in for CefSharp's handler interfaces and the context menu model. Browser, frame and menu
// parameters have no members here, because the program reads none of them.
using System;
using System.Collections.Generic;
using System.Linq;

namespace CefSharp
{
    public enum CefMenuCommand
    {
        UserFirst = 26500,
    }

    [Flags]
    public enum CefEventFlags
    {
        None = 0,
    }

    public interface IWebBrowser
    {
    }

    public interface IBrowser
    {
    }

    public interface IFrame
    {
    }

    public interface IContextMenuParams
    {
    }

    public interface IRunContextMenuCallback
    {
    }

    public interface IRequestHandler
    {
    }

    public class LoadingStateChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Always false in this stub, since nothing can set it; CefSharp's class takes the loading
        /// state through its constructor.
        /// </summary>
        public bool IsLoading { get; }
    }

    public interface IMenuModel
    {
        int Count { get; }
        CefMenuCommand GetCommandIdAt(int index);
        bool Remove(CefMenuCommand commandId);
        bool Clear();
        bool AddCheckItem(CefMenuCommand commandId, string label);
        bool AddSeparator();
        bool SetChecked(CefMenuCommand commandId, bool isChecked);
    }

    public interface IContextMenuHandler
    {
        void OnBeforeContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model);
        bool OnContextMenuCommand(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, CefMenuCommand commandId, CefEventFlags eventFlags);
        void OnContextMenuDismissed(IWebBrowser browserControl, IBrowser browser, IFrame frame);
        bool RunContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model, IRunContextMenuCallback callback);
    }

    public class MenuItem
    {
        public CefMenuCommand CommandId;
        public string Label;
        public bool Checked;
        public bool IsSeparator;
        public bool IsCheckItem;
    }

    /// <summary>
    /// The menu's entries in order; a separator has no command id of its own.
    /// </summary>
    public class MenuModel : IMenuModel
    {
        public List<MenuItem> Items = new List<MenuItem>();

        public int Count
        {
            get { return Items.Count; }
        }

        public CefMenuCommand GetCommandIdAt(int index)
        {
            return Items[index].CommandId;
        }

        public bool Remove(CefMenuCommand commandId)
        {
            return Items.Remove(Find(commandId));
        }

        public bool Clear()
        {
            Items.Clear();
            return true;
        }

        public bool AddCheckItem(CefMenuCommand commandId, string label)
        {
            Items.Add(new MenuItem { CommandId = commandId, Label = label, IsCheckItem = true });
            return true;
        }

        public bool AddSeparator()
        {
            Items.Add(new MenuItem { CommandId = (CefMenuCommand)(-1), IsSeparator = true });
            return true;
        }

        /// <summary>
        /// As in CefSharp, only a check item takes the check state; a plain item ignores it.
        /// </summary>
        public bool SetChecked(CefMenuCommand commandId, bool isChecked)
        {
            MenuItem item = Find(commandId);
            if (item == null || !item.IsCheckItem)
            {
                return false;
            }

            item.Checked = isChecked;
            return true;
        }

        private MenuItem Find(CefMenuCommand commandId)
        {
            return Items.FirstOrDefault(item => !item.IsSeparator && item.CommandId == commandId);
        }
    }
}
