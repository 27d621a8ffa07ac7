/*
 * Wraps a kernel scene list group for the GUI, keeping each property value in a keyed cache (the
 * indexer) and reading through Value only when the cache has nothing. Every read or write is
 * wrapped the same way: if it throws, reload(ex) decides whether to retry by calling the same
 * member again or to rethrow, and reloadSuccess() runs afterwards. Kernel messages keep the cache
 * current: a Name property change raises NameChanged, and a collection change named like the scene
 * list cache key updates the cached facade list and raises SceneListListChanged. A kernel event
 * wrapper turns group changed messages into ScenelistGroupChanged events.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using LumosLIB.GUI.Facade;
using LumosLIB.Kernel;
using LumosLIB.Kernel.Log;

using org.symefen.lumos.Kernel.Messaging;
using org.symefen.lumos.Kernel.Messaging.Message;
using org.symefen.lumos.Kernel.SceneList;

#endregion

namespace Lumos.GUI.Facade.SceneList
{
    public class SceneListGroupFacade : AbstractParameterableFacade<IGUISceneListGroup, SceneListGroupParameter>, ISceneListGroupFacade
    {
        private static readonly ILumosLog log = LumosLogger.getInstance(typeof(SceneListGroupFacade));

        /// <summary>
        /// Used as the cache key for the scene list facades. It is also compared with the name of
        /// incoming collection messages, so it must equal the kernel's collection property name.
        /// </summary>
        private const string SCENELISTS_CACHE = "SceneLists";

        private readonly KernelEventWrapper<ScenelistGroupChangedEventArgs> _sceneListGroupChanged;

        public SceneListGroupFacade(IGUISceneListGroup sceneListGroup) : base(sceneListGroup, false)
        {
            // The wrapper's channel is built from the group ID, so this reads ID during
            // construction, which goes through the cache and then Value.
            _sceneListGroupChanged = new KernelEventWrapper<ScenelistGroupChangedEventArgs>(
                "SceneListGroup/" + ID,
                "ScenelistGroupChanged",
                ((wrapper,message) =>
                    {
                        // The callback casts without checking, so any other message type on this
                        // channel throws InvalidCastException.
                        var scenelistGroupChangedMessage = (ScenelistGroupChangedMessage) message;

                        wrapper.raise(
                            this,
                            new ScenelistGroupChangedEventArgs(
                                scenelistGroupChangedMessage.ScenelistGroupID,
                                scenelistGroupChangedMessage.ScenelistID,
                                scenelistGroupChangedMessage.Type));
                    }));
        }

        #region Overrides of AbstractFacade<IGUISceneListGroup>

        protected override void DisposeHook()
        {
            base.DisposeHook();
            // Releases the wrapper after the base cleanup.
            if (_sceneListGroupChanged != null)
                _sceneListGroupChanged.Dispose();
        }

        #endregion

        public event FacadeChangedEvent<string> NameChanged;

        public event FacadeChangedEvent<IEnumerable<ISceneListFacade>> SceneListListChanged;

        public EventWrapper<ScenelistGroupChangedEventArgs> SceneListGroupChanged
        {
            get { return _sceneListGroupChanged; }
            // Assigned values are discarded, so the exposed wrapper is always the one built in the
            // constructor.
            set
            {
                
            }
        }


        #region implemented abstract members of AbstractFacade

        protected override string GUIFacadeID
        {
            get { return ID; }
        }

        #endregion

        #region implemented properties

        public string ID
        {
            get
            {
                // A cached non-null string is returned directly; only a miss reaches Value and the
                // retry logic below.
                var val = this["ID"] as string;
                if (val != null)
                    return val;
                try
                {
                    this["ID"] = val = Value.ID;
                    return val;
                }
                catch (Exception ex)
                {
                    if (!reload(ex))
                        throw;

                    // Retries by calling the getter again once reload(ex) reports success; the
                    // recursion continues for as long as reload keeps returning true.
                    return ID;
                }
                finally
                {
                    // Runs after the cache miss path whether the value was read, retried or
                    // rethrown.
                    reloadSuccess();
                }
            }
        }

        public string Name
        {
            get
            {
                var val = this["Name"] as string;
                if (val != null)
                    return val;
                try
                {
                    this["Name"] = val = Value.Name;
                    return val;
                }
                catch (Exception ex)
                {
                    if (!reload(ex))
                        throw;

                    return Name;
                }
                finally
                {
                    reloadSuccess();
                }
            }
            set
            {
                try
                {
                    // The cached name is cleared before writing, so the next read fetches from
                    // Value even if the write fails.
                    clearCache("Name");
                    Value.Name = value;
                }
                catch (Exception ex)
                {
                    if (!reload(ex))
                        throw;

                    Name = value;
                }
                finally
                {
                    reloadSuccess();
                }
            }
        }

        public uint Number
        {
            get
            {
                // Number is a value type, so the boxed entry is type-tested rather than
                // null-checked; a missing or differently typed entry falls through to Value.
                var val = this["Number"];
                if (val is uint)
                    return (uint)val;

                try
                {
                    this["Number"] = val = Value.Number;
                    return (uint)val;
                }
                catch (Exception ex)
                {
                    if (!reload(ex))
                        throw;

                    return Number;
                }
                finally
                {
                    reloadSuccess();
                }
            }
            set
            {
                try
                {
                    // Clears the cached number first, so the next read goes back to Value.
                    clearCache("Number");
                    Value.Number = value;
                }
                catch (Exception ex)
                {
                    if (!reload(ex))
                        throw;

                    Number = value;
                }
                finally
                {
                    reloadSuccess();
                }
            }
        }

        ReadOnlyCollection<IGUISceneList> IGUISceneListGroup.GUISceneLists
        {
            // Casts the facades to the interface type and copies them into a new list on every
            // call.
            get { return GUISceneLists.Cast<IGUISceneList>().ToList().AsReadOnly(); }
        }

        public ReadOnlyCollection<ISceneListFacade> GUISceneLists
        {
            get
            {
                // The cache holds the mutable list; callers only get a read-only view of it.
                var val = this[SCENELISTS_CACHE] as List<ISceneListFacade>;
                if (val != null)
                    return val.AsReadOnly();
                try
                {
                    var session = Connection.ConnectionManager.getInstance().GuiSession;
                    val = new List<ISceneListFacade>();
                    // The list is cached only if every kernel scene list resolves to a session
                    // facade. For example, with three IDs where one is unknown to the session, two
                    // facades are returned, nothing is cached, and the next read tries again.
                    bool doCache = true;
                    foreach (var cue in Value.GUISceneLists)
                    {
                        var cueFacade = session.GetSceneListByID(cue.ID);
                        if (cueFacade != null)
                            val.Add(cueFacade);
                        else
                            doCache = false;
                    }

                    if (doCache)
                        this[SCENELISTS_CACHE] = val;

                    return val.AsReadOnly();
                }
                catch (Exception ex)
                {
                    if (!reload(ex))
                        throw;

                    return GUISceneLists;
                }
                finally
                {
                    reloadSuccess();
                }
            }
        }

        public ISceneListFacade GetSceneListByID(string sceneListId)
        {
            // Linear search over the facade list; yields null when no ID matches.
            return GUISceneLists.FirstOrDefault(c => c.ID.Equals(sceneListId));
        }

        #endregion

        #region overrides

        public override string ToString()
        {
            return "SceneListGroupFacade: " + Name;
        }

        protected override void OnPropertyChangedMessage(PropertyChangedMessage m)
        {
            base.OnPropertyChangedMessage(m);

            // Only Name has a dedicated event; other properties are handled by the base alone.
            switch (m.Name)
            {
                case "Name":
                    OnNameChanged(Name);
                    break;
            }
        }

        #region Z-EventHandler

        /// <summary>
        /// Raises NameChanged with this facade as the sender, if anyone is subscribed.
        /// </summary>
        protected virtual void OnNameChanged(string name)
        {
            if (NameChanged != null)
                NameChanged(this, name);
        }

        protected virtual void OnScenelistListChanged(IEnumerable<ISceneListFacade> list)
        {
            if (SceneListListChanged != null)
                SceneListListChanged(this, list);
        }
        #endregion
        protected override void OnCollectionPropertyChangedMessage(CollectionPropertyChangedMessage m)
        {
            // Only the scene list collection is handled here; every other collection message goes
            // to the base class.
            if (m.Name.Equals(SCENELISTS_CACHE))
            {
                var facadeList = this[SCENELISTS_CACHE] as List<ISceneListFacade>;
                var session = Connection.ConnectionManager.getInstance().GuiSession;
                var changed = false;
                try
                {
                    // Updates the cached list in place from the message, keying facades by ID and
                    // resolving new IDs through the session; returns whether anything changed.
                    changed = RefreshFacadeList(facadeList, m, c => c.ID, c => session.GetSceneListByID(c));
                }
                catch (Exception ex)
                {
                    // On failure the cache is dropped and listeners get a freshly rebuilt list;
                    // changed stays false, so the event is not raised twice.
                    log.Error("Error in processing CollectionPropertyChanged Message: {0}", ex, ex.Message);
                    clearCache(SCENELISTS_CACHE);
                    OnScenelistListChanged(GUISceneLists);
                }

                if (changed)
                    OnScenelistListChanged(GUISceneLists);
            }
            else
                base.OnCollectionPropertyChangedMessage(m);
        }

        #endregion

        #region Implementation of IConfigurable

        string IConfigurable.ConfigName
        {
            get { return Name; }
        }

        IEnumerable<GenericParameter> IConfigurable.ConfigParameters
        {
            get { return ConfigParameters; }
        }

        object IConfigurable.getConfigParameter(GenericParameter para)
        {
            // Group-specific parameters are handled by this facade's typed parameter methods; all
            // others fall back to the generic facade handlers.
            if (para as SceneListGroupParameter != null)
                return getParameter((SceneListGroupParameter) para);
            return getFacadeParameter(para);
        }

        void IConfigurable.setConfigParameter(GenericParameter para, object value)
        {
            if (para as SceneListGroupParameter != null)
                setParameter((SceneListGroupParameter) para, value);
            else
                setFacadeParameter(para, value);
        }

        bool IConfigurable.testConfigParameter(GenericParameter para, object value)
        {
            if (para as SceneListGroupParameter != null)
                return testParameter((SceneListGroupParameter) para, value);
            return testFacadeParameter(para, value);
        }

        #endregion


        #region Implementation of IComparable<in ISceneListGroupFacade>

        public int CompareTo(ISceneListGroupFacade other)
        {
            // A null comparand sorts before this group; otherwise groups are ordered by Name.
            if (other == null)
                return 1;
            return LumosLIB.Tools.CompareTools.Compare(this, other, c => c.Name);
        }

        #endregion
    }
}
