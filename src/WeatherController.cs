/*
 * Runs the weather pane's controller: builds the canvas view, feeds menu and dialog handlers that
 * switch canvas display flags, keeps an overlay list dialog, and reports forecasts at a map
 * position. The constructor stores the pane, pushes the default view and subscribes to the event
 * mediator. The caller then runs SetUpApplicationMenu and SetUpDialogs, which wrap this class's
 * handlers into menus. Most handlers read the canvas state, change it, and then set the pressed
 * button from the result. Two opacity fields, _opacity and _opacityPreserve, are shared by the
 * slider handlers so a cancel can restore the value the slider was opened with.
 */
using System;
using System.Linq;
using System.Collections;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Text;
using Torrimex.Obdatra.SharedLocalModules;
using Torrimex.Toolkit.TraceListener.Utility;
using Torrimex.Toolkit.LanguageTranslation;
using Torrimex.Toolkit.ExceptionManagement;
using Torrimex.Obdatra.Common;
using Torrimex.Obdatra.Common.UI;
using Torrimex.Obdatra.SharedUI;
using Torrimex.Obdatra.UI;
using Torrimex.Obdatra.Applications.Common;
using Torrimex.Obdatra.EventMediator;
using Torrimex.Obdatra.Common.UnitConversion.Constants;
using Torrimex.Obdatra.UICanvas;
using Torrimex.Obdatra.Geo;
using Torrimex.Obdatra.OfflineHandling;

namespace Torrimex.Obdatra.Applications.Weather
{
    public sealed class WeatherController : ControllerBase
    {
        /// <summary>
        /// Live opacity percentage, changed while the slider moves and pushed to the canvas at
        /// once.
        /// </summary>
        private float _opacity;
        /// <summary>
        /// Opacity percentage to go back to on cancel. It is taken when the slider opens and
        /// updated on OK, on close and when the main panel buttons are refreshed.
        /// </summary>
        private float _opacityPreserve;

        private WeatherPaneForm _PaneLocal;
        private WeatherApplication _AppLocal;

        #region UI

        /// <summary>
        /// Overlay list dialog. It is null until SetUpDialogs runs and is set back to null on
        /// Dispose, so readers check it before use.
        /// </summary>
        private NavScrollingGridDialog _dialogOverlays;

        ViewHandler _ViewHandler = null;
        AppView _View = null;

        /// <summary>
        /// On the first call this creates the view handler and attaches it to the pane canvas. On
        /// later calls it pops the current view, if it has an interaction handler, before pushing a
        /// new one, so repeated calls replace the view rather than stack views. The new view
        /// cascades pan, zoom and click handling. Any exception is published instead of thrown.
        /// </summary>
        private void SetDefaultView()
        {
            try
            {
                if (_ViewHandler == null)
                {
                    _ViewHandler = new ViewHandler(_PaneLocal._Canvas);
                    _PaneLocal._Canvas.SetViewHandler(_ViewHandler);
                }
                else if (_ViewHandler.CurrentInteractionHandler != null)
                {
                    _ViewHandler.Pop();
                }

                _View = new AppView("MainView");
                _View.InteractionHandler = new Torrimex.Obdatra.UICanvas.InteractionHandlers.CascadingIH
                    (new InteractionHandler[] 
                    {
                        new PanIH(),
	                    new WeatherZoomIH(),
                        new WeatherClickIH(_PaneLocal),
                    },
                    true);
                _ViewHandler.Push(_View);
            }
            catch (Exception e)
            {
                ExceptionManager.Publish(e);
            }
        }

        #endregion UI

        public WeatherController(WeatherPaneForm pane, WeatherApplication app)
            : base()  
        {
            // The inherited _pane field and _PaneLocal both get the same pane. _PaneLocal must be
            // set before SetDefaultView because that method reads _PaneLocal._Canvas.
            _pane = pane;
            _PaneLocal = pane;
            _AppLocal = app;

            SetDefaultView();

            // Once subscribed, the controller can get mediator events, so Dispose must
            // unsubscribe.
            EventMediatorFacade.Subscribe(this, true);
        }

        #region Dispose
        /// <summary>
        /// Dispose.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Dialogs are closed through the pane before the reference is dropped. After this,
            // _PaneLocal is null, and DoWeatherForecastOnCursorPosition returns early.
            if (_PaneLocal != null)
            {
                _PaneLocal.CloseAllDialogs();
                _PaneLocal = null;
            }

