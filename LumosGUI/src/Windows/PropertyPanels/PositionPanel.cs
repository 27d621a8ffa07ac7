using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Lumos.GUI.BaseWindow;
using Lumos.GUI.Connection;
using Lumos.GUI.Facade.DeviceProperties;
using Lumos.GUI.Properties;
using log4net;
using LumosControls.FanningControls;
using LumosControls.Theme;
using LumosLIB.Kernel.Scene.Fanning;
using LumosLIB.GUI.Windows;
using LumosLIB.Tools.I18n;
using org.symefen.lumos.Kernel.PropertyType;
using Lumos.GUI.Themes;
using Lumos.GUI.Facade.Devices;
using LumosLIB.Kernel.Devices;

namespace Lumos.GUI.Windows.PropertyPanels
{
	/// <summary>
	/// Position Matrix for the active device group
	/// </summary>
	public class PositionPanel : AbstractPropertyPanel, IGUIControlInterface
	{
		// Properties
		private readonly PositionControl2 posControl;

		// Facades
		private IDevicePropertyFacade _positionFacade;

		// Designer components
		private IContainer components = null;

		/// <summary>
		/// Tells us, if the current control is already completely translated
		/// </summary>
		private bool IsInitTranslated { get; set; }

		/// <summary>
		/// Methods that translates all components and some other stuff with form
		/// initialize
		/// </summary>
		private void TranslateForm()
		{
			try
			{
				this.Text = T._p("PositionPanel.Text", "Position");
				this.TabText = T._p("PositionPanel.TabText", "Position");
				this.IsInitTranslated = true;
			}
			catch (Exception ex)
			{
				log.Warn("Unable to Translate Form: {0}", ex, ex.Message);
			}//catch(Exception ex)
		}// private void TranslateForm()

		// Set to true, to prevent inner updating
		private volatile bool updating = false;


		/// <summary>
		/// Gets called upon construction
		/// </summary>
		public PositionPanel()
		{
			this.InitializeComponent();
			this.TranslateForm();

			posControl = new PositionControl2 { DisplayStyleButton = false };
			Controls.Add(posControl);
			posControl.Enabled = false;

			posControl.ValuesChanged += this.PositionControl_ValuesChanged;

			this.HandleThemeChanges = true;
			ThemeManager.getInstance().ThemeChanged -= PositionPanel_ThemeChanged;
			ThemeManager.getInstance().ThemeChanged += PositionPanel_ThemeChanged;
			PositionPanel_ThemeChanged(null, ThemeManager.getInstance().SelectedTheme);
		}// public PositionPanel()

		private void PositionPanel_ThemeChanged(object sender, AbstractGUITheme theme)
		{
			if (theme == null)
				return;
			this.ForeColor = theme.ForeColor;

			if (Controls.Count == 0)
				return;

			this.BackColor = theme.BackColorTools;

			foreach (Control C in this.Controls)
			{
				if (C is IThemingControl)
				{
					IThemingControl con = C as IThemingControl;
					con.Theme = theme;
				}//if(C is IThemingControl)
				else
				{
					C.BackColor = theme.BackColorTools;
					C.ForeColor = theme.ForeColor;
				}
			}//foreach(Control C in this.Controls)
		}// private void PositionPanel_ThemeChanged(object sender, AbstractGUITheme theme)

		/// <summary>
		/// Establishes the connection of this panel to the peer
		/// </summary>
		public override void connectionEstablished()
		{
			base.connectionEstablished();
			var gs = ConnectionManager.getInstance().GuiSession;
			gs.SelectedDeviceGroupChanged += this.onSelectedDeviceGroupChanged;
			this.onSelectedDeviceGroupChanged(this, EventArgs.Empty);
		}// public override void connectionEstablished()

		/// <summary>
		/// Indicated that the connection is about to close
		/// </summary>
		public override void connectionClosing()
		{
			base.connectionClosing();
			var gs = ConnectionManager.getInstance().GuiSession;
			if (gs != null)
				gs.SelectedDeviceGroupChanged -= this.onSelectedDeviceGroupChanged;
		}// public override void connectionClosing()


		/// <summary>
		/// Clear all facade references
		/// </summary>
		protected override void ClearAllFacades()
		{
			if (this._positionFacade != null)
				this._positionFacade.ProgrammerValueChanged -= this.positionFacade_ProgrammerValueChanged;

			// save null
			this._positionFacade = null;
		}// protected override void ClearAllFacades()

		/// <summary>
		/// Notifies changes of the control
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		private void PositionControl_ValuesChanged(object sender, EventArgs args)
		{
			if (!this.updating && this._positionFacade != null)
			{
				PositionFannedValue posValue = PositionFannedValue.FromOperatorAndValues(this.posControl.Operator, this.posControl.Values);

				// update emitter
				this._positionFacade.ProgrammerValueChanged -= this.positionFacade_ProgrammerValueChanged;
				this._positionFacade.ProgrammerValue = posValue;
				this._positionFacade.ProgrammerValueChanged += this.positionFacade_ProgrammerValueChanged;

			}// if(!this.updating && this._positionFacade != null)
		}// private void PositionControl_ValuesChanged(object sender, EventArgs args)

		/// <summary>
		/// Ensures that all contents inside are shown.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void PositionPanel_SizeChanged(object sender, EventArgs e)
		{
			if (this.posControl != null)
			{
				this.posControl.Height = this.posControl.Width = Math.Min(this.ClientSize.Width, this.ClientSize.Height);
				this.posControl.Top = (int)((this.ClientSize.Height - this.posControl.Height) / 2.0f);
				this.posControl.Left = (int)((this.ClientSize.Width - this.posControl.Width) / 2.0f);
				this.posControl.Refresh();
			}// if(this.posControl != null)
		}// private void PositionPanel_SizeChanged(object sender, EventArgs e)

