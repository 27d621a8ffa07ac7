/*
 * Wraps an IGUIEntryContainer so GUI code reads and writes it through a per-key cache held by the
 * base facade. Each getter first returns a cached entry. Otherwise it fetches from the wrapped
 * Value, stores the result and returns it. Any exception goes to reload, which either lets it
 * propagate or causes the same accessor to run again. Every attempt that reaches the wrapped
 * object ends with reloadSuccess. Incoming property-changed messages for Name become the
 * NameChanged event, and disposal drops all its handlers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LumosLIB.Kernel;
using LumosLIB.Kernel.Scene.Fanning;
using org.symefen.lumos.Kernel.Messaging.Message;
using org.symefen.lumos.Kernel.Scene;
using org.symefen.lumos.Kernel.Scene.Entry;

namespace Lumos.GUI.Facade.Scene
{
    /// <summary>
    /// T must itself be an IGUIEntryContainer, so every member here can forward to the same member
    /// on Value.
    /// </summary>
    public abstract class EntryContainerFacade<T> : AbstractFacade<T>, IGUIEntryContainer
        where T : IGUIEntryContainer
    {
        public event FacadeChangedEvent<string> NameChanged;

        protected EntryContainerFacade(T value) : base(value)
        {
        }

        /// <summary>
        /// Reuses the cached ID as the identifier the base facade asks for, so it goes through the
        /// same cache and retry path.
        /// </summary>
        protected override string GUIFacadeID
        {
            get { return ID;  }
        }

        /// <summary>
        /// Base cleanup runs first; clearing the event afterwards drops every subscriber, so no
        /// NameChanged handler is called or kept alive after disposal.
        /// </summary>
        protected override void DisposeHook()
        {
            base.DisposeHook();
            // Clear my handlers
            NameChanged = null;
        }

        #region IGUIEntryContainer Members

        public string ID
        {
            get
            {
                // A cached null and a missing entry look the same here, so a null ID from the
                // wrapped object is fetched again on every read.
                var sid = this["ID"] as string;
                if (sid != null)
                    return sid;
                try
                {
                    // Stores the value in the cache and the local at once, so a later read returns
                    // this string without asking the wrapped object.
                    this["ID"] = sid = Value.ID;
                    return sid;
                }
                catch (Exception e)
                {
                    // reload decides whether the failure can be recovered: false rethrows the
                    // original exception with its stack, and true retries the whole getter by
                    // calling it again.
                    if (!reload(e))
                        throw;
                    return ID;
                }
                finally
                {
                    // Runs after each attempt that got past the cache, whether it returned or
                    // threw, but not on a cache hit.
                    reloadSuccess();
                }
            }
        }

        public virtual string Name
        {
            get
            {
                var s = this["Name"] as string;
                if (s != null)
                    return s;
                try
                {
                    this["Name"] = s = Value.Name;
                    return s;
                }
                catch (Exception e)
                {
                    if (!reload(e))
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
                    // The cache is written before the wrapped object, so reads through this facade
                    // see the new name even if the next line throws and is not retried.
                    this["Name"] = value;
                    Value.Name = value;
                }
                catch (Exception e)
                {
                    if (!reload(e))
                        throw;
                    // Retrying through the setter writes both the cache and the wrapped object
                    // again.
                    Name = value;
                }
                finally
                {
                    reloadSuccess();
                }
            }
        }

        public NumericFannedValue GUIDelay
        {
            get
            {
                var nfv = this["GUIDelay"] as NumericFannedValue;
                if (nfv != null)
                    return nfv;
                try
                {
                    this["GUIDelay"] = nfv = Value.GUIDelay;
                    return nfv;
                }
                catch (Exception e)
                {
                    if (!reload(e))
                        throw;
                    return GUIDelay;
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
                    // Only the wrapped object is written; unlike the Name setter, the cached
                    // GUIDelay entry is not changed here, and the same holds for the other
                    // fanned-value setters.
                    Value.GUIDelay = value;
                }
                catch (Exception e)
                {
                    if (!reload(e))
                        throw;
                    GUIDelay = value;
                }
                finally
                {
                    reloadSuccess();
                }
            }
        }

        public NumericFannedValue GUIDelayDown
        {
            get
            {
                var nfv = this["GUIDelayDown"] as NumericFannedValue;
                if (nfv != null)
                    return nfv;
                try
                {
                    this["GUIDelayDown"] = nfv = Value.GUIDelayDown;
                    return nfv;
                }
                catch (Exception e)
                {
                    if (!reload(e))
                        throw;
                    return GUIDelayDown;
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
                    Value.GUIDelayDown = value;
                }
                catch (Exception e)
                {
                    if (!reload(e))
                        throw;
                    GUIDelayDown = value;
                }
                finally
                {
                    reloadSuccess();
                }
            }
        }

        public NumericFannedValue GUIFade
        {
            get
            {
                var nfv = this["GUIFade"] as NumericFannedValue;
                if (nfv != null)
                    return nfv;
                try
                {
                    this["GUIFade"] = nfv = Value.GUIFade;
                    return nfv;
                }
                catch (Exception e)
                {
                    if (!reload(e))
                        throw;
                    return GUIFade;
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
                    Value.GUIFade = value;
                }
                catch (Exception e)
                {
                    if (!reload(e))
                        throw;
                    GUIFade = value;
                }
                finally
                {
                    reloadSuccess();
                }
            }
        }

        public NumericFannedValue GUIFadeDown
        {
            get
            {
                var nfv = this["GUIFadeDown"] as NumericFannedValue;
                if (nfv != null)
                    return nfv;
                try
                {
                    this["GUIFadeDown"] = nfv = Value.GUIFadeDown;
                    return nfv;
                }
                catch (Exception e)
                {
                    if (!reload(e))
                        throw;
                    return GUIFadeDown;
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
                    Value.GUIFadeDown = value;
                }
                catch (Exception e)
                {
                    if (!reload(e))
                        throw;
                    GUIFadeDown = value;
                }
                finally
                {
                    reloadSuccess();
                }
            }
        }

        public ReadOnlyCollection<IGUISceneEntry> GUISceneEntrys
        {
            get
            {
                // An empty list is cached as a non-null empty collection, so it also counts as a
                // hit on later reads.
                var sceneEntrys = this["GUISceneEntrys"] as ReadOnlyCollection<IGUISceneEntry>;
                if (sceneEntrys != null)
                    return sceneEntrys;
                try
                {
                    // Each wrapped entry gets its own SceneEntryFacade, built once and then reused
                    // from the cache; a retry after reload discards a partly filled list and
                    // starts over.
                    var nSceneEntries = new List<IGUISceneEntry>();
                    foreach (var e in Value.GUISceneEntrys)
                        nSceneEntries.Add(new Entry.SceneEntryFacade(e));
                    this["GUISceneEntrys"] = sceneEntrys = nSceneEntries.AsReadOnly();
                    return sceneEntrys;
                }
                catch (Exception e)
                {
                    if (!reload(e))
                        throw;
                    return GUISceneEntrys;
                }
                finally
                {
                    reloadSuccess();
                }
            }
        }

        protected override void OnPropertyChangedMessage(PropertyChangedMessage m)
        {
            // Base handling runs before the event is raised; the name passed on is read through
            // the getter, so it comes from the cache when an entry exists.
            base.OnPropertyChangedMessage(m);
            if (m.Name.Equals("Name"))
                OnNameChanged(Name);
        }

        protected virtual void OnNameChanged(string name)
        {
            if (NameChanged != null)
                NameChanged(this, name);
        }

        #endregion
    }
}
