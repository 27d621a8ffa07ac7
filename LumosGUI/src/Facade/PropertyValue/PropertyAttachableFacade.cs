using Lumos.GUI.Connection;
using Lumos.GUI.Facade.DeviceProperties;
using Lumos.GUI.Facade.GUISession;
using LumosLIB.Kernel;
using org.symefen.lumos.Kernel.PropertyValue.Attachable;
using System;

namespace Lumos.GUI.Facade.PropertyValue
{
    /// <summary>
    /// Base Class for Filters and Effects
    /// </summary>
    public class PropertyAttachableFacade : AbstractParameterableFacade<IGUIPropertyAttachable, AttachableParameter>, IPropertyAttachableFacade
    {
        /// <summary>
        /// Held only to answer ParentProperty; the constructor guarantees it is never null.
        /// </summary>
        private readonly IDevicePropertyFacade parentProperty;

        public PropertyAttachableFacade(IGUIPropertyAttachable member, IDevicePropertyFacade parent)
            : base(member, false)
        {
            // Rejecting a null parent here means every instance has a parent, so ParentProperty
            // never returns null.
            if (parent == null) throw new ArgumentNullException(nameof(parent), "Parent can't be null!");

            parentProperty = parent;
        }

        #region Properties

        /// <summary>
        /// the Device Property to which this Filter or Effect is attached
        /// </summary>
        public IDevicePropertyFacade ParentProperty
        {
            get { return parentProperty; }
        }

        /// <summary>
        /// Get the FQN for this Filter or Effect, which is unique
        /// </summary>
        public override string FQN
        {
            get
            {
                // The FQN is built from the GUI session's programmer scene on every read, so it
                // follows whatever scene that session currently holds.
                ISessionFacade programmerSession = ConnectionManager.getInstance().GuiSession;

                // Example: scene FQN "S" and ID "42" give "S/attachable/42".
                return programmerSession.ProgrammerScene.FQN + "/attachable/" + ID;
            }
        }

        protected override string GUIFacadeID => ID;

        /// <summary>
        /// Unique ID
        /// </summary>
        public string ID
        {
            get
            {
                // A cached non-null string is returned without a server call; a null ID is never
                // cached, so it is fetched again on every read.
                string use = this["ID"] as string;

                if (use != null)
                    return use;

                try
                {
                    // Assigns to the local and the cache in one step, so the returned value and
                    // the cached one always match.
                    this["ID"] = use = Value.ID;
                    return use;
                }
                catch (Exception ex)
                {
                    // reload decides whether the failure can be recovered; when it returns true
                    // the getter calls itself again, so this repeats for as long as reload keeps
                    // returning true.
                    if (reload(ex))
                        return ID;

                    throw;
                }
                finally
                {
                    // Runs on success, on a retry and on a rethrow alike, after any recursive
                    // retry has returned.
                    reloadSuccess();
                }
            }
        }

        /// <summary>
        /// ID of the parent Filter or Effect
        /// </summary>
        public string ParentID
        {
            get
            {
                try
                {
                    // Not cached, so every read goes to the server.
                    return Value.ParentID;
                }
                catch (Exception ex)
                {
                    if (reload(ex))
                        return ParentID;

                    throw;
                }
                finally
                {
                    reloadSuccess();
                }
            }
        }

        /// <summary>
        /// If this Filter or Effect is a fanned clone, which means it was created from another AttachableInfo, during a Property Value Fan Duplicate Operation (3.9.30754)
        /// </summary>
        public bool IsFannedClone
        {
            get
            {
                try
                {
                    // Not cached, so every read reflects the server's current state.
                    return Value.IsFannedClone;
                }
                catch (Exception ex)
                {
                    if (reload(ex))
                        return IsFannedClone;

                    throw;
                }
                finally
                {
                    reloadSuccess();
                }
            }
        }

        /// <summary>
        /// PropertyValue guid
        /// </summary>
        public string Type
        {
            get
            {
                // Same caching and retry pattern as ID.
                string use = this["Type"] as string;

                if (use != null)
                    return use;

                try
                {
                    this["Type"] = use = Value.Type;
                    return use;
                }
                catch (Exception ex)
                {
                    if (reload(ex))
                        return Type;

                    throw;
                }
                finally
                {
                    reloadSuccess();
                }
            }
        }

        /// <summary>
        /// Name of the Filter or Effect
        /// </summary>
        public string Name
        {
            get
            {
                string use = this["Name"] as string;

                if (use != null)
                    return use;

                try
                {
                    this["Name"] = use = Value.Name;
                    return use;
                }
                catch (Exception ex)
                {
                    if (reload(ex))
                        return Name;

                    throw;
                }
                finally
                {
                    reloadSuccess();
                }
            }
        }

        /// <summary>
        /// different Filters / Effects can be in the same group
        /// </summary>
        public string AttachableGroup
        {
            get
            {
                string use = this["AttachableGroup"] as string;

                if (use != null)
                    return use;

                try
                {
                    this["AttachableGroup"] = use = Value.AttachableGroup;
                    return use;
                }
                catch (Exception ex)
                {
                    if (reload(ex))
                        return AttachableGroup;

                    throw;
                }
                finally
                {
                    reloadSuccess();
                }
            }
        }
        #endregion

        /// <summary>
        /// set a Parameter on a specific parameter
        /// </summary>
        /// <param name="parameter">the name of the parameter</param>
        /// <param name="value">the value to set</param>
        /// <returns>if the setting worked</returns>
        public bool setAttachableParameter(AttachableParameter parameter, object value)
        {
            // Parameter reads and writes go through the programmer session, not through this
            // facade's own Value.
            ISessionFacade programmerSession = ConnectionManager.getInstance().ProgrammerSession;

            return programmerSession.setAttachableParameter(parameter, value);
        }

        /// <summary>
        /// get a Parameter on a specific parameter
        /// </summary>
        /// <param name="parameter">the name of the parameter</param>
        /// <returns>the Value of the Parameter</returns>
        public object getAttachableParameter(AttachableParameter parameter)
        {
            ISessionFacade programmerSession = ConnectionManager.getInstance().ProgrammerSession;
            if (programmerSession == null) return null;

            return programmerSession.getAttachableParameter(parameter);
        }

        /// <summary>
        /// Any two attachable facades with equal IDs are equal, whatever their parents or types
        /// are.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is IPropertyAttachableFacade)
            {
                IPropertyAttachableFacade other = (IPropertyAttachableFacade)obj;

                // Throws if this ID is null; it can be when the server returns null.
                return ID.Equals(other.ID);
            }
            else
                return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            // parentProperty is never null after construction, so this always hashes the ID, which
            // agrees with Equals.
            if (parentProperty != null)
                return ID.GetHashCode();
            else
                return Name.GetHashCode();
        }
    }
}
