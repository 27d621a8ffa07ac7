/*
 * Keeps per-facade parameter values for the loaded project, plus a set of providers that describe
 * those parameters and react to them. Values live in a dictionary keyed first by a facade's
 * ObjectFacadeID and then by parameter name. The set and clear methods mark the manager dirty,
 * saveProject writes the non-empty entries to a project resource, and loadProject reads them back.
 * Providers register under a unique ProviderID, and getParametersForFacade stamps that ID on each
 * parameter so setFacadeParameter and getFacadeParameter can route change and read hooks to the
 * right provider. Connection events load on connect, and save and clear on close.
 */
using Lumos.GUI.Connection;
using Lumos.GUI.Project;
using Lumos.GUI.Resource;
using Lumos.GUI.Run;
using LumosLIB.Tools.I18n;
using org.symefen.lumos.Kernel.Exceptions;
using org.symefen.lumos.Kernel.Resource;
using org.symefen.lumos.Kernel.Run;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using LumosLIB.Tools;
using LumosLIB.Kernel;
using Lumos.GUI.Facade.Executor;

namespace Lumos.GUI.Facade
{
    /// <summary>
    /// Manager class for managing Lumos Facades from ldd.
    /// </summary>
    public sealed class FacadeManager : AbstractManagerAndService, IGuiProjectManager
    {
        /// <summary>
        /// Project-scoped resource that holds the saved parameter tree. loadProject checks for this
        /// exact name and saveProject writes it, so changing the name means existing project data
        /// is no longer found.
        /// </summary>
        private static readonly LumosResourceMetadata facadeSettingsFile = new LumosResourceMetadata("GuiFacadeParameter.xml", ELumosResourceType.PROJECT);

        /// <summary>
        /// Created eagerly. The constructor is private, so getInstance is the only way to reach
        /// this object.
        /// </summary>
        private static readonly FacadeManager instance = new FacadeManager();

        /// <summary>
        /// Registered providers, with unique ProviderID values. The list is also the lock object
        /// for every access to itself.
        /// </summary>
        private readonly List<IFacadeParameterProvider> parameterProviders = new List<IFacadeParameterProvider>();
        /// <summary>
        /// Outer key is a facade's ObjectFacadeID, inner key a parameter name. The dictionary
        /// itself is the lock for every read and write. An inner dictionary can become empty after
        /// clears, and saveProject skips such facades.
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, object>> facadeParameters = new Dictionary<string, Dictionary<string, object>>();

        /// <summary>
        /// Set by every set and clear call and reported through IGuiProjectManager.Dirty. Load and
        /// save reset it only when their context asks for that.
        /// </summary>
        private bool _dirty = false;

        private FacadeManager()
        {
            //nothing to do
        }

        public static FacadeManager getInstance()
        {
            return instance;
        }

        #region FacadeParameters
        /// <summary>
        /// The duplicate check and the insert run under one lock, so two providers with the same
        /// ProviderID never both get in; the second one gets AlreadyRegisteredException.
        /// </summary>
        public void registerParameterProvider(IFacadeParameterProvider provider)
        {
            if (provider == null)
                throw new ArgumentNullException(nameof(provider));

            lock (parameterProviders)
            {
                if (parameterProviders.Any(c => c.ProviderID.Equals(provider.ProviderID)))
                    throw new AlreadyRegisteredException("A Provider with this ID is already registered: " + provider.ProviderID);

                parameterProviders.Add(provider);
            }
        }

        /// <summary>
        /// Removal uses the list's default equality, so the provider instance that was registered
        /// must be passed. A provider that is not in the list is ignored.
        /// </summary>
        public void deregisterParameterProvider(IFacadeParameterProvider provider)
        {
            if (provider == null)
                throw new ArgumentNullException(nameof(provider));

            lock (parameterProviders)
            {
                parameterProviders.Remove(provider);
            }
        }

