using System;

namespace LumosLIB.Kernel
{
    /// <summary>
    /// A category path for parameters: one level (ID, display name) and the level below it.
    /// Two categories are equal when their whole paths have the same IDs.
    /// </summary>
    [Serializable]
    public class ParameterCategory : IEquatable<ParameterCategory>
    {
        public string ID { get; private set; }
        public string Name { get; set; }
        public ParameterCategory SubCategory { get; set; }
        public bool Expanded { get; set; }

        public ParameterCategory(string name) : this(name, name, null) { }

        public ParameterCategory(string name, ParameterCategory subCategory) : this(name, name, subCategory) { }

        public ParameterCategory(string id, string name) : this(id, name, null) { }

        public ParameterCategory(string id, string name, ParameterCategory subCategory)
        {
            ID = id ?? name;
            Name = name ?? id;
            SubCategory = subCategory;
            Expanded = true;
        }

        /// <summary>This level followed by the levels below it.</summary>
        public System.Collections.Generic.IEnumerable<ParameterCategory> GetHierarchy()
        {
            for (var c = this; c != null; c = c.SubCategory) yield return c;
        }

        /// <summary>The names of all levels, joined by <paramref name="separator"/>.</summary>
        public string ToHierarchicalString(string separator)
        {
            return string.Join(separator, System.Linq.Enumerable.Select(GetHierarchy(), c => c.Name));
        }

        /// <summary>Compares this level only, ignoring the levels below.</summary>
        public bool EqualsFlat(ParameterCategory other)
        {
            return other != null && string.Equals(ID, other.ID);
        }

        /// <summary>
        /// Returns a copy of <paramref name="root"/> with <paramref name="category"/> appended below its
        /// deepest level. With <paramref name="skipfirstsub"/> the first level of the category is left
        /// out when it repeats the deepest level of the root.
        /// </summary>
        public static ParameterCategory Combine(ParameterCategory root, ParameterCategory category, bool skipfirstsub = false)
        {
            if (root == null) return Copy(category);
            if (category == null) return Copy(root);
            var result = Copy(root);
            var last = result;
            while (last.SubCategory != null) last = last.SubCategory;
            last.SubCategory = skipfirstsub && last.EqualsFlat(category) ? Copy(category.SubCategory) : Copy(category);
            return result;
        }

        private static ParameterCategory Copy(ParameterCategory c)
        {
            if (c == null) return null;
            return new ParameterCategory(c.ID, c.Name, Copy(c.SubCategory)) { Expanded = c.Expanded };
        }

        public bool Equals(ParameterCategory other)
        {
            if (ReferenceEquals(other, null)) return false;
            if (ReferenceEquals(this, other)) return true;
            return EqualsFlat(other) && Equals(SubCategory, other.SubCategory);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ParameterCategory);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return ((ID != null ? ID.GetHashCode() : 0) * 397) ^ (SubCategory != null ? SubCategory.GetHashCode() : 0);
            }
        }

        public override string ToString()
        {
            return SubCategory == null ? Name : Name + "/" + SubCategory;
        }
    }
}
