/*
 * Attaches themed tooltips with configurable delays to WinForms components, and removes them when
 * those components go away. A singleton owns one shared tip provider. It also keeps one extra
 * provider per parent control, keyed in a concurrent map, and records each attached tip per
 * component in a second map. Initialization must run first: it configures the shared provider from
 * the selected theme, listens for GUI setting changes, registers the three tooltip settings and
 * starts a background cleanup thread. SetVisualToolTip routes a tip to the shared or a per-parent
 * provider, while disposal events and the cleanup sweep both end in Component_Disposed, which
 * drops the entries.
 */
using log4net;
using Lumos.GUI.Settings;
using Lumos.GUI.Themes;
using LumosControls.Theme;
using LumosLIB.Kernel.Log;
using LumosLIB.Tools;
using LumosLIB.Tools.I18n;
using Skybound.VisualTips;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Kernel = org.symefen.lumos.Kernel;

namespace Lumos.GUI.Theme
{
    public class VisualToolTipManager : Kernel.Run.AbstractManagerAndService, Run.IGuiManager, Kernel.Run.IManager
    {
        #region Member Variables

        /// <summary>
        /// Eagerly created singleton; initializeTipProvider compares a provider against
        /// instance.visualTipProvider to tell the shared provider apart from per-parent ones.
        /// </summary>
        private static readonly VisualToolTipManager instance = new VisualToolTipManager();
        //Translation->ToolTip->, , ToolTip
        public static readonly string TOOLTIP_SETTING_ENABLED = "GUI.TOOLTIP_SETTING_ENABLED";
        //Translation->ToolTip->InitialDelay, , InitialDelay
        public static readonly string TOOLTIP_SETTING_INITIAL = "GUI.TOOLTIP_SETTING_INITIAL";
        //Translation->ToolTip->ReshowDelay, , ReshowDelay
        public static readonly string TOOLTIP_SETTING_RESHOW = "GUI.TOOLTIP_SETTING_RESHOW";
        internal static readonly ILumosLog log = LumosLogger.getInstance(typeof(VisualToolTipManager));

        private readonly VisualTipProvider visualTipProvider = new VisualTipProvider();
        /// <summary>
        /// Maps each component that received a tip to that tip; keys are plain objects because
        /// cells and tool strip items are not Controls. The cleanup thread sweeps this map.
        /// </summary>
        internal readonly ConcurrentDictionary<object, VisualTip> visualTipBag = new ConcurrentDictionary<object, VisualTip>();
        /// <summary>
        /// Providers created for a parent control whose form exposes a components container, keyed
        /// by that parent; each is removed and disposed when its parent is disposed.
        /// </summary>
        internal readonly ConcurrentDictionary<Control, VisualTipProvider> visualTipProviderWithParent = new ConcurrentDictionary<Control, VisualTipProvider>();
        /// <summary>
        /// Cached setting values refreshed in settingChanged; the defaults 3000 and 2000 match
        /// those registered in initialize.
        /// </summary>
        private bool enabled = true;
        private int initialDelay = 3000;
        private int reshowDelay = 2000;
        private Thread _cleanupThread;

        #endregion

        #region Singleton

        public static VisualToolTipManager getInstance()
        {
            return instance;
        }

        #endregion

