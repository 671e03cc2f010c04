// Stand-in for the suite's touch menus and dialogs (Torrimex.Obdatra.Common.UI, Torrimex.Obdatra.UI):
// the menu controller building menus from the menu data file (Menus.xml beside the program), menus
// of panels of multi-buttons (choices, On/Off, a slider with OK / Cancel / close), the grid dialog,
// the info status bar and the pane's focus manager.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;

namespace Torrimex.Obdatra
{
    public enum ButtonState { On, Off }
}

namespace Torrimex.Obdatra.UI
{
    public enum ApplicationMenu { Weather }
    public enum ApplicationDialogMenu { Weather }
}

namespace Torrimex.Obdatra.Common.UI
{
    public interface IFocusable
    {
        void SetFocus();
    }

    public class PaneFocusManager
    {
        public IFocusable Current { get; private set; }

        public void SetFocus(IFocusable focusable)
        {
            Current = focusable;
            if (focusable != null) focusable.SetFocus();
        }
    }

    /// <summary>What a button's event carries: the choice's DomainData, or the slider's value.</summary>
    public class MultiButtonTemplate
    {
        public string DomainData { get; set; }
        public string Text { get; set; }
        public float SliderValue { get; set; }
        public string SliderSmallTickSuffix { get; set; }
    }

    public class MultiChangedEventArgs : EventArgs
    {
        public MultiChangedEventArgs(MultiButtonTemplate template) { EventTemplate = template; }
        public MultiButtonTemplate EventTemplate { get; }
    }

    public class ValueChangedEventArgs : EventArgs
    {
        public ValueChangedEventArgs(float newValue) { NewValue = newValue; }
        public float NewValue { get; }
    }

    public delegate void MultiChangedEventHandler(object sender, MultiChangedEventArgs e);
    public delegate void MultiClickedEventHandler(object sender, EventArgs e);
    public delegate void ValueChangedEventHandler(object sender, ValueChangedEventArgs e);

    /// <summary>
    /// A menu button. With two choices a click toggles them, with more it drops down the list, with
    /// none it raises MultiChanged with its own name; a slider button opens the slider.
    /// </summary>
    public class MultiButton : Button, IFocusable
    {
        readonly List<MultiButtonTemplate> _Choices = new List<MultiButtonTemplate>();
        readonly string _Caption;
        int _Selected = -1;
        string _AdditionalText = string.Empty;
        ButtonState _State = ButtonState.On;
        float _SliderSnapshot;

        public event MultiChangedEventHandler MultiChanged;
        public event MultiClickedEventHandler MultiClicked;
        public event ValueChangedEventHandler ValueChanged;
        public event EventHandler SliderCancel;
        public event EventHandler SliderClosed;

        public MultiButton(string name, string caption)
        {
            Name = name;
            _Caption = caption;
            Size = new Size(150, 52);
            UpdateText();
        }

        public void AddChoice(string domainData, string text)
        {
            _Choices.Add(new MultiButtonTemplate { DomainData = domainData, Text = text });
            if (_Choices.Count > 2)
            {
                if (ContextMenuStrip == null) ContextMenuStrip = new ContextMenuStrip();
                ContextMenuStrip.Items.Clear();
                for (int i = 0; i < _Choices.Count; i++)
                {
                    int index = i;
                    ContextMenuStrip.Items.Add(_Choices[i].Text, null, delegate { Choose(index); });
                }
            }
        }

        public bool IsSlider { get; set; }
        public int SliderMinimum { get; set; }
        public int SliderMaximum { get; set; }
        public string SliderSmallTickSuffix { get; set; }
        public float SliderValue { get; set; }
        public SliderDialog OpenSlider { get; private set; }

        public int CurrentSelectedChildIndex { get { return _Selected; } }

        public string AdditionalButtonText
        {
            get { return _AdditionalText; }
            set { _AdditionalText = value ?? string.Empty; UpdateText(); }
        }

        /// <summary>Off greys the button; it stays clickable. On takes the menu's colour again.</summary>
        public ButtonState State
        {
            get { return _State; }
            set
            {
                _State = value;
                if (value == ButtonState.On) ResetForeColor(); else ForeColor = Color.Gray;
            }
        }

