/*
 * Gives facades GUI-only parameters, such as position or size, whose values FacadeManager stores
 * and reads for this facade. Name-based overloads find the descriptor in FacadeParameters.
 * GenericParameter overloads pass to the FacadeParameter overload when the object is one, and
 * otherwise look it up again by name. Setting skips read-only descriptors and unchanged values,
 * and raises FacadeParameterChanged only after FacadeManager has stored the new value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LumosLIB.Kernel;
using LumosLIB.Tools;
using LumosLIB.Tools.I18n;

namespace Lumos.GUI.Facade {

    public abstract class AbstractGUIFacade : IGUIFacade
    {
        protected AbstractGUIFacade() {}

        /// <summary>
        /// Object GUI Instance ID
        /// </summary>
        protected abstract string GUIFacadeID { get; }

        /// <summary>
        /// An event can only be assigned inside its declaring class, so subclasses, such as the
        /// disposal logic in AbstractFacade, clear it through this method.
        /// </summary>
        protected void ClearFacadeParameterChangedEvent()
        {
            FacadeParameterChanged = null;
        }

        public string ObjectFacadeID
        {
            // Joins the runtime type name and the subclass's id with '#', for example
            // "ExampleFacade" and "7" give "ExampleFacade#7".
            get { return GetType().Name + "#" + GUIFacadeID; }
        }

        public virtual List<FacadeParameter> FacadeParameters
        {
            // Fetched from FacadeManager on every access, so each name lookup below asks for it
            // again.
            get { return FacadeManager.getInstance().getParametersForFacade(this); }
        }

        public IEnumerable<Pair<string, object>> FacadeParameterValues
        {
            get { return FacadeManager.getInstance().getParameterValuesForFacade(this); }
        }

        /// <summary>
        /// Event for Parameter changes.
        /// </summary>
        public event FacadeParameterChangedEvent<object> FacadeParameterChanged;

        public object getFacadeParameter(String name)
        {
            return getFacadeParameter(name, true);
        }

        private object getFacadeParameter(String name, bool triggerGetValueHook)
        {
            FacadeParameter parameter = FacadeParameters.FirstOrDefault(c => c.Name.Equals(name));
            if (parameter != null)
            {
                return getFacadeParameter(parameter, triggerGetValueHook);
            }
            // An unknown name returns null.
            return null;
        }

        public object getFacadeParameter(GenericParameter parameter)
        {
            if (parameter is FacadeParameter) return getFacadeParameter((FacadeParameter)parameter);
            return getFacadeParameter(parameter.Name);
        }

        public object getFacadeParameter(FacadeParameter parameter)
        {
            return getFacadeParameter(parameter, true);
        }

        private object getFacadeParameter(FacadeParameter parameter, bool triggerGetValueHook)
        {
            // triggerGetValueHook is passed to FacadeManager: the public getters pass true, while
            // setFacadeParameter passes false when it reads the old value for comparison.
            return FacadeManager.getInstance().getFacadeParameter(this, parameter, triggerGetValueHook);
        }

        public void setFacadeParameter(String name, Object value)
        {
            // Only writable descriptors match, so an unknown or read-only name is ignored without
            // an error.
            FacadeParameter parameter = FacadeParameters.FirstOrDefault(c => c.Name.Equals(name) && !c.IsReadonly);
            if (parameter != null)
            {
                setFacadeParameter(parameter, value);
            }
        }

        public void setFacadeParameter(GenericParameter parameter, object value)
        {
            if (parameter is FacadeParameter)
                setFacadeParameter((FacadeParameter)parameter, value);
            else
                setFacadeParameter(parameter.Name, value);
        }

        public void setFacadeParameter(FacadeParameter parameter, Object value)
        {
            if (!parameter.IsReadonly)
            {
                // Object.Equals copes with null on either side; an unchanged value neither stores
                // nor raises the event.
                if (!Object.Equals(value, getFacadeParameter(parameter, false)))
                {
                    FacadeManager.getInstance().setFacadeParameter(this, parameter, value);
                    OnFacadeParameterChanged(parameter.Name, value);
                }
            }
        }

        public void clearFacadeParameter(String name)
        {
            FacadeParameter parameter = FacadeParameters.FirstOrDefault(c => c.Name.Equals(name) && !c.IsReadonly);
            // Read-only or unknown names fall through to the name-only overload, so a stored value
            // is cleared even without a writable descriptor.
            if (parameter != null)
                FacadeManager.getInstance().clearFacadeParameter(this, parameter);
            //Still try to clear not known parameter
            else
                FacadeManager.getInstance().clearFacadeParameter(this, name);
        }

        public bool testFacadeParameter(String name, Object value)
        {
            // Returns false for an unknown or read-only name.
            FacadeParameter parameter = FacadeParameters.FirstOrDefault(c => c.Name.Equals(name) && !c.IsReadonly);
            if (parameter != null)
            {
                return testFacadeParameter(parameter, value);
            }
            return false;
        }

        public bool testFacadeParameter(GenericParameter parameter, Object value)
        {
            if (parameter is FacadeParameter) return testFacadeParameter((FacadeParameter)parameter, value);
            return testFacadeParameter(parameter.Name, value);
        }

        public virtual bool testFacadeParameter(FacadeParameter parameter, Object value)
        {
            // Accepts any value by default; subclasses override this to validate.
            return true;
        }

        protected void OnFacadeParameterChanged(String name, object value)
        {
            if (FacadeParameterChanged != null) FacadeParameterChanged(this, name, value);
        }

        protected virtual IEnumerable<GenericParameter> ConfigParameters
        {
            get
            {
                //Create the GUI Part
                foreach (var p in FacadeParameters)
                {
                    // The generator is lazy, so RootCategory is only set when the sequence is
                    // enumerated, and it is set again on each enumeration.
                    p.RootCategory = new ParameterCategory(T._("GUI Properties"));
                    yield return p;
                }
            }
        }
    }
}
