using System.Drawing;
using System.Windows.Forms;
using Lumos.GUI.BaseWindow;
using LumosLIB.Kernel.Project;
using LumosLIB.Tools.I18n;

namespace Lumos.GUI.Windows.Project
{
	/// <summary>
	/// Edits the properties of the open project (its name); OK writes them into the given
	/// metadata, which the caller then hands to the project.
	/// </summary>
	public class ProjectProperties : LumosForm
	{
		private readonly ProjectMetadata data;
		private readonly Label lName;
		private readonly TextBox tbName;
		private readonly Button bOK;
		private readonly Button bCancel;

		public ProjectProperties(ProjectMetadata data)
		{
			this.data = data;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(360, 85);

			lName = new Label { Location = new Point(12, 15), AutoSize = true };
			tbName = new TextBox { Location = new Point(110, 12), Width = 238, Text = data.ProjectName };
			bOK = new Button { Location = new Point(192, 50), Size = new Size(75, 25), DialogResult = DialogResult.OK };
			bCancel = new Button { Location = new Point(273, 50), Size = new Size(75, 25), DialogResult = DialogResult.Cancel };
			AcceptButton = bOK;
			CancelButton = bCancel;
			Controls.AddRange(new Control[] { lName, tbName, bOK, bCancel });

			Text = T._("Project Properties");
			lName.Text = T._("Project name");
			bOK.Text = T._("OK");
			bCancel.Text = T._("Cancel");
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			if (DialogResult == DialogResult.OK)
				data.ProjectName = tbName.Text.Trim();
			base.OnFormClosing(e);
		}
	}
}
