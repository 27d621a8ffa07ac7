/*
 * Exposes an input sink from the kernel to the GUI as read-only properties, each read through a
 * per-key cache held by the base facade. A getter returns the cached entry when there is one;
 * otherwise it reads the matching member of Value, stores it and returns it. When that read
 * throws, reload(ex) decides whether the getter calls itself again or rethrows, and
 * reloadSuccess() runs in finally on every exit. Property change notifications from the base
 * arrive in OnPropertyChanged, which turns DisplayName and Category changes into their own events.
 */
using LumosLIB.Kernel;
using org.symefen.lumos.Kernel.Input.v2;
using System;

namespace Lumos.GUI.Facade.Input
{
    /// <summary>
    /// GUI facade for <see cref="IInputSink"/>
    /// </summary>
    public class InputSinkFacade : AbstractFacade<IInputSink>, IInputSinkFacade
    {
        /// <summary>
        /// Raised with EventArgs.Empty from OnPropertyChanged, after the base handling, when the
        /// changed property name is exactly "DisplayName"; CategoryChanged works the same way for
        /// "Category".
        /// </summary>
        public event EventHandler DisplayNameChanged;
        public event EventHandler CategoryChanged;

        /// <summary>
        /// Basic constructor that is used by the <see cref="FacadeFactory"/>
        /// to create the actual Facade for a IInputSink instance.
        /// </summary>
        /// <param name="sink">The base instance</param>
        public InputSinkFacade(IInputSink sink)
            : base(sink)
        {
            // just ensure that every property is visible on the GUI side
            object chk = ID;
            // Each read goes through its getter. After construction the cache holds ID,
            // DisplayName, Category and ProvidesFeedback, unless Value returned null for a
            // reference-typed one, while the IO properties further down are fetched only on their
            // first read.
            chk = DisplayName;
            chk = Category;
            chk = ProvidesFeedback;
        }

        /// <summary>
        /// The base facade identifies this facade by the sink's ID, so this can trigger a fetch
        /// from Value through the ID getter.
        /// </summary>
        protected override string GUIFacadeID => ID;

        #region properties

        public string ID
        {
            get
            {
                // A cached null can't be told apart from a missing entry, so a sink whose ID is
                // null is fetched from Value on every read.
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
                    // When reload(ex) returns true, the getter calls itself to retry the whole
                    // lookup. Each nested call runs its own finally, so reloadSuccess() is called
                    // once per attempt.
                    if (reload(ex))
                        return ID;

                    throw;
                }
                finally
                {
                    // Runs after a successful read, after a retried read and when the exception is
                    // rethrown.
                    reloadSuccess();
                }
            }
        }

        public string DisplayName
        {
            get
            {
                string use = this["DisplayName"] as string;

                if (use != null)
                    return use;

                try
                {
                    this["DisplayName"] = use = Value.DisplayName;
                    return use;
                }
                catch (Exception ex)
                {
                    if (reload(ex))
                        return DisplayName;

                    throw;
                }
                finally
                {
                    reloadSuccess();
                }
            }
        }

        public ParameterCategory Category
        {
            get
            {
                ParameterCategory use = this["Category"] as ParameterCategory;

                if (use != null)
                    return use;

                try
                {
                    this["Category"] = use = Value.Category;
                    return use;
                }
                catch (Exception ex)
                {
                    if (reload(ex))
                        return Category;

                    throw;
                }
                finally
                {
                    reloadSuccess();
                }
            }
        }

        public EFeedbackType ProvidesFeedback
        {
            get
            {
                // Enum values can't be tested with as, so the cache entry is tested with is; a
                // missing entry or one of another type falls through to Value.
                object use = this["ProvidesFeedback"];

                if (use is EFeedbackType)
                    return (EFeedbackType)use;

                try
                {
                    this["ProvidesFeedback"] = use = Value.ProvidesFeedback;
                    // use now holds the boxed value read from Value, so the unboxing cast matches
                    // what was just stored in the cache.
                    return (EFeedbackType)use;
                }
                catch (Exception ex)
                {
                    if (reload(ex))
                        return ProvidesFeedback;

                    throw;
                }
                finally
                {
                    reloadSuccess();
                }
            }
        }

        #endregion

        #region IIOInformation

        /// <summary>
        /// Provides an internal conversionBase for generic input mapper
        /// </summary>
        public EWellKnownInputType AutoGraphIOType
        {
            get
            {
                object use = this["AutoGraphIOType"];

                if (use is EWellKnownInputType)
                    return (EWellKnownInputType)use;

                try
                {
                    this["AutoGraphIOType"] = use = Value.AutoGraphIOType;
                    return (EWellKnownInputType)use;
                }
                catch (Exception ex)
                {
                    if (reload(ex))
                        return AutoGraphIOType;

                    throw;
                }
                finally
                {
                    reloadSuccess();
                }
            }
        }

        /// <summary>
        /// returns a List of additional Data Types supported as an Handle for GenericInputMapper connection
        /// </summary>
        public EWellKnownInputType[] AdditionallySupportedIOTypes
        {
            get
            {
                // An empty array is non-null and stays cached; only a null result is fetched again
                // on the next read.
                EWellKnownInputType[] use = this["AdditionallySupportedIOTypes"] as EWellKnownInputType[];

                if (use != null)
                    return use;

                try
                {
                    this["AdditionallySupportedIOTypes"] = use = Value.AdditionallySupportedIOTypes;
                    return use;
                }
                catch (Exception ex)
                {
                    if (reload(ex))
                        return AdditionallySupportedIOTypes;

                    throw;
                }
                finally
                {
                    reloadSuccess();
                }
            }
        }

        /// <summary>
        /// Minimum possible value for this IO
        /// </summary>
        public object Min
        {
            get
            {
                // Min and Max are untyped objects. A null from Value is never served from the
                // cache, so it is requested from Value on each read.
                object use = this["Min"];

                if (use != null)
                    return use;

                try
                {
                    this["Min"] = use = Value.Min;
                    return use;
                }
                catch (Exception ex)
                {
                    if (reload(ex))
                        return Min;

                    throw;
                }
                finally
                {
                    reloadSuccess();
                }
            }
        }

        /// <summary>
        /// Maximum possible value for this IO
        /// </summary>
        public object Max
        {
            get
            {
                object use = this["Max"];

                if (use != null)
                    return use;

                try
                {
                    this["Max"] = use = Value.Max;
                    return use;
                }
                catch (Exception ex)
                {
                    if (reload(ex))
                        return Max;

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
        /// updates the input with a new value. As of LumosLIB 3.0 values are transmitted as object
        /// </summary>
        /// <param name="newValue"></param>
        public bool UpdateValue(object newValue)
        {
            return false;
        }

        public override string ToString()
        {
            // Reading DisplayName here can reach Value, and can throw through the getter when the
            // name is not yet cached.
            return "ISiF: " + DisplayName;
        }

        protected override void OnPropertyChanged(org.symefen.lumos.Kernel.Naming.PropertyChangedEventArgs args)
        {
            base.OnPropertyChanged(args);

            // Only these two names raise their own events; every other property change is handled
            // by the base alone.
            if (args.PropertyName == "DisplayName")
                DisplayNameChanged?.Invoke(this, EventArgs.Empty);
            else if (args.PropertyName == "Category")
                CategoryChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
