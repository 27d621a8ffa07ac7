/*
 * Project-explorer settings node that opens a Windows Forms type instead of a configurable.
 * Setting PropertiesForm checks that the type is a Form with a public parameterless constructor.
 * showProperties first reuses an open GUI window of exactly that type. Otherwise it creates a new
 * instance and shows it modally. Any failure along the way is logged and shown to the user in a
 * message box.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Lumos.GUI.BaseWindow;
using Lumos.GUI.Windows;
using log4net;
using LumosLIB.GUI.Windows.ProjectExplorer;
using LumosLIB.Tools;
using LumosLIB.Tools.I18n;
using org.symefen.lumos.Kernel.Settings;
using ILumosLog = LumosLIB.Kernel.Log.ILumosLog;
using LumosLogger = LumosLIB.Kernel.Log.LumosLogger;

namespace Lumos.GUI.Settings.PE
{
    public class FormSettingsNode : AbstractSettingsNode
    {
        private static readonly ILumosLog log = LumosLogger.getInstance<FormSettingsNode>();

        private Type _formType;

        public FormSettingsNode(string settingId, string displayName, string imageKey)
            : base(settingId, displayName, imageKey)
        {
            
        }

        public Type PropertiesForm
        {
            get { return _formType; }
            set
            {
                // Null is accepted without checks and makes showProperties do nothing.
                if (value != null)
                {
                    if (!ReflectionTools.isClassOrSubclass(value, typeof(Form))) throw new ArgumentException("Value is no Form");
                    if (!ReflectionTools.hasEmptyPublicConstructor(value, false)) throw new ArgumentException("Form doesn't have a public empty Constructor");
                }
                _formType = value;
            }
        }


        public override void showProperties()
        {
            if (PropertiesForm == null) return;
            try
            {
                // Compares exact runtime types, so a window of a subclass is not reused.
                var existingWin = WindowManager.getInstance().GuiWindows.FirstOrDefault(c => c.GetType() == PropertiesForm);
                if (existingWin != null) WindowManager.getInstance().ShowWindow(existingWin);
                else using (var createdForm = (Form)Activator.CreateInstance(PropertiesForm))
                    {
                        // Only a newly created form is disposed after closing; a reused window is
                        // left open.
                        createdForm.ShowDialog(WindowManager.getInstance().MainFormWindow);
                    }
            }
            catch (Exception e)
            {
                // The catch covers lookup, construction and display. The message box is titled
                // with the node's display name.
                log.Debug("Error when opening Properties Form: {0}", e, e.Message);
                MessageBox.Show(WindowManager.getInstance().MainFormWindow, T._("Error when opening Properties Form: {0}", e.Message), DisplayName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

        }

        public override EPropertiesMode PropertiesMode
        {
            get { return EPropertiesMode.Form; }
        }
    }
}
