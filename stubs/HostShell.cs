// Stand-in for the host suite's application shell (Torrimex.Obdatra.Applications.Common, Theme,
// ServerStatusTracking, EventMediator, OfflineHandling): the application and pane base classes, the
// controller base, themes, the licence and network status, the event mediator's subscriptions, the
// offline guard on menu events and a plain host window. The licence server is not rebuilt:
// NodeStatusRegister.Online always refuses.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Net.NetworkInformation;
using System.Windows.Forms;
using Torrimex.Obdatra.Applications.Theme;
using Torrimex.Obdatra.Common.UI;
using Torrimex.Obdatra.ServerStatusTracking;
using Torrimex.Obdatra.SharedLocalModules;

namespace Torrimex.Obdatra.ServerStatusTracking
{
    /// <summary>The node's licence status. The licence server stand-in always refuses.</summary>
    public class NodeStatusRegister
    {
        public static NodeStatusRegister Instance { get; } = new NodeStatusRegister();

        public bool Online { get { return false; } }
    }

    /// <summary>Network availability as the host reports it; at start, what the machine reports.</summary>
    public class NetworkAvailabilityHandler
    {
        public static NetworkAvailabilityHandler Instance { get; } = new NetworkAvailabilityHandler();

        public bool IsNetworkAvailable { get; set; } = NetworkInterface.GetIsNetworkAvailable();
    }
}

namespace Torrimex.Obdatra.EventMediator
{
    /// <summary>Keeps the objects subscribed to the suite's events.</summary>
    public static class EventMediatorFacade
    {
        static readonly Dictionary<object, bool> _Subscribers = new Dictionary<object, bool>();

        /// <param name="onGuiThread">whether events reach the subscriber on the GUI thread</param>
        public static void Subscribe(object subscriber, bool onGuiThread)
        {
            lock (_Subscribers) _Subscribers[subscriber] = onGuiThread;
        }

        public static void Unsubscribe(object subscriber)
        {
            lock (_Subscribers) _Subscribers.Remove(subscriber);
        }

        public static bool IsSubscribed(object subscriber)
        {
            lock (_Subscribers) return _Subscribers.ContainsKey(subscriber);
        }
    }
}

namespace Torrimex.Obdatra.OfflineHandling
{
    /// <summary>Passes a menu event on when its action is allowed offline or the node is online.</summary>
    public abstract class OfflineHandlingBase
    {
        readonly bool _AllowedOffline;

        protected OfflineHandlingBase(bool allowedOffline) { _AllowedOffline = allowedOffline; }

        protected bool Allowed { get { return _AllowedOffline || NodeStatusRegister.Instance.Online; } }
    }

    public class OfflineHandlingMultiChangedEventHandler : OfflineHandlingBase
    {
        readonly MultiChangedEventHandler _Handler;
        public OfflineHandlingMultiChangedEventHandler(MultiChangedEventHandler handler, bool allowedOffline) : base(allowedOffline) { _Handler = handler; }
        public MultiChangedEventHandler EventHandler { get { return (s, e) => { if (Allowed) _Handler(s, e); }; } }
    }

    public class OfflineHandlingMultiClickedEventHandler : OfflineHandlingBase
    {
        readonly MultiClickedEventHandler _Handler;
        public OfflineHandlingMultiClickedEventHandler(MultiClickedEventHandler handler, bool allowedOffline) : base(allowedOffline) { _Handler = handler; }
        public MultiClickedEventHandler EventHandler { get { return (s, e) => { if (Allowed) _Handler(s, e); }; } }
    }

    public class OfflineHandlingValueChangedEventHandler : OfflineHandlingBase
    {
        readonly ValueChangedEventHandler _Handler;
        public OfflineHandlingValueChangedEventHandler(ValueChangedEventHandler handler, bool allowedOffline) : base(allowedOffline) { _Handler = handler; }
        public ValueChangedEventHandler EventHandler { get { return (s, e) => { if (Allowed) _Handler(s, e); }; } }
    }

    public class OfflineHandlingEventHandler : OfflineHandlingBase
    {
        readonly EventHandler _Handler;
        public OfflineHandlingEventHandler(EventHandler handler, bool allowedOffline) : base(allowedOffline) { _Handler = handler; }
        public EventHandler EventHandler { get { return (s, e) => { if (Allowed) _Handler(s, e); }; } }
    }
}

namespace Torrimex.Obdatra.Applications.Theme
{
    /// <summary>The suite's colour themes: Bright, Normal and Dim; other names get Bright's colours.</summary>
    public class ApplicationTheme
    {
        readonly Dictionary<string, Color> _Colors;

