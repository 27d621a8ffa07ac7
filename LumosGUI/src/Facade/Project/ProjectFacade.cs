using org.symefen.lumos.Kernel.Project;
using System;

namespace Lumos.GUI.Facade.Project
{
    /// <summary>
    /// This class is a Facade for any lighting Project / containing our base data. This should be our 
    /// interface to interacting with any "metadata".
    /// </summary>
    public class ProjectFacade : AbstractFacade<IGUIProject>, IProjectFacade
    {
        public event EventHandler ToDosChanged;

        #region Fields

        /// <summary>
        /// Holds the last local path set by the GUI; nothing here reads it from the project or
        /// writes it to the project.
        /// </summary>
        private string mLocalFilename;

        #endregion

        /// <summary>
        /// Constructor. Takes the Core Value Object and makes it visibile to the GUI. 
        /// </summary>
        /// <param name="project">The basis Core Value Object</param>
        public ProjectFacade(IGUIProject project)
            : base(project) { }

        /// <summary>
        /// The base identifies this facade by the project ID, which the ID getter fetches and
        /// caches on first use.
        /// </summary>
        protected override string GUIFacadeID => ID;


        #region properties

        public string ID
        {
            get
            {
                string use = this["ID"] as string;

                if (use != null)
                    return use;

                try
                {
                    this["ID"] = use = Value.ID;
                    return use;
                }
                catch (Exception ex)
                {
                    if (reload(ex))
                        return ID;

                    throw;
                }
                finally
                {
                    reloadSuccess();
                }
            }
        }

        /// <summary>
        /// Returns the file version of the project
        /// </summary>
        public int ProjectFileVersion
        {
            get
            {
                object use = this["ProjectFileVersion"];

                // The version is an int, so its presence in the cache is tested with is; a value
                // of 0 is cached like any other.
                if (use is int)
                    return (int)use;

                try
                {
                    this["ProjectFileVersion"] = use = Value.ProjectFileVersion;
                    return (int)use;
                }
                catch (Exception ex)
                {
                    if (reload(ex))
                        return ProjectFileVersion;

                    throw;
                }
                finally
                {
                    reloadSuccess();
                }
            }
        }

        /// <summary>
        /// The Metadata of this Project
        /// </summary>
        public LumosLIB.Kernel.Project.ProjectMetadata ProjectData
        {
            get
            {
                try
                {
                    // Not cached, so each read returns what Value currently holds, and each read
                    // can throw and trigger a reload.
                    return Value.ProjectData;
                }
                catch (Exception ex)
                {
                    if (reload(ex))
                        return ProjectData;

                    throw;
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
                    Value.ProjectData = value;
                }
                catch (Exception ex)
                {
                    // After a successful reload the setter assigns again through itself, so the
                    // retry also passes through this try/finally.
                    if (reload(ex))
                        ProjectData = value;
                    else
                        throw;
                }
                finally
                {
                    reloadSuccess();
                }
            }
        }

        /// <summary>
        /// returns all ProjectToDos
        /// </summary>
        public ProjectToDo[] ToDos
        {
            get
            {
                ProjectToDo[] use = this["ToDos"] as ProjectToDo[];
                // A null from Value is stored but never served, so a project with no to-do array
                // is queried again on each read.
                if (use != null)
                    return use;

                try
                {
                    this["ToDos"] = use = Value.ToDos;
                    return use;
                }
                catch (Exception ex)
                {
                    if (reload(ex))
                        return ToDos;

                    throw;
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
                    // The cache is updated before Value. A null assignment therefore caches an
                    // empty array, and later reads return that empty array without asking Value.
                    this["ToDos"] = value ?? new ProjectToDo[0];
                    Value.ToDos = value;
                }
                catch (Exception ex)
                {
                    if (reload(ex))
                        ToDos = value;
                    else
                        throw;
                }
                finally
                {
                    reloadSuccess();
                }
            }
        }

        /// <summary>
        /// Current State of the Project
        /// </summary>
        public EProjectState State
        {
            get
            {
                object use = this["State"];

                // State is an enum, so the cache check uses is; after the first read the cached
                // state is served.
                if (use is EProjectState)
                    return (EProjectState)use;

                try
                {
                    this["State"] = use = Value.State;
                    return (EProjectState)use;
                }
                catch (Exception ex)
                {
                    if (reload(ex))
                        return State;

                    throw;
                }
                finally
                {
                    reloadSuccess();
                }
            }
        }

        /// <summary>
        /// Returns if the Project has been modified since the last save (not counting loading cue lists)
        /// </summary>
        public bool Dirty
        {
            get
            {
                try
                {
                    // Dirty is not cached, so each read asks Value.
                    return Value.Dirty;
                }
                catch (Exception ex)
                {
                    if (reload(ex))
                        return Dirty;

                    throw;
                }
                finally
                {
                    reloadSuccess();
                }
            }
        }

        /// <summary>
        /// Returns the last known local path to this project on the gui.
        /// </summary>
        public string LocalFilename
        {
            get
            {
                return mLocalFilename;
            }
            set
            {
                mLocalFilename = value;
            }
        }
        #endregion

        protected override void OnPropertyChanged(org.symefen.lumos.Kernel.Naming.PropertyChangedEventArgs args)
        {
            base.OnPropertyChanged(args);

            if (args.PropertyName == "ToDos")
                ToDosChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
