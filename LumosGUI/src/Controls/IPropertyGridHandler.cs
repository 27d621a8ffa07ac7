using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using Lumos.GUI.Controls.PropertyGrid;
using Lumos.GUI.Facade.DeviceProperties;
using Lumos.GUI.Facade.PropertyValue;
using VisualHint.SmartPropertyGrid;

namespace Lumos.GUI.Controls
{
	/// <summary>
	/// Fills and refreshes the LumosPropertyGrid for one kind of selected object.
	/// </summary>
	public interface IPropertyGridHandler : IDisposable
	{
		string ViewMode { get; }

		IEnumerable<string> ViewModes { get; }

		bool setViewMode(string mode);

		void fillPropertyGrid(CancellationToken token, PropertyEnumerator root);

		void refreshPropertyGrid(CancellationToken token, params string[] reasons);

		ERefresh refreshProperty(CancellationToken token, string propertyId);

		void refreshInputContextMenu(PropertyGridContextMenu menu, CancelEventArgs args);

		void InformSelectedObjectNull();

		IDevicePropertyFacade getDeviceProperty(int propEnumID);

		IPropertyAttachableFacade getDevicePropertyEffect(IDevicePropertyFacade facade, int propEnumID);

		bool AutoDetails { get; }

		string getDetails(ValueValidationEventArgs args);
	}

	/// <summary>
	/// The outcome of refreshing one property; the grid refreshes or rebuilds itself accordingly.
	/// </summary>
	public enum ERefresh
	{
		OK,
		Ok = OK,
		Stopped,
		Rebuild,
		RefreshRebuild,
		RefreshComplete,
	}
}