            if (_dialogOverlays != null)
            {
                _dialogOverlays.Dispose();
                _dialogOverlays = null;
            }

            _AppLocal = null;

            // Unsubscribing keeps the mediator from calling into a controller that has been torn
            // down.
            EventMediatorFacade.Unsubscribe(this);

            base.Dispose(disposing);
        }
        #endregion Dispose

        /// <summary>
        /// Builds the weather menu from this class's handler list and opens the main panel. It
        /// copies the pane's availability, then syncs the main panel buttons from the canvas.
        /// ApplicationMenu must exist before UpdateMainPanelButtons or InitQuickCombosBtn are
        /// called.
        /// </summary>
        public override void SetUpApplicationMenu(MenuController menuController)
        {
            _PaneLocal.ApplicationMenu = menuController.GetMenu(ApplicationMenu.Weather, GetApplicationMenuDelegates());
            _PaneLocal.ApplicationMenu.SetCurrentPanel("MainPanel");
            _PaneLocal.ApplicationMenu.Available = _PaneLocal.Available;
            UpdateMainPanelButtons();
        }

        public override void SetUpDialogs(MenuController menuController)
        {
            // The key "_dialogOverlays" is the one DoOverlays later passes to OpenDialog, so the
            // two strings must stay the same.
            _dialogOverlays = new NavScrollingGridDialog("_dialogOverlays");
            _dialogOverlays.DialogTitle = LT.Get("Weather Overlays");
            // PopulateWeatherOverlays adds rows of two cells, the name and Yes/No.
            _dialogOverlays.GridInitialise(2, 45);
            _dialogOverlays.DialogMenu = menuController.GetMenu(ApplicationDialogMenu.Weather, GetWeatherOverlaysMenuDelegates(), _dialogOverlays.Key);
            // When a row is selected, the enabled button is synced to that row's Yes/No cell.
            _dialogOverlays.GridRowSelected += new GridRowClickedEventHandler(_dialogOverlays_GridRowSelected);
            _PaneLocal.RegisterDialog(_dialogOverlays);
        }

        /// <summary>
        /// Handlers for the overlay dialog menu: one closes the dialog, and one switches the
        /// selected overlay on or off.
        /// </summary>
        private ArrayList GetWeatherOverlaysMenuDelegates()
        {
            Delegate[] delegates =
            {
                new MultiChangedEventHandler(ReturnWeatherOverlaysDialog),
                new OfflineHandlingMultiChangedEventHandler(this.DoEnableOverlay, true).EventHandler,
            };

            return new ArrayList(delegates);
        }

        /// <summary>
        /// Switches the selected overlay. If no row is selected, nothing happens. The row code is
        /// overlay.ToString(), written by PopulateWeatherOverlays, so Enum.Parse turns it back into
        /// the same value.
        /// </summary>
        private void DoEnableOverlay(object sender, MultiChangedEventArgs e)
        {
            string[] key = _dialogOverlays.GridSelectedRowCodes();
            if (key.Length == 0)
            {
                return;
            }

            Torrimex.Obdatra.SharedLocalModules.WeatherCommon.WeatherOverlayEnum overlay = (Torrimex.Obdatra.SharedLocalModules.WeatherCommon.WeatherOverlayEnum)System.Enum.Parse(typeof(Torrimex.Obdatra.SharedLocalModules.WeatherCommon.WeatherOverlayEnum), key[0]);
            MultiButton btn = _dialogOverlays.DialogMenu.GetButton("MainPanel", "btnOverlayEnabled");
            // Child index 0 of the enabled button means "turn on". Any other index means "turn
            // off".
            bool enabledNewState = (btn.CurrentSelectedChildIndex == 0);
            // Turning on is refused, with no change, when the weather handler reports too many
            // overlays already on. Turning off is always passed through.
            if (enabledNewState && 
                SharedModuleManager.WeatherHandler.TooManyOverlayesEnabled())
            {
                return;
            }

            _PaneLocal.WeatherOverlayEnabled(overlay, enabledNewState);
        }

        private void ReturnWeatherOverlaysDialog(object sender, MultiChangedEventArgs e)
        {
            PaneCloseDialog();
        }

