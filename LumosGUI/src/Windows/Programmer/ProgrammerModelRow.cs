/*
 * Holds one row's cells keyed by column name and runs a mark-and-sweep update cycle. Turning
 * UpdateCycle on records the current keys, each indexer write strikes its key off, and turning it
 * off deletes the keys never rewritten and reports each one with a null value. ColumnValueChanged
 * fires only for indexer writes and for those deletions, while the bulk removal methods change
 * cells silently.
 */
using System.Collections.Generic;
using System.Linq;

namespace Lumos.GUI.Windows.Programmer {
    internal abstract class ProgrammerModelRow {
        public readonly string ID;
        public readonly string Name;
        public readonly string[] EntryIDs;
        private readonly Dictionary<string, ProgrammerModelValue> values = new Dictionary<string, ProgrammerModelValue>();
        private bool updateCycle = false;
        private readonly List<string> updateCycleSets = new List<string>();

        private object tag;

        public event RowColumnValueHandler ColumnValueChanged;

        protected ProgrammerModelRow(string id, string name, IEnumerable<string> entryIds) {
            this.ID = id;
            this.Name = name;
            // Duplicate entry IDs are dropped, so "a", "b", "a" becomes ["a", "b"].
            this.EntryIDs = entryIds.Distinct().ToArray();
        }

        public object Tag {
            get {
                return this.tag;
            }
            set {
                this.tag = value;
            }
        }

        public virtual bool UpdateCycle {
            // The getter is private, so only this class reads the flag, and setting the value it
            // already has does nothing.
            private get {
                return this.updateCycle;
            }
            set {
                if (value && !this.UpdateCycle) {
                    this.updateCycle = true;
                    this.updateCycleSets.Clear();
                    this.updateCycleSets.AddRange(this.values.Keys);
                } else if (!value && this.UpdateCycle) {
                    this.updateCycle = false;
                    // For example, if cells A and B exist when the cycle opens and only A is
                    // written again, then closing the cycle removes B and reports ("B", row,
                    // null).
                    foreach (string updateCycleColumnName in this.updateCycleSets) {
                        this.values.Remove(updateCycleColumnName);
                        if (this.ColumnValueChanged != null)
                            this.ColumnValueChanged(updateCycleColumnName, this, null);
                    }
                }
            }
        }

        public ProgrammerModelValue this[string columnName] {
            get {
                // Returns null for a column without a cell instead of throwing.
                if (this.values.ContainsKey(columnName))
                    return this.values[columnName];
                else
                    return null;
            }
            set {
                this.values[columnName] = value;
                // A write during a cycle keeps the cell from being swept when the cycle closes.
                if (this.UpdateCycle) this.updateCycleSets.Remove(columnName);
                if (this.ColumnValueChanged != null) this.ColumnValueChanged(columnName, this, value);
            }
        }

        public virtual void RemoveAllColumnValues(string columnName) {
            this.values.Remove(columnName);
        }

        public virtual void RemoveAllGroupOrDeviceValues(string groupOrDeviceID) {
            List<string> removedKeys = new List<string>();
            // Keys are collected first and removed afterwards because a Dictionary cannot be
            // modified while it is being enumerated.
            foreach(KeyValuePair<string, ProgrammerModelValue> keyPair in this.values)
                if (keyPair.Value.GroupOrDeviceID.Equals(groupOrDeviceID))
                    removedKeys.Add(keyPair.Key);
            foreach(string key in removedKeys)
                this.values.Remove(key);
        }
    }
}