		private void onSelectedDeviceGroupChanged(object sender, EventArgs e)
		{
			// update only if window is open
			if (this.Created)
			{
				if (this.InvokeRequired)
					this.BeginInvoke(new MethodInvoker(this.RefreshSelectedGroup));
				else
					this.RefreshSelectedGroup();
			}// if(this.Created)
		}// private void onSelectedDeviceGroupChanged(object sender, EventArgs e)

		protected override void OnCreateControl()
		{
			base.OnCreateControl();
			// set all controls to window state
			this.RefreshSelectedGroup();
		}// protected override void OnCreateControl()

		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus(e);
			this.posControl.Select();
		}// protected override void OnGotFocus(EventArgs e)

		/// <summary>
		/// refreshed selected group states
		/// </summary>
		private void RefreshSelectedGroup()
		{
			// check if connection to peer is lost
			if (!ConnectionManager.getInstance().Connected)
				return;

			this.updating = true;
			var gs = ConnectionManager.getInstance().GuiSession;
			var dg = gs.SelectedDeviceGroup;

			this.ClearAllFacades();

			if (dg != null)
			{
				// Fetch Position
				this._positionFacade =
					dg.GUIProperties.FirstOrDefault(
						pf => pf.PropertyType == org.symefen.lumos.Kernel.DeviceProperties.EPropertyType.POSITION);

				if (this._positionFacade != null)
				{
					posControl.Max = (Position)_positionFacade.UpperBound;
					posControl.Min = (Position)_positionFacade.LowerBound;
					posControl.DeviceCount = Math.Max(2, _positionFacade.DeviceCount ?? 2);

					this._positionFacade.ProgrammerValueChanged += this.positionFacade_ProgrammerValueChanged;

					this.positionFacade_ProgrammerValueChanged(this._positionFacade, this._positionFacade.ProgrammerValue);
				}// if(this._positionFacade != null)
			}// if(dg != null)

			posControl.Enabled = (this._positionFacade != null);

			this.updating = false;
		}// private void RefreshSelectedGroup()

		protected override void OnProgrammerSceneChanged()
		{
			if (_positionFacade != null)
			{
				positionFacade_ProgrammerValueChanged(_positionFacade, _positionFacade.ProgrammerValue);
			}//if(_positionFacade != null)
		}// protected override void OnProgrammerSceneChanged()

		private void positionFacade_ProgrammerValueChanged(object sender, object newValue)
		{
			if (this.InvokeRequired)
				this.Invoke((Action<object, object>)positionFacade_ProgrammerValueChanged, sender, newValue);
			else
			{
				if (newValue is PositionFannedValue)
				{
					PositionFannedValue posValue = (PositionFannedValue)newValue;

					this.posControl.ValuesChanged -= this.PositionControl_ValuesChanged;

					// Need to suspend update while updating values since else there's a chance that 
					// the position control tries to update itself before all values are set
					posControl.SuspendUpdate();

					posControl.SetOperatorDirect(posValue.Operator);
					posControl.SetValuesDirect(posValue.FanningValues);

					posControl.ResumeUpdate();

					this.posControl.ValuesChanged += this.PositionControl_ValuesChanged;
				}//if(newValue is PositionFannedValue)
			}
		}// private void positionFacade_ProgrammerValueChanged(object sender, object newValue)


		#region GUI Mapping

		bool IGUIControlInterface.IsActive
		{
			get { if (this.InvokeRequired) return (bool)Invoke(new Func<bool>(() => Focused)); else return Focused; }
		}

		bool IGUIControlInterface.HandleJogEvent(EJogChannel channel, double delta)
		{
			if (this.InvokeRequired)
				return (bool)Invoke(new Func<EJogChannel, double, bool>(((IGUIControlInterface)this).HandleJogEvent), channel, delta);
			else
			{
				if (posControl.Enabled)
				{
					switch (channel)
					{
						case EJogChannel.JogChannel1:
							posControl.shift(0, delta);
							return true;
						case EJogChannel.JogChannel2:
							posControl.shift(1, delta);
							return true;
					}
				}
				return false;
			}
		}//bool IGUIControlInterface.HandleJogEvent(EJogChannel channel, double delta)

		bool IGUIControlInterface.HandleButtonEvent(EButtonChannel channel, bool down)
		{
			return false;
		}// bool IGUIControlInterface.HandleButtonEvent(EButtonChannel channel, bool down)

		#endregion

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			if (disposing)
				ThemeManager.getInstance().ThemeChanged -= PositionPanel_ThemeChanged;
			base.Dispose(disposing);
		}// protected override void Dispose(bool disposing)

		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(PositionPanel));
			this.SuspendLayout();
			// 
			// PositionPanel
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.None;
			this.ClientSize = new Size(284, 264);
			this.Font = new Font("Microsoft Sans Serif", 13F, FontStyle.Regular, GraphicsUnit.Pixel, ((byte)(0)));
			this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
			this.Location = new Point(0, 0);
			this.MainFormMenu = MenuType.Windows;
			this.MenuIconKey = "position";
			this.Name = "PositionPanel";
			this.TabText = "Position";
			this.Text = "Position";
			this.SizeChanged += new EventHandler(this.PositionPanel_SizeChanged);
			this.ResumeLayout(false);
		}// private void InitializeComponent()
	}
}//namespace