        /// <summary>
        /// Sets a dialog menu button to the child matching a string key. The empty string is used
        /// to clear the overlay enabled button.
        /// </summary>
        void SetDialogButtonValue(NavDialog dialog, string panel, string button, string key)
        {
            MultiButton btn = dialog.DialogMenu.GetButton(panel, button);
            MultiButton.SetValue(btn, key);
        }

        /// <summary>
        /// Overload that sets a dialog menu button to on or off.
        /// </summary>
        void SetDialogButtonValue(NavDialog dialog, string panel, string button, bool on)
        {
            MultiButton btn = dialog.DialogMenu.GetButton(panel, button);
            MultiButton.SetOnOff(btn, on);
        }

        /// <summary>
        /// Keeps the enabled button in step with the grid selection. With no selection, its extra
        /// text is blanked.
        /// </summary>
        private void _dialogOverlays_GridRowSelected(object sender, GridRowSelectedEventArgs e)
        {
            if (_dialogOverlays.GridSelectedRowCodes().Length == 0)
            {
                MultiButton btn = _dialogOverlays.DialogMenu.GetButton("MainPanel", "btnOverlayEnabled");
                btn.AdditionalButtonText = string.Empty;
                return;
            }

            string enableValue = _dialogOverlays.GridGetCellText(e.SelectedRowIndex, 1);
            // Column 1 holds the translated text from YesNo, so it is compared against the
            // translated "Yes", not the raw word.
            bool enabled = (enableValue == LT.Get("Yes"));
            SetDialogButtonValue(_dialogOverlays, "MainPanel", "btnOverlayEnabled", enabled);
        }

        /// <summary>
        /// Collects the main menu handlers, each wrapped in an offline-handling adapter, and
        /// returns them for MenuController.GetMenu.
        /// </summary>
        private ArrayList GetApplicationMenuDelegates()
        {
            Delegate[] delegates =
            {
                new OfflineHandlingMultiChangedEventHandler(this.DoSomething, true).EventHandler,
                new OfflineHandlingMultiChangedEventHandler(this.DoShowVessel, true).EventHandler,
                new OfflineHandlingMultiChangedEventHandler(this.DoOverlays, true).EventHandler,
                new OfflineHandlingMultiChangedEventHandler(OpacityOK, true).EventHandler,	
                new OfflineHandlingMultiClickedEventHandler(OpacityClicked, true).EventHandler,
                new OfflineHandlingValueChangedEventHandler(OpacityValueChanged, true).EventHandler,         
                new OfflineHandlingEventHandler(OpacityCancel, true).EventHandler,
                new OfflineHandlingEventHandler(OpacityClosed, true).EventHandler,

                new OfflineHandlingMultiChangedEventHandler(this.DoShowOverlayPalette, true).EventHandler,	
                new OfflineHandlingMultiChangedEventHandler(this.DoShowMapArea, true).EventHandler,

                new OfflineHandlingMultiChangedEventHandler(this.GoOverlaySettings, true).EventHandler,
                new OfflineHandlingMultiChangedEventHandler(this.DoReturn, true).EventHandler,

                new OfflineHandlingMultiChangedEventHandler(this.DoShowFront, true).EventHandler,
                new OfflineHandlingMultiChangedEventHandler(this.DoShowIsoBar, true).EventHandler,
                new OfflineHandlingMultiChangedEventHandler(this.DoShowPressureCentre, true).EventHandler,

                new OfflineHandlingMultiChangedEventHandler(this.DoShowStormDetails, true).EventHandler,

                new OfflineHandlingMultiChangedEventHandler(this.DoWeatherQuickCombos, true).EventHandler,
            };

            var results = new ArrayList();
            results.AddRange(delegates);

            return results;
        }

        /// <summary>
        /// Makes at most one quick combo active. All combos are disabled first, then the one named
        /// by the domain data is enabled. An unmatched value leaves all disabled. For example,
        /// "WeatherQuickCombo2" enables combos[1].
        /// </summary>
        private void DoWeatherQuickCombos(object sender, MultiChangedEventArgs e)
        {
            List<WeatherQuickCombo> combos = _PaneLocal._Canvas.WeatherQuickCombos;
            foreach (WeatherQuickCombo combo in combos)
            {
                combo.Enabled = false;
            }

            switch (e.EventTemplate.DomainData)
            {
                case "WeatherQuickCombo1":
                    combos[0].Enabled = true;
                    break;
                case "WeatherQuickCombo2":
                    combos[1].Enabled = true;
                    break;
                case "WeatherQuickCombo3":
                    combos[2].Enabled = true;
                    break;
                case "WeatherQuickCombo4":
                    combos[3].Enabled = true;
                    break;
                case "WeatherQuickCombo5":
                    combos[4].Enabled = true;
                    break;
                default:
                    break;
            }

            MultiButton btn = sender as MultiButton;
            if ( btn != null )
            {
                // The button shows the abbreviations of the chosen combo. When no combo ended up
                // enabled, it shows nothing.
                btn.AdditionalButtonText = combos.Exists(c => c.Enabled) ? GetQuickComboStr(e.EventTemplate.DomainData) : "";
            }

            // The edited list is assigned back to the canvas property, so the change goes through
            // its setter.
            _PaneLocal._Canvas.WeatherQuickCombos = combos;
        }

