using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Lumos.GUI.BaseWindow;
using Lumos.GUI.Connection;
using Lumos.GUI.Facade.DeviceProperties;
using log4net;
using LumosControls.Controls;
using LumosLIB.Kernel.Scene;
using LumosLIB.GUI.Windows;
using LumosLIB.Tools.I18n;
using org.symefen.lumos.Kernel.PropertyType;

namespace Lumos.GUI.Windows.PropertyPanels
{
	/// <summary>
	/// Matrix property for the active device group
	/// </summary>
	public class MatrixPanel2 : AbstractPropertyPanel
	{
		// Facades
		private IDevicePropertyFacade _matrixFacade;

		// Controls
		private MatrixControl matrixControl1;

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
				this.Text = T._p("MatrixPanel2.Text", "Matrix");
				this.TabText = T._p("MatrixPanel2.TabText", "Matrix");
				this.IsInitTranslated = true;
			}
			catch (Exception ex)
			{
				log.Warn("Unable to Translate Form: {0}", ex, ex.Message);
			}//catch(Exception ex)
		}// private void TranslateForm()

		// Number of rows and columns of the matrix
		private int _rows;
		private int _columns;

		// Set to true, to prevent inner updating
		private volatile bool updating = false;

		/// <summary>
		/// Gets called upon construction
		/// </summary>
		public MatrixPanel2()
		{
			InitializeComponent();
			this.TranslateForm();

			matrixControl1.MatrixChanged += new EventHandler(matrixControl1_MatrixChanged);

			this.setEnabledStates();
			this.matrixControl1.EditMatrix = null;
		}// public MatrixPanel2()

		/// <summary>
		/// Establishes the connection of this panel to the peer
		/// </summary>
		public override void connectionEstablished()
		{
			base.connectionEstablished();
			var gs = ConnectionManager.getInstance().GuiSession;
			gs.SelectedDeviceGroupChanged += this.onSelectedDeviceGroupChanged;
			this.RefreshSelectedGroup();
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

		private void onSelectedDeviceGroupChanged(object sender, EventArgs e)
		{
			if (this.InvokeRequired)
				this.BeginInvoke(new MethodInvoker(this.RefreshSelectedGroup));
			else
				this.RefreshSelectedGroup();
		}// private void onSelectedDeviceGroupChanged(object sender, EventArgs e)

		/// <summary>
		/// Clear all facade references
		/// </summary>
		protected override void ClearAllFacades()
		{
			if (this._matrixFacade != null)
				this._matrixFacade.ProgrammerValueChanged -= this.matrixFacade_ProgrammerValueChanged;

			this._matrixFacade = null;
		}// protected override void ClearAllFacades()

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
				// Fetch Matrix
				this._matrixFacade =
					dg.GUIProperties.FirstOrDefault(
						pf => pf.PropertyType == org.symefen.lumos.Kernel.DeviceProperties.EPropertyType.MATRIX);

				if (this._matrixFacade != null)
				{
					Matrix e = (Matrix)this._matrixFacade.UpperBound;
					this._rows = e.Rows;
					this._columns = e.Columns;

					this._matrixFacade.ProgrammerValueChanged += this.matrixFacade_ProgrammerValueChanged;
					this.matrixFacade_ProgrammerValueChanged(this._matrixFacade, this._matrixFacade.ProgrammerValue ?? Matrix.FromBounds(this._rows, this._columns));
				}// if(this._matrixFacade != null)
			}// if(dg != null)

			// if Matrix property not exists
			if (this._matrixFacade == null)
				this.matrixControl1.EditMatrix = null;

			this.setEnabledStates();

			this.Refresh();

			this.updating = false;
		}// private void RefreshSelectedGroup()


		private void setEnabledStates()
		{
			matrixControl1.Enabled = this._matrixFacade != null;
		}// private void setEnabledStates()

		/// <summary>
		/// Updates the Matrix Control if the programmer changes it
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="newValue"></param>
		private void matrixFacade_ProgrammerValueChanged(object sender, object newValue)
		{
			if (this.InvokeRequired)
				this.BeginInvoke((Action<object, object>)matrixFacade_ProgrammerValueChanged, sender, newValue);
			else
				if (newValue is Matrix)
			{
				Matrix m = (Matrix)newValue;
				if (m.Rows != this._rows || m.Columns != this._columns)
					m = Matrix.FromMatrix(this._rows, this._columns, m);

				this.matrixControl1.MatrixChanged -= this.matrixControl1_MatrixChanged;
				this.matrixControl1.EditMatrix = m;
				this.matrixControl1.MatrixChanged += this.matrixControl1_MatrixChanged;
			}//if(newValue is Matrix)
		}// private void matrixFacade_ProgrammerValueChanged(object sender, object newValue)


		/// <summary>
		/// Updates the programmer value if the control changes
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void matrixControl1_MatrixChanged(object sender, EventArgs e)
		{
			if (!this.updating)
				// only send events back !updating !
				if (this._matrixFacade != null)
				{
					// update emitter
					this._matrixFacade.ProgrammerValueChanged -= this.matrixFacade_ProgrammerValueChanged;
					this._matrixFacade.ProgrammerValue = this.matrixControl1.EditMatrix;
					this._matrixFacade.ProgrammerValueChanged += this.matrixFacade_ProgrammerValueChanged;
				}// if(this._matrixFacade != null)

		}// private void matrixControl1_MatrixChanged(object sender, EventArgs e)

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
			base.Dispose(disposing);
		}// protected override void Dispose(bool disposing)

		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(MatrixPanel2));
			this.matrixControl1 = new MatrixControl();
			this.SuspendLayout();
			// 
			// matrixControl1
			// 
			this.matrixControl1.Color1 = Color.Blue;
			this.matrixControl1.Color2 = Color.Red;
			this.matrixControl1.Dock = DockStyle.Fill;
			this.matrixControl1.Font = new Font("Microsoft Sans Serif", 13F, FontStyle.Regular, GraphicsUnit.Pixel, ((byte)(0)));
			this.matrixControl1.Location = new Point(0, 0);
			this.matrixControl1.Name = "matrixControl1";
			this.matrixControl1.Size = new Size(277, 341);
			this.matrixControl1.TabIndex = 0;
			// 
			// MatrixPanel2
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.None;
			this.ClientSize = new Size(277, 341);
			this.Controls.Add(this.matrixControl1);
			this.Font = new Font("Microsoft Sans Serif", 13F, FontStyle.Regular, GraphicsUnit.Pixel, ((byte)(0)));
			this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
			this.Location = new Point(0, 0);
			this.MainFormMenu = MenuType.Windows;
			this.MenuIconKey = "table_16";
			this.Name = "MatrixPanel2";
			this.TabText = "Matrix";
			this.Text = "Matrix";
			this.ResumeLayout(false);
		}// private void InitializeComponent()
	}
}//namespace
