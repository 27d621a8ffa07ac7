using System;

using Lumos.GUI.Run;

using LumosLIB.Kernel.Plugin;

namespace Lumos.GUI.Plugin
{

    /// <summary>
    /// Base class for GUI plugins.
    /// </summary>
    
    public abstract class GuiPluginBase : IGuiPlugin
    {

        /// <summary>
        /// Unique ID of the plugin
        /// </summary>
        private readonly string id;

        /// <summary>
        /// Name of the plugin (not guaranteed to be unique)
        /// </summary>
        private readonly string name;

        /// <summary>
        /// Context of the plugin
        /// </summary>
        private IGuiPluginContext context;

        /// <summary>
        /// Unique ID of the plugin
        /// </summary>
        public string ID { get { return id; } }

        /// <summary>
        /// Name of the plugin (not guaranteed to be unique)
        /// </summary>
        public string Name { get { return name; } }

        /// <summary>
        /// True iff plugin has any unsaved changes
        /// </summary>
        public bool Dirty { get; protected set; }
        
        /// <summary>
        /// True iff plugin has been enabled
        /// </summary>
        protected bool Enabled { get; private set; }

        /// <summary>
        /// Context of the plugin
        /// </summary>
        protected IGuiPluginContext Context { get { return context; } private set { context = value; } }

        /// <summary>
        /// Error occurred in plugin
        /// </summary>
        public event EventHandler<ErrorEventArgs> PluginError;

        /// <summary>
        /// Constructor for GUI plugin.
        /// </summary>
        /// <param name="id">Unique plugin ID</param>
        /// <param name="name">Name</param>
        protected GuiPluginBase(string id, string name)
        {
            this.id = id;
            this.name = name;
        }

        /// <summary>
        /// Destructor for GUI plugin.
        /// </summary>
        ~GuiPluginBase()
        {
            Dispose(false);
        }
        
        /// <summary>
        /// Load any structures.
        /// </summary>
        /// <param name="context">Any context information</param>
        public virtual void loadProject(LumosGUIIOContext context)
        {
            if (context.ResetDirty) Dirty = false;
        }

        /// <summary>
        /// Save any structures.
        /// </summary>
        /// <param name="context">Any context information</param>
        public virtual void saveProject(LumosGUIIOContext context)
        {
            if (context.ResetDirty) Dirty = false;
        }

        /// <summary>
        /// Close any structures.
        /// </summary>
        /// <param name="context">Any context information</param>
        public virtual void closeProject(LumosGUIIOContext context)
        {
        }

        /// <summary>
        /// Called after new connection has been established.
        /// </summary>
        public virtual void connectionEstablished()
        {
        }

        /// <summary>
        /// Called before connection is closed.
        /// </summary>
        public virtual void connectionClosing()
        {
        }

        /// <summary>
        /// Initializes the plugin.
        /// </summary>
        public void initializePlugin(IGuiPluginContext context)
        {
            Context = context;
            initializePlugin();
        }

        /// <summary>
        /// Starts up the plugin.
        /// </summary>
        public void startPlugin()
        {
            startupPlugin();
            Enabled = true;
        }

        /// <summary>
        /// Stops the plugin.
        /// </summary>
        public void stopPlugin()
        {
            Enabled = false;
            shutdownPlugin();
        }

        /// <summary>
        /// Raises the error event.
        /// </summary>
        /// <param name="args">Arguments for error</param>
        protected virtual void OnPluginError(ErrorEventArgs args)
        {
            if (PluginError != null) PluginError.Invoke(this, args);
        }

        /// <summary>
        /// Startup plugin.
        /// </summary>
        protected abstract void startupPlugin();

        /// <summary>
        /// Shutdown plugin.
        /// </summary>
        protected abstract void shutdownPlugin();

        /// <summary>
        /// Initialize plugin (e.g. load any required properties).
        /// </summary>
        protected abstract void initializePlugin();

        /// <summary>
        /// Dispose of any resources consumed by this object.
        /// </summary>
        public void Dispose() { Dispose(true); GC.SuppressFinalize(this); }

        /// <summary>
        /// Dispose of any resources consumed by this object.
        /// </summary>
        private void Dispose(bool disposing)
        {
            DisposePlugin(disposing);
            PluginError = null;
        }

        /// <summary>
        /// Dispose of any resources consumed by this object.
        /// </summary>
        /// <param name="disposing">Whether we are in the process of disposing ourselves</param>
        protected virtual void DisposePlugin(bool disposing)
        {
        }

    }

}
