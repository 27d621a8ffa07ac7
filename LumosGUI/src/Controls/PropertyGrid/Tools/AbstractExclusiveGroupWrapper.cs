using System;
using System.Collections.Generic;
using System.Linq;
using LumosLIB.Kernel;
using LumosLIB.Tools;
namespace Lumos.GUI.Controls.PropertyGrid.Tools
{
    /// <summary>
    /// Gruppe von Wrappern die ein zu funktionale Einheit verbunden sind und sich gegenseitig ausschließen.
    /// </summary>
    /// <typeparam name="TWrappedObject"></typeparam>
    /// <typeparam name="TParameter"></typeparam>
    /// <typeparam name="TValue"></typeparam>
    public abstract class AbstractExclusiveGroupWrapper<TWrappedObject, TParameter, TValue> : AbstractWrapper<IEnumerable<Pair<TValue, TWrappedObject>>, TParameter, TValue>
        where TParameter : ParameterBase
    {
        /// <summary>
        /// Siehe zum Großteil auch <see cref="AbstractWrapper{TWrappedObject,TParameter,TValue}"/>
        /// </summary>
        protected abstract bool IsSelected(TWrappedObject wrappedObject);

        /// <summary>
        /// Implementations must only change the selection state of one wrapped object; keeping the
        /// group exclusive is left to the Value setter.
        /// </summary>
        protected abstract void SetSelected(TWrappedObject wrappedObject, bool selected);

        protected AbstractExclusiveGroupWrapper(IEnumerable<Pair<TValue, TWrappedObject>> objectsToWrap, IParameterable<TParameter> parameterable, TParameter parameter) : base(objectsToWrap, parameterable, parameter, null)
        {
        }

        /// <summary>
        /// Gibt das Objekt das aktuell Ausgewählt ist zurück (<see cref="Value"/> wenn das Value nur auf dem Zugehörigen Objekt anwendbar ist)
        /// </summary>
        public TWrappedObject Selected
        {
            get
            {
                // Single throws when zero or several objects are selected, so callers need exactly
                // one selected item.
                lock (_wrappedObject)
                {
                    return _wrappedObject.Single(c => IsSelected(c.Right)).Right;
                }
            }
        }

        /// <summary>
        /// Gibt den Wert beziehunsweise den Parameter zurück, der aktuell ausgewählt ist  (<see cref="Selected"/> wenn der Value-Wert der selbe ist, für mehrere WrappedObjecte)
        /// </summary>
        public override TValue Value
        {
            get
            {
                lock (_wrappedObject)
                {
                    return _wrappedObject.Single(c => this.IsSelected(c.Right)).Left;
                }
            }

            protected set
            {
                lock (_wrappedObject)
                {
                    // A value not in the group is ignored and the current selection stays as it
                    // is.
                    Pair<TValue, TWrappedObject> wrappedValue = _wrappedObject.FirstOrDefault(c => c.Left.Equals(value));

                    if (wrappedValue == null)
                        return;

                    // Everything is deselected before the target is selected, so at most one
                    // object stays selected once the setter finishes.
                    foreach (TWrappedObject wrapped in _wrappedObject.Select(c => c.Right).Where(IsSelected))
                    {
                        this.SetSelected(wrapped, false);
                    }

                    this.SetSelected(wrappedValue.Right, true);
                }
            }
        }

        /// <summary>
        /// Hilfsmethode, die das gegebene <paramref name="wrappedObject"/> auswählt
        /// </summary>
        /// <param name="wrappedObject"></param>
        protected void Select(TWrappedObject wrappedObject)
        {
            lock (_wrappedObject)
            {
                // Throws unless wrappedObject occurs exactly once in the group.
                this.SetValue(this._wrappedObject.Single(c => c.Right.Equals(wrappedObject)).Left);
            }
        }

        // true erst wenn ein und nur ein Wert selektiert ist.
        protected override bool ValueEquals(TValue newValue)
        {
            // OneSelected is checked first because reading Value throws unless exactly one item is
            // selected.
            return OneSelected && object.Equals(this.Value, newValue);
        }

        private bool OneSelected
        {
            get
            {
                lock (_wrappedObject)
                {
                    return _wrappedObject.Select(c => c.Right).Count(IsSelected) == 1;
                }
            }
        }

        protected override void OnSelectedChanged(object sender, TValue newValue)
        {
            lock (_wrappedObject)
            {
                // The sender is replaced by the object paired with the new value, so listeners
                // receive the selected item, not the wrapper.
                Pair<TValue, TWrappedObject> wrappedValue = _wrappedObject.FirstOrDefault(c => c.Left.Equals(newValue));

                if (wrappedValue != null)
                    sender = wrappedValue.Right;
            }

            base.OnSelectedChanged(sender, newValue);
        }
    }
}
