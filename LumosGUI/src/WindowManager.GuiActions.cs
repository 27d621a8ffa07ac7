/*
 * Builds the action entries for the main window's tool strip and status strip, and handles the
 * clicks those entries send back. GetStripActions collects the fixed main-strip entries and the
 * store group from GetStoreActions, then tags each entry with the main strip container.
 * GetStatusActions turns hidden windows that minimize to the status bar into status strip buttons.
 * Many entries carry enable, check, display or label lambdas, so they follow the connection and
 * project state each time they are evaluated. Most click handlers act only on a left-button
 * release; fog also acts on the press.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Forms;
using LumosControls.Controls.ToolStrip;
using LumosLIB.Attributes;
using LumosLIB.Tools;
using LumosLIB.Tools.I18n;
using Lumos.GUI.Actions;
using Lumos.GUI.BaseWindow;
using Lumos.GUI.Connection;
using Lumos.GUI.Exceptions;
using Lumos.GUI.Facade;
using Lumos.GUI.Facade.SceneList;
using Lumos.GUI.GuiActions;
using Lumos.GUI.Project;
using Lumos.GUI.Properties;
using Lumos.GUI.Run;
using Lumos.GUI.Windows;
using Lumos.GUI.Windows.LiveView;
using Lumos.GUI.Windows.Programmer;
using Lumos.GUI.Windows.SceneList;
using Lumos.GUI.Windows.Settings;
using Lumos.GUI.Windows.Softdesk;
using org.symefen.lumos.Kernel.Project;
using LumosLIB.Kernel.Log;
using org.symefen.lumos.Kernel.Command;
using WeifenLuo.WinFormsUI.Docking;
using org.symefen.lumos.Kernel.Run;
using Lumos.GUI.WindowManagement;
using LumosLIB.Kernel;

namespace Lumos.GUI
{
	public sealed partial class WindowManager : AbstractManagerAndService, IActionProvider, IGuiProjectManager
	{
		#region GuiActions

		/// <summary>
		/// Wraps the live view manager's entries under one "ActLiveView" node. GetMenuActions fills
		/// meta, and its boolean result decides whether the node or null is returned.
		/// GetStripActions checks for null before adding. The node is enabled only while connected
		/// and while a project is loaded and not closing.
		/// </summary>
		private ActionItemMetadata GetLiveViewActions(ActionItemMetadata root, int sort, string group)
		{
			var meta = new ActionItemMetadata("ActLiveView", ID, T._("Stage View"), KnownIcons.STAGE_VIEW, EActionItemDisplayType.ALL, sort, @group, root);
			var provided = LiveViewManager.getInstance().GetMenuActions(meta);
			if (provided)
			{
				meta.CheckEnabledFunction = ((o, s, t) => ConnectionManager.getInstance().Connected && ProjectManager.getInstance().IsProjectLoadedNonClosing);
				return meta;
			}
			return null;
		}

		/// <summary>
		/// Same pattern as GetLiveViewActions, filled by the cuelist window manager.
		/// </summary>
		private ActionItemMetadata GetSceneListActions(ActionItemMetadata root, int sort, string group)
		{
			var meta = new ActionItemMetadata("ActSceneList", ID, T._("Cuelists"), KnownIcons.SCENELIST, EActionItemDisplayType.ALL, sort, @group, root);
			var provided = SceneListWindowManager.getInstance().GetMenuActions(meta);
			if (provided)
			{
				meta.CheckEnabledFunction = ((o, s, t) => ConnectionManager.getInstance().Connected && ProjectManager.getInstance().IsProjectLoadedNonClosing);
				return meta;
			}
			return null;
		}

		/// <summary>
		/// Same pattern as GetLiveViewActions, filled by the softdesk manager.
		/// </summary>
		private ActionItemMetadata GetSoftdeskActions(ActionItemMetadata root, int sort, string group)
		{
			var meta = new ActionItemMetadata("ActSoftdesk", ID, T._("Softdesk"), KnownIcons.SOFTDESK, EActionItemDisplayType.ALL, sort, @group, root);
			var provided = SoftdeskManager.getInstance().GetMenuActions(meta);
			if (provided)
			{
				meta.CheckEnabledFunction = ((o, s, t) => ConnectionManager.getInstance().Connected && ProjectManager.getInstance().IsProjectLoadedNonClosing);
				return meta;
			}
			return null;
		}

		/// <summary>
		/// Iterator that yields the add-cue button with its destination submenu, then add preset,
		/// then update, all in group "50_AddCue". The body runs only when enumerated, so the
		/// connection check and cuelist snapshot below are taken at that moment.
		/// </summary>
		private IEnumerable<ActionItemMetadata> GetStoreActions()
		{
			// The display name is null here; the label comes from DisplayNameFunction, which reads
			// AddButtonDestination each time it is called.
			var store = new ActionItemMetadata("ActAddCue", ID, null, KnownIcons.CUE + "_add_16", EActionItemDisplayType.TOOL_STRIP, 0, "50_AddCue", null, Store_Action)
			{
				DisplayNameFunction = (() =>
				{
					if (ConnectionManager.getInstance().Connected && !string.IsNullOrEmpty(AddButtonDestination))
					{
						// A per-cuelist destination has the form "ActAddToCueList#<id>", so the id
						// is the second '#' segment. ElementAtOrDefault yields null when there is
						// no '#'.
						if (AddButtonDestination.StartsWith("ActAddToCueList"))
						{
							string scenelistID = AddButtonDestination.Split('#').ElementAtOrDefault(1);
							ISceneListFacade scenelist = ConnectionManager.getInstance().GuiSession.GetSceneListByID(scenelistID);
							if (scenelist != null)
							{
								var name = scenelist.Name;
								// Names longer than 18 characters keep their first 15 characters
								// plus "...", so a 20-character name shows as 18 characters.
								if (name.Length > 18)
									name = name.Substring(0, 15) + "...";
								return T._("Add Cue to\n{0}", name);
							}
							
						}
					}

					// Reached when disconnected, when the destination is empty, or when the
					// cuelist id is not found. In those cases an "ActAddToCueList#..." value falls
					// through to "Add new Cue".
					switch (AddButtonDestination)
					{
						case "ActAddToOpenCueList":
							return T._("Add Cue to\nopen Cuelist");
						case "ActAddToExecutor":
							return T._("Add Cue to\nExecutor");
						default:
							return T._("Add new Cue");
					}
				})
			};
			store.AddSubAction(new ActionItemMetadata("ActAddToExecutor", ID, T._("Add to Executor"), null, EActionItemDisplayType.TOOL_STRIP, 0, "", store, StoreDestination_Action));
			store.AddSubAction(new ActionItemMetadata("ActAddToOpenCueList", ID, T._("Add to Open Cuelist"), null, EActionItemDisplayType.TOOL_STRIP, 1, "", store, StoreDestination_Action));
			// Parent of the per-cuelist entries; it is enabled only while connected and while the
			// session has at least one cuelist.
			var lists = new ActionItemMetadata("ActAddToCueList", ID, T._("Add to Cuelist"), null, EActionItemDisplayType.TOOL_STRIP, 2, "", store)
			{
				CheckEnabledFunction = (o, s, t) => ConnectionManager.getInstance().Connected && ConnectionManager.getInstance().GuiSession.SceneLists.Any()
			};
			store.AddSubAction(lists);

			if (ConnectionManager.getInstance().Connected)
			{
				int index = 0;
				// Only the first eight cuelists by Index are listed, with sort positions 0 to 7.
				// Each id embeds the cuelist ID, and each label reads l.Name live, so renames show
				// without rebuilding.
				foreach (var l in ConnectionManager.getInstance().GuiSession.SceneLists.OrderBy(c=>c.Index).Take(8))
				{
					lists.AddSubAction(new ActionItemMetadata("ActAddToCueList#" + l.ID, ID, null, null, EActionItemDisplayType.TOOL_STRIP, index++, "", lists, StoreDestination_Action)
					{
						Tag = l.ID,
						DisplayNameFunction = (()=>l.Name)
					});

				}
			}

			yield return store;
			
			// Reusing the variable does not affect the entry already yielded.
			store = new ActionItemMetadata("ActAddPreset", ID, T._("Add Preset"), KnownIcons.PRESET + "_add_16", EActionItemDisplayType.TOOL_STRIP, 1, "50_AddCue", null, StorePreset_Click);
			yield return store;

			// Enabled only when connected and when the session reports that a programmer source
			// update is possible.
			var tmp = new ActionItemMetadata("ActUpdate", ID, T._("Update"), "refresh_16", EActionItemDisplayType.TOOL_STRIP, 2, "50_AddCue", null, Update_Click)
			{
				CheckEnabledFunction = (o,s,t)=>
				{
					if (!ConnectionManager.getInstance().Connected)
						return false;
					try
					{
						// If the connection drops between the check and this read,
						// NotConnectedException is treated as disabled.
						return ConnectionManager.getInstance().GuiSession.ProgrammerSourceUpdatePossible;
					}
					catch (NotConnectedException)
					{
						//Race condition
						return false;
					}
				}
			};
			store = tmp;
			yield return store;
		}

		/// <summary>
		/// The project explorer and live view share sortIndex, so their positions in "10_Windows"
		/// depend on which of them are present. The programmer entry uses int.MinValue so that it
		/// sorts first in its group.
		/// </summary>
		private IEnumerable<ActionItemMetadata> GetStripActions()
		{
			var actions = new List<ActionItemMetadata>();
			actions.Add(GetSaveAction(null));

			int sortIndex = 0;
			// Window entries are added only when a window of that type is registered.
			ProjectExplorerView pev = GuiWindows.OfType<ProjectExplorerView>().FirstOrDefault();
			if (pev != null)
				actions.Add(GetMenuAction(null, pev, sortIndex++, "10_Windows"));

			{var meta = GetLiveViewActions(null, sortIndex++, "10_Windows");
			if (meta != null)
				actions.Add(meta);}

			var ptv = GuiWindows.OfType<ProgrammerTableViewXNA>().FirstOrDefault();
			if (ptv != null)
				actions.Add(GetMenuAction(null, ptv, int.MinValue, "20_Programmer"));

			actions.Add(new ActionItemMetadata("ActHighlight", ID, T._("Highlight"), "flashlight_16", EActionItemDisplayType.TOOL_STRIP, 1, "30_HighlightBlackout", null, Highlight_Click, "Highlights the Selected Devices or DeviceGroups", "symefen3-highlight")
			{
				ItemCheckedFunction= ((o, s, t) => HighlightEnabled),
				AutoRefresh = ERefreshFlags.CHECKED
			});

			// The icon is "lightbulb_16" while connected and the device manager reports blackout,
			// otherwise "lightbulb_on_16". UPDATE_IMAGE lets the icon follow those changes.
			actions.Add(new ActionItemMetadata("ActBlackout", ID, T._("Blackout"), null, EActionItemDisplayType.TOOL_STRIP, 2, "30_HighlightBlackout", null, Blackout_Click, "Turn off all lights", "symefen3-blackout")
			{
				IconKeyFunction = () => ConnectionManager.getInstance().Connected && ConnectionManager.getInstance().GuiSession.DeviceManager.Blackout ? "lightbulb_16" : "lightbulb_on_16",
				ItemCheckedFunction= (o, s, t) => BlackoutEnabled,
				AutoRefresh = ERefreshFlags.CHECKED | ERefreshFlags.UPDATE_IMAGE
			});

			actions.Add(new ActionItemMetadata("ActFreeze", ID, T._("Freeze"), "icecube_16", EActionItemDisplayType.TOOL_STRIP, 3, "30_HighlightBlackout", null, Freeze_Click, "Freeze the entire output.\nEx.\nProgrammer, Cuelists, ...", "symefen3-freeze")
			{
				ItemCheckedFunction= ((o, s, t) => FreezeEnabled),
				AutoRefresh = ERefreshFlags.CHECKED
			});

			actions.Add(new ActionItemMetadata("ActStopAllCuelists", ID, T._("Stop all Cuelists"), "sign_stop_16", EActionItemDisplayType.TOOL_STRIP, 4, "30_HighlightBlackout", null, StopAllCuelists_Click, "Stops all cuelists", null));

			var fsp = new ActionItemMetadata("ActFog", ID, T._("Fog"), "fog_16", EActionItemDisplayType.TOOL_STRIP, 0, "40_SpecialFunctions", null, Fog_Click);
			int bi = 0;
			// One hidden sub-entry is made for each EFogControlState value, in the order
			// Enum.GetValues returns them. The label is the translated
			// ParameterDescriptionAttribute, or the value name when T._ returns null. Tag keeps
			// the enum value, which FogDropdown_Change and Fog_Click read back.
			foreach (var sa in Enum.GetValues(typeof(EFogControlState)))
			{
				var pda = EnumHelper.GetAttributeFromEnumValue<ParameterDescriptionAttribute>((Enum)sa);
				string desc = T._(pda) ?? sa.ToString();

				var a = new ActionItemMetadata("ActFog" + sa.ToString(), ID, desc, null, EActionItemDisplayType.NONE, bi++, "Fog", fsp, FogDropdown_Change)
				{
					Tag = sa
				};
				fsp.AddSubAction(a);
			}
			// The fog button shows only while _fogSupport reports it is available; the desk
			// lamp below follows _deskLampSupport the same way.
			fsp.CheckDisplayFunction=((o, s, t) => _fogSupport.IsAvailable);
			actions.Add(fsp);

			// int.MaxValue places the desk lamp last in "40_SpecialFunctions". Its one sub-entry
			// is a track bar handled by DeskLampSlider_Change.
			var dlSP = new ActionItemMetadata("ActDeskLamp", ID, T._("DeskLamp"), "desklamp_16", EActionItemDisplayType.TOOL_STRIP, int.MaxValue, "40_SpecialFunctions", null, DeskLamp_Click);
			ActionItemMetadata dl = new ActionItemMetadata("ActDeskLampSlider", ID, null, null, EActionItemDisplayType.TRACK_BAR, 0, "WindowManager", dlSP, DeskLampSlider_Change);
			dlSP.AddSubAction(dl);
			dlSP.CheckDisplayFunction=((o, s, t) => _deskLampSupport.IsAvailable);
			actions.Add(dlSP);

			// AddRange enumerates the iterator right away, so the store entries reflect the
			// connection state at this call.
			actions.AddRange(GetStoreActions());

			foreach (var a in actions)
				a.AddDefaultContainers(MainForm.MAIN_STRIP_CONTROL_CONTAINER_ID);

			return actions;
		}

		/// <summary>
		/// Makes one status button for each window that minimizes to the status bar and is hidden
		/// or in an unknown dock state. Buttons are ordered by LastHideTimestamp, so the
		/// earliest-hidden window comes first. Windows without MinimizeText show an image only; the
		/// others use a horizontal layout.
		/// </summary>
		private IEnumerable<ActionItemMetadata> GetStatusActions()
		{
			List<ActionItemMetadata> actions = new List<ActionItemMetadata>();
			int sortIndex = 0;
			foreach (var bw in GuiWindows.Where(c => c.MinimizeToStatusbar && (c.DockState == DockState.Hidden || c.DockState == DockState.Unknown)).OrderBy(c => c.LastHideTimestamp))
			{
				EActionItemDisplayType edt = EActionItemDisplayType.STATUS_STRIP;
				if (bw.MinimizeText == null)
					edt |= EActionItemDisplayType.IMAGE_ONLY;
				else
					edt |= EActionItemDisplayType.HORIZONTAL;

				// Tag keeps the window ID, which WindowOpen_Click matches to find the window to
				// show.
				var meta = new ActionItemMetadata("ActShowWindowStatus/" + bw.WindowID, ID, bw.MinimizeText ?? bw.Text, bw.MinimizeIcon, edt, sortIndex++, "01_All", null, WindowOpen_Click)
				{
					Tag = bw.WindowID
				};
				if (bw.MinimizeText != null)
				{
					var tmp = bw;
					// The label re-reads MinimizeText from the window, so later text changes
					// appear.
					meta.DisplayNameFunction = (() => tmp.MinimizeText);
				}
				actions.Add(meta);
			}
			foreach (var a in actions)
				a.AddDefaultContainers(MainForm.MAIN_STATUS_CONTAINER_ID);
			return actions;
		}

		/// <summary>
		/// This provider supplies no command-line actions and returns null.
		/// </summary>
		ReadOnlyCollection<CommandLineActionMetadata> IActionProvider.CommandLineActions
		{
			get
			{
				return null;
			}
		}

		/// <summary>
		/// Left empty; the entries here pass their own handler delegates to ActionItemMetadata.
		/// </summary>
		void IActionProvider.ActionInvoked(object sender, ActionItemMetadata meta, EMouseButtons buttons, bool down)
		{
		}

		#endregion

		#region Events

		private void OnActionsChanged()
		{
			if (ActionsChanged != null)
				ActionsChanged(this, EventArgs.Empty);
		}

		/// <summary>
		/// Acts only on a left-button release. It holds the registeredWindows lock while finding
		/// the window whose WindowID equals meta.Tag; Single throws when there is no match or more
		/// than one.
		/// </summary>
		private void WindowOpen_Click(object sender, ActionItemMetadata meta, EMouseButtons buttons, bool down)
		{
			if (!down && buttons == EMouseButtons.Left)
			{
				lock (registeredWindows)
				{
					var wb = registeredWindows.Values.Select(c => c.Window).Single(c => c.WindowID.Equals(meta.Tag));
					ShowWindow(wb);
				}
			}
		}

		/// <summary>
		/// Shows settings as a modal dialog owned by the main window and disposes it on close.
		/// </summary>
		private void ApplicationSettingsOpen_Click()
		{
			using (var sw = new SettingsView())
			{
				sw.ShowDialog(MainFormWindow);
			}
		}
		#endregion

		#region Buttons

		/// <summary>
		/// Does nothing while disconnected. The kernel command "stopAllScenelists" runs only when
		/// both the session and the command are non-null. A NotConnectedException from a drop after
		/// the check is ignored.
		/// </summary>
		private void StopAllCuelists_Click()
		{
			if (!ConnectionManager.getInstance().Connected)
				return;

			try
			{
				ICommand cmd = ConnectionManager.getInstance().GuiSession?.getCommandInstance("Kernel", "stopAllScenelists");
				cmd?.execute();
			}
			catch (NotConnectedException)
			{
				//Race condition
				return;
			}
		}

		/// <summary>
		/// Toggles only for a left-button release on a LumosToolStripButton, then refreshes that
		/// button's checked state.
		/// </summary>
		private void Freeze_Click(object sender, ActionItemMetadata meta, EMouseButtons buttons, bool down)
		{
			var tsb = sender as LumosToolStripButton;
			if (tsb != null && !down && buttons == EMouseButtons.Left)
			{
				FreezeEnabled = !FreezeEnabled;
				GuiActionManager.getInstance().UpdateChecked(tsb);
			}
		}

		private void Highlight_Click(object sender, ActionItemMetadata meta, EMouseButtons buttons, bool down)
		{
			var tsb = sender as LumosToolStripButton;
			if (tsb != null && !down && buttons == EMouseButtons.Left)
			{
				HighlightEnabled = !HighlightEnabled;
				GuiActionManager.getInstance().UpdateChecked(tsb);
			}
		}

		/// <summary>
		/// Also refreshes the image, because the blackout icon depends on the device manager's
		/// blackout state.
		/// </summary>
		private void Blackout_Click(object sender, ActionItemMetadata m, EMouseButtons buttons, bool down)
		{
			var tsb = sender as LumosToolStripButton;
			if (tsb != null && !down && buttons == EMouseButtons.Left)
			{
				BlackoutEnabled = !BlackoutEnabled;
				GuiActionManager.getInstance().UpdateChecked(tsb);
				GuiActionManager.getInstance().UpdateImage(tsb);
			}
		}

		/// <summary>
		/// Ignores clicks on the dropdown arrow, buttons with no submenu, non-left buttons, and
		/// clicks while disconnected. A press sends TurnOn, so fog runs while the button is held;
		/// the release then sends the chosen state.
		/// </summary>
		private void Fog_Click(object sender, ActionItemMetadata m, EMouseButtons buttons, bool down)
		{
			var tsb = sender as ToolStripSplitButton;
			if (tsb == null ||
				tsb.DropDownButtonPressed ||
				tsb.DropDownItems.Count <= 0
				|| buttons != EMouseButtons.Left
				|| !ConnectionManager.getInstance().Connected)
				return;

			if (down)
			{
				ConnectionManager.getInstance().GuiSession.DeviceManager.SetFogControlState(EFogControlState.TurnOn);
			}
			else
			{
				var tsmi = tsb.DropDownItems.OfType<ToolStripMenuItem>().FirstOrDefault(c => c.Checked);

				// The menu item's Tag holds its ActionItemMetadata, whose Tag holds the fog state.
				// If no item is checked, or the chain breaks, the state falls back to TurnOff.
				var choosen = (tsmi?.Tag as ActionItemMetadata)?.Tag as EFogControlState? ?? EFogControlState.TurnOff;
				
				ConnectionManager.getInstance().GuiSession.DeviceManager.SetFogControlState(choosen);
			}
		}

		/// <summary>
		/// Acts on the release of a fog menu item while connected, when the item's metadata Tag is
		/// an EFogControlState.
		/// </summary>
		private void FogDropdown_Change(object sender, ActionItemMetadata m, EMouseButtons buttons, bool down)
		{
			var tsmi = sender as ToolStripMenuItem;
			if (tsmi != null && !down && m?.Tag is EFogControlState &&
				ConnectionManager.getInstance().Connected)
			{
				var s = (EFogControlState) m.Tag;

				ConnectionManager.getInstance().GuiSession.DeviceManager.SetFogControlState(s);
				// Checking only this item makes it the state that the next Fog_Click release
				// sends.
				LumosControls.ControlTools.CheckOnlyThisItem(tsmi);
			}

		}

		#endregion

	}
}
