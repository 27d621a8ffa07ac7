/*
 * Modal editor that lets the user pick exactly one track from a SoundSelector and returns it in a
 * form chosen by the type argument T. That form is the SoundSelectorSound itself, AudioMetadata
 * for the matching track resource, a Sound built from its ID, or its string form. The last pick is
 * kept in a field so PaintValue can draw its icon for values that only carry its ID. The field is
 * cleared when EditValue reaches its final return.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Linq;
using System.Windows.Forms.Design;
using LumosLIB.Tools;
using org.symefen.lumos.Kernel.Audio;
using org.symefen.lumos.Kernel.Resource;
using org.symefen.lumos.Kernel.Sound;
using Lumos.GUI.Resource;
using Lumos.GUI.Windows.Various;

namespace Lumos.GUI.Controls.PropertyGrid.UIEditor
{
    public class SoundEditor<T> : UITypeEditor
    {

        private const EResourceDataType rescourceType = EResourceDataType.TRACK;
        /// <summary>
        /// Shared by EditValue and PaintValue; it holds the last confirmed pick or null.
        /// </summary>
        private SoundSelectorSound sss;

        /// <summary>
        /// The protected constructor means instances come only from derived types, which fix T.
        /// </summary>
        protected SoundEditor ()
        {
        }

        public override bool GetPaintValueSupported (ITypeDescriptorContext context)
        {
            return true;
        }

        public override UITypeEditorEditStyle GetEditStyle (ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        public override object EditValue (ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            IWindowsFormsEditorService edSvc = null;

            if (provider != null) {
                edSvc = provider.GetService (typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService;
            }
           
            if (edSvc != null) {
                    
                using (var soundSelector = new SoundSelector (rescourceType)) {
                    // The current value's string form is passed as the selected ID; a null value
                    // skips this preselection.
                    if (value != null)
                        soundSelector.SetSelectedID (value.ToString ());
                    
                    var selected = edSvc.ShowDialog (soundSelector);
                    
                    // Zero or several selected sounds count as no pick, even when the dialog ends
                    // with OK.
                    if (selected == System.Windows.Forms.DialogResult.OK && soundSelector.SelectedSounds.Exactly (1)) {
                        var sound = soundSelector.SelectedSounds.FirstOrDefault ();
                        sss = sound;
                        // The checks run in order, and the first type that T equals or derives
                        // from wins. With T as object none match, and the incoming value is
                        // returned.
                        if (typeof(SoundSelectorSound).IsAssignableFrom (typeof(T))) {
                            return sound;

                        } else if (typeof(AudioFile).IsAssignableFrom (typeof(T))) {
                        
                            IResourceManager rm = ResourceManager.getInstance ();
                            
                            // Finds the track resource whose name equals the picked sound's ID.
                            // With no match, the incoming value is returned and sss keeps the
                            // pick.
                            LumosDataMetadata foundMeta = rm.allResources (rescourceType).SingleOrDefault (r => string.Equals (r.Name, sound.ID));
                            if (foundMeta == null)
                                return value;
                            
                            return new AudioMetadata (foundMeta);
                    
                        } else if (typeof(Sound).IsAssignableFrom (typeof(T))) {
                            return new Sound (this.sss.ID);
                        } else if (typeof(String).IsAssignableFrom (typeof(T))) {
                            return sound.ToString ();
                        }
                    }
                }
                    
            }
            sss = null;

            return value;
        }

        public override void PaintValue (PaintValueEventArgs e)
        {
            // Draws the icon of the painted value; other value types need a matching pick in this editor instance.
            var shown = e.Value as SoundSelectorSound;
            // The match compares e.Value.ToString() with sss.ID exactly and case-sensitively. Once
            // sss has been cleared, such values paint no icon.
            if (shown == null && sss != null && e.Value != null && string.Equals (e.Value.ToString (), sss.ID))
                shown = sss;
            if (shown != null)
                e.Graphics.DrawImage (shown.Icon, e.Bounds);
        }
    }
}
