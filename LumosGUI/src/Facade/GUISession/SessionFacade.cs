/*
 * Wraps one kernel GUI session for the GUI. Its lookups and commands reach the kernel through the
 * session, and the kernel's collections are kept as cached facades. initialize must run first: it
 * hooks the kernel change messages, each of which clears its collection's cache before the event
 * is raised, and only then fetches the session that every call to a session member needs. Lookups
 * by ID search the cached list and, on a miss, read the kernel once more. shutdown and Dispose
 * drop the hooks and dispose every cached facade.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using Lumos.GUI.Facade.DefaultConfiguration;
using Lumos.GUI.Facade.Devices;
using Lumos.GUI.Facade.Executor;
using Lumos.GUI.Facade.Plugin;
using Lumos.GUI.Facade.Scene;
using Lumos.GUI.Facade.Scene.Preset;
using Lumos.GUI.Facade.SceneList;
using Lumos.GUI.Facade.Timecode;
using Lumos.GUI.Run;
using LumosLIB.Kernel.Log;
using LumosLIB.Kernel.Plugin;
using LumosLIB.Kernel.Scene.Fanning;
using org.symefen.lumos.Kernel.Command;
using org.symefen.lumos.Kernel.DefaultConfiguration;
using org.symefen.lumos.Kernel.Devices;
using org.symefen.lumos.Kernel.Executor;
using org.symefen.lumos.Kernel.GUISession;
using org.symefen.lumos.Kernel.Messaging;
using org.symefen.lumos.Kernel.Messaging.Message;
using org.symefen.lumos.Kernel.Naming;
using org.symefen.lumos.Kernel.PropertyValue;
using org.symefen.lumos.Kernel.PropertyValue.Attachable;
using org.symefen.lumos.Kernel.Scene;
using org.symefen.lumos.Kernel.Scene.Preset;
using org.symefen.lumos.Kernel.SceneList;
using org.symefen.lumos.Kernel.Timecode;
using IMessageListener = org.symefen.lumos.Kernel.Messaging.Listener.IMessageListener;

namespace Lumos.GUI.Facade.GUISession
{
	/// <summary>
	/// The GUI side of the session the ConnectionManager opened in the kernel. The session's own
	/// members go straight to the kernel session, its commands and lookups come wrapped in a
	/// CommandWrapper; the kernel's devices, groups, scene lists, presets, executors and timecodes
	/// are read through lookups and kept as facades, which are read again after a change message
	/// of their kernel manager (kept facades are reused by FQN).
	/// </summary>
	public class SessionFacade : ISessionFacade
	{
		private static readonly ILumosLog log = LumosLogger.getInstance(typeof(SessionFacade));

		// lookup paths of the kernel (getLookupCommand(path).execute(parameters))
		public const string DEVICE_MANAGER = "/DeviceManager";
		public const string SCENELIST_MANAGER = "/SceneListManager";
		public const string SCENELISTS = "/SceneListManager/SceneLists";
		public const string SCENELIST_GROUPS = "/SceneListManager/SceneListGroups";
		public const string PRESETS = "/PresetManager/Presets";
		public const string EXECUTORS = "/ExecutorManager/Executors";
		public const string EXECUTOR_PAGES = "/ExecutorManager/ExecutorPages";
		public const string TIMECODES = "/TimecodeManager/Timecodes";
		/// <summary>
		/// The two default configuration paths end in a slash because the configuration name is
		/// appended to them directly.
		/// </summary>
		public const string APPLICATION_DEFAULT_CONFIGURATION = "/DefaultConfigurationManager/Application/";
		public const string PROJECT_DEFAULT_CONFIGURATION = "/DefaultConfigurationManager/Project/";
		public const string SESSIONS = "/SessionManager/Sessions";
		public const string SESSION_COUNT = "/SessionManager/SessionCount";
		/// <summary>
		/// The session name and a sub path such as "/SelectedDeviceGroup" or "/Programmer/Scene"
		/// are appended to this.
		/// </summary>
		public const string SESSION = "/Session/";

		/// <summary>
		/// Called once in initialize with the session ID. The result becomes _session, which
		/// Session then requires to be non-null.
		/// </summary>
		private readonly Func<string, IGUISession> _mainSessionProvider;
		private readonly string _uniqueSessionID;
		/// <summary>
		/// Set either by initialize or directly by AllSessions for the facades of other sessions,
		/// which never call initialize.
		/// </summary>
		private IGUISession _session;
		private bool _disposed;

		/// <summary>
		/// Each cache reads its kernel collection lazily through the loader given in the
		/// constructor. Between reads it keeps facades by FQN, so a reread reuses them.
		/// </summary>
		private readonly FacadeCache<IGUIDevice, IDeviceFacade> _devices;
		private readonly FacadeCache<IGUIDeviceGroup, IDeviceGroupFacade> _deviceGroups;
		private readonly FacadeCache<IGUISceneList, ISceneListFacade> _sceneLists;
		private readonly FacadeCache<IGUISceneListGroup, ISceneListGroupFacade> _sceneListGroups;
		private readonly FacadeCache<IGUIPreset, IPresetFacade> _presets;
		private readonly FacadeCache<IGUIExecutor, IExecutorFacade> _executors;
		private readonly FacadeCache<IGUIExecutorPage, IExecutorPageFacade> _executorPages;
		private readonly FacadeCache<IGUITimecode, ITimecodeFacade> _timecodes;
		/// <summary>
		/// Keyed by the full lookup path, so an application and a project configuration with the
		/// same name are kept apart. Guarded by locking the dictionary itself.
		/// </summary>
		private readonly Dictionary<string, IDefaultConfigurationFacade> _defaultConfigurations = new Dictionary<string, IDefaultConfigurationFacade>();
		private ISceneFacade _programmerScene;
		private IDeviceGroupFacade _selectedTemporaryGroup;
		/// <summary>
		/// Facades for temporary groups that are no longer the selection, keyed by group ID and
		/// created on first request in TemporaryGroup.
		/// </summary>
		private readonly Dictionary<string, IDeviceGroupFacade> _temporaryGroups = new Dictionary<string, IDeviceGroupFacade>();

		/// <summary>
		/// Every event hook made by Hook; Dispose disposes each of them. The list also serves as
		/// the lock object for swapping _selectedTemporaryGroup.
		/// </summary>
		private readonly List<IDisposable> _wrappers = new List<IDisposable>();

		/// <param name="mainSessionProvider">gives the kernel session registered for the ID (ConnectionManager.getMainSession)</param>
		public SessionFacade(Func<string, IGUISession> mainSessionProvider, string uniqueSessionID)
		{
			// Only the provider is checked; a null session ID is passed on to it as it is.
			if (mainSessionProvider == null) throw new ArgumentNullException("mainSessionProvider");
			_mainSessionProvider = mainSessionProvider;
			_uniqueSessionID = uniqueSessionID;

			// Nothing is read here. The loaders run on the first Items or Load. A null
			// DeviceManager or a failed lookup yields null, which Load treats as an empty
			// collection.
			_devices = new FacadeCache<IGUIDevice, IDeviceFacade>(() => DeviceManager?.GUIDevices, d => new DeviceFacade(d));
			_deviceGroups = new FacadeCache<IGUIDeviceGroup, IDeviceGroupFacade>(() => DeviceManager?.GUIDeviceGroups, g => new DeviceGroupFacade(g));
			_sceneLists = new FacadeCache<IGUISceneList, ISceneListFacade>(() => Lookup<IEnumerable>(SCENELISTS)?.OfType<IGUISceneList>(), s => new SceneListFacade(s));
			_sceneListGroups = new FacadeCache<IGUISceneListGroup, ISceneListGroupFacade>(() => Lookup<IEnumerable>(SCENELIST_GROUPS)?.OfType<IGUISceneListGroup>(), g => new SceneListGroupFacade(g));
			_presets = new FacadeCache<IGUIPreset, IPresetFacade>(() => Lookup<IEnumerable>(PRESETS)?.OfType<IGUIPreset>(), p => new PresetFacade(p));
			_executors = new FacadeCache<IGUIExecutor, IExecutorFacade>(() => Lookup<IEnumerable>(EXECUTORS)?.OfType<IGUIExecutor>(), e => new ExecutorFacade(e));
			_executorPages = new FacadeCache<IGUIExecutorPage, IExecutorPageFacade>(() => Lookup<IEnumerable>(EXECUTOR_PAGES)?.OfType<IGUIExecutorPage>(), p => new ExecutorPageFacade(p));
			_timecodes = new FacadeCache<IGUITimecode, ITimecodeFacade>(() => Lookup<IEnumerable>(TIMECODES)?.OfType<IGUITimecode>(), t => new TimecodeFacade(t));
		}

		/// <summary>
		/// Creates the event hooks of the collections (so that they stand even when the kernel can't be
		/// reached), then fetches the kernel session and hooks its own events; each hook of a collection also
		/// marks the collection to be read again, so the session keeps itself registered for them.
		/// </summary>
		public void initialize()
		{
			// The collection hooks are made before the kernel session is fetched. If the fetch
			// below fails, they stay in _wrappers, and Dispose still releases them.
			DeviceChanged = Hook<DeviceChangedEventArgs>("DeviceManager", "DeviceChanged", m => new DeviceChangedEventArgs(Id(m), ChangeType(m)), _devices);
			SubDeviceChanged = Hook<SubDeviceChangedEventArgs>("DeviceManager", "SubDeviceChanged", m => new SubDeviceChangedEventArgs(Id(m), m.getParameter("ParentID") as string, ChangeType(m)), _devices);
			DeviceGroupChanged = Hook<DeviceGroupChangedEventArgs>("DeviceManager", "DeviceGroupChanged", m => new DeviceGroupChangedEventArgs(Id(m), ChangeType(m)), _deviceGroups);
			SceneListChanged = Hook<ScenelistChangedEventArgs>("SceneListManager", "ScenelistChanged", m =>
			{
				ScenelistChangedMessage s = m as ScenelistChangedMessage;
				// A message that is not a ScenelistChangedMessage still raises an event: it
				// carries the ID parameter, scene index -1, null sources and the ADDED type.
				return s != null ? new ScenelistChangedEventArgs(s.ScenelistID, s.SceneIndex, s.SourceSceneIndex, s.SceneID, s.Type) : new ScenelistChangedEventArgs(Id(m), -1, null, null, ScenelistChangedMessage.EChangeType.ADDED);
			}, _sceneLists);
			SceneListGroupChanged = Hook<ScenelistGroupChangedEventArgs>("SceneListManager", "ScenelistGroupChanged", m =>
			{
				ScenelistGroupChangedMessage s = m as ScenelistGroupChangedMessage;
				return s != null ? new ScenelistGroupChangedEventArgs(s.ScenelistGroupID, s.ScenelistID, s.Type) : new ScenelistGroupChangedEventArgs(Id(m), null, ScenelistGroupChangedMessage.EChangeType.CREATED);
			}, _sceneListGroups);
			// A PresetChangedMessage carries its own PresetID. Any other message falls back to the
			// generic ID parameter.
			PresetChanged = Hook<PresetChangedEventArgs>("PresetManager", "OnPresetChanged", m => new PresetChangedEventArgs(m is PresetChangedMessage ? ((PresetChangedMessage)m).PresetID : Id(m), PresetChangeType(m)), _presets);
			ExecutorChanged = Hook<ExecutorChangedEventArgs>("ExecutorManager", "ExecutorChanged", m => new ExecutorChangedEventArgs(Id(m), ChangeType(m)), _executors);
			ExecutorPageChanged = Hook<ExecutorPageChangedEventArgs>("ExecutorManager", "ExecutorPageChanged", m => new ExecutorPageChangedEventArgs(Id(m), ChangeType(m)), _executorPages);
			TimecodeChanged = Hook<TimecodeChangedEventArgs>("TimecodeManager", "TimecodeChanged", m => new TimecodeChangedEventArgs(Id(m), ChangeType(m)), _timecodes);
			// Default configuration hooks have no cache. The callback in Hook empties the default
			// configuration dictionary for them instead.
			ApplicationDefaultConfigurationChanged = Hook<DefaultConfigurationChangedEventArgs>("DefaultConfigurationManager", "ApplicationDefaultConfigurationChanged", m => new DefaultConfigurationChangedEventArgs(Id(m), m.getParameter("Name") as string, ChangeType(m)), null);
			ProjectDefaultConfigurationChanged = Hook<DefaultConfigurationChangedEventArgs>("DefaultConfigurationManager", "ProjectDefaultConfigurationChanged", m => new DefaultConfigurationChangedEventArgs(Id(m), m.getParameter("Name") as string, ChangeType(m)), null);
			_session = _mainSessionProvider(_uniqueSessionID);
			if (_session == null)
				throw new InvalidOperationException("No kernel session for " + _uniqueSessionID);
			// These two hooks come after the session fetch because the producer ID is built from
			// Name, which reads the session.
			SelectedDeviceGroupChanged = Hook<EventArgs>("Session/" + Name, "SelectedDeviceGroupChanged", m => EventArgs.Empty, null);
			SelectedExecutorPageChanged = Hook<EventArgs>("Session/" + Name, "SelectedExecutorPageChanged", m => EventArgs.Empty, null);
		}

		private EventWrapper<T> Hook<T>(string producerID, string messageID, Func<IMessage, T> args, IFacadeCache cache) where T : EventArgs
		{
			// The cache is invalidated before the event is raised, so a handler that reads the
			// collection in response already gets a fresh read from the kernel.
			EventWrapper<T> wrapper = new KernelEventWrapper<T>(producerID, messageID, (w, m) =>
			{
				if (cache != null)
					cache.Invalidate();
				// Both default configuration hooks use this argument type, so a change to either
				// kind clears the cached facades of both kinds.
				if (typeof(T) == typeof(DefaultConfigurationChangedEventArgs))
					ClearDefaultConfigurations();
				w.raise(this, args(m));
			});
			// The empty KeepRegistered handler gives each collection hook a subscriber of its own,
			// alongside any window that subscribes.
			if (cache != null)
				wrapper += KeepRegistered;
			_wrappers.Add(wrapper);
			return wrapper;
		}

		private static void KeepRegistered(object sender, EventArgs e) { }

		private static string Id(IMessage m)
		{
			// Returns null when the ID parameter is missing or is not a string.
			return m.getParameter("ID") as string;
		}

		/// <summary>
		/// The kernel tells preset changes with the preset manager's own change types (the Presets window reads them so).
		/// </summary>
		private static AbstractChangedMessage.EChangeType PresetChangeType(IMessage m)
		{
			PresetChangedMessage p = m as PresetChangedMessage;
			if (p == null)
				return ChangeType(m);
			// Maps Add to ADDED and Remove to REMOVED. Every other preset change type becomes
			// MODIFIED.
			return p.Type == PresetChangedMessage.EChangeType.Add ? AbstractChangedMessage.EChangeType.ADDED
				: p.Type == PresetChangedMessage.EChangeType.Remove ? AbstractChangedMessage.EChangeType.REMOVED : AbstractChangedMessage.EChangeType.MODIFIED;
		}

		private static AbstractChangedMessage.EChangeType ChangeType(IMessage m)
		{
			// A missing Type parameter, or one of another type, counts as MODIFIED.
			object type = m.getParameter("Type");
			return type is AbstractChangedMessage.EChangeType ? (AbstractChangedMessage.EChangeType)type : AbstractChangedMessage.EChangeType.MODIFIED;
		}

		private IGUISession Session
		{
			get
			{
				// Every member that goes through the session throws here until initialize has set
				// it.
				if (_session == null)
					throw new InvalidOperationException("The session is not initialized.");
				return _session;
			}
		}

		private T Lookup<T>(string path, params object[] parameters) where T : class
		{
			// A missing command gives null, and so does a result that is not a T. Callers
			// therefore get null rather than a cast error.
			ICommand command = getLookupCommand(path);
			return command == null ? null : command.execute(parameters) as T;
		}

		/// <summary>
		/// Kernel commands are handed out wrapped, so that a failing call reaches the caller as
		/// NotConnectedException (or as the command's own valid exception).
		/// </summary>
		private static ICommand Wrap(ICommand command)
		{
			// Null passes through, so callers can use the null-conditional operator on the result.
			// The debug flag comes from the run manager each time a command is wrapped.
			return command == null ? null : new CommandWrapper(command, GuiRunManager.getInstance().IsDebug, false);
		}

		#region Cache

		public void loadFromKernel()
		{
			// Load returns early while a cache still holds items. Every cache is therefore
			// invalidated first, which forces all of them to read the kernel again; facades are
			// still reused by FQN.
			foreach (IFacadeCache cache in Caches)
				cache.Invalidate();
			foreach (IFacadeCache cache in Caches)
				cache.Load();
		}

		public void clearCache()
		{
			foreach (IFacadeCache cache in Caches)
				cache.Clear();
			ClearDefaultConfigurations();
			(_programmerScene as IDisposable)?.Dispose();
			// The programmer scene and the selected temporary group are looked up again on their
			// next use.
			_programmerScene = null;
			(_selectedTemporaryGroup as IDisposable)?.Dispose();
			_selectedTemporaryGroup = null;
			// Temporary groups are not kept in any FacadeCache, so they are disposed here
			// separately.
			lock (_temporaryGroups)
			{
				foreach (IDeviceGroupFacade g in _temporaryGroups.Values)
					(g as IDisposable)?.Dispose();
				_temporaryGroups.Clear();
			}
		}

		private void ClearDefaultConfigurations()
		{
			lock (_defaultConfigurations)
			{
				foreach (IDefaultConfigurationFacade c in _defaultConfigurations.Values)
					(c as IDisposable)?.Dispose();
				_defaultConfigurations.Clear();
			}
		}

		/// <summary>
		/// Used on a lookup miss: one invalidation plus one reread of the whole kernel collection,
		/// after which the caller searches the new list.
		/// </summary>
		private static ReadOnlyCollection<TFacade> Reloaded<TKernel, TFacade>(FacadeCache<TKernel, TFacade> cache) where TKernel : class, ILookupable where TFacade : class
		{
			cache.Invalidate();
			return cache.Items;
		}

		private IEnumerable<IFacadeCache> Caches
		{
			// A new array on every call, listing all eight collection caches. It leaves out the
			// default configurations and temporary groups, which clearCache handles itself.
			get { return new IFacadeCache[] { _devices, _deviceGroups, _sceneLists, _sceneListGroups, _presets, _executors, _executorPages, _timecodes }; }
		}

		private interface IFacadeCache
		{
			void Invalidate();
			void Load();
			void Clear();
		}

		/// <summary>
		/// The facades of one kernel collection, read on first use and after Invalidate.
		/// </summary>
		private sealed class FacadeCache<TKernel, TFacade> : IFacadeCache where TKernel : class, ILookupable where TFacade : class
		{
			private readonly Func<IEnumerable<TKernel>> _load;
			private readonly Func<TKernel, TFacade> _create;
			/// <summary>
			/// FQN to facade from the last load. Invalidate keeps it, so the next Load can reuse
			/// these facades.
			/// </summary>
			private Dictionary<string, TFacade> _byFQN = new Dictionary<string, TFacade>();
			/// <summary>
			/// Null means the collection has not been read yet or was invalidated.
			/// </summary>
			private ReadOnlyCollection<TFacade> _items;

			public FacadeCache(Func<IEnumerable<TKernel>> load, Func<TKernel, TFacade> create)
			{
				_load = load;
				_create = create;
			}

			public ReadOnlyCollection<TFacade> Items
			{
				get
				{
					// The check for null and the Load happen under one lock, so concurrent readers
					// trigger a single read of the kernel.
					lock (this)
					{
						if (_items == null)
							Load();
						return _items;
					}
				}
			}

			public void Invalidate()
			{
				// Only the item list is dropped; the facades stay in _byFQN and are neither
				// disposed nor recreated until the next Load.
				lock (this) _items = null;
			}

			public void Load()
			{
				lock (this)
				{
					// A repeated Load without an Invalidate before it is a no-op.
					if (_items != null)
						return;
					Dictionary<string, TFacade> byFQN = new Dictionary<string, TFacade>();
					List<TFacade> items = new List<TFacade>();
					// A null kernel collection counts as empty, and null entries in it are
					// skipped.
					foreach (TKernel kernelItem in _load() ?? Enumerable.Empty<TKernel>())
					{
						if (kernelItem == null)
							continue;
						string fqn = kernelItem.FQN;
						TFacade facade;
						// An item without an FQN gets a new facade on every load and is not
						// entered in the map.
						if (fqn == null || !_byFQN.TryGetValue(fqn, out facade))
							facade = _create(kernelItem);
						if (fqn != null)
							byFQN[fqn] = facade;
						items.Add(facade);
					}
					// Facades whose FQN is absent from the new read are disposed. For example,
					// with old FQNs A and B and a kernel that now returns A and C, A's facade is
					// reused, C gets a new one, and B's facade is disposed.
					foreach (KeyValuePair<string, TFacade> old in _byFQN)
						if (!byFQN.ContainsKey(old.Key))
							(old.Value as IDisposable)?.Dispose();
					// The map is swapped only after the disposal above, so it afterwards holds
					// exactly the FQNs of this read.
					_byFQN = byFQN;
					_items = items.AsReadOnly();
				}
			}

			public void Clear()
			{
				lock (this)
				{
					// Unlike Invalidate, this disposes every kept facade, so the next Load creates
					// all of them anew.
					foreach (TFacade facade in _byFQN.Values)
						(facade as IDisposable)?.Dispose();
					_byFQN = new Dictionary<string, TFacade>();
					_items = null;
				}
			}
		}

		#endregion

		#region Events

		public EventWrapper<EventArgs> SelectedDeviceGroupChanged { get; set; }
		public EventWrapper<DeviceChangedEventArgs> DeviceChanged { get; set; }
		public EventWrapper<SubDeviceChangedEventArgs> SubDeviceChanged { get; set; }
		public EventWrapper<DeviceGroupChangedEventArgs> DeviceGroupChanged { get; set; }
		public EventWrapper<ScenelistChangedEventArgs> SceneListChanged { get; set; }
		public EventWrapper<ScenelistGroupChangedEventArgs> SceneListGroupChanged { get; set; }
		public EventWrapper<PresetChangedEventArgs> PresetChanged { get; set; }
		public EventWrapper<ExecutorChangedEventArgs> ExecutorChanged { get; set; }
		public EventWrapper<ExecutorPageChangedEventArgs> ExecutorPageChanged { get; set; }
		public EventWrapper<EventArgs> SelectedExecutorPageChanged { get; set; }
		public EventWrapper<TimecodeChangedEventArgs> TimecodeChanged { get; set; }
		public EventWrapper<DefaultConfigurationChangedEventArgs> ApplicationDefaultConfigurationChanged { get; set; }
		public EventWrapper<DefaultConfigurationChangedEventArgs> ProjectDefaultConfigurationChanged { get; set; }

		#endregion

		#region Facades

		public IGUIDeviceManager DeviceManager
		{
			get { return Lookup<IGUIDeviceManager>(DEVICE_MANAGER); }
		}

		public ReadOnlyCollection<IDeviceFacade> Devices
		{
			get { return _devices.Items; }
		}

		public IDeviceFacade GetDeviceByID(string deviceID)
		{
			// a new device may be asked for before the message that announces it arrived
			return Devices.FirstOrDefault(d => d.ID == deviceID) ?? Reloaded(_devices).FirstOrDefault(d => d.ID == deviceID);
		}

		public bool IsDeviceID(string deviceID)
		{
			return GetDeviceByID(deviceID) != null;
		}

		public ReadOnlyCollection<IDeviceGroupFacade> DeviceGroups
		{
			get { return _deviceGroups.Items; }
		}

		public IDeviceGroupFacade GetDeviceGroupByID(string deviceGroupID)
		{
			IDeviceGroupFacade selected = _selectedTemporaryGroup;
			// The search runs from the cached project groups to a reread of them, then to the
			// currently selected temporary group, and finally to a lookup of the ID as a kept
			// temporary group. Null is returned only when all four find nothing.
			return DeviceGroups.FirstOrDefault(g => g.ID == deviceGroupID) ?? Reloaded(_deviceGroups).FirstOrDefault(g => g.ID == deviceGroupID)
				?? (selected != null && selected.ID == deviceGroupID ? selected : null) ?? TemporaryGroup(deviceGroupID);
		}

		/// <summary>
		/// A temporary group that is no longer selected, which programmer values, presets and cues still name (the kernel keeps it).
		/// </summary>
		private IDeviceGroupFacade TemporaryGroup(string deviceGroupID)
		{
			lock (_temporaryGroups)
			{
				IDeviceGroupFacade facade;
				// A null ID is looked up under the empty key.
				if (!_temporaryGroups.TryGetValue(deviceGroupID ?? string.Empty, out facade))
				{
					IGUIDeviceGroup group = Lookup<IGUIDeviceGroup>(DEVICE_MANAGER + "/DeviceGroups/" + deviceGroupID);
					if (group == null)
						return null;
					// A failed lookup is not stored, so a later call asks the kernel again.
					_temporaryGroups[deviceGroupID] = facade = new DeviceGroupFacade(group);
				}
				return facade;
			}
		}

		public bool IsDeviceGroupID(string deviceGroupID)
		{
			return GetDeviceGroupByID(deviceGroupID) != null;
		}

		/// <summary>
		/// The group the kernel keeps as this session's selection.
		/// </summary>
		public IDeviceGroupFacade SelectedDeviceGroup
		{
			get
			{
				// This asks the kernel on every read; nothing is cached for a project group.
				IGUIDeviceGroup group = Lookup<IGUIDeviceGroup>(SESSION + Name + "/SelectedDeviceGroup");
				if (group == null)
					return null;
				// A project group resolves to the cached facade, so it is the same instance that
				// DeviceGroups holds.
				if (!group.Temporary)
					return GetDeviceGroupByID(group.ID);
				// a temporary group (a selection of several devices and groups) is no project group: its facade is kept while it is selected
				lock (_wrappers)
				{
					// The kept facade is replaced only when the selected temporary group has a
					// different ID. The old one is disposed first, so at most one selected
					// temporary facade exists at a time.
					if (_selectedTemporaryGroup == null || _selectedTemporaryGroup.ID != group.ID)
					{
						(_selectedTemporaryGroup as IDisposable)?.Dispose();
						_selectedTemporaryGroup = new DeviceGroupFacade(group);
					}
					return _selectedTemporaryGroup;
				}
			}
		}

		public IGUISceneListManager SceneListManager
		{
			get { return Lookup<IGUISceneListManager>(SCENELIST_MANAGER); }
		}

		public ReadOnlyCollection<ISceneListFacade> SceneLists
		{
			get { return _sceneLists.Items; }
		}

		public ISceneListFacade GetSceneListByID(string sceneListID)
		{
			return SceneLists.FirstOrDefault(s => s.ID == sceneListID) ?? Reloaded(_sceneLists).FirstOrDefault(s => s.ID == sceneListID);
		}

		public ReadOnlyCollection<ISceneListGroupFacade> SceneListGroups
		{
			get { return _sceneListGroups.Items; }
		}

		public ISceneListGroupFacade GetSceneListGroupByID(string sceneListGroupID)
		{
			return SceneListGroups.FirstOrDefault(g => g.ID == sceneListGroupID) ?? Reloaded(_sceneListGroups).FirstOrDefault(g => g.ID == sceneListGroupID);
		}

		public ReadOnlyCollection<IPresetFacade> Presets
		{
			get { return _presets.Items; }
		}

		public IPresetFacade GetPresetByID(string presetID)
		{
			// Only the cached list is searched; a miss here does not trigger a reread.
			return Presets.FirstOrDefault(p => p.ID == presetID);
		}

		public ReadOnlyCollection<IExecutorFacade> Executors
		{
			get { return _executors.Items; }
		}

		public IExecutorFacade GetExecutorByID(string executorID)
		{
			// a new executor may be asked for before the message that announces it arrived
			return Executors.FirstOrDefault(e => e.ID == executorID) ?? Reloaded(_executors).FirstOrDefault(e => e.ID == executorID);
		}

		public ReadOnlyCollection<IExecutorPageFacade> ExecutorPages
		{
			get { return _executorPages.Items; }
		}

		public IExecutorPageFacade GetExecutorPageByID(string executorPageId)
		{
			return ExecutorPages.FirstOrDefault(p => p.ID == executorPageId) ?? Reloaded(_executorPages).FirstOrDefault(p => p.ID == executorPageId);
		}

		public ReadOnlyCollection<ITimecodeFacade> Timecodes
		{
			get { return _timecodes.Items; }
		}

		public ITimecodeFacade GetTimecodeByID(string timecodeID)
		{
			return Timecodes.FirstOrDefault(t => t.ID == timecodeID) ?? Reloaded(_timecodes).FirstOrDefault(t => t.ID == timecodeID);
		}

		public IDefaultConfigurationFacade GetApplicationDefaultConfiguration(string name)
		{
			return GetDefaultConfiguration(APPLICATION_DEFAULT_CONFIGURATION + name);
		}

		public IDefaultConfigurationFacade GetProjectDefaultConfiguration(string name)
		{
			return GetDefaultConfiguration(PROJECT_DEFAULT_CONFIGURATION + name);
		}

		private IDefaultConfigurationFacade GetDefaultConfiguration(string path)
		{
			lock (_defaultConfigurations)
			{
				IDefaultConfigurationFacade facade;
				// Facades are created once per path and live until ClearDefaultConfigurations
				// runs, that is, on a default configuration change message or on clearCache.
				if (!_defaultConfigurations.TryGetValue(path, out facade))
				{
					IGUIDefaultConfiguration configuration = Lookup<IGUIDefaultConfiguration>(path);
					// A missing configuration is not cached, so each later call asks the kernel
					// again.
					if (configuration == null)
						return null;
					facade = new DefaultConfigurationFacade(configuration);
					_defaultConfigurations[path] = facade;
				}
				return facade;
			}
		}

		/// <summary>
		/// This session and the other sessions the kernel holds, sorted by nothing.
		/// </summary>
		public ReadOnlyCollection<ISessionFacade> AllSessions
		{
			get
			{
				// This session always comes first, even when the lookup below fails.
				List<ISessionFacade> sessions = new List<ISessionFacade> { this };
				IEnumerable others = Lookup<IEnumerable>(SESSIONS);
				if (others != null)
				{
					// Other sessions are matched by name, so a kernel entry with this session's
					// name is left out.
					foreach (IGUISession other in others.OfType<IGUISession>().Where(s => s.Name != Name))
					{
						// The provider and the direct field assignment give the facade its kernel
						// session without initialize. These facades therefore have no event hooks
						// and never read the kernel through _mainSessionProvider.
						SessionFacade facade = new SessionFacade(id => other, _uniqueSessionID);
						facade._session = other;
						sessions.Add(facade);
					}
				}
				return sessions.AsReadOnly();
			}
		}

		public int getSessionsCount(bool countSuspended)
		{
			object count = getLookupCommand(SESSION_COUNT)?.execute(countSuspended);
			// When the lookup is missing or does not return an int, the count falls back to 1,
			// this session.
			return count is int ? (int)count : 1;
		}

		/// <summary>
		/// The executor page the kernel keeps as this session's selection.
		/// </summary>
		public IExecutorPageFacade SelectedExecutorPage
		{
			get
			{
				IGUIExecutorPage page = Lookup<IGUIExecutorPage>(SESSION + Name + "/SelectedExecutorPage");
				// The kernel's page is resolved to the cached facade by ID, with one reread on a
				// miss.
				return page == null ? null : GetExecutorPageByID(page.ID);
			}
		}

		public ISceneFacade ProgrammerScene
		{
			get
			{
				// Looked up on first use and kept until clearCache. A failed lookup leaves the
				// field null, so the next read tries again.
				if (_programmerScene == null)
				{
					IGUIScene scene = Lookup<IGUIScene>(SESSION + Name + "/Programmer/Scene");
					if (scene != null)
						_programmerScene = new SceneFacade(scene);
				}
				return _programmerScene;
			}
		}

		public IList<GroupState> getProgrammerState(EViewMode viewMode)
		{
			// The view mode is passed as the lookup parameter. Entries that are not GroupState are
			// dropped, and a failed lookup gives an empty list.
			IEnumerable states = Lookup<IEnumerable>(SESSION + Name + "/Programmer/State", viewMode);
			return states == null ? new List<GroupState>() : states.OfType<GroupState>().ToList();
		}

		public IPluginInvoker getPluginInvoker(string pluginId, string pluginName)
		{
			// A new invoker on each call; nothing is kept by the session.
			return new PluginInvokerImpl(pluginId, pluginName);
		}

		/// <summary>
		/// Serializes the data and hands it to the kernel, which passes it to the other sessions'
		/// ConnectionManager.transportData.
		/// </summary>
		public void transportData(object data, ESessionDataTransportType transportType, params string[] destSessions)
		{
			// The data is turned into a byte array with BinaryFormatter, so it must be
			// serializable, or Serialize throws before anything is sent.
			byte[] bytes;
			using (MemoryStream ms = new MemoryStream())
			{
				new BinaryFormatter().Serialize(ms, data);
				bytes = ms.ToArray();
			}
			// The arguments are the bytes, the transport type, this session's name as the sender
			// and the destination sessions.
			getCommandInstance("Kernel", "transportData").execute(bytes, transportType, Name, destSessions);
		}

		public string LocalProjectFilename { get; set; }

		#endregion

		#region IGUISession

		public string Name
		{
			// This and the members below go straight to the kernel session and throw before
			// initialize.
			get { return Session.Name; }
		}

		public string sendPing(string ping)
		{
			return Session.sendPing(ping);
		}

		public bool Highlight
		{
			get { return Session.Highlight; }
			set { Session.Highlight = value; }
		}

		public string HighlightedFQN
		{
			set { Session.HighlightedFQN = value; }
		}

		public bool ProgrammerSourceUpdatePossible
		{
			get { return Session.ProgrammerSourceUpdatePossible; }
		}

		public void WriteMessageToConsole(string message)
		{
			Session.WriteMessageToConsole(message);
		}

		public IGUIPropertyValue getProgrammerValue(string deviceGroupID, string propertyID)
		{
			return Session.getProgrammerValue(deviceGroupID, propertyID);
		}

		public IGUIPropertyValue getRelativeProgrammerValue(string deviceGroupID, string propertyID)
		{
			return Session.getRelativeProgrammerValue(deviceGroupID, propertyID);
		}

		public void setProgrammerValue(string deviceGroupID, string propertyID, object value, bool relative)
		{
			Session.setProgrammerValue(deviceGroupID, propertyID, value, relative);
		}

		public void setProgrammerGroupHandling(string deviceGroupID, string propertyID, EPropertyValueGroupHandling value)
		{
			Session.setProgrammerGroupHandling(deviceGroupID, propertyID, value);
		}

		public void setProgrammerGroupSize(string deviceGroupID, string propertyID, int value)
		{
			Session.setProgrammerGroupSize(deviceGroupID, propertyID, value);
		}

		public NumericFannedValue getProgrammerFade(string deviceGroupID, string propertyID)
		{
			return Session.getProgrammerFade(deviceGroupID, propertyID);
		}

		public void setProgrammerFade(string deviceGroupID, string propertyID, NumericFannedValue fade)
		{
			Session.setProgrammerFade(deviceGroupID, propertyID, fade);
		}

		public NumericFannedValue getProgrammerDelay(string deviceGroupID, string propertyID)
		{
			return Session.getProgrammerDelay(deviceGroupID, propertyID);
		}

		public void setProgrammerDelay(string deviceGroupID, string propertyID, NumericFannedValue delay)
		{
			Session.setProgrammerDelay(deviceGroupID, propertyID, delay);
		}

		public object getAttachableParameter(AttachableParameter parameter)
		{
			return Session.getAttachableParameter(parameter);
		}

		public bool setAttachableParameter(AttachableParameter parameter, object value)
		{
			return Session.setAttachableParameter(parameter, value);
		}

		public ICommand getCommandInstance(string providerID, string commandName)
		{
			// Both the provider and command lookup go through Wrap, so each command handed out is
			// a CommandWrapper, or null.
			return Wrap(Session.getCommandInstance(providerID, commandName));
		}

		public ICommand getLookupCommand(string path)
		{
			return Wrap(Session.getLookupCommand(path));
		}

		public ICommand getLookupCommand()
		{
			return Wrap(Session.getLookupCommand());
		}

		public ReadOnlyCollection<string> MessageProducers
		{
			get { return Session.MessageProducers; }
		}

		public ReadOnlyCollection<string> getProducersMessages(string producerID)
		{
			return Session.getProducersMessages(producerID);
		}

		public void registerMessageListener(IMessageListener listener, string producerID, string messageID)
		{
			Session.registerMessageListener(listener, producerID, messageID);
		}

		public void deregisterMessageListener(IMessageListener listener, string producerID, string messageID)
		{
			Session.deregisterMessageListener(listener, producerID, messageID);
		}

		public void setMessageFilter(MessageFilter filter, IMessageListener listener, string producerID, string messageID)
		{
			Session.setMessageFilter(filter, listener, producerID, messageID);
		}

		public void removeMessageFilter(IMessageListener listener, string producerID, string messageID)
		{
			Session.removeMessageFilter(listener, producerID, messageID);
		}

		#endregion

		#region Shutdown

		/// <summary>
		/// Drops the event hooks and the facades; with closeSession the kernel closes the session
		/// (else it keeps it suspended for the next connect under the same name).
		/// </summary>
		public void shutdown(bool closeSession)
		{
			// A facade whose initialize never set a session skips the close command and is only
			// disposed.
			if (closeSession && _session != null)
			{
				try
				{
					// A failure to close the session is logged and does not stop the disposal
					// below.
					getCommandInstance("Kernel", "closeSession")?.execute(Name);
				}
				catch (Exception e)
				{
					log.Warn("Unable to close the session: {0}", e, e.Message);
				}
			}
			// Dispose runs whether or not the session was closed.
			Dispose();
		}

		public void Dispose()
		{
			// A second Dispose, for example one after shutdown, does nothing.
			if (_disposed)
				return;
			_disposed = true;
			// Each hook is disposed in its own try, so one failing hook does not keep the others
			// registered.
			foreach (IDisposable wrapper in _wrappers)
			{
				try
				{
					wrapper.Dispose();
				}
				catch (Exception e)
				{
					log.Debug("Error when disposing an event hook: {0}", e, e.Message);
				}
			}
			_wrappers.Clear();
			// The hooks are gone by now, so no change message can refill a cache while it is being
			// cleared.
			clearCache();
		}

		#endregion
	}
}
