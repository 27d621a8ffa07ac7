using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using Lumos.GUI.Windows.Softdesk.Commands;
using Lumos.GUI.Windows.Softdesk.Controls;

namespace Lumos.GUI.Windows.Softdesk.Designer
{
    /// <summary>
    /// The design state of one softdesk: which controls are selected for designing (each wrapped
    /// in a DesignControl with move and resize handles), the undo stack of the design commands and
    /// the designer window.
    /// </summary>
    public class DesignManager
    {
        private readonly SoftdeskModel model;

        public DesignManager(SoftdeskModel model)
        {
            if (model == null)
                throw new ArgumentNullException("model");
            this.model = model;
            ActivatedDesigns = new ObservableCollection<DesignControl>();
            CommandStack = new List<ICommand>();
        }

        /// <summary>The controls being designed, in the order they were selected.</summary>
        public ObservableCollection<DesignControl> ActivatedDesigns { get; private set; }

        /// <summary>The performed design commands; the last one is undone first.</summary>
        public List<ICommand> CommandStack { get; private set; }

        /// <summary>The designer window of the softdesk; null until it is opened.</summary>
        public SoftdeskDesigner DesignWindow { get; set; }

        /// <summary>Selects the control for designing (wraps it in a DesignControl); null is ignored.</summary>
        public DesignControl ActivateDesigner(AbstractSDControl control)
        {
            if (control == null)
                return null;
            DesignControl design = ActivatedDesigns.FirstOrDefault(c => c.DesigningControl == control);
            if (design != null)
                return design;
            if (!(control.Parent is Grid))
                return null;
            design = new DesignControl(control);
            ActivatedDesigns.Add(design);
            return design;
        }

        /// <summary>Ends designing the control: it goes back in place of its DesignControl.</summary>
        public void DeactivateDesignerOnControl(AbstractSDControl control)
        {
            DesignControl design = ActivatedDesigns.FirstOrDefault(c => c.DesigningControl == control);
            if (design == null)
                return;
            ActivatedDesigns.Remove(design);
            design.Deselect();
            design.Helpers?.Deactivate();

            design.InnerControl.Children.Remove(control);
            control.Margin = design.Margin;
            control.RenderTransform = design.RenderTransform;
            Grid parent = design.Parent as Grid;
            if (parent != null)
            {
                int index = parent.Children.IndexOf(design);
                parent.Children.Remove(design);
                if (index < 0 || index > parent.Children.Count)
                    index = parent.Children.Count;
                parent.Children.Insert(index, control);
            }
        }

        public void DeactivateDesignerOnAllControls()
        {
            foreach (DesignControl design in ActivatedDesigns.ToList())
                DeactivateDesignerOnControl(design.DesigningControl);
        }

        /// <summary>Shows the designer window of the softdesk (creates it if there is none).</summary>
        public void OpenDesigner()
        {
            if (DesignWindow == null || DesignWindow.IsDisposed)
                DesignWindow = new SoftdeskDesigner(model);
            WindowManager.getInstance().ShowWindow(DesignWindow);
        }
    }
}
