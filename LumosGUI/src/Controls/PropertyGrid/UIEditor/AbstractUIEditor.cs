using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing.Design;
using LumosLIB.Kernel.Log;
using Lumos.GUI.Themes;
using VisualHint.SmartPropertyGrid;

namespace Lumos.GUI.Controls.PropertyGrid.UIEditor
{
    /// <summary>
    /// Basisklasse für alle UIEditoren. Handelt zunächst das generelle Drumherum ab. Es kapselt die Ablaufe zur Fensterbehandlung ders Eingabefelds.
    /// </summary>
    /// <typeparam name="T">Die korrespondierende Klasse und Rückgabetyp des UIEditors.</typeparam>
    [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly")]
    public abstract class AbstractUIEditor<T> : UITypeEditor, IDisposable where T : class
    {
        #region properties

        /// <summary>
        /// This is the in-place editor of the grid while a drop-down is open. After DropEditor it
        /// is null, so callbacks must check for null.
        /// </summary>
        private PropInPlaceUITypeEditor editor;
        private T target;

        protected AbstractGUITheme Theme { get; private set; }

        protected PropInPlaceUITypeEditor Editor
        {
            get { return editor; }
        }

        protected T Target
        {
            get { return target; }
        }
        #endregion

        #region methods
        /// <summary>
        /// Must be called at the start of EditValue so that Editor, Target and Theme are set.
        /// </summary>
        protected void Initialize(ITypeDescriptorContext context)
        {
            var ctx = context as PropertyTypeDescriptorContext;
            if (ctx != null)
            {
                editor = ctx.PropertyGrid.InPlaceControl as PropInPlaceUITypeEditor;
                //another (maybe more save) would be getting the value over the propertyenumerator
                target = context.Instance as T ?? LumosPropertyGrid.FindTypeInPropertyEnumeratorTag<T>(ctx.OwnerPropertyEnumerator, false);
            }
            // The handler is removed before it is added, so repeated Initialize calls keep a
            // single subscription.
            ThemeManager.getInstance().ThemeChanged -= AbstractUIEditor_ThemeChanged;
            ThemeManager.getInstance().ThemeChanged += AbstractUIEditor_ThemeChanged;
            // A null sender sets Theme without calling OnThemeChanged. Only real theme changes
            // reach subclasses.
            AbstractUIEditor_ThemeChanged(null, ThemeManager.getInstance().SelectedTheme);
        }

        private void AbstractUIEditor_ThemeChanged(object sender, AbstractGUITheme theme)
        {
            Theme = theme;
            if (sender != null) 
                OnThemeChanged(Theme);
        }

        protected virtual void OnThemeChanged(AbstractGUITheme theme) { }

        protected void DropEditor()
        {
            editor = null;
        }

        public virtual void Dispose()
        {
            ThemeManager.getInstance().ThemeChanged -= AbstractUIEditor_ThemeChanged;
        }
        #endregion
    }
}