        /// <summary>
        /// Builds the display text for a combo key. Only the last character of the key is read as
        /// the combo number, and it is made zero-based. Example: "WeatherQuickCombo3" gives 3, then
        /// index 2. That combo's comma-separated Value is split, with empty entries dropped. Each
        /// entry is translated through its ".Abbr" key and the results are joined with ", ". For
        /// example, "X,,Y" becomes the translations of "X.Abbr" and "Y.Abbr" with ", " between
        /// them.
        /// </summary>
        private string GetQuickComboStr(string quickComboDomainData)
        {
            int select;
            int.TryParse(quickComboDomainData.Substring(quickComboDomainData.Length - 1, 1), out select);
            --select;
            WeatherQuickCombo quickCombo = _PaneLocal._Canvas.WeatherQuickCombos[select];
            string[] allValues = quickCombo.Value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            // The capacity is only an initial size hint, and the builder grows as needed.
            var sb = new StringBuilder(allValues.Length);
            for (var i = 0; i < allValues.Length; ++i)
            {
                if (i == allValues.Length - 1)
                {
                    sb.Append(LT.Get(allValues[i] + ".Abbr"));
                }
                else
                {
                    sb.AppendFormat("{0}{1}", LT.Get(allValues[i] + ".Abbr"), ", ");
                }               
            }

            return sb.ToString();
        }
 
        /// <summary>
        /// Syncs the quick combo button with the canvas when the menu has the button. The first
        /// enabled combo wins, and its one-based key and abbreviation text are shown.
        /// </summary>
        public void InitQuickCombosBtn()
        {
            MultiButton btn = _PaneLocal.ApplicationMenu.GetButton("MainPanel", "btnWeatherQuickCombos");
            if (btn == null)
            {
                return;
            }

            List<WeatherQuickCombo> combos = _PaneLocal._Canvas.WeatherQuickCombos;
            for(int i = 0; i < combos.Count; ++i )
            {
                if (combos[i].Enabled)
                {
                    string value = string.Format("{0}{1}", "WeatherQuickCombo", i + 1);
                    MultiButton.SetValue(btn,value);
                    btn.AdditionalButtonText = GetQuickComboStr(value);
                    return;
                }
            }

            // When no combo is enabled, the button is set to the fifth combo's key with empty
            // extra text.
            MultiButton.SetValue(btn, "WeatherQuickCombo5");
            btn.AdditionalButtonText = "";
        }

        private void DoSomething(object sender, MultiChangedEventArgs e)
        {
        }

        /// <summary>
        /// DoShowVessel and the display handlers below it all work the same way. Domain data "On"
        /// means true and anything else means false. The value is written to the canvas flag and
        /// then reflected on the pressed button.
        /// </summary>
        private void DoShowVessel(object sender, MultiChangedEventArgs e)
        {
            bool on = e.EventTemplate.DomainData == "On";
            _PaneLocal._Canvas.ShowBoat = on;
            MultiButton.SetOnOff(sender as MultiButton, on);
        }

        private void DoShowFront(object sender, MultiChangedEventArgs e)
        {
            bool on = e.EventTemplate.DomainData == "On";
            _PaneLocal._Canvas.ShowFront = on;
            MultiButton.SetOnOff(sender as MultiButton, on);
        }

        private void DoShowIsoBar(object sender, MultiChangedEventArgs e)
        {
            bool on = e.EventTemplate.DomainData == "On";
            _PaneLocal._Canvas.ShowIsoBar = on;
            MultiButton.SetOnOff(sender as MultiButton, on);
        }

