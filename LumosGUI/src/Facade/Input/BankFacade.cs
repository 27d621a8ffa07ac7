/*
 * Wraps a kernel bank in a GUI facade that caches each property it reads from it. Each getter
 * first looks in the base class's keyed cache. On a miss it reads the wrapped member, stores the
 * result and returns it. A failed read goes to reload: if that returns true the getter calls
 * itself again, otherwise the exception propagates, and reloadSuccess runs on every path. Setters
 * clear their cache key before writing through, and property-change notifications for Graphs, Name
 * or Active raise the matching typed events.
 */
using LumosLIB.Kernel;
using DMXLIB.I18N;
using org.symefen.lumos.Kernel.Input.v2.Bank;
using org.symefen.lumos.Kernel.Naming;
using System.Collections.Generic;
using Lumos.GUI.Facade.Input.Graph;
using System;
using org.symefen.lumos.Kernel.Input.v2;
using System.Linq;

namespace Lumos.GUI.Facade.Input
{
    /// <summary>
    /// Implements IGUIBank itself as well as IBankFacade, so the facade can be handed out wherever
    /// a kernel bank is expected.
    /// </summary>
    public class BankFacade : AbstractFacade<IGUIBank>, IBankFacade, IGUIBank, ILookupable
    {
        public event System.EventHandler GraphsChanged;
        public event System.EventHandler NameChanged;
        public event System.EventHandler ActiveChanged;

        public BankFacade(IGUIBank member) : base(member) { }

        protected override string GUIFacadeID { get { return ID; } }

        public string ID
        {
            get
            {
                // A null lookup means the ID is not cached yet, so it is fetched once from the
                // bank and served from the cache afterwards.
                string value = this["ID"] as string;

                if (value != null) return value;

                try
                {
                    this["ID"] = value = this.Value.ID;
                    return value;
                }
                catch (System.Exception e)
                {
                    // Retries the whole getter when reload returns true; otherwise the original
                    // exception is rethrown unchanged.
                    if (reload(e)) return ID;
                    throw;
                }
                finally
                {
                    reloadSuccess();
                }
            }
        }

        public string Name
        {
            get
            {
                string value = this["Name"] as string;

                if (value != null) return value;

                try
                {
                    this["Name"] = value = this.Value.Name;
                    return value;
                }
                catch (Exception e)
                {
                    if (reload(e)) return Name;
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
                    // Clearing before the write means that even if the write fails no stale name
                    // stays cached, and the next read goes to the member.
                    clearCache("Name");
                    this.Value.Name = value;
                }
                catch (Exception e)
                {
                    // After a successful reload the assignment is repeated through the property,
                    // which clears the cache again before writing.
                    if (reload(e)) Name = value;
                    else throw;
                }
                finally
                {
                    reloadSuccess();
                }
            }
        }

        public uint Number
        {
            get
            {
                // Number is cached boxed, so the as uint? cast turns a missing or non-uint entry
                // into null and forces a fresh read.
                uint? value = this["Number"] as uint?;

                if (value != null) return value.Value;

                try
                {
                    this["Number"] = value = this.Value.Number;
                    return value.Value;
                }
                catch (Exception e)
                {
                    if (reload(e)) return Number;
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
                    clearCache("Number");
                    this.Value.Number = value;
                }
                catch (Exception e)
                {
                    if (reload(e)) Number = value;
                    else throw;
                }
                finally
                {
                    reloadSuccess();
                }
            }
        }

        public bool Active
        {
            get
            {
                object value = this["Active"];

                // Testing for a boxed bool treats a missing or non-bool entry as a miss, while a
                // cached false still counts as a hit.
                if (value is bool) return (bool)value;

                try
                {
                    this["Active"] = value = this.Value.Active;
                    return (bool)value;
                }
                catch (Exception e)
                {
                    if (reload(e)) return Active;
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
                    clearCache("Active");
                    this.Value.Active = value;
                }
                catch (Exception e)
                {
                    if (reload(e)) Active = value;
                    else throw;
                }
                finally
                {
                    reloadSuccess();
                }
            }
        }

        /// <summary>
        /// Returns the same cached facade list, so callers going through IGUIBank also get
        /// GraphFacade wrappers.
        /// </summary>
        IEnumerable<IGUIGraph> IGUIBank.Graphs
        {
            get { return Graphs; }
        }

        public IEnumerable<IGraphFacade> Graphs
        {
            get
            {
                List<IGraphFacade> value = this["Graphs"] as List<IGraphFacade>;

                if (value != null) return value;

                try
                {
                    value = new List<IGraphFacade>();
                    // Each kernel graph gets a new GraphFacade, and the list is cached only once
                    // it is complete; later reads return these same wrapper instances while the
                    // entry stays cached.
                    value.AddRange(Value.Graphs.Select(c => new GraphFacade(c)));
                    this["Graphs"] = value;
                    return value;
                }
                catch (Exception e)
                {
                    if (reload(e)) return Graphs;
                    throw;
                }
                finally
                {
                    reloadSuccess();
                }
            }
        }

        public IEnumerable<GenericParameter> Parameters
        {
            get
            {
                // Declares the only parameter this facade exposes, Sort Index, an int under the
                // GUI Properties group.
                yield return new FacadeParameter("Sort Index", T._("GUI Properties"), "GUI Properties", typeof(int));
            }
        }

        public int SortIndex
        {
            get
            {
                // If no parameter matches, or the stored value is null or not an int, the sort
                // index is int.MaxValue, so a bank never given an index reads as int.MaxValue.
                FacadeParameter param = Parameters.OfType<FacadeParameter>().FirstOrDefault(c => c.NameMatches("GUI Properties", "Sort Index"));
                if (param == null) return int.MaxValue;

                return FacadeManager.getInstance().getFacadeParameter((IGUIFacade)this, param) as int? ?? int.MaxValue;
            }
            set
            {
                FacadeParameter param = Parameters.OfType<FacadeParameter>().FirstOrDefault(c => c.NameMatches("GUI Properties", "Sort Index"));

                // When the parameter cannot be found the assignment is silently ignored.
                if (param != null) FacadeManager.getInstance().setFacadeParameter((IGUIFacade)this, param, value);
            }
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs args)
        {
            // The base handler runs first; any other property name raises none of the three
            // events.
            base.OnPropertyChanged(args);

            if (args.PropertyName == "Graphs" && GraphsChanged != null) GraphsChanged(this, EventArgs.Empty);
            if (args.PropertyName == "Name" && NameChanged != null) NameChanged(this, EventArgs.Empty);
            if (args.PropertyName == "Active" && ActiveChanged != null) ActiveChanged(this, EventArgs.Empty);
        }
    }
}