        ApplicationTheme(string name, Color fore, Color back, Color pane)
        {
            Name = name;
            _Colors = new Dictionary<string, Color>
            {
                { "StatusBarForeColor", fore },
                { "StatusBarBackColor", back },
                { "PaneBackColor", pane }
            };
        }

        public static ApplicationTheme Get(string name)
        {
            switch (name)
            {
                case "Normal": return new ApplicationTheme(name, Color.White, Color.FromArgb(64, 64, 80), Color.FromArgb(96, 96, 112));
                case "Dim": return new ApplicationTheme(name, Color.FromArgb(200, 60, 40), Color.Black, Color.FromArgb(24, 24, 24));
                default: return new ApplicationTheme(name, Color.Black, Color.White, Color.FromArgb(224, 224, 224));
            }
        }

        /// <summary>The theme the host applies to new panes.</summary>
        public static ApplicationTheme Current { get; set; } = Get("Bright");

        public string Name { get; }

        public Color GetColor(string key) { return _Colors[key]; }

        public Font GetFont(string key) { return new Font(FontFamily.GenericSansSerif, 10f, FontStyle.Bold); }
    }
}

namespace Torrimex.Obdatra.Applications.Common
{
    public enum AppUnavailableReason { None, NetworkUnavailable, LicensingData, MapData }

    public class ChangePaneContentsEventArgs : EventArgs { }

    /// <summary>
    /// An application of the suite. The host asks GetAppUnavailableReason and, when it is None,
    /// takes the pane from GetPane.
    /// </summary>
    public abstract class ApplicationBase
    {
        public abstract void Initialise();

        public abstract AppUnavailableReason GetAppUnavailableReason(ChangePaneContentsEventArgs paneArgs);

        protected abstract PaneBaseControl DeliverPaneChild(ChangePaneContentsEventArgs paneArgs);

        /// <summary>Panes with ActiveX controls get their window handles before they are set up.</summary>
        protected virtual bool HasActiveX() { return false; }

        /// <summary>The pane with its menu, dialogs and the current theme.</summary>
        public PaneBaseControl GetPane(ChangePaneContentsEventArgs paneArgs)
        {
            PaneBaseControl pane = DeliverPaneChild(paneArgs);
            if (HasActiveX()) pane.CreateControl();
            MenuController menuController = new MenuController();
            pane.Controller.SetUpApplicationMenu(menuController);
            pane.Controller.SetUpDialogs(menuController);
            pane.ApplyTheme(ApplicationTheme.Current);
            return pane;
        }
    }

    public abstract class ControllerBase : IDisposable
    {
        protected PaneBaseControl _pane;

        public abstract void SetUpApplicationMenu(MenuController menuController);
        public abstract void SetUpDialogs(MenuController menuController);