        private void DoShowPressureCentre(object sender, MultiChangedEventArgs e)
        {
            bool on = e.EventTemplate.DomainData == "On";
            _PaneLocal._Canvas.ShowPressureCentre = on;
            MultiButton.SetOnOff(sender as MultiButton, on);
        }

        private void DoShowStorm(object sender, MultiChangedEventArgs e)
        {
            bool on = e.EventTemplate.DomainData == "On";
            _PaneLocal._Canvas.ShowStorm = on;
            MultiButton.SetOnOff(sender as MultiButton, on);
        }

        private void DoShowStormDetails(object sender, MultiChangedEventArgs e)
        {
            bool on = e.EventTemplate.DomainData == "On";
            _PaneLocal._Canvas.ShowStormDetails = on;
            MultiButton.SetOnOff(sender as MultiButton, on);
        }

        /// <summary>
        /// Gives the translated "Yes" or "No". The grid row handler compares cells against the same
        /// translation.
        /// </summary>
        private string YesNo(bool val)
        {
            return LT.Get(val ? "Yes" : "No");
        }

        /// <summary>
        /// Rebuilds the overlay grid from the enum values, leaving out None and Observation. Each
        /// row's code is the enum name. Its cells are "Name (Abbr)", both translated, and the
        /// canvas's current on/off state as Yes/No. Enum values with no case below are shown as
        /// "No".
        /// </summary>
        private void PopulateWeatherOverlays()
        {
            NavScrollingGridDialog dlg = _dialogOverlays;

            // Clear
            dlg.GridDeleteAllRows();

            // Re-populate
            dlg.BeginAdd();
            foreach (Torrimex.Obdatra.SharedLocalModules.WeatherCommon.WeatherOverlayEnum overlay in Enum.GetValues(typeof(Torrimex.Obdatra.SharedLocalModules.WeatherCommon.WeatherOverlayEnum)))
            {
                if (overlay == Torrimex.Obdatra.SharedLocalModules.WeatherCommon.WeatherOverlayEnum.None || overlay == Torrimex.Obdatra.SharedLocalModules.WeatherCommon.WeatherOverlayEnum.Observation)
                {
                    continue;
                }
                string col0 = (string.Format("{0} ({1})", 
                                            LT.Get(overlay.ToString()), 
                                            LT.Get(overlay.ToString() + ".Abbr"))) ;

                bool enable;
                switch (overlay)
                {
                    case Torrimex.Obdatra.SharedLocalModules.WeatherCommon.WeatherOverlayEnum.CanadianRadar:
                        enable = _PaneLocal._Canvas.CanadianRadarOverlayEnable;
                        break;
                    case Torrimex.Obdatra.SharedLocalModules.WeatherCommon.WeatherOverlayEnum.EchoTops:
                        enable = _PaneLocal._Canvas.EchoTopsOverlayEnable;
                        break;
                    case Torrimex.Obdatra.SharedLocalModules.WeatherCommon.WeatherOverlayEnum.NORAD:
                        enable = _PaneLocal._Canvas.NoradOverlayEnable;
                        break;
                    case Torrimex.Obdatra.SharedLocalModules.WeatherCommon.WeatherOverlayEnum.WaterTemp:
                        enable = _PaneLocal._Canvas.WaterTempOverlayEnable;
                        break;
                    case Torrimex.Obdatra.SharedLocalModules.WeatherCommon.WeatherOverlayEnum.WaveHeights:
                        enable = _PaneLocal._Canvas.WaveHeightsOverlayEnable;
                        break;
                    case Torrimex.Obdatra.SharedLocalModules.WeatherCommon.WeatherOverlayEnum.WindsForecasts:
                        enable = _PaneLocal._Canvas.WindsForcastOverlayEnable;
                        break;
                    case Torrimex.Obdatra.SharedLocalModules.WeatherCommon.WeatherOverlayEnum.Barometrical:
                        enable = _PaneLocal._Canvas.BarometricalOverlayEnable;
                        break;
                    case Torrimex.Obdatra.SharedLocalModules.WeatherCommon.WeatherOverlayEnum.Lightning:
                        enable = _PaneLocal._Canvas.LightningOverlayEnable;
                        break;
                    case Torrimex.Obdatra.SharedLocalModules.WeatherCommon.WeatherOverlayEnum.Storm:
                        enable = _PaneLocal._Canvas.StormOverlayEnable;
                        break;
                    case Torrimex.Obdatra.SharedLocalModules.WeatherCommon.WeatherOverlayEnum.Observation:
                        enable = _PaneLocal._Canvas.ObservationOverlayEnable;
                        break;
                    case Torrimex.Obdatra.SharedLocalModules.WeatherCommon.WeatherOverlayEnum.CityForecasts:
                        enable = _PaneLocal._Canvas.CityForecastsOverlayEnable;
                        break;
                    default:
                        enable = false;
                        break;
                }
                string col1 = YesNo(enable);
                string[] rowValues = {col0, col1} ;
                dlg.GridAddRow(overlay.ToString(), rowValues);
            }

            dlg.EndAdd(1);
            // All rows are left unselected and the enabled button is blanked. Because of this,
            // DoEnableOverlay and GoOverlaySettings do nothing until the user picks a row.
            dlg.GridSetRowSelectedAll(false, false);
            SetDialogButtonValue(dlg, "MainPanel", "btnOverlayEnabled", string.Empty);
        }

