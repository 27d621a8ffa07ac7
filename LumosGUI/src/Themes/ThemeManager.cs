/*
 * Keeps a process-wide list of GUI themes and applies the selected one to WinForms control trees.
 * Initialization registers the built-in default theme and a theme setting whose choices are the
 * registered theme names. It also registers an assembly listener that creates and registers each
 * public concrete theme type found later. Each registration compares the new theme's name with the
 * saved start theme, so a theme that loads after startup still becomes selected when it arrives.
 * Selecting a theme raises ThemeChanged, and the two static walkers recolor control trees and hook
 * events so that controls added later get whatever theme is selected at that moment.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using LumosControls.Controls;
using LumosControls.Theme;
using LumosLIB.Kernel.Log;
using LumosLIB.Tools;
using LumosLIB.Tools.I18n;
using Lumos.GUI.Run;
using Lumos.GUI.AssemblyScan;
using Lumos.GUI.Theme;
using org.symefen.lumos.Kernel.AssemblyScan;
using org.symefen.lumos.Kernel.Exceptions;
using org.symefen.lumos.Kernel.Naming;
using Lumos.GUI.Settings;
using org.symefen.lumos.Kernel.Run;
using org.symefen.lumos.Kernel.Settings;
using org.symefen.lumos.XNAViews.StageView;

namespace Lumos.GUI.Themes
{
    /// <summary>
    /// Singleton reached through getInstance; it names SettingsManager and AssemblyManager as
    /// dependencies, and initialize uses both of them.
    /// </summary>
    public class ThemeManager : AbstractManagerAndService, IGuiManager, IManager, IAssemblyListener
    {
        public delegate void ThemeChangedEvent(object sender, AbstractGUITheme theme);

        private static readonly ILumosLog log = LumosLogger.getInstance<ThemeManager>();
        public static readonly string THEME_SETTING = "GUI.THEME_SETTING";

        private static readonly ThemeManager instance = new ThemeManager();

        private readonly List<IGUITheme> registeredThemes = new List<IGUITheme>();
        private bool isInitialized;
        /// <summary>
        /// Starts as "Default", the same value the theme setting is registered with. initialize
        /// overwrites it with the saved setting, and every later registration compares it to the
        /// theme's name ignoring case.
        /// </summary>
        private string startTheme = "Default";
        /// <summary>
        /// Stays null until a registered theme matches startTheme or setTheme succeeds, so the
        /// event handlers below can pass a null theme.
        /// </summary>
        private AbstractGUITheme selectedTheme;

        /// <summary>
        /// Replaces any font not measured in pixels with one of the same name and style, sized
        /// through GDITools.PointToPixel in pixel units. It also turns auto-scaling off on
        /// container controls.
        /// </summary>
        private static void checkCorrectFontUnit(Control parent)
        {
            if (parent.Font.Unit != GraphicsUnit.Pixel)
            {
                log.Debug($"There is a control with Unit Point. This is not allowed! Fix it please{Environment.NewLine}{parent.GetType()}");
                parent.Font = new Font(parent.Font.Name, GDITools.PointToPixel(parent.Font.Size), parent.Font.Style, GraphicsUnit.Pixel);
            }
            if (parent is ContainerControl)
            {
                var c = (parent as ContainerControl);
                if (c.AutoScaleMode != AutoScaleMode.None)
                    c.AutoScaleMode = AutoScaleMode.None;
            }
        }

        /// <summary>
        /// Walks the tree depth-first using the main scheme: theme back and fore colors everywhere,
        /// tool-strip color and renderer for tool strips, and opacity for forms. Calls from another
        /// thread are re-sent through Invoke and start over on the UI thread.
        /// </summary>
        public static void SetThemeInAllControlsMain(Control parent, AbstractGUITheme theme)
        {
            ScrollBarInjection.getInstance().FindUpDown(parent);
            checkCorrectFontUnit(parent);
            if (parent.InvokeRequired)
            {
                parent.Invoke(new Action(() => SetThemeInAllControlsMain(parent, theme)));
                return;
            }

            // Removing each handler before adding it keeps exactly one subscription per control,
            // even when the same tree is themed again.
            parent.ControlAdded -= Parent_ControlAddedMain;
            parent.ControlAdded += Parent_ControlAddedMain;
            parent.ContextMenuStripChanged -= Parent_ContextMenuStripChangedMain;
            parent.ContextMenuStripChanged += Parent_ContextMenuStripChangedMain;


            // Controls whose type namespace starts with "WeifenLuo" keep their handlers but are
            // not recolored, and their children are not walked.
            if (parent.GetType().Namespace.StartsWith("WeifenLuo"))
            {
                return;
            }

            parent.BackColor = theme.BackColor;
            parent.ForeColor = theme.ForeColor;

            if (parent is Form)
            {
                (parent as Form).Opacity = theme.Opacity;
            }

            // This runs after the generic color assignment, so a tool strip ends up with
            // ToolStripBackColor.
            if (parent is ToolStrip)
            {
                var t = (parent as ToolStrip);
                parent.BackColor = theme.ToolStripBackColor;
                t.Renderer = (ToolStripRenderer)theme.GetRenderer();
            }

            foreach (Control control in parent.Controls)
            {
                control.SetVisualToolTipRecursive();
                SetThemeInAllControlsMain(control, theme);
            }
        }

        /// <summary>
        /// Tools variant: an if/else chain picks the coloring, and the first matching type wins. It
        /// also hooks SizeChanged so that resizing rescans the up/down controls through
        /// ScrollBarInjection.
        /// </summary>
        public static void SetThemeInAllControlsTools(Control parent, AbstractGUITheme theme)
        {
            ScrollBarInjection.getInstance().FindUpDown(parent);
            checkCorrectFontUnit(parent);
            if (parent.InvokeRequired)
            {
                parent.Invoke(new Action(() => SetThemeInAllControlsTools(parent, theme)));
                return;
            }

            // The context menu renderer is set here, and it is set again when
            // ContextMenuStripChanged fires.
            if (parent.ContextMenuStrip != null)
            {
                parent.ContextMenuStrip.Renderer = (ToolStripRenderer)theme.GetRenderer();
            }

            parent.SizeChanged -= Parent_SizeChanged;
            parent.SizeChanged += Parent_SizeChanged;
            parent.ControlAdded -= Parent_ControlAdded;
            parent.ControlAdded += Parent_ControlAdded;

            parent.ContextMenuStripChanged -= Parent_ContextMenuStripChanged;
            parent.ContextMenuStripChanged += Parent_ContextMenuStripChanged;
            if (parent.GetType().Namespace.StartsWith("WeifenLuo"))
            {
                return;
            }
            // IThemingControl is tested first, so a control implementing it only receives the
            // theme object, even if it is also a ToolStrip or Panel.
            if (parent is IThemingControl)
            {
                (parent as IThemingControl).Theme = theme;
            }
            else if (parent is ToolStrip)
            {
                var t = (parent as ToolStrip);
                parent.BackColor = theme.ToolStripBackColor;
                t.Renderer = (ToolStripRenderer)theme.GetRenderer();
            }
            else if (parent is ListView)
            {
                var t = (parent as ListView);
                t.BackColor = theme.ListViewBackColor;
                t.ForeColor = theme.ForeColor;
                // Any value already in the list view's Tag is replaced by the theme object.
                t.Tag = theme;
            }
            else if (parent is LumosRichTextBox)
            {
                var t = (parent as LumosRichTextBox);
                // Each rich-text color is assigned only when it differs, so theming the same box
                // again sets nothing.
                if (t.BackColor != theme.RichTextBoxBackColor)
                    t.BackColor = theme.RichTextBoxBackColor;
                if (t.ForeColor != theme.RichTextBoxForeColor)
                    t.ForeColor = theme.RichTextBoxForeColor;
                if (t.SelectionBackColor != theme.RichTextBoxSelectionBackColor)
                    t.SelectionBackColor = theme.RichTextBoxSelectionBackColor;
                if (t.SelectionColor != theme.RichTextBoxSelectionForeColor)
                    t.SelectionColor = theme.RichTextBoxSelectionForeColor;
            }
            else if (parent is StageView)
            {
                var t = (parent as StageView);
                if (t.BackgroundColor != theme.StageViewBackColor)
                    t.BackgroundColor = theme.StageViewBackColor;
            }
            else if (parent is LumosTabPage)
            {
                var t = (parent as LumosTabPage);
                if (t.BackColor != Color.Transparent)
                    t.BackColor = Color.Transparent;
            }
            else if (parent is SplitContainer)
            {
                // SplitContainer is not a Panel; it takes the theme back color here, while panels
                // below become transparent.
                parent.BackColor = theme.BackColor;
            }
            else if (parent is TableLayoutPanel || parent is Panel)
            {
                parent.BackColor = Color.Transparent;
            }
            else if (!(parent is IThemingControl))
            {
                // Controls of every other type get the tools background and the theme's fore
                // color.
                parent.BackColor = theme.BackColorTools;
                parent.ForeColor = theme.ForeColor;
            }

            if (parent is Form)
            {
                (parent as Form).Opacity = theme.Opacity;
            }
            // An EnumColorControl is itself themed, but its children are neither themed nor
            // walked.
            if (parent is EnumColorControl)
                return;
            foreach (Control control in parent.Controls)
            {
                control.SetVisualToolTipRecursive();
                SetThemeInAllControlsTools(control, theme);
            }
        }

        /// <summary>
        /// When a child is added, the whole sender subtree is themed again with the current
        /// SelectedTheme, not only the new child. After that, all up/down controls are rescanned.
        /// </summary>
        private static void Parent_ControlAddedMain(object sender, ControlEventArgs e)
        {
            var o = (Control)sender;
            SetThemeInAllControlsMain(o, getInstance().SelectedTheme);
            ScrollBarInjection.getInstance().FindAllUpDown();
        }

        private static void Parent_ControlAdded(object sender, ControlEventArgs e)
        {
            var o = (Control)sender;
            SetThemeInAllControlsTools(o, getInstance().SelectedTheme);
            ScrollBarInjection.getInstance().FindAllUpDown();
        }


        private static void Parent_ContextMenuStripChangedMain(object sender, EventArgs e)
        {
            SetThemeInAllControlsMain((Control)sender, getInstance().SelectedTheme);
        }

        private static void Parent_ContextMenuStripChanged(object sender, EventArgs e)
        {
            SetThemeInAllControlsTools((Control)sender, getInstance().SelectedTheme);
        }

        /// <summary>
        /// Resizing only rescans the up/down controls of the resized control; colors are left
        /// unchanged.
        /// </summary>
        private static void Parent_SizeChanged(object sender, EventArgs e)
        {
            var c = (Control)sender;
            ScrollBarInjection.getInstance().FindUpDown(c);
        }

        /// <summary>
        /// A read-only wrapper over the live list, so later registrations show up through it.
        /// </summary>
        public ReadOnlyCollection<IGUITheme> RegisteredThemes => registeredThemes.AsReadOnly();
        public event ThemeChangedEvent ThemeChanged;

        bool IManager.IsInitialized => isInitialized;

        public static ThemeManager getInstance()
        {
            return instance;
        }

        ReadOnlyCollection<Type> IManager.ManagerDependencies
        {
            get
            {
                var a = new List<Type>
                {
                    typeof(SettingsManager),
                    typeof(AssemblyManager)
                };
                return a.AsReadOnly();
            }
        }

        string IManager.ManagerName => "ThemeManager";

        void IManager.initialize()
        {
            // Subscribing before the setting is registered means a later change to the theme
            // setting reaches setTheme.
            SettingsManager.getInstance().GUISettingChanged += ThemeManager_GUISettingChanged;

            initializeManager();
            // At this point startTheme still holds its field value, so the default theme is
            // selected right away if its name matches that value ignoring case.
            registerTheme(new DefaultTheme());
            SettingsManager.getInstance().registerGuiSetting(new SettingsMetadata(ESettingsRegisterType.APPLICATION, "Settings:GUI", T._("Theme").ToEnumerable(), T._("Theme"), THEME_SETTING, string.Empty, null), "Default");
            SettingsManager.getInstance().SettingEnumValuesResolve += ThemeManager_SettingEnumValuesResolve;

            // Set before the saved start theme is read and before the assembly listener is
            // registered.
            isInitialized = true;

            // Example: if the saved value is "Dark", the default theme stays selected until a
            // theme named "dark" in any casing is registered by the assembly scan. registerTheme
            // then selects it.
            startTheme = SettingsManager.getInstance().getGuiSetting<string>(THEME_SETTING, true);
            AssemblyManager.getInstance().registerAssemblyListener(this);

            // A Graphics object for the desktop handle is created only to log the DPI values, and
            // it is disposed right after.
            using (Graphics g = Graphics.FromHwnd(IntPtr.Zero))
            {
                log.Info(string.Format("DpiX: {0} DpiY: {1} ScaleFactor: {2}", g.DpiX, g.DpiY, GDITools.GetScalingFactor()));
            }
        }

        private void ThemeManager_GUISettingChanged(object sender, SettingChangedEventArgs args)
        {
            // The check uses Contains rather than equality, so any property name that includes the
            // key triggers it. setTheme throws if the new value names no registered theme.
            if (!args.PropertyName.Contains(THEME_SETTING)) return;
            setTheme((string)args.NewValue);
        }

        #region AssemblyListener
        Type[] IAssemblyListener.ListeningTypes => new[] { typeof(IGUITheme) };

        void IAssemblyListener.scanNewType(Type t, EAssemblyType type)
        {
            // The filter allows only public, non-abstract classes that implement IGUITheme.
            // DefaultTheme is skipped because initialize already registered it, and a second
            // registration would throw AlreadyRegisteredException.
            if (t.IsClass && !t.IsAbstract && t.IsPublic && t.implementsInterface(typeof(IGUITheme)))
            {
                if (t == typeof(DefaultTheme))
                    return;
                try
                {
                    registerTheme((IGUITheme)Activator.CreateInstance(t));
                    log.Debug("Successfull registered IGUITheme: {0}", t.Name);
                }
                catch
                {
                    log.Error("Error while initializing the Theme: {0}", t);
                }
            }
        }

        /// <summary>
        /// Rejects a theme whose exact type or case-sensitive name is already registered. Because
        /// selection ignores case, "Dark" and "dark" can both register, and setTheme("DARK")
        /// returns whichever came first. setTheme runs while the lock is held, so ThemeChanged
        /// handlers run inside it.
        /// </summary>
        private void registerTheme(IGUITheme abstractGUITheme)
        {
            lock (registeredThemes)
            {
                foreach (IGUITheme th in registeredThemes)
                {
                    if (th.GetType() == abstractGUITheme.GetType() || th.Name.Equals(abstractGUITheme.Name))
                        throw new AlreadyRegisteredException("A Theme from this Type / Name is already Registered");
                }
                registeredThemes.Add(abstractGUITheme);
                if (string.Equals(startTheme.ToLowerInvariant(), abstractGUITheme.Name.ToLowerInvariant()))
                    setTheme(startTheme);
            }
        }

        private object[] ThemeManager_SettingEnumValuesResolve(string arg)
        {
            // Returns null for every other setting; for the theme setting it returns the names in
            // registration order.
            return !arg.Contains(THEME_SETTING) ? null : registeredThemes.Select(th => th.Name).ToArray();
        }

        void IManager.shutdown()
        {
            shutdownManager();
        }

        void IAssemblyListener.typeRemoved(Type t, EAssemblyType type)
        {
        }
        #endregion

        #region Theme
        public AbstractGUITheme SelectedTheme
        {
            get => selectedTheme;
            private set
            {
                // The event fires on every assignment, even when the same theme is chosen again. A
                // handler exception is logged with an empty message and is not rethrown to
                // setTheme.
                selectedTheme = value;
                try
                {
                    ThemeChanged?.Invoke(this, selectedTheme);
                }
                catch (Exception e)
                {
                    log.Error(string.Empty, e);
                }
            }
        }

        /// <summary>
        /// The registered instance must have exactly this type, so a subclass of a registered theme
        /// does not match. The call then goes through the name-based overload.
        /// </summary>
        public void setTheme(Type type)
        {
            if (!type.implementsInterface(typeof(IGUITheme)))
                throw new NotAllowedException($"The Type {type} is not a valid IGUITheme.");

            var theme = registeredThemes.FirstOrDefault(th => th.GetType() == type);

            if (theme == null)
                throw new NotAllowedException($"The Theme with the Type {type} not exist.");

            setTheme(theme.Name);
        }

        public void setTheme(string name)
        {
            // Matching ignores case and takes the first match in registration order. The cast
            // throws InvalidCastException if the match is an IGUITheme that does not derive from
            // AbstractGUITheme.
            var theme = registeredThemes.FirstOrDefault(th => string.Equals(th.Name.ToLowerInvariant(), name.ToLowerInvariant()));

            if (theme == null)
                throw new NotAllowedException($"The Theme with the Name {name} not exist.");

            SelectedTheme = (AbstractGUITheme)theme;
            log.Info("Set Theme: {0}", theme.Name);
        }
        #endregion
    }
}
