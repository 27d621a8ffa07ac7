/*
 * Wraps an input source behind a facade that serves its descriptive properties from a per-key
 * cache held by the base class, reading the wrapped object only when a key is missing. Each
 * uncached read runs in a try block: a thrown exception goes to reload, and if that returns true
 * the same getter is called again, otherwise the exception is rethrown; reloadSuccess runs after
 * each such attempt. The constructor fills the cache for the identity and feedback properties, and
 * property-change notifications from the base are passed on to two narrower events.
 */
using System;
using org.symefen.lumos.Kernel.Input.v2;
using org.symefen.lumos.Kernel.Naming;
using LumosLIB.Kernel;

namespace Lumos.GUI.Facade.Input
{
	public class InputSourceFacade : AbstractFacade<IInputSource>, IInputSourceFacade
	{
		/// <summary>
		/// Raised from OnPropertyChanged only when the changed property is DisplayName; it stays
		/// null until a handler subscribes.
		/// </summary>
		public event EventHandler DisplayNameChanged = null;
		public event EventHandler CategoryChanged = null;

		public override string ToString()
		{
			// Reading DisplayName here can fetch it from the wrapped source if it is not cached
			// yet.
			return "ISoF: " + DisplayName;
		}

		/// <summary>
		/// Reads ID, DisplayName, Category and RecievesFeedback once, so they are in the cache
		/// before the facade is used; the values themselves are discarded.
		/// </summary>
		public InputSourceFacade(IInputSource member)
			: base(member)
		{
			//Cache Immutables	
            object cache = this.ID;

            cache = this.DisplayName;            
            cache = this.Category;

			EFeedbackType type = RecievesFeedback;   			
		}

		#region IInputSourceFacade Members
		/// <summary>
		/// Handlers passed to add or remove are ignored, so a subscriber to this event is never
		/// invoked through the facade.
		/// </summary>
		public event EventHandler<org.symefen.lumos.Kernel.Input.v2.ValueProducedEventArgs> ValueProduced
		{
            add
            {
                //Does nothing
            }
			remove
			{
                //Does nothing
			}
		}
		#endregion

        protected override string GUIFacadeID
        {
            get 
            {
                // The GUI-side identity is the input source's ID, possibly served from the cache.
                return this.ID;
            }
        }

		#region IInputSource Members

		public string ID
		{
			get 
			{
                string result = this["ID"] as string;
                // A null entry counts as a miss, so if the source returns a null ID it is stored
                // as null and fetched again on every read.
                if (result != null)
                    return result;
                try
                {
                    // The cast to IInputElement sits inside the try, so a failed cast also goes
                    // through reload.
                    this["ID"] = result = ((IInputElement)this.Value).ID;
                    return result;
                }
                catch (Exception ex)
                {
                    if (!this.reload(ex))
                        throw;
                    // After a successful reload the getter calls itself, which retries the read
                    // against the reloaded source.
                    return this.ID;
                }
                finally
                {
                    // Runs whether the fetch returned or threw, but not on a cache hit, because a
                    // hit returns before the try block.
                    this.reloadSuccess();
                }
			}
		}

		public string DisplayName
		{
            get
            {
				string result = this["DisplayName"] as string;
                if (result != null)
                    return result;
                try
                {
					this["DisplayName"] =  result = ((IInputElement)this.Value).DisplayName;
                    return result;
                }
                catch (Exception ex)
                {
                    if (!this.reload(ex))
                        throw;
                    return this.DisplayName;
                }
                finally
                {
                    this.reloadSuccess();
                }
			}
		}

		public ParameterCategory Category
		{
			get 
			{
				ParameterCategory result = this["Category"] as ParameterCategory;
                if (result != null)
                    return result;
                try
                {
					this["Category"] =  result = ((IInputElement)this.Value).Category;
                    return result;
                }
                catch (Exception ex)
                {
                    if (!this.reload(ex))
                        throw;
                    return this.Category;
                }
                finally
                {
                    this.reloadSuccess();
                }				
			}
		}