        public bool SubpanelOpen
        {
            get { return OpenSlider != null || (ContextMenuStrip != null && ContextMenuStrip.Visible); }
        }

        /// <summary>Selects the choice whose DomainData is the value; none when no choice has it.</summary>
        public static void SetValue(MultiButton button, string value)
        {
            if (button == null) return;
            button._Selected = button._Choices.FindIndex(c => c.DomainData == value);
            button.UpdateText();
        }

        public static void SetOnOff(MultiButton button, bool on)
        {
            SetValue(button, on ? "On" : "Off");
        }

        /// <summary>Selects a choice and raises MultiChanged with it, as picking it does.</summary>
        public void Choose(int index)
        {
            _Selected = index;
            UpdateText();
            if (MultiChanged != null) MultiChanged(this, new MultiChangedEventArgs(_Choices[index]));
        }

        void UpdateText()
        {
            string text = _Caption;
            if (_Selected >= 0) text += Environment.NewLine + _Choices[_Selected].Text;
            if (_AdditionalText.Length > 0) text += Environment.NewLine + _AdditionalText;
            Text = text;
        }

        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            if (IsSlider)
            {
                _SliderSnapshot = SliderValue;
                if (MultiClicked != null) MultiClicked(this, EventArgs.Empty);
                OpenSlider = new SliderDialog(this);
                OpenSlider.Show(FindForm());
            }
            else if (_Choices.Count == 0)
            {
                if (MultiChanged != null) MultiChanged(this, new MultiChangedEventArgs(new MultiButtonTemplate { DomainData = Name, Text = _Caption }));
            }
            else if (_Choices.Count == 2)
            {
                Choose(_Selected == 0 ? 1 : 0);
            }
            else
            {
                ContextMenuStrip.Show(this, 0, Height);
            }
        }

        internal void SliderMoved(float value)
        {
            SliderValue = value;
            if (ValueChanged != null) ValueChanged(this, new ValueChangedEventArgs(value));
        }

        internal void SliderFinished(DialogResult result)
        {
            OpenSlider = null;
            switch (result)
            {
                case DialogResult.OK:
                    if (MultiChanged != null) MultiChanged(this, new MultiChangedEventArgs(new MultiButtonTemplate { DomainData = Name, SliderValue = SliderValue, SliderSmallTickSuffix = SliderSmallTickSuffix }));
                    break;
                case DialogResult.Cancel:
                    SliderValue = _SliderSnapshot;
                    if (SliderCancel != null) SliderCancel(this, EventArgs.Empty);
                    break;
                default:
                    if (SliderClosed != null) SliderClosed(this, EventArgs.Empty);
                    break;
            }
        }

