/*
 * Describes a named item with children and dependencies of the same type, and walks them as a
 * tree.
 */
using System.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LumosLIB.Kernel;

namespace org.symefen.lumos.Kernel.Misc
{
    [Serializable]
    public class DependencyMetadata
    {
        public string Name { get; set; }
        public List<DependencyMetadata> Children { get; } = new List<DependencyMetadata>();
        public List<DependencyMetadata> Dependencys { get; } = new List<DependencyMetadata>();

        /// <summary>This item followed by all items below it, depth first.</summary>
        public IEnumerable<DependencyMetadata> ToEnumerable()
        {
            yield return this;
            // Children come before dependencies; an item reachable by two paths is yielded once
            // per path.
            foreach (var c in Children.Concat(Dependencys))
                foreach (var d in c.ToEnumerable())
                    yield return d;
        }
    }
}