        #region IManager Members
        /// <summary>
        /// Order matters: the shared provider is configured before the setting handler is attached,
        /// and the cleanup thread starts last; its loop runs only while base.IsInitialized is true.
        /// </summary>
        void Kernel.Run.IManager.initialize()
        {
            initializeTipProvider(visualTipProvider);
            initializeManager();
            SettingsManager.getInstance().GUISettingChanged += settingChanged;
            // Registers the enabled flag with default true; the next two register the 3000 and
            // 2000 ms delay defaults under the same ToolTip group.
            SettingsManager.getInstance().registerGuiSetting(new Kernel.Settings.SettingsMetadata(Kernel.Settings.ESettingsRegisterType.APPLICATION, "Settings:GUI", (T._("ToolTip")).ToEnumerable(), T._("Enabled"), TOOLTIP_SETTING_ENABLED, string.Empty), true);
            SettingsManager.getInstance().registerGuiSetting(new Kernel.Settings.SettingsMetadata(Kernel.Settings.ESettingsRegisterType.APPLICATION, "Settings:GUI", (T._("ToolTip")).ToEnumerable(), T._("InitialDelay"), TOOLTIP_SETTING_INITIAL, string.Empty), 3000);
            SettingsManager.getInstance().registerGuiSetting(new Kernel.Settings.SettingsMetadata(Kernel.Settings.ESettingsRegisterType.APPLICATION, "Settings:GUI", (T._("ToolTip")).ToEnumerable(), T._("ReshowDelay"), TOOLTIP_SETTING_RESHOW, string.Empty), 2000);
            // A background thread cannot keep the process alive, and below-normal priority suits a
            // loop that only sweeps disposed keys.
            _cleanupThread = new Thread(CleanupThreadRun)
            {
                Name = "VisualToolTipManager-Cleanup",
                IsBackground = true,
                Priority = ThreadPriority.BelowNormal
            };
            _cleanupThread.Start();
        }
        /// <summary>
        /// Only the changed setting is re-read, but the delays are pushed to every provider on each
        /// event. Disabling works by raising both delays to int.MaxValue rather than removing tips.
        /// For example, enabled false with initialDelay 3000 gives InitialDelay int.MaxValue, so
        /// tips effectively never open.
        /// </summary>
        private void settingChanged(object sender, Kernel.Settings.SettingChangedEventArgs args)
        {
            //Info: pre cache value!
            if (args.SettingsPath == TOOLTIP_SETTING_ENABLED)
                enabled = SettingsManager.getInstance().getGuiSetting<bool>(TOOLTIP_SETTING_ENABLED, true);
            if (args.SettingsPath == TOOLTIP_SETTING_INITIAL)
                initialDelay = SettingsManager.getInstance().getGuiSetting<int>(TOOLTIP_SETTING_INITIAL, true);
            if (args.SettingsPath == TOOLTIP_SETTING_RESHOW)
                reshowDelay = SettingsManager.getInstance().getGuiSetting<int>(TOOLTIP_SETTING_RESHOW, true);
            visualTipProvider.InitialDelay = enabled ? initialDelay : int.MaxValue;
            visualTipProvider.ReshowDelay = enabled ? reshowDelay : int.MaxValue;
            // Per-parent providers get the same values so they stay in step with the shared one.
            visualTipProviderWithParent.ForEach(p =>
            {
                p.Value.InitialDelay = enabled ? initialDelay : int.MaxValue;
                p.Value.ReshowDelay = enabled ? reshowDelay : int.MaxValue;
            }, false);
        }
        /// <summary>
        /// Common setup for the shared provider and each per-parent provider. Only the shared
        /// provider subscribes to ThemeChanged, and that handler also re-renders every per-parent
        /// provider, so one subscription covers them all.
        /// </summary>
        private static void initializeTipProvider(VisualTipProvider provider)
        {
            provider.Renderer = ThemeManager.getInstance().SelectedTheme.GetTipRenderer();
            if (provider == instance.visualTipProvider)
                ThemeManager.getInstance().ThemeChanged += (o, e) =>
                {
                    provider.Renderer = e.GetTipRenderer();
                    foreach (VisualTipProvider p in instance.visualTipProviderWithParent.Values)
                        p.Renderer = e.GetTipRenderer();
                };
            provider.DisplayMode = VisualTipDisplayMode.Default;
            // Delays come from the singleton's cached values, so a provider created later starts
            // from the current settings.
            provider.InitialDelay = VisualToolTipManager.getInstance().InitialDelay;
            provider.ReshowDelay = VisualToolTipManager.getInstance().ReshowDelay;
            provider.ShowAlways = true;
            provider.FooterImage = Properties.ResourceImages32.help2;
            provider.FooterText = "Press F1 to get more help.";
            // Pressing F1 while a tip is shown raises AccessKeyPressed, handled by
            // Provider_AccessKeyPressed.
            provider.AccessKey = Shortcut.F1;
            provider.AccessKeyPressed += Provider_AccessKeyPressed;
        }
        /// <summary>
        /// Opens help in the UI language: a per-language wiki page by default, or a component's own
        /// ToolTipHelpURL if it has one. A value not starting with http is appended to a help base
        /// plus the language code. For example, language de and ToolTipHelpURL mixer give an
        /// address ending in de-mixer. Failures are logged as warnings.
        /// </summary>
        private static void Provider_AccessKeyPressed(object sender, VisualTipEventArgs e)
        {
            try
            {
                string shortIso = T.CultureInfo.TwoLetterISOLanguageName.ToLowerInvariant();
                string url = $"https://wiki-{shortIso}.docs.example";
                if (e.Instance is IVisualToolTipComponent itc)
                {
                    if (!string.IsNullOrWhiteSpace(itc.ToolTipHelpURL))
                        url = itc.ToolTipHelpURL;
                    if (!url.StartsWith("http"))
                        url = $"https://help.example/{shortIso}-{url}";
                }
                System.Diagnostics.Process.Start(url);
            }
            catch (Exception ex)
            {
                log.Warn(string.Empty, ex);
            }
        }
        void Kernel.Run.IManager.shutdown()
        {
            shutdownManager();
        }

