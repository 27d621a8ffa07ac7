using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Lumos.GUI;
using Lumos.GUI.Windows.InputLayer.v2;
using Lumos.Tests.GUIProject;

namespace Lumos.Tests.GUIInput
{
    /// <summary>Does the Input Assignment jobs in the GUI's domain through the window's own handlers and reads back its tabs and rows.</summary>
    public sealed class InputDriver : MarshalByRefObject
    {
        public override object InitializeLifetimeService() { return null; }

        private static GuiDriver Gui => GuiDriver.Current;

        private static InputLayerForm Form => WindowManager.getInstance().GuiWindows.OfType<InputLayerForm>().First();

        private static T Field<T>(string name) => (T)typeof(InputLayerForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form);

        /// <summary>Calls a handler of the window (a menu item's click) on the GUI thread without waiting.</summary>
        private static void Post(string handler) => Gui.Main.BeginInvoke(new Action(() =>
            typeof(InputLayerForm).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Form, new object[] { null, EventArgs.Empty })));

        private static T Wait<T>(Func<T> f, Func<T, bool> done)
        {
            T t = f();
            for (int i = 0; i < 300 && !done(t); i++)
            {
                Thread.Sleep(100);
                t = f();
            }
            return t;
        }

        public bool NewProject() => Gui.NewProject();

        /// <summary>Windows -> Input Assignment (ActShowWindow/&lt;id&gt;).</summary>
        public void Open()
        {
            Gui.Click("ActShowWindow/" + GuiDriver.RunOnGui(() => Form.WindowID));
            Gui.Idle();
        }

        /// <summary>The bank tabs' texts.</summary>
        public string[] Tabs() => GuiDriver.RunOnGui(() => Field<TabControl>("tcBanks").TabPages.Cast<TabPage>().Select(t => t.Text).ToArray());

        public void SelectTab(int index) => GuiDriver.RunOnGui(() => Field<TabControl>("tcBanks").SelectedIndex = index);

        /// <summary>The connection rows the table shows for the selected bank.</summary>
        public int Rows() => GuiDriver.RunOnGui(() => Field<DataGridView>("ldgvEditor").Rows.Count);

        /// <summary>Runs the handler and waits until the GUI thread is idle; "Yes" answers a question that comes up.</summary>
        public void Do(string handler, bool answerYes = false)
        {
            Post(handler);
            if (answerYes)
                Gui.Answer("Yes", 5000);
            Gui.Idle();
        }

        public void SelectAllRows() => GuiDriver.RunOnGui(() =>
        {
            foreach (DataGridViewRow row in Field<DataGridView>("ldgvEditor").Rows)
                row.Selected = true;
            return true;
        });

        public string Forms() => GuiDriver.RunOnGui(() => string.Join(",", Application.OpenForms.Cast<Form>().Where(f => f.Visible).Select(f => f.GetType().Name + ":" + f.Text)));

        public int WaitRows(int n) => Wait(Rows, r => r == n);

        public string[] WaitTabs(int n) => Wait(Tabs, t => t.Length == n);
    }
}