        private void GoSubDialog(string key)
        {
            _PaneLocal.OpenDialog(key);
        }

        /// <summary>
        /// The grid is refilled before the dialog opens, so its Yes/No column matches the current
        /// canvas flags.
        /// </summary>
        private void DoOverlays(object sender, MultiChangedEventArgs e)
        {
            PopulateWeatherOverlays();
            GoSubDialog("_dialogOverlays");
        }

        /// <summary>
        /// Uses the State helper, so the same "On" rule applies to the palette and map area
        /// buttons.
        /// </summary>
        private void DoShowOverlayPalette(object sender, MultiChangedEventArgs e)
        {
            bool state = State(sender, e);

            MultiButton.SetOnOff(sender as MultiButton, state);

            _PaneLocal._Canvas.IsOverlayPaletteVisible = state;
        }

        private void DoShowMapArea(object sender, MultiChangedEventArgs e)
        {
            bool state = State(sender, e);
            MultiButton.SetOnOff(sender as MultiButton, state);
 
            _PaneLocal._Canvas.IsMapAreaVisible = state;
        }

        /// <summary>
        /// True only when the overlay dialog exists, a row is selected, and that row is
        /// Barometrical or Storm. These are the two overlays GoOverlaySettings has a settings panel
        /// for. Any exception, such as a failed parse, gives false.
        /// </summary>
        public bool OverlaySettingsIsAvailable()
        {
            try
            {
                if (_dialogOverlays == null)
                {
                    return false;
                }

                string[] key = _dialogOverlays.GridSelectedRowCodes();
                if (key.Length == 0)
                {
                    return false;
                }

                Torrimex.Obdatra.SharedLocalModules.WeatherCommon.WeatherOverlayEnum overlay = (Torrimex.Obdatra.SharedLocalModules.WeatherCommon.WeatherOverlayEnum)System.Enum.Parse(typeof(Torrimex.Obdatra.SharedLocalModules.WeatherCommon.WeatherOverlayEnum), key[0]);
                switch (overlay)
                {
                    case Torrimex.Obdatra.SharedLocalModules.WeatherCommon.WeatherOverlayEnum.Barometrical:
                        return true;
                    case Torrimex.Obdatra.SharedLocalModules.WeatherCommon.WeatherOverlayEnum.Storm:
                        return true;
                    case Torrimex.Obdatra.SharedLocalModules.WeatherCommon.WeatherOverlayEnum.Lightning:
                    default:
                        break;
                }

            }
            catch { }

            return false;
        }

        /// <summary>
        /// Opens the settings panel for the selected overlay. It does nothing when no dialog or row
        /// exists or for other overlays, and it swallows exceptions.
        /// </summary>
        private void GoOverlaySettings(object sender, MultiChangedEventArgs e)
        {
            try
            {
                if (_dialogOverlays == null)
                {
                    return;
                }

                string[] key = _dialogOverlays.GridSelectedRowCodes();
                if (key.Length == 0)
                {
                    return;
                }

                Torrimex.Obdatra.SharedLocalModules.WeatherCommon.WeatherOverlayEnum overlay = (Torrimex.Obdatra.SharedLocalModules.WeatherCommon.WeatherOverlayEnum)System.Enum.Parse(typeof(Torrimex.Obdatra.SharedLocalModules.WeatherCommon.WeatherOverlayEnum), key[0]);
                switch (overlay)
                {
                    case Torrimex.Obdatra.SharedLocalModules.WeatherCommon.WeatherOverlayEnum.Barometrical:
                        GoToBarometricalSettings();
                        break;
                    case Torrimex.Obdatra.SharedLocalModules.WeatherCommon.WeatherOverlayEnum.Storm:
                        GoToStormAttributesSettings();
                        break;
                    case Torrimex.Obdatra.SharedLocalModules.WeatherCommon.WeatherOverlayEnum.Lightning:
                    default:
                        break;
                }

            }
            catch { }
        }

