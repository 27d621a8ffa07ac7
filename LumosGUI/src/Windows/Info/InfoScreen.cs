using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Lumos.GUI.BaseWindow;
using Lumos.GUI.Connection;
using Lumos.GUI.Run;
using LumosLIB.Kernel;
using org.symefen.lumos.Kernel.Run;
using LumosLIB.Tools.I18n;

namespace Lumos.GUI.Windows.Info
{
	/// <summary>
	/// Help -> Info: product and version of the GUI (build time, commit) and, while connected, of
	/// the kernel.
	/// </summary>
	public class InfoScreen : LumosForm
	{
		private readonly TextBox tbInfo;
		private readonly Button bClose;

		public InfoScreen()
		{
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(420, 220);

			tbInfo = new TextBox { Location = new Point(12, 12), Size = new Size(396, 160), Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical };
			bClose = new Button { Location = new Point(333, 184), Size = new Size(75, 25), DialogResult = DialogResult.Cancel };
			bClose.Click += (s, e) => Close();
			CancelButton = bClose;
			Controls.AddRange(new Control[] { tbInfo, bClose });

			Text = T._("Info");
			bClose.Text = T._("Close");
			tbInfo.Text = InfoText();
		}

		private static string InfoText()
		{
			GuiRunManager grm = GuiRunManager.getInstance();
			StringBuilder sb = new StringBuilder();
			sb.AppendLine(LumosKernelRuntimeInformation.ProductDescriptor + " " + LumosKernelRuntimeInformation.ProductVersion);
			if (grm.BuildDate != null)
				sb.AppendLine(T._("Build time: {0} UTC", grm.BuildDate.Value.ToString("yyyy-MM-dd HH:mm:ss")));
			if (!string.IsNullOrEmpty(grm.GIT_COMMIT))
				sb.AppendLine(T._("Commit: {0}", grm.GIT_COMMIT));
			sb.AppendLine(T._("GUI: {0}", grm.SystemInfo));
			ConnectionManager cm = ConnectionManager.getInstance();
			if (cm.Connected)
			{
				LumosSystemInfo? kernel = cm.KernelSystemInfo;
				if (kernel != null)
					sb.AppendLine(T._("Kernel: {0}", kernel.Value));
			}
			else
				sb.AppendLine(T._("Not connected to a kernel."));
			return sb.ToString();
		}
	}
}