        /// <summary>
        /// Collects the parameters of every provider in registration order, treating a null result
        /// as empty. Each parameter is stamped with its provider's ID, and that ID is what lets
        /// setFacadeParameter and getFacadeParameter find the provider later. A parameter without
        /// this ID gets no hooks.
        /// </summary>
        public List<FacadeParameter> getParametersForFacade(IGUIFacade facade)
        {
            if (facade == null)
                throw new ArgumentNullException(nameof(facade));

            lock (parameterProviders)
            {
                List<FacadeParameter> parameters = new List<FacadeParameter>();

                foreach (IFacadeParameterProvider provider in parameterProviders)
                {
                    foreach (FacadeParameter parameter in provider.getProvidedParameters(facade).NullToEmpty())
                    {
                        parameter.FacadeProviderID = provider.ProviderID;
                        parameters.Add(parameter);
                    }
                }

                return parameters;
            }
        }

        /// <summary>
        /// Returns a copied list of name/value pairs, so the caller can enumerate it after the lock
        /// is released even while other threads change the values. A facade with no stored values
        /// yields an empty sequence.
        /// </summary>
        public IEnumerable<Pair<string, object>> getParameterValuesForFacade(IGUIFacade facade)
        {
            if (facade == null)
                throw new ArgumentNullException(nameof(facade));

            lock (facadeParameters)
            {
                if (facadeParameters.ContainsKey(facade.ObjectFacadeID))
                    return facadeParameters[facade.ObjectFacadeID].Select(c => Pair.Create(c.Key, c.Value)).ToList();
            }
            return Enumerable.Empty<Pair<string, object>>();
        }

        /// <summary>
        /// Stores the value under parameter.Name, creating the facade's inner dictionary first if
        /// needed. A null value removes the entry instead, through clearFacadeParameter; this works
        /// inside the held lock because the lock is re-entrant. Afterwards the provider named by
        /// FacadeProviderID is told of the change, null included.
        /// </summary>
        public void setFacadeParameter(IGUIFacade facade, FacadeParameter parameter, object value)
        {
            if (facade == null)
                throw new ArgumentNullException(nameof(facade));

            if (parameter == null)
                throw new ArgumentNullException(nameof(parameter));

            lock (facadeParameters)
            {
                if (!facadeParameters.ContainsKey(facade.ObjectFacadeID))
                    facadeParameters[facade.ObjectFacadeID] = new Dictionary<string, object>();

                if (value != null)
                    facadeParameters[facade.ObjectFacadeID][parameter.Name] = value;
                else
                    clearFacadeParameter(facade, parameter);

                // The provider is notified while both locks are held, facadeParameters first and
                // parameterProviders second. Code that takes these two locks in the opposite order
                // can deadlock against this path.
                if (parameter.FacadeProviderID != null)
                {
                    lock (parameterProviders)
                    {
                        IFacadeParameterProvider provider = parameterProviders.FirstOrDefault(c => c.ProviderID.Equals(parameter.FacadeProviderID));
                        if (provider != null)
                            provider.providedParameterChanged(facade, parameter, value);
                    }
                }
            }
            _dirty = true;
        }

        /// <summary>
        /// Name-based variant for values that no FacadeParameter describes. Unlike the overload
        /// above, it notifies no provider.
        /// </summary>
        public void setFacadeParameter(IGUIFacade facade, string name, object value)
        {
            lock (facadeParameters)
            {
                if (!facadeParameters.ContainsKey(facade.ObjectFacadeID))
                    facadeParameters[facade.ObjectFacadeID] = new Dictionary<string, object>();

                if (value != null)
                    facadeParameters[facade.ObjectFacadeID][name] = value;
                else
                    clearFacadeParameter(facade, name);
            }
            _dirty = true;
        }

        public object getFacadeParameter(IGUIFacade facade, FacadeParameter parameter)
        {
            return getFacadeParameter(facade, parameter, false);
        }

