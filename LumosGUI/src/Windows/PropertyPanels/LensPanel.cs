/*
 * Shows one lens control for the selected device group and keeps its zoom, focus, iris and frost
 * sliders in step with the matching device property facades. When the connection opens, or the
 * session's selected group changes, RefreshUpdateTabs drops the old facades and picks new ones by
 * property type. It then enables only the sliders that have a facade and loads each slider's value
 * and bounds. Facade changes reach the control through stored delegates that are moved onto the UI
 * thread. Control edits go back through the Set helpers, which detach the delegate while writing
 * so the write is not sent back to the control.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using LumosControls.Controls;
using LumosLIB.GUI.Windows.PropertyGrid;
using LumosLIB.GUI.Windows;
using LumosLIB.Kernel.Log;
using LumosLIB.Kernel.Scene.Fanning;
using LumosLIB.Tools;
using LumosLIB.Tools.I18n;
using Lumos.GUI.Connection;
using Lumos.GUI.Facade;
using Lumos.GUI.Facade.Devices;
using Lumos.GUI.Facade.DeviceProperties;
using Lumos.GUI.Facade.GUISession;
using Lumos.GUI.BaseWindow;
using Rectangle = System.Drawing.Rectangle;
using Timer = System.Windows.Forms.Timer;

namespace Lumos.GUI.Windows.PropertyPanels
{
	public class LensPanel : AbstractPropertyPanel
	{
		/// <summary>
		/// Hides the base property. It is set only after both captions are translated, so a failed
		/// lookup leaves it false.
		/// </summary>
		private new bool IsInitTranslated { get; set; }

		/// <summary>
		/// Any exception is logged as a warning and swallowed, which leaves the designer captions
		/// in place.
		/// </summary>
		private void TranslateForm()
		{
			try
			{
				Text = T._p("LensPanel.Text", "Beam");
				TabText = T._p("LensPanel.TabText", "Beam");

				IsInitTranslated = true;
			}
			catch (Exception ex)
			{
				Logger.Warn("Unable to Translate Form: {0}", ex, ex.Message);
			}
		}

		System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Translation runs after InitializeComponent so the translated captions replace the
		/// designer's.
		/// </summary>
		public LensPanel()
		{
			InitializeComponent();

			TranslateForm();

			// Each handler is built once and kept in a readonly field so the same delegate
			// instance can later be removed with -=. A new lambda would not match and would stay
			// attached. The as casts turn a sender or value of another type into null.
			zoomDelegate = (sender, newValue) => zoomFacade_ProgrammerValueChanged(sender as IDevicePropertyFacade, newValue as NumericFannedValue, lensControl1);
			focusDelegate = (sender, newValue) => focusFacade_ProgrammerValueChanged(sender as IDevicePropertyFacade, newValue as NumericFannedValue, lensControl1);
			irisDelegate = (sender, newValue) => irisFacade_ProgrammerValueChanged(sender as IDevicePropertyFacade, newValue as NumericFannedValue, lensControl1);
			frostDelegate = (sender, newValue) => frostFacade_ProgrammerValueChanged(sender as IDevicePropertyFacade, newValue as NumericFannedValue, lensControl1);
		}

		/// <summary>
		/// Calls the handler once right away so the panel shows the group that is already selected.
		/// </summary>
		public override void connectionEstablished()
		{
			base.connectionEstablished();
			var sess = ConnectionManager.getInstance().GuiSession;
			sess.SelectedDeviceGroupChanged += onSelectedDeviceGroupChanged;
			onSelectedDeviceGroupChanged(this, EventArgs.Empty);
		}

		/// <summary>
		/// The session may already be gone while closing, so it is checked for null before
		/// unsubscribing.
		/// </summary>
		public override void connectionClosing()
		{
			base.connectionClosing();
			var sess = ConnectionManager.getInstance().GuiSession;
			if (sess != null) sess.SelectedDeviceGroupChanged -= onSelectedDeviceGroupChanged;
		}

		/// <summary>
		/// BeginInvoke cannot be used before the handle exists, so the event is ignored until then
		/// and OnCreateControl does the first refresh. Calls from other threads are queued onto the
		/// UI thread.
		/// </summary>
		void onSelectedDeviceGroupChanged(object sender, EventArgs e)
		{
			if (Created)
			{
				if (InvokeRequired)
					BeginInvoke((MethodInvoker) RefreshUpdateTabs);
				else RefreshUpdateTabs();
			}
		}

		/// <summary>
		/// Does the refresh that onSelectedDeviceGroupChanged skips before the control is created.
		/// </summary>
		protected override void OnCreateControl()
		{
			base.OnCreateControl();
			RefreshUpdateTabs();
		}

		/// <summary>
		/// Facades of the selected group for each lens property, or null when the group lacks that
		/// property. Only ClearAllFacades and RefreshUpdateTabs write them.
		/// </summary>
		IDevicePropertyFacade zoomFacade;
		IDevicePropertyFacade focusFacade;
		IDevicePropertyFacade irisFacade;
		IDevicePropertyFacade frostFacade;

		private readonly FacadeChangedEvent<object> zoomDelegate;
		private readonly FacadeChangedEvent<object> focusDelegate;
		private readonly FacadeChangedEvent<object> irisDelegate;
		private readonly FacadeChangedEvent<object> frostDelegate;

		/// <summary>
		/// Must run before the fields are replaced; otherwise the old facades keep calling into
		/// this panel.
		/// </summary>
		protected override void ClearAllFacades()
		{
			if (zoomFacade != null)
				zoomFacade.ProgrammerValueChanged -= zoomDelegate;
			if (focusFacade != null)
				focusFacade.ProgrammerValueChanged -= focusDelegate;
			if (irisFacade != null)
				irisFacade.ProgrammerValueChanged -= irisDelegate;
			if (frostFacade != null)
				frostFacade.ProgrammerValueChanged -= frostDelegate;

			zoomFacade = null;
			focusFacade = null;
			irisFacade = null;
			frostFacade = null;
		}

		/// <summary>
		/// Rebuilds the bindings from scratch each time. If a group holds several facades of the
		/// same type, the last one in GUIProperties wins. With no selected group all four fields
		/// stay null and the Process calls do nothing.
		/// </summary>
		private void RefreshUpdateTabs()
		{
			if (!ConnectionManager.getInstance().Connected)
				return;

			var sess = ConnectionManager.getInstance().GuiSession;
			IDeviceGroupFacade selGroup = sess.SelectedDeviceGroup;

			// Unsubscribes from the previous group's facades before new ones are picked.
			ClearAllFacades();

			if (selGroup != null)
			{
				foreach (IDevicePropertyFacade facade in selGroup.GUIProperties)
				{
					switch (facade.PropertyType)
					{
					case org.symefen.lumos.Kernel.DeviceProperties.EPropertyType.ZOOM_ANGLE:
						zoomFacade = facade;
						break;
					case org.symefen.lumos.Kernel.DeviceProperties.EPropertyType.FOCUS_RANGE:
						focusFacade = facade;
						break;
					case org.symefen.lumos.Kernel.DeviceProperties.EPropertyType.IRIS:
						irisFacade = facade;
						break;
					case org.symefen.lumos.Kernel.DeviceProperties.EPropertyType.FROST_AMOUNT:
						frostFacade = facade;
						break;
					}
				}

				// Sliders whose property the group lacks are disabled. For example, a group with
				// only ZOOM_ANGLE and IRIS enables zoom and iris and disables focus and frost.
				setEnableStates();
			}

			// Each call subscribes its delegate, then reads the current value and bounds into the
			// control.
			ProcessZoomFacade(zoomFacade, lensControl1, zoomDelegate);
			ProcessFocusFacade(focusFacade, lensControl1, focusDelegate);
			ProcessIrisFacade(irisFacade, lensControl1, irisDelegate);
			ProcessFrostFacade(frostFacade, lensControl1, frostDelegate);
		}

		private void setEnableStates()
		{
			lensControl1.SetEnableStates(zoomFacade != null, focusFacade != null, irisFacade != null, frostFacade != null);
			Refresh();
		}

		/// <summary>
		/// A bound that is not a double becomes null through the as cast, and so does a
		/// ProgrammerValue that is not a NumericFannedValue. ConfigureZoom gets these nulls as they
		/// are. The other Process methods follow the same pattern.
		/// </summary>
		private static void ProcessZoomFacade(IDevicePropertyFacade zoomFacade, LensControl lensControl, FacadeChangedEvent<object> programmerValueChanged)
		{
			if (zoomFacade != null)
			{
				// Subscribing before reading means a change that arrives between the two steps is
				// not missed.
				zoomFacade.ProgrammerValueChanged += programmerValueChanged;

				var programmerValue = zoomFacade.ProgrammerValue;
				var lower = zoomFacade.LowerBound as double?;
				var upper = zoomFacade.UpperBound as double?;
				lensControl.ConfigureZoom(programmerValue as NumericFannedValue, lower, upper);
			}
		}

		private static void ProcessFocusFacade(IDevicePropertyFacade focusFacade, LensControl lensControl, FacadeChangedEvent<object> programmerValueChanged)
		{
			if (focusFacade != null)
			{
				focusFacade.ProgrammerValueChanged += programmerValueChanged;

				var programmerValue = focusFacade.ProgrammerValue;
				var lower = focusFacade.LowerBound as double?;
				var upper = focusFacade.UpperBound as double?;
				lensControl.ConfigureFocus(programmerValue as NumericFannedValue, lower, upper);
			}
		}

		private static void ProcessIrisFacade(IDevicePropertyFacade irisFacade, LensControl lensControl, FacadeChangedEvent<object> programmerValueChanged)
		{
			if (irisFacade != null)
			{
				irisFacade.ProgrammerValueChanged += programmerValueChanged;

				var programmerValue = irisFacade.ProgrammerValue;
				var lower = irisFacade.LowerBound as double?;
				var upper = irisFacade.UpperBound as double?;
				lensControl.ConfigureIris(programmerValue as NumericFannedValue, lower, upper);
			}
		}

		private static void ProcessFrostFacade(IDevicePropertyFacade frostFacade, LensControl lensControl, FacadeChangedEvent<object> programmerValueChanged)
		{
			if (frostFacade != null)
			{
				frostFacade.ProgrammerValueChanged += programmerValueChanged;

				var programmerValue = frostFacade.ProgrammerValue;
				var lower = frostFacade.LowerBound as double?;
				var upper = frostFacade.UpperBound as double?;
				lensControl.ConfigureFrost(programmerValue as NumericFannedValue, lower, upper);
			}
		}


		/// <summary>
		/// Detaching the delegate around the write stops a ProgrammerValueChanged raised during the
		/// set from going back to the control that produced the value. Does nothing when the group
		/// has no zoom facade. SetFocus, SetIris and SetFrost work the same way.
		/// </summary>
		private static void SetZoom(IDevicePropertyFacade zoomFacade, NumericFannedEventArgs args, FacadeChangedEvent<object> programmerValueChanged)
		{
			if (zoomFacade != null)
			{
				zoomFacade.ProgrammerValueChanged -= programmerValueChanged;
				zoomFacade.ProgrammerValue = args.Value;
				zoomFacade.ProgrammerValueChanged += programmerValueChanged;
			}
		}

		private static void SetFocus(IDevicePropertyFacade focusFacade, NumericFannedEventArgs args, FacadeChangedEvent<object> programmerValueChanged)
		{
			if (focusFacade != null)
			{
				focusFacade.ProgrammerValueChanged -= programmerValueChanged;
				focusFacade.ProgrammerValue = args.Value;
				focusFacade.ProgrammerValueChanged += programmerValueChanged;
			}
		}

		private static void SetIris(IDevicePropertyFacade irisFacade, NumericFannedEventArgs args, FacadeChangedEvent<object> programmerValueChanged)
		{
			if (irisFacade != null)
			{
				irisFacade.ProgrammerValueChanged -= programmerValueChanged;
				irisFacade.ProgrammerValue = args.Value;
				irisFacade.ProgrammerValueChanged += programmerValueChanged;
			}
		}

		private static void SetFrost(IDevicePropertyFacade frostFacade, NumericFannedEventArgs args, FacadeChangedEvent<object> programmerValueChanged)
		{
			if (frostFacade != null)
			{
				frostFacade.ProgrammerValueChanged -= programmerValueChanged;
				frostFacade.ProgrammerValue = args.Value;
				frostFacade.ProgrammerValueChanged += programmerValueChanged;
			}
		}

		/// <summary>
		/// When called off the UI thread, the method queues itself on the control's thread with the
		/// same arguments. That queued call takes the else branch and updates the control.
		/// </summary>
		private static void zoomFacade_ProgrammerValueChanged(IDevicePropertyFacade zoomFacade, NumericFannedValue newValue, LensControl lensControl)
		{
			if (lensControl.InvokeRequired)
				lensControl.BeginInvoke((Action<IDevicePropertyFacade, NumericFannedValue, LensControl>) zoomFacade_ProgrammerValueChanged, zoomFacade, newValue, lensControl);
			else
			{
				lensControl.SetZoom(newValue);
			}
		}

		private static void focusFacade_ProgrammerValueChanged(IDevicePropertyFacade focusFacade, NumericFannedValue newValue, LensControl lensControl)
		{
			if (lensControl.InvokeRequired)
				lensControl.BeginInvoke((Action<IDevicePropertyFacade, NumericFannedValue, LensControl>) focusFacade_ProgrammerValueChanged, focusFacade, newValue, lensControl);
			else
			{
				lensControl.SetFocus(newValue);
			}
		}

		private static void irisFacade_ProgrammerValueChanged(IDevicePropertyFacade irisFacade, NumericFannedValue newValue, LensControl lensControl)
		{
			if (lensControl.InvokeRequired)
				lensControl.BeginInvoke((Action<IDevicePropertyFacade, NumericFannedValue, LensControl>) irisFacade_ProgrammerValueChanged, irisFacade, newValue, lensControl);
			else
			{
				lensControl.SetIris(newValue);
			}
		}

		private static void frostFacade_ProgrammerValueChanged(IDevicePropertyFacade frostFacade, NumericFannedValue newValue, LensControl lensControl)
		{
			if (lensControl.InvokeRequired)
				lensControl.BeginInvoke((Action<IDevicePropertyFacade, NumericFannedValue, LensControl>) frostFacade_ProgrammerValueChanged, frostFacade, newValue, lensControl);
			else
			{
				lensControl.SetFrost(newValue);
			}
		}

		/// <summary>
		/// Control edits are written to the current facade. With no facade the Set helper does
		/// nothing.
		/// </summary>
		private void lensControl1_ZoomChanged(object sender, NumericFannedEventArgs e)
		{
			SetZoom(zoomFacade, e, zoomDelegate);
		}

		private void lensControl1_FocusChanged(object sender, NumericFannedEventArgs e)
		{
			SetFocus(focusFacade, e, focusDelegate);
		}

		private void lensControl1_IrisChanged(object sender, NumericFannedEventArgs e)
		{
			SetIris(irisFacade, e, irisDelegate);
		}

		private void lensControl1_FrostChanged(object sender, NumericFannedEventArgs e)
		{
			SetFrost(frostFacade, e, frostDelegate);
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

		/// <summary>
		/// Connects the four control change events to the lensControl1_*Changed handlers. The
		/// captions set here are replaced by TranslateForm.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LensPanel));
            this.lensControl1 = new LumosControls.Controls.LensControl();
            this.SuspendLayout();
            // 
            // lensControl1
            // 
            this.lensControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lensControl1.Location = new System.Drawing.Point(0, 0);
            this.lensControl1.Name = "lensControl1";
            this.lensControl1.Size = new System.Drawing.Size(293, 244);
            this.lensControl1.TabIndex = 0;
            this.lensControl1.ZoomChanged += new System.EventHandler<LumosControls.Controls.NumericFannedEventArgs>(this.lensControl1_ZoomChanged);
            this.lensControl1.FocusChanged += new System.EventHandler<LumosControls.Controls.NumericFannedEventArgs>(this.lensControl1_FocusChanged);
            this.lensControl1.IrisChanged += new System.EventHandler<LumosControls.Controls.NumericFannedEventArgs>(this.lensControl1_IrisChanged);
            this.lensControl1.FrostChanged += new System.EventHandler<LumosControls.Controls.NumericFannedEventArgs>(this.lensControl1_FrostChanged);
            // 
            // LensPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(293, 244);
            this.Controls.Add(this.lensControl1);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Location = new System.Drawing.Point(0, 0);
            this.MainFormMenu = LumosLIB.GUI.Windows.MenuType.Windows;
            this.MenuIconKey = "photographic_filter";
            this.Name = "LensPanel";
            this.TabText = "Beam";
            this.Text = "Beam";
            this.ResumeLayout(false);

		}

        #endregion

        /// <summary>
        /// One control holds all four lens sliders, and its events are connected in
        /// InitializeComponent.
        /// </summary>
        private LensControl lensControl1;
    }
}