		public object CurrentValue
		{
			get 
			{
                try
                {
					// Not cached: each read goes to the wrapped source and can trigger a reload,
					// so the value is always read live.
					return this.Value.CurrentValue;
                }
                catch (Exception ex)
                {
                    if (!this.reload(ex))
                        throw;
                    return this.CurrentValue;
                }
                finally
                {
                    this.reloadSuccess();
                }
			}
		}

		public EFeedbackType RecievesFeedback
		{
			get 
			{
				object result = this["RecievesFeedback"];
                // The enum is cached boxed, so a type test replaces the null check; a missing
                // entry fails the test and causes a fetch.
                if (result is EFeedbackType)
                    return (EFeedbackType)result;
                try
                {
					this["RecievesFeedback"] = result = this.Value.RecievesFeedback;
                    return (EFeedbackType)result;
                }
                catch (Exception ex)
                {
                    if (!this.reload(ex))
                        throw;
                    return this.RecievesFeedback;
                }
                finally
                {
                    this.reloadSuccess();
                }
			}
		}

		#endregion

		#region IIOInformation Members

		public EWellKnownInputType AutoGraphIOType
		{
			get 
			{
				object result = this["AutoGraphIOType"];
                if (result is EWellKnownInputType)
                    return (EWellKnownInputType)result;
                try
                {
					this["AutoGraphIOType"] = result = ((IIOInformation)this.Value).AutoGraphIOType;
                    return (EWellKnownInputType)result;
                }
                catch (Exception ex)
                {
                    if (!this.reload(ex))
                        throw;
                    return this.AutoGraphIOType;
                }
                finally
                {
                    this.reloadSuccess();
                }
			}
		}

		public EWellKnownInputType[] AdditionallySupportedIOTypes
		{
			get 
			{
				// As with the other reference-typed properties, a null array from the source is
				// not treated as cached and is requested again next time.
				EWellKnownInputType[] result = this["AdditionallySupportedIOTypes"] as EWellKnownInputType[];
                if (result != null)
                    return result;
                try
                {
					this["AdditionallySupportedIOTypes"] = result = ((IIOInformation)this.Value).AdditionallySupportedIOTypes;
                    return result;
                }
                catch (Exception ex)
                {
                    if (!this.reload(ex))
                        throw;
                    return this.AdditionallySupportedIOTypes;
                }
                finally
                {
                    this.reloadSuccess();
                }
			}
		}

		public object Min
		{
			get 
			{
				// Min and Max count as cached only when they are non-null, so a source that
				// reports no bound is queried on every read.
				object result = this["Min"] as Object;
                if (result != null)
                    return result;
                try
                {
					this["Min"] = result = ((IIOInformation)this.Value).Min;
                    return result;
                }
                catch (Exception ex)
                {
                    if (!this.reload(ex))
                        throw;
                    return this.Min;
                }
                finally
                {
                    this.reloadSuccess();
                }
			}
		}

		public object Max
		{
			get 
			{
				object result = this["Max"] as Object;
                if (result != null)
                    return result;
                try
                {
					this["Max"] = result = ((IIOInformation)this.Value).Max;
                    return result;
                }
                catch (Exception ex)
                {
                    if (!this.reload(ex))
                        throw;
                    return this.Max;
                }
                finally
                {
                    this.reloadSuccess();
                }
			}
		}

        #endregion

        protected override void OnPropertyChanged(PropertyChangedEventArgs args)
        {            
            base.OnPropertyChanged(args);

            // Base handling runs first; then at most one narrower event is raised, chosen by
            // property name. For example, a change named Category raises only CategoryChanged, and
            // any other name raises neither.
            if (args.PropertyName == "DisplayName"
                && DisplayNameChanged != null)
                    DisplayNameChanged(this, EventArgs.Empty);            
            else if (args.PropertyName == "Category"
                     && CategoryChanged != null)
                     CategoryChanged(this, EventArgs.Empty);
            
        }
    }
}