        /// <summary>
        /// Returns the stored value, or parameter.DefaultValue when the facade has no entry for
        /// parameter.Name. The read hook runs only when requested and only when a value is stored.
        /// It runs before the value is read, so a hook that sets the value through this manager
        /// changes what is returned.
        /// </summary>
        public object getFacadeParameter(IGUIFacade facade, FacadeParameter parameter, bool triggerGetValueHook)
        {
            if (facade == null)
                throw new ArgumentNullException(nameof(facade));

            if (parameter == null)
                throw new ArgumentNullException(nameof(parameter));

            lock (facadeParameters)
            {
                if (facadeParameters.ContainsKey(facade.ObjectFacadeID)
                    && facadeParameters[facade.ObjectFacadeID].ContainsKey(parameter.Name))
                {
                    if (triggerGetValueHook)
                    {
                        // The provider is looked up under its own lock and then called after that
                        // lock is released, while facadeParameters is still held.
                        IFacadeParameterProvider provider;
                        lock (parameterProviders)
                        {
                            provider = parameterProviders.FirstOrDefault(c => c.ProviderID.Equals(parameter.FacadeProviderID));
                        }
                        if (provider != null)
                            provider.getParameterValueHook(facade, parameter);
                    }

                    return facadeParameters[facade.ObjectFacadeID][parameter.Name];
                }
            }
            return parameter.DefaultValue;
        }

        /// <summary>
        /// Returns null when nothing is stored, because a bare name carries no default value.
        /// </summary>
        public object getFacadeParameter(IGUIFacade facade, string name)
        {
            lock (facadeParameters)
            {
                if (facadeParameters.ContainsKey(facade.ObjectFacadeID)
                    && facadeParameters[facade.ObjectFacadeID].ContainsKey(name))
                {
                    return facadeParameters[facade.ObjectFacadeID][name];
                }
            }
            return null;
        }

        /// <summary>
        /// Clears by parameter name only; no provider is notified.
        /// </summary>
        public void clearFacadeParameter(IGUIFacade facade, FacadeParameter parameter)
        {
            if (facade == null)
                throw new ArgumentNullException(nameof(facade));

            if (parameter == null)
                throw new ArgumentNullException(nameof(parameter));

            clearFacadeParameter(facade, parameter.Name);
        }

        /// <summary>
        /// Removing a name that is absent does nothing, but the manager is still marked dirty. The
        /// inner dictionary stays in place even when it becomes empty.
        /// </summary>
        public void clearFacadeParameter(IGUIFacade facade, string name)
        {
            if (facade == null)
                throw new ArgumentNullException(nameof(facade));

            lock (facadeParameters)
            {
                if (facadeParameters.ContainsKey(facade.ObjectFacadeID) && facadeParameters[facade.ObjectFacadeID].ContainsKey(name))
                {
                    facadeParameters[facade.ObjectFacadeID].Remove(name);
                }
            }
            _dirty = true;
        }
        #endregion


        #region IManager Members

        /// <summary>
        /// Runs the base initialization and then registers the executor page provider, so from then
        /// on its parameters are offered for every facade.
        /// </summary>
        void IManager.initialize()
        {
            initializeManager();
            registerParameterProvider(new ExecutorPageFacadeParameterProvider());
        }

        void IManager.shutdown()
        {
            shutdownManager();
        }

        /// <summary>
        /// Declares ConnectionManager and ResourceManager as dependencies. A new list is built on
        /// each read.
        /// </summary>
        ReadOnlyCollection<Type> IManager.ManagerDependencies
        {
            get
            {
                List<Type> types = new List<Type>();
                types.Add(typeof(ConnectionManager));
                types.Add(typeof(ResourceManager));
                return types.AsReadOnly();
            }
        }
        #endregion


        #region IGuiProjectManager Members

        /// <summary>
        /// Reloads the stored parameters when a project is already open as the connection comes up.
        /// </summary>
        void IGuiProjectManager.connectionEstablished(LumosGUIIOContext context)
        {
            if (ProjectManager.getInstance().IsProjectLoaded)
                ((IGuiProjectManager)this).loadProject(context);
        }