        protected void PaneCloseDialog() { _pane.CloseDialog(); }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) { _pane = null; }
    }

    /// <summary>The text of a report, with its message id, shown along the bottom of a pane.</summary>
    public class ReportBox : Label
    {
        bool _CloseOnClick;

        public ReportBox()
        {
            Dock = DockStyle.Bottom;
            Height = 64;
            BackColor = Color.LightYellow;
            BorderStyle = BorderStyle.FixedSingle;
            Visible = false;
        }

        public string MessageID { get; private set; }
        public string Message { get; private set; }

        public void Show(string message, string messageID, bool closeOnClick)
        {
            MessageID = messageID;
            Message = message;
            Text = "[" + messageID + "] " + message;
            _CloseOnClick = closeOnClick;
            Visible = true;
            BringToFront();
        }

        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            if (_CloseOnClick) Visible = false;
        }
    }

    /// <summary>
    /// An application's pane: the pane panel with the menu panel and borders, the dialogs shown over
    /// it, the report box, the theme, the focus manager and the hooks the host calls.
    /// </summary>
    public class PaneBaseControl : UserControl
    {
        readonly Dictionary<string, NavDialog> _Dialogs = new Dictionary<string, NavDialog>();
        NavDialog _OpenDialog;

        protected Panel pnlPane, pnlMenus, pnlBorderLeft, pnlBorderRight, pnlBorderTop, pnlBorderBottom;
        protected HelpProvider _HelpProvider = new HelpProvider();
        protected NavMenu _ApplicationMenu;
        protected ApplicationTheme _currentTheme;
        protected PaneFocusManager _PaneFocusManager = new PaneFocusManager();
        protected ReportBox _ReportBox = new ReportBox();

        public PaneBaseControl()
        {
            pnlPane = new Panel { Name = "pnlPane", Dock = DockStyle.Fill };
            pnlMenus = new Panel { Name = "pnlMenus", Dock = DockStyle.Right, Width = 164 };
            pnlBorderLeft = new Panel { Dock = DockStyle.Left, Width = 4 };
            pnlBorderRight = new Panel { Dock = DockStyle.Right, Width = 4 };
            pnlBorderTop = new Panel { Dock = DockStyle.Top, Height = 4 };
            pnlBorderBottom = new Panel { Dock = DockStyle.Bottom, Height = 4 };
            pnlPane.Controls.AddRange(new Control[] { _ReportBox, pnlMenus, pnlBorderRight, pnlBorderTop, pnlBorderBottom, pnlBorderLeft });
            Controls.Add(pnlPane);
        }

        public ControllerBase Controller { get; set; }

        public bool Available { get; set; } = true;

        public NavMenu ApplicationMenu
        {
            get { return _ApplicationMenu; }
            set
            {
                pnlMenus.Controls.Clear();
                _ApplicationMenu = value;
                _ApplicationMenu.Dock = DockStyle.Fill;
                pnlMenus.Controls.Add(_ApplicationMenu);
            }
        }

        public PaneFocusManager FocusManager { get { return _PaneFocusManager; } }

        public ApplicationTheme CurrentTheme { get { return _currentTheme; } }

        public void ApplyTheme(ApplicationTheme theme)
        {
            _currentTheme = theme;
            RefreshTheme();
        }

        protected virtual void RefreshTheme()
        {
            pnlPane.BackColor = _currentTheme.GetColor("PaneBackColor");
        }

        public void RegisterDialog(NavDialog dialog)
        {
            _Dialogs[dialog.Key] = dialog;
            pnlPane.Controls.Add(dialog);
        }

        public void OpenDialog(string key)
        {
            CloseDialog();
            _OpenDialog = _Dialogs[key];
            _OpenDialog.Visible = true;
            _OpenDialog.BringToFront();
        }

        public void CloseDialog()
        {
            if (_OpenDialog == null) return;
            _OpenDialog.Visible = false;
            _OpenDialog = null;
        }

        public void CloseAllDialogs()
        {
            CloseDialog();
            foreach (NavDialog dialog in _Dialogs.Values) dialog.Visible = false;
        }

        public void ShowReport(string message, string messageID, bool closeOnClick)
        {
            _ReportBox.Show(message, messageID, closeOnClick);
        }

        public virtual void ShowBoat() { }
        public virtual bool ZoomEvent(Keys keyCode) { return false; }
        public virtual bool PanEvent(Keys keyCode) { return false; }
        public virtual bool CacheThisPane { get { return true; } }
        public virtual void PaneHasResized() { }
        public virtual void AppUIModeChanged(UIMode newMode) { }
        public virtual UICanvas.Canvas GetCanvas() { return null; }
        protected virtual bool ShowsMainMenu() { return true; }
    }

    /// <summary>The host's window: shows an application's unavailable reason, or its pane.</summary>
    public class HostForm : Form
    {
        PaneBaseControl _Pane;

        public HostForm(string title)
        {
            Text = title;
            ClientSize = new Size(960, 680);
        }

        public void ShowReason(AppUnavailableReason reason)
        {
            Controls.Add(new Label { Text = "Weather unavailable: " + reason, Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter, Font = new Font(FontFamily.GenericSansSerif, 14f) });
        }

        public void ShowPane(PaneBaseControl pane)
        {
            _Pane = pane;
            pane.Dock = DockStyle.Fill;
            Controls.Add(pane);
            pane.PaneHasResized();
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            if (_Pane != null) _Pane.PaneHasResized();
        }

        /// <summary>Arrow keys go to the pane's PanEvent, + and - to its ZoomEvent.</summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (_Pane != null)
            {
                switch (keyData)
                {
                    case Keys.Up:
                    case Keys.Down:
                    case Keys.Left:
                    case Keys.Right:
                        _Pane.PanEvent(keyData);
                        return true;
                    case Keys.Add:
                    case Keys.Oemplus:
                        _Pane.ZoomEvent(Keys.Add);
                        return true;
                    case Keys.Subtract:
                    case Keys.OemMinus:
                        _Pane.ZoomEvent(Keys.Subtract);
                        return true;
                }
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }
    }
}