        /// <summary>
        /// ThemeManager is declared as a dependency because initializeTipProvider reads its
        /// SelectedTheme.
        /// </summary>
        System.Collections.ObjectModel.ReadOnlyCollection<Type> Kernel.Run.IManager.ManagerDependencies
        {
            get
            {
                List<Type> temp = new List<Type>();
                temp.Add(typeof(Themes.ThemeManager));
                return temp.AsReadOnly();
            }
        }
        #endregion

        public bool Enabled
        {
            get => enabled;
            // The setter only updates the cache and persists the value; provider delays are
            // changed in settingChanged, not here.
            set
            {
                enabled = value;
                SettingsManager.getInstance().setGuiSetting(TOOLTIP_SETTING_ENABLED, value);
            }
        }

        public int InitialDelay
        {
            get => initialDelay;
            set
            {
                initialDelay = value;
                SettingsManager.getInstance().setGuiSetting(TOOLTIP_SETTING_INITIAL, value);
            }
        }

        public int ReshowDelay
        {
            get => reshowDelay;
            set
            {
                reshowDelay = value;
                SettingsManager.getInstance().setGuiSetting(TOOLTIP_SETTING_RESHOW, value);
            }
        }

        /// <summary>
        /// Attaches or refreshes a component's tip. Unless create is true, an existing tip is
        /// looked up and updated in place; only a newly created tip is registered with a provider.
        /// Explicit title, text and image take precedence. Missing ones fall back to
        /// IVisualToolTipComponent properties, or, for other types, to a public ToolTipText
        /// property read by reflection. Errors are logged, not thrown.
        /// </summary>
        internal void SetVisualToolTip(object component, string title = null, string text = null, Image image = null, Control parent = null, bool create = false)
        {
            try
            {
                bool isNew = false;
                VisualTip visualTip = null;
                if (!create)
                    visualTip = VisualToolTipManagerExtentions.GetToolTip(component);
                if (visualTip == null)
                {
                    visualTip = new VisualTip();
                    isNew = true;
                }
                if (component is IVisualToolTipComponent ic)
                {
                    // Keeps the tip in step with later content changes, treating null title or
                    // text as empty and writing only when something differs.
                    EventHandler contentChanged = (o, e) =>
                    {
                        bool changed = false;
                        changed |= !string.Equals(visualTip.Title, ic.ToolTipTitle ?? string.Empty);
                        changed |= !string.Equals(visualTip.Text, ic.ToolTipText ?? string.Empty);
                        changed |= visualTip.Image != ic.ToolTipImage;
                        if (changed)
                        {
                            visualTip.Title = ic.ToolTipTitle ?? string.Empty;
                            visualTip.Text = ic.ToolTipText ?? string.Empty;
                            visualTip.Image = ic.ToolTipImage;
                        }
                    };
                    ic.ToolTipContentChanged -= contentChanged;
                    ic.ToolTipContentChanged += contentChanged;
                    if (string.IsNullOrEmpty(title))
                        title = ic.ToolTipTitle;
                    if (string.IsNullOrEmpty(text))
                        text = ic.ToolTipText;
                    if (image == null)
                        image = ic.ToolTipImage;
                }
                else
                {
                    PropertyInfo textProperty = component.GetType().GetProperty("ToolTipText");
                    if (string.IsNullOrEmpty(text) && textProperty != null)
                        text = (string)textProperty.GetValue(component, null);
                }

                // A tip with no title, no text and no image is neither changed nor registered. For
                // example, title null, text empty and image null skips everything, while an image
                // alone is enough.
                if (!(string.IsNullOrEmpty(title) && string.IsNullOrEmpty(text)) || image != null)
                {
                    visualTip.Title = title;
                    visualTip.Text = text;
                    visualTip.Image = image;
                    // An existing tip is already attached to its provider, so updating its fields
                    // is enough.
                    if (!isNew)
                        return;

                    if (parent != null)
                    {
                        // A parent that already has a provider reuses it.
                        if (visualTipProviderWithParent.TryGetValue(parent, out VisualTipProvider provider))
                        {
                            provider.SetVisualTip(component, visualTip);
                            visualTipBag[component] = visualTip;
                            CheckComponentAddDisposedEvent(component);
                        }
                        else
                        {
                            // Otherwise a new provider is created inside the parent form's private
                            // components container, read by reflection. If that field is missing
                            // or null, the tip is not registered at all.
                            IContainer container = null;
                            Form form = VisualToolTipManagerExtentions.GetParentForm(parent);
                            FieldInfo componentsField = form.GetType().GetField("components", BindingFlags.Instance | BindingFlags.NonPublic);
                            if (componentsField != null)
                                container = (IContainer)componentsField.GetValue(form);
                            if (container != null)
                            {
                                provider = new VisualTipProvider(container);
                                initializeTipProvider(provider);
                                visualTipProviderWithParent[parent] = provider;
                                // Hooking the parent's Disposed event makes its provider get
                                // removed and disposed along with it.
                                CheckComponentAddDisposedEvent(parent);
                                provider.SetVisualTip(component, visualTip);
                                visualTipBag[component] = visualTip;
                                CheckComponentAddDisposedEvent(component);
                            }
                        }
                    }
                    else
                    {
                        // Without a parent, the shared provider is used.
                        visualTipProvider.SetVisualTip(component, visualTip);
                        visualTipBag[component] = visualTip;
                        CheckComponentAddDisposedEvent(component);
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(string.Empty, ex);
            }
        }

        /// <summary>
        /// Removing before adding keeps a single subscription even when a component is registered
        /// repeatedly. Objects that are not IComponent, such as DataGridViewCell, rely on the
        /// cleanup sweep instead.
        /// </summary>
        private void CheckComponentAddDisposedEvent(object component)
        {
            if (component is IComponent comp)
            {
                comp.Disposed -= Component_Disposed;
                comp.Disposed += Component_Disposed;
            }
        }

        /// <summary>
        /// Reached from Disposed events and from the cleanup sweep. It drops the component's tip
        /// and, for a parent control, removes and disposes that parent's provider, then unhooks
        /// itself from the component.
        /// </summary>
        private void Component_Disposed(object sender, EventArgs args)
        {
            visualTipBag.TryRemove(sender, out VisualTip _);
            if (sender is Control control)
            {
                visualTipProviderWithParent.TryRemove(control, out VisualTipProvider provider);
                provider?.Dispose();
            }
            if (sender is IComponent comp)
                comp.Disposed -= Component_Disposed;
        }

        /// <summary>
        /// Polls every five seconds over a snapshot of the keys, so removals during the loop do not
        /// disturb the enumeration. Tool strip items and controls count as gone once disposed. A
        /// cell counts as gone when both its row and its column are detached or belong to a missing
        /// or disposed grid.
        /// </summary>
        private void CleanupThreadRun()
        {
            while (base.IsInitialized)
            {
                List<object> keys = visualTipBag.Keys.ToList();
                foreach (object key in keys)
                {
                    if (key is ToolStripItem item && item.IsDisposed)
                        Component_Disposed(key, EventArgs.Empty);
                    else if (key is Control control && control.IsDisposed)
                        Component_Disposed(key, EventArgs.Empty);
                    else if (key is DataGridViewCell cell
                        && (cell.OwningRow == null || cell.OwningRow.DataGridView?.IsDisposed != false)
                        && (cell.OwningColumn == null || cell.OwningColumn.DataGridView?.IsDisposed != false))
                        Component_Disposed(key, EventArgs.Empty);
                }
                Thread.Sleep(5000);
            }
        }

        internal VisualTip GetToolTip(object component)
            => visualTipBag.TryGetWithDefault<object, VisualTip>(component, null);

        /// <summary>
        /// Yields null when GetToolTip finds no tip, through the null-conditional access.
        /// </summary>
        internal VisualTipProvider GetToolTipProvider(object component)
            => GetToolTip(component)?.Provider;

        bool Kernel.Run.IManager.IsInitialized => base.IsInitialized;
    }
}