        /// <summary>
        /// Saving is skipped when no project is loaded or when the connection is closing on error.
        /// The stored values are cleared in every case, so unsaved changes are dropped on an error
        /// close.
        /// </summary>
        void IGuiProjectManager.connectionClosing(LumosGUIIOContext context)
        {
            if (ProjectManager.getInstance().IsProjectLoaded && !context.OnError)
                ((IGuiProjectManager)this).saveProject(context);

            ((IGuiProjectManager)this).closeProject(context);
        }

        bool IGuiProjectManager.Dirty
        {
            get
            {
                return _dirty;
            }
        }

        /// <summary>
        /// Each Facade node replaces that facade's whole inner dictionary; for example, ID "A" with
        /// Parameter Name "x" and Value 3 sets the entry for "A" to {x: 3}. Facades absent from the
        /// file keep their current values. A node missing ID, Name or Value throws
        /// ItemLoadException, and facades read before that node stay stored.
        /// </summary>
        void IGuiProjectManager.loadProject(LumosGUIIOContext context)
        {
            lock (facadeParameters)
            {
                if (ResourceManager.getInstance().existsResource(EResourceType.PROJECT, facadeSettingsFile))
                {
                    LumosResource resource = ResourceManager.getInstance().loadResource(EResourceAccess.Read, EResourceType.PROJECT, facadeSettingsFile);
                    foreach (ManagedTreeItem facade in resource.ManagedData.GetChildren("Facade"))
                    {
                        if (!facade.hasValue<string>("ID"))
                            throw new ItemLoadException(T._("Unable to load {0} for Facade Data", "ID"));
                        Dictionary<string, object> parameters = new Dictionary<string, object>();
                        foreach (ManagedTreeItem parameter in facade.GetChildren("Parameter"))
                        {
                            if (!parameter.hasValue<string>("Name"))
                                throw new ItemLoadException(T._("Unable to load {0} for Facade Parameter Data", "Name"));
                            if (!parameter.hasValue<object>("Value"))
                                throw new ItemLoadException(T._("Unable to load {0} for Facade Parameter Data", "Value"));

                            parameters[parameter.getValue<string>("Name")] = parameter.getValue<object>("Value");
                        }
                        facadeParameters[facade.getValue<string>("ID")] = parameters;
                    }
                }
            }
            // Reached only when the load did not throw, and the flag is reset only on request.
            if (context.ResetDirty)
                _dirty = false;
        }

        void IGuiProjectManager.closeProject(LumosGUIIOContext context)
        {
            lock (facadeParameters)
            {
                facadeParameters.Clear();
            }
        }

        /// <summary>
        /// Builds a FacadeParameters tree with one Facade child per ID and one Parameter child per
        /// non-null value. Facades with only empty or null entries are left out; for example, {A:
        /// {x: 1}, B: {}} saves only Facade A with Parameter x.
        /// </summary>
        void IGuiProjectManager.saveProject(LumosGUIIOContext context)
        {
            lock (facadeParameters)
            {
                ManagedTreeItem rootManagedTree = new ManagedTreeItem("FacadeParameters");
                foreach (KeyValuePair<string, Dictionary<string, object>> facade in facadeParameters.Where(c => c.Value.Count > 0))
                {
                    ManagedTreeItem facadeItem = new ManagedTreeItem("Facade");
                    facadeItem.setValue<string>("ID", facade.Key);
                    foreach (KeyValuePair<string, object> parameter in facade.Value.Where(c => c.Value != null))
                    {
                        ManagedTreeItem parameterItem = new ManagedTreeItem("Parameter");
                        parameterItem.setValue<string>("Name", parameter.Key);
                        parameterItem.setValue<object>("Value", parameter.Value);
                        facadeItem.AddChild(parameterItem);
                    }
                    if (facadeItem.Children.Count > 0) rootManagedTree.AddChild(facadeItem);
                }
                ResourceManager.getInstance().saveResource(EResourceType.PROJECT, new LumosResource(facadeSettingsFile.Name, rootManagedTree));
            }
            if (context.ResetDirty)
                _dirty = false;
        }
        #endregion
    }
}
