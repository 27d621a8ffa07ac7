/*
 * Binds a radix editor control to the RADIX property facade of the selected device group and
 * rebuilds that binding when the connection opens or the selection changes. Incoming facade values
 * are reshaped to the ring layout taken from the facade's upper bound before the control shows
 * them. Edits in the control are written back while the facade's handler is detached. The updating
 * flag blocks write-backs while a refresh loads the control.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using LumosControls.Controls;
using Lumos.GUI.BaseWindow;
using Lumos.GUI.Connection;
using Lumos.GUI.Facade.DeviceProperties;
using LumosLIB.GUI.Windows;
using LumosLIB.GUI.Windows.PropertyGrid;
using LumosLIB.Tools;
using org.symefen.lumos.Kernel.DeviceProperties;
using org.symefen.lumos.Kernel.PropertyType;

namespace Lumos.GUI.Windows.PropertyPanels
{
	public class RadixPanel : AbstractPropertyPanel
	{
		private new bool IsInitTranslated { get; set; }

		private void TranslateForm()
		{
			try
			{
				TabText = LumosLIB.Tools.I18n.T._p("RadixPanel.TabText", "Radial matrix");
				Text = LumosLIB.Tools.I18n.T._p("RadixPanel.Text", "Radial matrix");

				IsInitTranslated = true;
			}
			catch (Exception ex)
			{
				LumosLIB.Kernel.Log.Logger.Warn("Unable to Translate Form: {0}", ex, ex.Message);
			}
		}

		System.ComponentModel.IContainer components = null;

		IDevicePropertyFacade _radixFacade;
		/// <summary>
		/// Ring layout read from the facade's upper bound; incoming values are converted to it.
		/// </summary>
		int[] _ringSegments;

		/// <summary>
		/// True while RefreshSelectedGroup runs, so radixControl1_RadixChanged ignores edits during
		/// that time.
		/// </summary>
		private volatile bool updating = false;

		public RadixPanel()
		{
			InitializeComponent();

			TranslateForm();

			radixControl1.RadixChanged += radixControl1_RadixChanged;

			// Starts disabled with nothing to edit, since no facade is bound yet.
			setEnabledStates();
			radixControl1.EditRadix = null;
		}

		public override void connectionEstablished()
		{
			base.connectionEstablished();
			var sess = ConnectionManager.getInstance().GuiSession;
			sess.SelectedDeviceGroupChanged += onSelectedDeviceGroupChanged;

			RefreshSelectedGroup();
		}

		public override void connectionClosing()
		{
			base.connectionClosing();
			var sess = ConnectionManager.getInstance().GuiSession;
			if (sess != null) sess.SelectedDeviceGroupChanged -= onSelectedDeviceGroupChanged;
		}

		void onSelectedDeviceGroupChanged(object sender, EventArgs e)
		{
			if (InvokeRequired) BeginInvoke((MethodInvoker) RefreshSelectedGroup);
			else RefreshSelectedGroup();
		}

		protected override void ClearAllFacades()
		{
			if (_radixFacade != null) _radixFacade.ProgrammerValueChanged -= radixFacade_ProgrammerValueChanged;
			_radixFacade = null;
		}

		private void RefreshSelectedGroup()
		{
			if (!ConnectionManager.getInstance().Connected)
				return;

			updating = true;
			var sess = ConnectionManager.getInstance().GuiSession;
			var selGroup = sess.SelectedDeviceGroup;

			ClearAllFacades();

			if (selGroup != null)
			{
				_radixFacade = selGroup.GUIProperties.FirstOrDefault(f => f.PropertyType == EPropertyType.RADIX);
				if (_radixFacade != null)
				{
					// The direct cast requires UpperBound to be a Radix.
					var upper = (Radix) _radixFacade.UpperBound;
					_ringSegments = upper.RingSegments;
					_radixFacade.ProgrammerValueChanged += radixFacade_ProgrammerValueChanged;
					// Loads the current value into the control right away. When ProgrammerValue is
					// null, Radix.FromRings(1, 6) is shown instead.
					radixFacade_ProgrammerValueChanged(_radixFacade, _radixFacade.ProgrammerValue ?? Radix.FromRings(1, 6));
				}
			}
			// Covers both the case of no selected group and a group without a RADIX property.
			if (_radixFacade == null)
			{
				radixControl1.EditRadix = null;
			}
			setEnabledStates();
			Refresh();
			updating = false;
		}

		private void setEnabledStates()
		{
			radixControl1.Enabled = (_radixFacade != null);
		}

		private void radixFacade_ProgrammerValueChanged(object sender, object newValue)
		{
			// Values that are not a Radix, including null, are ignored.
			if (InvokeRequired)
				BeginInvoke((Action<object, object>) radixFacade_ProgrammerValueChanged, sender, newValue);
			else if (newValue is Radix)
			{
				var radix = (Radix) newValue;
				// When the incoming rings differ in content from _ringSegments, ToNewRingSegments
				// converts the value, so the control always shows the upper bound's layout.
				if (!LumosTools.EqualsContent(radix.RingSegments, _ringSegments, (System.Collections.IEqualityComparer) null))
					radix = radix.ToNewRingSegments(_ringSegments);
				// RadixChanged is detached while EditRadix is set, so loading a value does not
				// write it straight back to the facade.
				radixControl1.RadixChanged -= radixControl1_RadixChanged;
				radixControl1.EditRadix = radix;
				radixControl1.RadixChanged += radixControl1_RadixChanged;
			}
		}

		/// <summary>
		/// Writes the control's radix to the facade with this panel's facade handler detached, so
		/// the write is not sent back into the control.
		/// </summary>
		private void radixControl1_RadixChanged(object sender, EventArgs e)
		{
			if (!updating) {
				if (_radixFacade != null) {
					_radixFacade.ProgrammerValueChanged -= radixFacade_ProgrammerValueChanged;
					_radixFacade.ProgrammerValue = radixControl1.EditRadix;
					_radixFacade.ProgrammerValueChanged += radixFacade_ProgrammerValueChanged;
				}
            }
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

        #region Windows Form Designer generated code

		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RadixPanel));
            this.radixControl1 = new LumosControls.Controls.RadixControl();
            this.SuspendLayout();
            // 
            // radixControl1
            // 
            this.radixControl1.Color1 = System.Drawing.Color.Blue;
            this.radixControl1.Color2 = System.Drawing.Color.Red;
            this.radixControl1.Direction = LumosLIB.Tools.ERadixScrollDirection.Clockwise;
            this.radixControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.radixControl1.EditRadix = ((org.symefen.lumos.Kernel.PropertyType.Radix)(resources.GetObject("radixControl1.EditRadix")));
            this.radixControl1.Font = new System.Drawing.Font("Microsoft Sans Serif", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.radixControl1.Location = new System.Drawing.Point(0, 0);
            this.radixControl1.Name = "radixControl1";
            this.radixControl1.Size = new System.Drawing.Size(497, 442);
            this.radixControl1.TabIndex = 0;
            // 
            // RadixPanel
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(497, 442);
            this.Controls.Add(this.radixControl1);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Location = new System.Drawing.Point(0, 0);
            this.MainFormMenu = LumosLIB.GUI.Windows.MenuType.Windows;
            this.MenuIconKey = "Radix";
            this.Name = "RadixPanel";
            this.TabText = "Radial matrix";
            this.Text = "Radial matrix";
            this.ResumeLayout(false);

		}

        #endregion

        private LumosControls.Controls.RadixControl radixControl1;
    }
}
