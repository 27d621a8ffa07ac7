/*
 * Adds kernel-side parameters to a facade whose wrapped object is parameterable. The parameter
 * list is cached under "Parameters" and each value under "Parameter#" plus its name, unless
 * caching is turned off at construction. Every remote call falls back on reload and reloadSuccess.
 * Because clearCache is overridden, clearing a name also drops its "Parameter#" entry, so a
 * property message with a null value for a name forces the next getParameter to ask the kernel
 * again. ConfigParameters lists the GUI parameters first, then the kernel parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using log4net;
using LumosLIB.Kernel;
using LumosLIB.Kernel.Log;
using LumosLIB.Tools;
using LumosLIB.Tools.I18n;
using org.symefen.lumos.Kernel.Naming;

namespace Lumos.GUI.Facade {

    public abstract class AbstractParameterableFacade<TIPara, TParameter> : AbstractFacade<TIPara>, IStringParameterable where TIPara : ILookupable, IParameterable<TParameter> where TParameter : ParameterBase
    {
        /// <summary>
        /// Caching is on unless the two-argument constructor turns it off.
        /// </summary>
        protected AbstractParameterableFacade(TIPara value): this(value, true)
        {
        }

        private readonly bool _cacheParameters = true;

        protected AbstractParameterableFacade(TIPara value, bool cacheParameters): base(value)
        {
            _cacheParameters = cacheParameters;
        }

        public List<TParameter> Parameters
        {
            get
            {
                // A missing entry, or one that is not a List of TParameter, falls through to the
                // kernel call.
                if (_cacheParameters)
                {
                    var cachedPara = this["Parameters"] as List<TParameter>;
                    if (cachedPara != null) return cachedPara;
                }
                try
                {
                    List<TParameter> tmp = Value.Parameters;
                    if (_cacheParameters) this["Parameters"] = tmp;
                    return tmp;
                }
                catch (Exception e)
                {
                    if (!reload(e)) throw;
                    // Retries against the reloaded object; reload throws once its retry limit is
                    // passed, which ends the recursion.
                    return Parameters; //no Exception here
                }
                finally
                {
                    reloadSuccess();
                }
            }
        }

        /// <summary>
        /// Stores the list even when caching is off, although the Parameters getter then never
        /// reads it.
        /// </summary>
        public virtual void reloadParameters()
        {
            try
            {
                try
                {
                    this["Parameters"] = Value.Parameters;
                }
                catch (Exception e)
                {
                    if (!reload(e)) throw;
                }
            }
            finally
            {
                reloadSuccess();
            }
        }

        #region IParameterable Implementation

        /// <summary>
        /// Searche a Parameter by its Name and invokes getParameter(TParameter) with the result.
        /// </summary>
        /// <param name="name">Name of the Parameter</param>
        /// <returns></returns>
        public  object getParameter(String name)
        {
            // SingleOrDefault throws if two parameters share the name; the name must match
            // exactly, case included.
            TParameter parameter = Parameters.SingleOrDefault(c => c.Name.Equals(name));
            if (parameter != null)
            {
                return getParameter(parameter);
            }
            return null;
        }

        public object getParameter(TParameter parameter)
        {
            if (parameter == null) return null;
            var pId = parameter.Name;

            if (_cacheParameters)
            {
                //see if parameter is cached
                object tmp = this["Parameter#" + pId];
                // A cached null cannot be told apart from a missing entry, so null values are
                // fetched from the kernel every time.
                if (tmp != null) return tmp;
            }
            try
            {
                 //Query Value from Instance
                object value = Value.getParameter(parameter);
                //Store in local cache
                if (_cacheParameters)
                {
                    // Caches unless the parameter is a GenericParameter with NoCache set; for any
                    // other type, the as cast gives null, the negation stays null and ?? gives
                    // true.
                    var cacheValue = !(parameter as GenericParameter)?.NoCache ?? true;
                    if (cacheValue)
                    {
                        this["Parameter#" + pId] = value;
                    }
                }
                return value;
            }
            catch (Exception e)
            {
                if (!reload(e)) throw;
                return getParameter(parameter);   // The Parameter is now valid, since this Instance is up to date
            }
            finally
            {
                reloadSuccess();
            }
        }

        public  bool setParameter(String name, Object value)
        {
            TParameter parameter = Parameters.SingleOrDefault(c => c.Name.Equals(name));
            if (parameter != null)
            {
                return setParameter(parameter, value);
            }
            return false;
        }

        public bool setParameter(TParameter parameter, Object value)
        {
            if (parameter == null) return false;
            var pId = parameter.Name;
            try
            {
                // The cache is updated only when the kernel accepts the value; a false result
                // leaves the old cached value in place.
                if (Value.setParameter(parameter, value))
                {
                    if (_cacheParameters)
                    {
                        var cacheValue = !(parameter as GenericParameter)?.NoCache ?? true;
                        if (cacheValue)
                        {
                            this["Parameter#" + pId] = value;
                        }
                    }
                    return true;
                }
                return false;
            }
            catch (Exception e)
            {
                if (!reload(e)) throw;
                return setParameter(parameter, value);   // The Parameter is now valid, since this Instance is up to date
            }
            finally
            {
                reloadSuccess();
            }
        }

        /// <summary>
        /// Null means no such parameter, unlike false, which means the value was rejected.
        /// </summary>
        public bool? testParameter(String name, Object value)
        {
            TParameter parameter = Parameters.SingleOrDefault(c => c.Name.Equals(name));
            if (parameter != null)
            {
                return testParameter(parameter, value);
            }
            return null;
        }

        public bool testParameter(TParameter parameter, Object value)
        {
            if (parameter == null) return false;

            try
            {
                return Value.testParameter(parameter, value);
            }
            catch (Exception e)
            {
                if (!reload(e)) throw;
                return testParameter(parameter, value);
            }
            finally
            {
                reloadSuccess();
            }
        }
        #endregion

        protected override void clearCache(string key)
        {
            base.clearCache(key);
            // Example: clearing "Speed" also clears "Parameter#Speed", while clearing
            // "Parameter#Speed" removes only that key.
            if (key != null && !key.StartsWith("Parameter#"))
            {
                base.clearCache("Parameter#" + key);
            }
        }

        /// <summary>
        /// Sealed so the GUI-then-kernel order and the categories cannot be changed by subclasses.
        /// </summary>
        protected sealed override IEnumerable<GenericParameter> ConfigParameters
        {
            get
            {
                List<GenericParameter> result = new List<GenericParameter>();
                //Create the GUI Part
                foreach (var p in Parameters.OfType<GenericParameter>())
                {
                    p.RootCategory = new ParameterCategory(T._("Kernel Properties"));

                    // IsTranslated makes sure names and descriptions are translated only once,
                    // even when this property is read many times.
                    if (!p.IsTranslated)
                    {
                        p.DisplayName = T._(p.DisplayName);
                        p.Description = T._(p.Description);
                        p.IsTranslated = true;
                    }

                    result.Add(p);
                }
                // The kernel list is built at once, while the base part stays lazy until it is
                // enumerated.
                return base.ConfigParameters.Concat(result);
            }
        }
    }
}
