/*
 * Builds configuration trees of named nodes, each holding child nodes and named values kept in the
 * order they were first set, and reads and writes them as XML through one shared XmlSerializer.
 * Typed reads go through one conversion routine, so a value stored as text, for example "12", can
 * still be read as an int. For XML, each value is turned into a text entry holding its type name
 * and format, and reading the XML rebuilds the values by adding such entries to a collection that
 * passes each one back to setValue.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace org.symefen.lumos.Kernel.Resource
{
    /// <summary>
    /// A node of a configuration tree: a name, named values and child nodes. Saved and read as XML
    /// (<see cref="SaveXml(Stream)"/>, <see cref="ReadXml(Stream)"/>, or with an XmlSerializer).
    /// </summary>
    [Serializable]
    [XmlRoot("ManagedTreeItem")]
    public class ManagedTreeItem
    {
        /// <summary>
        /// Holds the values, while valueOrder keeps their keys in first-set order; both are changed
        /// together so they always hold the same keys.
        /// </summary>
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();
        private readonly List<string> valueOrder = new List<string>();
        private readonly List<ManagedTreeItem> children = new List<ManagedTreeItem>();

        public ManagedTreeItem()
            : this(null)
        {
        }

        public ManagedTreeItem(string name)
        {
            Name = name;
        }

        [XmlAttribute("name")]
        public string Name { get; set; }

        /// <summary>
        /// Written as repeated "Item" elements; there is no setter, so on reading the serializer
        /// adds the children straight into this list.
        /// </summary>
        [XmlElement("Item")]
        public List<ManagedTreeItem> Children
        {
            get { return children; }
        }

        /// <summary>The names of the values in the order they were first set.</summary>
        [XmlIgnore]
        public IEnumerable<string> ValueNames
        {
            get { return valueOrder.ToArray(); }
        }

        /// <summary>The values as (name, value) pairs in the order they were first set.</summary>
        [XmlIgnore]
        public IEnumerable<LumosLIB.Tools.Pair<string, object>> Attributes
        {
            get { return valueOrder.Select(k => LumosLIB.Tools.Pair.Create(k, values[k])).ToList(); }
        }

        /// <summary>The values as text entries; used for the XML form (entries added to it are set as values).</summary>
        [XmlElement("Value")]
        public ManagedTreeValueCollection SerializedValues
        {
            // A new collection is built on each get. On writing, every value is turned into an
            // entry by FromObject; on reading, the serializer adds entries to the collection, and
            // InsertItem hands each one on to setValue.
            get { return new ManagedTreeValueCollection(this, valueOrder.Select(k => ManagedTreeValue.FromObject(k, values[k]))); }
        }

        public ManagedTreeItem AddChild(ManagedTreeItem child)
        {
            if (child == null) throw new ArgumentNullException("child");
            children.Add(child);
            return child;
        }

        public ManagedTreeItem AddChild(string name)
        {
            return AddChild(new ManagedTreeItem(name));
        }

        public bool RemoveChild(ManagedTreeItem child)
        {
            return children.Remove(child);
        }

        /// <summary>All direct children with the given name.</summary>
        public IEnumerable<ManagedTreeItem> GetChildren(string name)
        {
            // Returns a copied list, so the caller may remove children while iterating over it.
            return children.Where(c => c.Name == name).ToList();
        }

        /// <summary>The first direct child with the given name, or null.</summary>
        public ManagedTreeItem GetChild(string name)
        {
            return children.FirstOrDefault(c => c.Name == name);
        }

        public void setValue(string key, object value)
        {
            if (key == null) throw new ArgumentNullException("key");
            // Setting an existing key again keeps its first position: after setting a, b and then
            // a again, the order is a, b.
            if (!values.ContainsKey(key))
                valueOrder.Add(key);
            values[key] = value;
        }

        public void setValue<T>(string key, T value)
        {
            setValue(key, (object)value);
        }

        public bool removeValue(string key)
        {
            valueOrder.Remove(key);
            return values.Remove(key);
        }

        public bool hasValue(string key)
        {
            return key != null && values.ContainsKey(key);
        }

        /// <summary>True if the value exists and is (or converts to) <typeparamref name="T"/>.</summary>
        public bool hasValue<T>(string key)
        {
            object v;
            T dummy;
            // Uses the same conversion as getValue, so hasValue<int> is true for a stored string
            // "12" and false for "abc".
            return key != null && values.TryGetValue(key, out v) && TryConvert(v, out dummy);
        }

        /// <exception cref="KeyNotFoundException">if there is no such value</exception>
        /// <exception cref="InvalidCastException">if the value is no <typeparamref name="T"/></exception>
        public T getValue<T>(string key)
        {
            object v;
            if (key == null || !values.TryGetValue(key, out v))
                throw new KeyNotFoundException("No value '" + key + "' in " + Name);
            T result;
            if (!TryConvert(v, out result))
                throw new InvalidCastException("Value '" + key + "' in " + Name + " is no " + typeof(T).Name);
            return result;
        }

        public object getValue(string key)
        {
            // Reading as object accepts any stored value, including null, so this only throws for
            // a missing key.
            return getValue<object>(key);
        }

        public T getValueOrDefault<T>(string key, T defaultValue)
        {
            object v;
            T result;
            // Returns the default for a null key, a missing key or a failed conversion; a stored
            // null read as a reference type returns null rather than the default.
            if (key != null && values.TryGetValue(key, out v) && TryConvert(v, out result))
                return result;
            return defaultValue;
        }

        public object getValueOrDefault(string key, object defaultValue)
        {
            return getValueOrDefault<object>(key, defaultValue);
        }

        /// <summary>
        /// Tries a direct type match first, then enum conversion, then IConvertible, then a
        /// TypeConverter from string; only the exception types caught below mean "no conversion",
        /// and any other exception propagates to the caller.
        /// </summary>
        private static bool TryConvert<T>(object v, out T result)
        {
            result = default(T);
            // A null converts only to reference types and Nullable types: null read as int fails,
            // while null read as int? or string succeeds.
            if (v == null)
                return !typeof(T).IsValueType || Nullable.GetUnderlyingType(typeof(T)) != null;
            if (v is T)
            {
                result = (T)v;
                return true;
            }
            // Unwraps Nullable, so int? is converted as int.
            Type target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            try
            {
                if (target.IsEnum)
                {
                    // A string is parsed by member name, and a number is mapped to the member with
                    // that value, for example 2 to the member whose value is 2.
                    result = (T)(v is string ? Enum.Parse(target, (string)v) : Enum.ToObject(target, v));
                    return true;
                }
                if (v is IConvertible && typeof(IConvertible).IsAssignableFrom(target))
                {
                    // The invariant culture makes "1.5" read as 1.5 on every machine, whatever its
                    // number format.
                    result = (T)Convert.ChangeType(v, target, CultureInfo.InvariantCulture);
                    return true;
                }
                if (v is string)
                {
                    // Covers types that are not IConvertible but have a converter from text.
                    TypeConverter conv = TypeDescriptor.GetConverter(target);
                    if (conv.CanConvertFrom(typeof(string)))
                    {
                        result = (T)conv.ConvertFromInvariantString((string)v);
                        return true;
                    }
                }
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException || e is ArgumentException || e is NotSupportedException)
            {
            }
            return false;
        }

        /// <summary>A deep copy.</summary>
        public ManagedTreeItem Clone()
        {
            // Copies the node structure and names, but the value objects themselves are shared
            // between the original and the copy.
            var copy = new ManagedTreeItem(Name);
            foreach (string k in valueOrder)
                copy.setValue(k, values[k]);
            foreach (ManagedTreeItem c in children)
                copy.AddChild(c.Clone());
            return copy;
        }

        private static readonly XmlSerializer serializer = new XmlSerializer(typeof(ManagedTreeItem));

        public void SaveXml(Stream stream)
        {
            // Writes UTF-8 without a byte order mark; CloseOutput false leaves the caller's stream
            // open, and disposing the writer flushes it.
            using (var writer = XmlWriter.Create(stream, new XmlWriterSettings { Indent = true, Encoding = new UTF8Encoding(false), CloseOutput = false }))
                serializer.Serialize(writer, this);
        }

        public byte[] ToXml()
        {
            using (var ms = new MemoryStream())
            {
                SaveXml(ms);
                // Taken after the writer has been disposed, so every byte has been flushed into
                // the memory stream.
                return ms.ToArray();
            }
        }

        /// <exception cref="InvalidOperationException">if the stream holds no managed tree</exception>
        public static ManagedTreeItem ReadXml(Stream stream)
        {
            // CloseInput false leaves the caller's stream open after reading.
            using (var reader = XmlReader.Create(stream, new XmlReaderSettings { CloseInput = false }))
                return (ManagedTreeItem)serializer.Deserialize(reader);
        }

        public override string ToString()
        {
            return Name + " (" + values.Count + " values, " + children.Count + " children)";
        }
    }

    /// <summary>The values of a <see cref="ManagedTreeItem"/> as entries; an entry added is set as value of the item.</summary>
    public class ManagedTreeValueCollection : System.Collections.ObjectModel.Collection<ManagedTreeValue>
    {
        private readonly ManagedTreeItem owner;

        internal ManagedTreeValueCollection(ManagedTreeItem owner, IEnumerable<ManagedTreeValue> items)
            : base(items.ToList())
        {
            this.owner = owner;
        }

        /// <summary>
        /// Only insertion is passed on to the owner; removing or replacing entries in this
        /// collection does not change the item. Two entries with the same name both stay in the
        /// collection, and the later one's value wins on the item.
        /// </summary>
        protected override void InsertItem(int index, ManagedTreeValue item)
        {
            base.InsertItem(index, item);
            owner.setValue(item.Name, item.ToObject());
        }
    }

    /// <summary>One value of a <see cref="ManagedTreeItem"/> as text with its type.</summary>
    [Serializable]
    public class ManagedTreeValue
    {
        [XmlAttribute("name")]
        public string Name { get; set; }

        /// <summary>Type name of the value; empty for null.</summary>
        [XmlAttribute("type")]
        public string Type { get; set; }

        /// <summary>"text": the value as invariant text; "base64": the value in binary form.</summary>
        [XmlAttribute("format")]
        public string Format { get; set; }

        [XmlText]
        public string Text { get; set; }

        public static ManagedTreeValue FromObject(string name, object value)
        {
            // A null value keeps an empty type name, which ToObject turns back into null whatever
            // the text holds.
            var v = new ManagedTreeValue { Name = name, Type = string.Empty, Format = "text", Text = string.Empty };
            if (value == null)
                return v;
            Type t = value.GetType();
            // Types from the core library are stored by full name, for example "System.Int32"; all
            // others are stored assembly-qualified so they can be found again.
            v.Type = t.Assembly == typeof(object).Assembly ? t.FullName : t.AssemblyQualifiedName;
            if (value is byte[])
            {
                v.Format = "base64";
                v.Text = Convert.ToBase64String((byte[])value);
                return v;
            }
            TypeConverter conv = TypeDescriptor.GetConverter(t);
            // Arrays are left out; a value whose converter works both ways with text is stored as
            // invariant text, so the double 1.5 becomes "1.5".
            if (!(value is Array) && conv.CanConvertTo(typeof(string)) && conv.CanConvertFrom(typeof(string)))
            {
                v.Text = conv.ConvertToInvariantString(value);
                return v;
            }
            using (var ms = new MemoryStream())
            {
                // The fallback for other values: BinaryFormatter output in base64, marked
                // "binary". A value that cannot be serialized this way throws here.
                new BinaryFormatter().Serialize(ms, value);
                v.Format = "binary";
                v.Text = Convert.ToBase64String(ms.ToArray());
            }
            return v;
        }

        public object ToObject()
        {
            if (string.IsNullOrEmpty(Type))
                return null;
            if (Format == "binary")
                using (var ms = new MemoryStream(Convert.FromBase64String(Text ?? string.Empty)))
                    return new BinaryFormatter().Deserialize(ms);
            if (Format == "base64")
                return Convert.FromBase64String(Text ?? string.Empty);
            // If the type cannot be found, the plain text is returned instead.
            Type t = ResolveType(Type);
            if (t == null)
                return Text;
            return TypeDescriptor.GetConverter(t).ConvertFromInvariantString(Text ?? string.Empty);
        }

        private static Type ResolveType(string name)
        {
            Type t = System.Type.GetType(name, false);
            if (t != null)
                return t;
            // Retries with the part of the name before the first comma, searching the loaded
            // assemblies and taking the first match.
            string simple = name.Split(',')[0].Trim();
            return AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(simple, false)).FirstOrDefault(c => c != null);
        }
    }
}
