/*
 * Wizard page for basic device data and for picking property steps. Checking a list item creates
 * that item's step page by reflection and adds it to the wizard. NextStep always points at the
 * topmost checked item's step, or at FinishStep when no item is checked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using TSWizards;

namespace Lumos.GUI.DeviceAssistant
{
    public partial class StepBasics : BaseInteriorStep
    {
        /// <summary>
        /// Index of the checked item that NextStep points at. int.MaxValue means none, so the first
        /// item checked always takes over.
        /// </summary>
        private int lowestNextStep = int.MaxValue;

        public StepBasics()
        {
            InitializeComponent();
            clbProperties.ItemCheck += new ItemCheckEventHandler(clbProperties_ItemCheck);
        }

        private void StepChooseProperties_ShowStep(object sender, ShowStepEventArgs e)
        {
        }

        private void StepChooseProperties_ResetStep(object sender, EventArgs e)
        {

        }

        private void clbProperties_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            if (e.NewValue == CheckState.Checked)
            {
                //einzelne Schritte erstellen
                string step = GetStepByIndex(e.Index);
                // A step is created only once. Unchecking leaves it in the wizard, and checking it
                // again reuses it.
                if (Wizard.GetStep(step) == null)
                {
                    // For example, the item "Dimmer" gives step "StepDimmer", which is looked up
                    // as a type in the Properties namespace.
                    string assembly = "Lumos.GUI.DeviceAssistant.Properties." + step;
                    Type type = Type.GetType(assembly);
                    var instance = (BaseStep)Activator.CreateInstance(type);

                    Wizard.AddStep(step, instance);
                }

                //Vorarbeiter für die korrekte Navigation synchron halten
                if (e.Index < lowestNextStep)
                {
                    // Only a lower index wins. Checking Dimmer (1) and then Shutter (0) moves
                    // NextStep to StepShutter, and checking Position (2) afterwards leaves it
                    // there.
                    NextStep = step;
                    lowestNextStep = e.Index;
                }
            }
            else
            {
                // ItemCheck fires before the state changes, so CheckedIndices still holds e.Index
                // and it must be filtered out. Only unchecking the item NextStep points at needs a
                // recompute.
                if (e.NewValue == CheckState.Unchecked && lowestNextStep == e.Index)
                {
                    IEnumerable<int> indizes = clbProperties.CheckedIndices.Cast<int>().Where(i => i != e.Index);
                    if (!indizes.Any())
                    {
                        lowestNextStep = int.MaxValue;
                        NextStep = "FinishStep";
                    }
                    else
                    {
                        // For example, with Shutter (0) and Position (2) checked, unchecking
                        // Shutter gives index 2 and "StepPosition".
                        lowestNextStep = indizes.Min();
                        NextStep = GetStepByIndex(lowestNextStep);
                    }
                }
            }
        }

        private string GetStepByIndex(int index)
        {
            // Returns null for an index outside the list.
            if (index < 0 || index >= clbProperties.Items.Count)
            {
                return null;
            }

            string name = (string)clbProperties.Items[index];
            return "Step" + name;
        }
    }
}
