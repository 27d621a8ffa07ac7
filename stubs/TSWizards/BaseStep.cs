// Stand-in for the TSWizards wizard library: the step pages (BaseStep, BaseInteriorStep, BaseExteriorStep),
// only the members the GUI's device assistant uses, written from its callers.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace TSWizards
{
	public delegate void ShowStepEventHandler(object sender, ShowStepEventArgs e);

	public class ShowStepEventArgs : EventArgs
	{
	}

	/// <summary>A page of a BaseWizard. NextStep/PreviousStep name the pages the wizard's Next/Back buttons lead to.</summary>
	public class BaseStep : UserControl
	{
		protected Label Description;

		public BaseStep()
		{
			Description = new Label();
			Description.Name = "Description";
			Controls.Add(Description);
			Size = new Size(488, 249);
		}

		private string nextStep;
		private string previousStep;

		[DefaultValue(null)]
		public string NextStep
		{
			get { return nextStep; }
			set { nextStep = value; if (Wizard != null && Parent != null) Wizard.UpdateButtons(); }
		}

		[DefaultValue(null)]
		public string PreviousStep
		{
			get { return previousStep; }
			set { previousStep = value; if (Wizard != null && Parent != null) Wizard.UpdateButtons(); }
		}

		[DefaultValue(null)]
		public string StepTitle { get; set; }

		[DefaultValue(null)]
		public string StepDescription { get; set; }

		[Browsable(false)]
		public BaseWizard Wizard { get; internal set; }

		public event ShowStepEventHandler ShowStep;
		public event EventHandler ResetStep;

		internal void OnShowStep(ShowStepEventArgs e)
		{
			if (ShowStep != null)
				ShowStep(this, e);
		}

		internal void OnResetStep()
		{
			if (ResetStep != null)
				ResetStep(this, EventArgs.Empty);
		}
	}

	/// <summary>An inner page: the wizard's header shows its title and description, so its Description label stays hidden.</summary>
	public class BaseInteriorStep : BaseStep
	{
		public BaseInteriorStep()
		{
			Description.Visible = false;
		}
	}

	/// <summary>An opening or closing page: a banner on the left, the Description text beside it.</summary>
	public class BaseExteriorStep : BaseStep
	{
		public BaseExteriorStep()
		{
			Panel banner = new Panel();
			banner.BackColor = SystemColors.ActiveCaption;
			banner.Dock = DockStyle.Left;
			banner.Width = 164;
			Controls.Add(banner);
			Description.Location = new Point(172, 16);
			Description.Size = new Size(308, 119);
		}
	}
}
