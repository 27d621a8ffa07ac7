using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using org.symefen.lumos.Kernel.Run;
using Lumos.GUI.Run;
using Lumos.GUI.Resource;

namespace Lumos.GUI.Localization
{
    /// <summary>
    /// Registered as a manager and service; its lifecycle is driven through the explicit IManager
    /// members below.
    /// </summary>
    public sealed class LocalizationManager : AbstractManagerAndService, IGuiManager, IManager
    {

        /// <summary>
        /// Singleton instance of this class.
        /// </summary>
        private static readonly LocalizationManager instance = new LocalizationManager();

        /// <summary>
        /// Singleton instance accessor method.
        /// </summary>
        /// <returns>
        /// The Singleton instance of the LocalizationManager class.
        /// </returns>
        public static LocalizationManager getInstance()
        {
            return LocalizationManager.instance;
        }

        /// <summary>
        /// private constructor so that no other instances of this class
        /// can be created in other classes.
        /// </summary>
        private LocalizationManager()
        {
        }


        /// <summary>
        /// Explicit implementation forwards to the base manager lifecycle, so callers must go
        /// through the IManager interface.
        /// </summary>
        void IManager.initialize()
        {
            initializeManager();
        }

        void IManager.shutdown()
        {
            shutdownManager();
        }

        /// <summary>
        /// Declares that ResourceManager must be initialized before this manager; a new list is
        /// built on each read.
        /// </summary>
        ReadOnlyCollection<Type> IManager.ManagerDependencies
        {
            get
            {
                List<Type> dependencies = new List<Type>();
                dependencies.Add(typeof(ResourceManager));

                return dependencies.AsReadOnly();
            }
        }

        /// <summary>
        /// Reports the base class state so the interface and the base never disagree.
        /// </summary>
        bool IManager.IsInitialized
        {
            get
            {
                return base.IsInitialized;
            }
        }

    }
}