        /// <summary>
        /// Changes the menu to the barometrical settings panel, then syncs its three buttons from
        /// the canvas flags.
        /// </summary>
        private void GoToBarometricalSettings()
        {
            _PaneLocal.ApplicationMenu.SetCurrentPanel("BarometricalOverlaySettingsPanel");
            UpdateBarometricalOverlaySettingsPanelButtons();
        }

        private void UpdateBarometricalOverlaySettingsPanelButtons()
        {
            MultiButton btn = _PaneLocal.ApplicationMenu.GetButton("BarometricalOverlaySettingsPanel", "btnShowFront");
            MultiButton.SetOnOff(btn, _PaneLocal._Canvas.ShowFront);

            btn = _PaneLocal.ApplicationMenu.GetButton("BarometricalOverlaySettingsPanel", "btnShowIsoBar");
            MultiButton.SetOnOff(btn, _PaneLocal._Canvas.ShowIsoBar);

            btn = _PaneLocal.ApplicationMenu.GetButton("BarometricalOverlaySettingsPanel", "btnShowPressureCentre");
            MultiButton.SetOnOff(btn, _PaneLocal._Canvas.ShowPressureCentre);
        }

        /// <summary>
        /// Changes the menu to the storm settings panel, then syncs its details button from the
        /// canvas.
        /// </summary>
        private void GoToStormAttributesSettings()
        {
            _PaneLocal.ApplicationMenu.SetCurrentPanel("StormAttributesOverlaySettingsPanel");
            UpdateStormAttributesOverlaySettingsPanelButtons();
        }

        private void UpdateStormAttributesOverlaySettingsPanelButtons()
        {
            MultiButton btn = _PaneLocal.ApplicationMenu.GetButton("StormAttributesOverlaySettingsPanel", "btnShowDetails");
            MultiButton.SetOnOff(btn, _PaneLocal._Canvas.ShowStormDetails);
        }

        /// <summary>
        /// Goes back to the main panel and refreshes its buttons. This also re-reads the opacity
        /// from the canvas.
        /// </summary>
        private void DoReturn(object sender, MultiChangedEventArgs e)
        {
            _PaneLocal.ApplicationMenu.SetCurrentPanel("MainPanel");
            UpdateMainPanelButtons();
        }

        private bool State(object sender, MultiChangedEventArgs e)
        {
            return e.EventTemplate.DomainData == "On";
        }

        /// <summary>
        /// Commits the slider. The preserve value becomes the current one, so a later cancel does
        /// not undo it, and the button text shows the slider value plus its tick suffix.
        /// </summary>
        private void OpacityOK(object sender, MultiChangedEventArgs e)
        {
            _opacityPreserve = _opacity;
            ((MultiButton)sender).AdditionalButtonText = e.EventTemplate.SliderValue.ToString() + e.EventTemplate.SliderSmallTickSuffix;

            _PaneLocal._Canvas.Opacity = Conversion.PercentageToByte(_opacity);
        }

        /// <summary>
        /// Runs when the slider is opened. Both fields are loaded from the canvas's current byte
        /// opacity, turned into a percentage, so cancel returns to it.
        /// </summary>
        private void OpacityClicked(object sender, EventArgs e)
        {
            _opacity = _opacityPreserve = Conversion.BytesToPercentage(_PaneLocal._Canvas.Opacity);
        }

        /// <summary>
        /// Live preview. The canvas is only written when the value really changed.
        /// </summary>
        private void OpacityValueChanged(object sender, ValueChangedEventArgs e)
        {
            if (_opacity != e.NewValue)
            {
                _opacity = e.NewValue;

                _PaneLocal._Canvas.Opacity = Conversion.PercentageToByte(_opacity);
            }
        }

