using System;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using Lumos.GUI.BaseWindow;

namespace Lumos.GUI.Windows.Softdesk
{
    /// <summary>
    /// The tool window in which a softdesk is operated: it hosts the softdesk's WPF element and is
    /// titled with the softdesk's name. Closing it gives the element free for the next window or
    /// the designer.
    /// </summary>
    public class SoftdeskWindow : ToolWindow
    {
        private readonly SoftdeskModel model;
        public ElementHost elementHost1;

        /// <summary>The window of the softdesk with the ID (as a stored layout names it).</summary>
        public SoftdeskWindow(string id) : this(getSoftdeskModelFromID(id))
        {
        }

        public SoftdeskWindow(SoftdeskModel desk)
        {
            if (desk == null)
                throw new ArgumentNullException("desk");
            model = desk;

            elementHost1 = new ElementHost { Dock = DockStyle.Fill };
            Controls.Add(elementHost1);
            ClientSize = new System.Drawing.Size(640, 480);

            desk.SoftdeskElement.HostingForm = this;
            elementHost1.Child = desk.SoftdeskElement;
            TabText = Text = desk.SoftdeskName;
            desk.SoftdeskNameChanged += Desk_SoftdeskNameChanged;
            FormClosed += SoftdeskWindow_FormClosed;
        }

        /// <summary>The softdesk of the project with the ID; null if there is none.</summary>
        public static SoftdeskModel getSoftdeskModelFromID(string id)
        {
            return SoftdeskManager.getInstance().SoftdeskModels.FirstOrDefault(c => c.SoftdeskID == id);
        }

        public SoftdeskModel Model
        {
            get { return model; }
        }

        protected override string WindowContentID
        {
            get { return model.SoftdeskID; }
        }

        private void Desk_SoftdeskNameChanged(object sender, EventArgs e)
        {
            TabText = Text = model.SoftdeskName;
        }

        private void SoftdeskWindow_FormClosed(object sender, FormClosedEventArgs e)
        {
            model.SoftdeskNameChanged -= Desk_SoftdeskNameChanged;
            if (elementHost1.Child == model.SoftdeskElement)
                elementHost1.Child = null;
            if (model.SoftdeskElement.HostingForm == this)
                model.SoftdeskElement.HostingForm = null;
        }
    }
}