        public void SetFocus() { Focus(); }
    }

    /// <summary>The slider a slider button opens: moving it previews, OK keeps, Cancel restores.</summary>
    public class SliderDialog : Form
    {
        readonly MultiButton _Owner;

        public SliderDialog(MultiButton owner)
        {
            _Owner = owner;
            Text = owner.Name;
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ClientSize = new Size(260, 90);
            Track = new TrackBar { Minimum = owner.SliderMinimum, Maximum = owner.SliderMaximum, Dock = DockStyle.Top };
            Track.Value = Math.Max(Track.Minimum, Math.Min(Track.Maximum, (int)Math.Round(owner.SliderValue)));
            Track.ValueChanged += delegate { _Owner.SliderMoved(Track.Value); };
            OkButton = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(10, 55) };
            CancelSliderButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(100, 55) };
            OkButton.Click += delegate { Close(); };
            CancelSliderButton.Click += delegate { Close(); };
            Controls.AddRange(new Control[] { Track, OkButton, CancelSliderButton });
        }

        public TrackBar Track { get; }
        public Button OkButton { get; }
        public Button CancelSliderButton { get; }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            base.OnFormClosed(e);
            _Owner.SliderFinished(DialogResult);
        }
    }

    /// <summary>One page of a menu's buttons.</summary>
    public class NavPanel : FlowLayoutPanel
    {
        public NavPanel(string name)
        {
            Name = name;
            FlowDirection = FlowDirection.TopDown;
            Dock = DockStyle.Fill;
        }

        public IFocusable LastFocus { get; set; }

        public void AddButton(MultiButton button)
        {
            Controls.Add(button);
            if (LastFocus == null) LastFocus = button;
            button.GotFocus += delegate { LastFocus = button; };
        }
    }

    /// <summary>A menu of panels, one shown at a time.</summary>
    public class NavMenu : Panel
    {
        readonly List<NavPanel> _Panels = new List<NavPanel>();

        public NavMenu(string key)
        {
            Key = key;
            Name = key;
            Width = 160;
        }

        public string Key { get; }
        public NavPanel CurrentPanel { get; private set; }

        public bool Available { get { return Enabled; } set { Enabled = value; } }

        /// <summary>True while a button's drop-down list or slider is open.</summary>
        public bool HasSubpanel { get { return CurrentPanel != null && CurrentPanel.Controls.OfType<MultiButton>().Any(b => b.SubpanelOpen); } }

        public void AddPanel(NavPanel panel)
        {
            panel.Visible = false;
            _Panels.Add(panel);
            Controls.Add(panel);
        }

        public void SetCurrentPanel(string name)
        {
            foreach (NavPanel panel in _Panels) panel.Visible = panel.Name == name;
            CurrentPanel = _Panels.Find(p => p.Name == name);
        }

        /// <summary>The named button of the named panel, or null.</summary>
        public MultiButton GetButton(string panel, string button)
        {
            NavPanel p = _Panels.Find(x => x.Name == panel);
            return p == null ? null : p.Controls.OfType<MultiButton>().FirstOrDefault(b => b.Name == button);
        }
    }

    /// <summary>
    /// Builds menus from the menu data file. Each button names, per event, the index of its handler
    /// in the delegate list the caller passes.
    /// </summary>
    public class MenuController
    {
        readonly XDocument _Menus;

        public MenuController(string menuFile) { _Menus = XDocument.Load(menuFile); }

        public MenuController() : this(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Menus.xml")) { }

        public NavMenu GetMenu(Torrimex.Obdatra.UI.ApplicationMenu menu, ArrayList delegates)
        {
            return Build("ApplicationMenu." + menu, delegates, "ApplicationMenu." + menu);
        }

        public NavMenu GetMenu(Torrimex.Obdatra.UI.ApplicationDialogMenu menu, ArrayList delegates, string key)
        {
            return Build("ApplicationDialogMenu." + menu, delegates, key);
        }

        NavMenu Build(string menuName, ArrayList delegates, string key)
        {
            NavMenu menu = new NavMenu(key);
            XElement definition = _Menus.Root.Elements("menu").Single(m => (string)m.Attribute("name") == menuName);
            foreach (XElement p in definition.Elements("panel"))
            {
                NavPanel panel = new NavPanel((string)p.Attribute("name"));
                foreach (XElement b in p.Elements("button"))
                {
                    MultiButton button = new MultiButton((string)b.Attribute("name"), (string)b.Attribute("text"));
                    foreach (XElement c in b.Elements("choice")) button.AddChoice((string)c.Attribute("data"), (string)c.Attribute("text"));
                    if (b.Attribute("slider") != null)
                    {
                        button.IsSlider = true;
                        button.SliderMinimum = (int)b.Attribute("min");
                        button.SliderMaximum = (int)b.Attribute("max");
                        button.SliderSmallTickSuffix = (string)b.Attribute("suffix");
                    }
                    Func<string, Delegate> handler = a => b.Attribute(a) == null ? null : (Delegate)delegates[(int)b.Attribute(a)];
                    button.MultiChanged += (MultiChangedEventHandler)handler("changed");
                    button.MultiClicked += (MultiClickedEventHandler)handler("clicked");
                    button.ValueChanged += (ValueChangedEventHandler)handler("valuechanged");
                    button.SliderCancel += (EventHandler)handler("cancel");
                    button.SliderClosed += (EventHandler)handler("closed");
                    panel.AddButton(button);
                }
                menu.AddPanel(panel);
            }
            return menu;
        }
    }

    /// <summary>A dialog the pane shows over its chart, with its own menu.</summary>
    public class NavDialog : UserControl
    {
        readonly Label _Title = new Label { Dock = DockStyle.Top, Height = 28, Font = new Font(FontFamily.GenericSansSerif, 11, FontStyle.Bold) };
        NavMenu _DialogMenu;

        public NavDialog(string key)
        {
            Key = key;
            Name = key;
            Dock = DockStyle.Fill;
            Visible = false;
            Controls.Add(_Title);
        }

        public string Key { get; }

        public string DialogTitle { get { return _Title.Text; } set { _Title.Text = value; } }

        public NavMenu DialogMenu
        {
            get { return _DialogMenu; }
            set
            {
                if (_DialogMenu != null) Controls.Remove(_DialogMenu);
                _DialogMenu = value;
                _DialogMenu.Dock = DockStyle.Right;
                _DialogMenu.SetCurrentPanel("MainPanel");
                Controls.Add(_DialogMenu);
            }
        }
    }

    public class GridRowSelectedEventArgs : EventArgs
    {
        public GridRowSelectedEventArgs(int selectedRowIndex) { SelectedRowIndex = selectedRowIndex; }
        /// <summary>The selected row, or -1 when none is.</summary>
        public int SelectedRowIndex { get; }
    }

    public delegate void GridRowClickedEventHandler(object sender, GridRowSelectedEventArgs e);

    /// <summary>A dialog holding a grid of rows, each with a code and one text per column.</summary>
    public class NavScrollingGridDialog : NavDialog
    {
        readonly ListView _Grid = new ListView { View = View.Details, FullRowSelect = true, MultiSelect = false, HideSelection = false, Dock = DockStyle.Fill };
        bool _Quiet;

        public event GridRowClickedEventHandler GridRowSelected;

        public NavScrollingGridDialog(string key) : base(key)
        {
            Controls.Add(_Grid);
            _Grid.BringToFront();
            _Grid.SelectedIndexChanged += delegate
            {
                if (_Quiet || GridRowSelected == null) return;
                GridRowSelected(this, new GridRowSelectedEventArgs(_Grid.SelectedIndices.Count > 0 ? _Grid.SelectedIndices[0] : -1));
            };
        }

        public void GridInitialise(int columns, int rowHeight)
        {
            _Grid.Columns.Clear();
            for (int i = 0; i < columns; i++) _Grid.Columns.Add(string.Empty, i == 0 ? 320 : 80);
            _Grid.SmallImageList = new ImageList { ImageSize = new Size(1, rowHeight) };
        }

        public void GridDeleteAllRows() { _Grid.Items.Clear(); }
        public void BeginAdd() { _Grid.BeginUpdate(); }

        /// <summary>Ends adding and fits the given column to its contents.</summary>
        public void EndAdd(int fitColumn)
        {
            _Grid.EndUpdate();
            _Grid.AutoResizeColumn(fitColumn, ColumnHeaderAutoResizeStyle.ColumnContent);
        }

        public void GridAddRow(string code, string[] values)
        {
            _Grid.Items.Add(new ListViewItem(values) { Tag = code });
        }

        public void GridSetRowSelectedAll(bool selected, bool raiseEvents)
        {
            _Quiet = !raiseEvents;
            foreach (ListViewItem item in _Grid.Items) item.Selected = selected;
            _Quiet = false;
        }

        public string[] GridSelectedRowCodes()
        {
            return _Grid.SelectedItems.Cast<ListViewItem>().Select(i => (string)i.Tag).ToArray();
        }

        public string GridGetCellText(int row, int column) { return _Grid.Items[row].SubItems[column].Text; }
    }

    /// <summary>The pane's status bar: panel Default holds the overlays, Detail the cursor.</summary>
    public class InfoStatusBar : StatusBar
    {
        public enum StatusBarIndex { Default = 0, Detail = 1 }

        public Color BorderColor { get; set; }
        public StringAlignment LineAlignment { get; set; }
        public StringAlignment StringAlignment { get; set; }
        public StringFormatFlags StringFormatFlags { get; set; }
        public StringTrimming StringTrimming { get; set; }
    }
}