        /// <summary>
        /// Puts the opacity back to the value saved at open or at the last commit, and applies it
        /// to the canvas.
        /// </summary>
        private void OpacityCancel(object sender, EventArgs e)
        {
            _opacity = _opacityPreserve;

            _PaneLocal._Canvas.Opacity = Conversion.PercentageToByte(_opacity);
        }

        /// <summary>
        /// Closing counts as a commit, like OK. The preserve value is updated before the sender
        /// check, so it changes even when the sender is not a MultiButton. In that case the method
        /// returns before the button text and canvas are touched.
        /// </summary>
        private void OpacityClosed(object sender, EventArgs e)
        {
            _opacityPreserve = _opacity;
            MultiButton btn = sender as MultiButton;
            if (btn == null)
            {
                return;
            }

            btn.AdditionalButtonText = btn.SliderValue.ToString() + btn.SliderSmallTickSuffix;

            _PaneLocal._Canvas.Opacity = Conversion.PercentageToByte(_opacity);
        }

        /// <summary>
        /// Sets the main panel buttons from the canvas. The palette and map area buttons are set to
        /// their flags. When an opacity button exists, both opacity fields and the slider are reset
        /// to the canvas value. Last, the pane updates its overlay settings button.
        /// </summary>
        public void UpdateMainPanelButtons()
        {
            MultiButton btn = _PaneLocal.ApplicationMenu.GetButton("MainPanel", "btnShowPalette");
            MultiButton.SetOnOff(btn, _PaneLocal._Canvas.IsOverlayPaletteVisible);

            btn = _PaneLocal.ApplicationMenu.GetButton("MainPanel", "btnShowMapArea");
            MultiButton.SetOnOff(btn, _PaneLocal._Canvas.IsMapAreaVisible);

            btn = _PaneLocal.ApplicationMenu.GetButton("MainPanel", "btnOpacity");
            if (btn != null)
            {
                btn.SliderValue = _opacity = _opacityPreserve = Conversion.BytesToPercentage(_PaneLocal._Canvas.Opacity);
                MultiButton.SetValue(btn, _opacity.ToString());
                btn.AdditionalButtonText = btn.SliderValue + btn.SliderSmallTickSuffix;
            }

            _PaneLocal.UpdateOverlaySettingsButtonState();
        }

        /// <summary>
        /// Looks up a forecast report at a map position and shows it on the pane. It returns
        /// quietly when the pane or canvas is gone.
        /// </summary>
        public void DoWeatherForecastOnCursorPosition(GlobePoint pos)
        {
            if (_PaneLocal == null)
            {
                return;
            }

            WeatherCanvas canvas = _PaneLocal._Canvas;
            if (canvas == null)
            {
            	return;
            }

            string messageID = string.Empty;
            string message = string.Empty;

            var tropicalStorm = new Torrimex.Obdatra.SharedLocalModules.Weather.WeatherTropicalStormTrackingInfoFilter();
            var storm = new Torrimex.Obdatra.SharedLocalModules.Weather.WeatherStormInfoFilter();
            var city = new Torrimex.Obdatra.SharedLocalModules.Weather.WeatherCityForecastsInfoFilter();
            var marine = new Torrimex.Obdatra.SharedLocalModules.Weather.WeatherMarineForecastInfoFilter();
            var wave = new Torrimex.Obdatra.SharedLocalModules.Weather.WeatherWaveForecastsInfoFilter();
            var waterTemp = new Torrimex.Obdatra.SharedLocalModules.Weather.WaterTempForecastsInfoFilter();
            var wind = new Torrimex.Obdatra.SharedLocalModules.Weather.WindForecastsInfoFilter();

            // Links the filters in this order: tropical storm, storm, city, water temperature,
            // wind, wave, marine. The marine filter has no next filter, so it ends the chain.
            tropicalStorm.NextFilter(storm);
            storm.NextFilter(city);
            city.NextFilter(waterTemp);
            waterTemp.NextFilter(wind);
            wind.NextFilter(wave);
            wave.NextFilter(marine);
            marine.NextFilter(null);

            // The chain is entered at its head, the tropical storm filter. It returns the message
            // text and fills messageID.
            message = tropicalStorm.Filter(pos, canvas, canvas.GetContext(), out messageID);
            // A null or empty message means nothing matched, and no report is shown.
            if (string.IsNullOrEmpty(message))
            {
                return;
            }

            _PaneLocal.ShowReport(message, messageID, true);
            
        }
    }
}
