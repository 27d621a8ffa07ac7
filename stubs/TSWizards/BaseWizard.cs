// Stand-in for the TSWizards wizard library: the wizard form (BaseWizard, AllowClose),
// only the members the GUI's device assistant uses, written from its callers.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using TSWizards.Controls;

namespace TSWizards
{
	/// <summary>Whether the wizard may be closed before it is finished.</summary>
	public enum AllowClose
	{
		Allow,
		Ask
	}

	/// <summary>
	/// A form that shows one named step at a time in panelStep, with a header (the step's title and description)
	/// and Back/Next/Finish/Cancel buttons. LoadSteps is raised when the form loads; the step named FirstStepName is shown first.
	/// </summary>
	public class BaseWizard : Form
	{
		protected Panel panelStep;
		private Panel panelHeader;
		private Label labelTitle;
		private Label labelDescription;
		private Button buttonBack;
		private Button buttonNext;
		private Button buttonFinish;
		private Button buttonCancel;

		private readonly Dictionary<string, BaseStep> steps = new Dictionary<string, BaseStep>();
		private readonly Stack<string> history = new Stack<string>();
		private string currentName;
		private bool finished;

		public BaseWizard()
		{
			panelHeader = new Panel { Dock = DockStyle.Top, Height = 64, BackColor = SystemColors.Window };
			labelTitle = new Label { Location = new Point(12, 8), AutoSize = true, Font = new Font(Font, FontStyle.Bold) };
			labelDescription = new Label { Location = new Point(24, 28), Size = new Size(440, 32) };
			panelHeader.Controls.Add(labelTitle);
			panelHeader.Controls.Add(labelDescription);
			EtchedLine line = new EtchedLine { Dock = DockStyle.Top };

			panelStep = new Panel { Location = new Point(0, 66), Size = new Size(488, 249), Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right };

			buttonBack = new Button { Text = "< Back", Size = new Size(75, 23), Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
			buttonNext = new Button { Text = "Next >", Size = new Size(75, 23), Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
			buttonFinish = new Button { Text = "Finish", Size = new Size(75, 23), Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
			buttonCancel = new Button { Text = "Cancel", Size = new Size(75, 23), Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
			buttonBack.Click += (s, e) => Back();
			buttonNext.Click += (s, e) => Next();
			buttonFinish.Click += (s, e) => Finish();
			buttonCancel.Click += (s, e) => Close();

			ClientSize = new Size(488, 355);
			int y = ClientSize.Height - 32;
			buttonBack.Location = new Point(ClientSize.Width - 332, y);
			buttonNext.Location = new Point(ClientSize.Width - 252, y);
			buttonFinish.Location = new Point(ClientSize.Width - 172, y);
			buttonCancel.Location = new Point(ClientSize.Width - 84, y);

			Controls.Add(panelStep);
			Controls.Add(line);
			Controls.Add(panelHeader);
			Controls.Add(buttonBack);
			Controls.Add(buttonNext);
			Controls.Add(buttonFinish);
			Controls.Add(buttonCancel);
			AcceptButton = buttonNext;
			CancelButton = buttonCancel;
		}

		[DefaultValue(AllowClose.Allow)]
		public AllowClose AllowClose { get; set; }

		[DefaultValue(null)]
		public string FirstStepName { get; set; }

		public event EventHandler LoadSteps;

		public void AddStep(string name, BaseStep step)
		{
			step.Wizard = this;
			steps[name] = step;
		}

		/// <summary>The step added under that name, or null.</summary>
		public BaseStep GetStep(string name)
		{
			BaseStep step;
			if (name != null && steps.TryGetValue(name, out step))
				return step;
			return null;
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			if (LoadSteps != null)
				LoadSteps(this, EventArgs.Empty);
			if (GetStep(FirstStepName) == null)
				throw new InvalidOperationException("The wizard has no step named '" + FirstStepName + "'.");
			MoveTo(FirstStepName);
		}

		/// <summary>Shows the step the current step names as NextStep.</summary>
		public void Next()
		{
			BaseStep current = GetStep(currentName);
			if (current == null || GetStep(current.NextStep) == null)
				return;
			history.Push(currentName);
			MoveTo(current.NextStep);
		}

		/// <summary>Goes back to the current step's PreviousStep, or else to the step shown before it; the step left is reset.</summary>
		public void Back()
		{
			BaseStep current = GetStep(currentName);
			if (current == null)
				return;
			string target = GetStep(current.PreviousStep) != null ? current.PreviousStep : (history.Count > 0 ? history.Peek() : null);
			if (target == null)
				return;
			while (history.Count > 0 && history.Pop() != target)
			{
			}
			current.OnResetStep();
			MoveTo(target);
		}

		/// <summary>Closes the wizard with DialogResult.OK.</summary>
		public void Finish()
		{
			finished = true;
			DialogResult = DialogResult.OK;
			Close();
		}

		private void MoveTo(string name)
		{
			BaseStep step = GetStep(name);
			panelStep.SuspendLayout();
			panelStep.Controls.Clear();
			step.Dock = DockStyle.Fill;
			panelStep.Controls.Add(step);
			panelStep.ResumeLayout();
			currentName = name;
			labelTitle.Text = step.StepTitle;
			labelDescription.Text = step.StepDescription;
			step.OnShowStep(new ShowStepEventArgs());
			UpdateButtons();
		}

		/// <summary>Keeps the buttons in step when the shown step changes where it leads.</summary>
		internal void UpdateButtons()
		{
			BaseStep step = GetStep(currentName);
			bool hasNext = step != null && GetStep(step.NextStep) != null;
			buttonNext.Enabled = hasNext;
			buttonFinish.Enabled = step != null && !hasNext;
			buttonBack.Enabled = step != null && (GetStep(step.PreviousStep) != null || history.Count > 0);
			AcceptButton = hasNext ? buttonNext : buttonFinish;
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			base.OnFormClosing(e);
			if (!finished && !e.Cancel && AllowClose == AllowClose.Ask && e.CloseReason == CloseReason.UserClosing)
			{
				e.Cancel = MessageBox.Show(this, "Do you really want to close the wizard?", Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes;
			}
		}
	}
}
