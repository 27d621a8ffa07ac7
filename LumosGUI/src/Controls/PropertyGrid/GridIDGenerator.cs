/*
 * Maps string keys to integer IDs that stay stable for the life of the process and are distinct
 * from every ID handed out before. generateID caches each result in generatedIDs and records it in
 * generatedValues. Both collections are read and written under one lock on generatedIDs.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Lumos.GUI.Controls.PropertyGrid
{
    public static class GridIDGenerator
    {
        [SuppressMessage("Microsoft.Design", "CA1002:DoNotExposeGenericLists", Justification="For performance")]
        [SuppressMessage("Microsoft.Naming", "CA1715:IdentifiersShouldHaveCorrectPrefix")]
        [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly")]
        #region properties
        private static readonly Dictionary<string, int> generatedIDs = new Dictionary<string, int>(10000);
        private static readonly HashSet<int> generatedValues = new HashSet<int>();
        private static readonly System.Random random = new System.Random();
		#endregion

		#region methods
		[SuppressMessage("Microsoft.Performance", "CA1806:DoNotIgnoreMethodResults")]
		public static int generateID(string id)
        {
            // The lookup takes the lock too, so it never reads during an insert.
            lock (generatedIDs)
            {
                if (generatedIDs.ContainsKey(id))
                    return generatedIDs[id];

                // Up to 1001 candidates are tried; if every one collides, the loop ends and the
                // exception below is thrown.
                for (int i = 0; i <= 1000; i++)
                {
                    // On the first try i is 0, so the plain hash code is used when it is free.
                    // Later tries add i times a random number below 1000. Example: hash 500, i 2,
                    // random 7 gives 514.
                    var key = id.GetHashCode() + i * random.Next(1000);
                    if (generatedValues.Contains(key))
                        continue;

                    // Both maps are updated together, so a repeated id returns this key and no
                    // other id can receive it.
                    generatedIDs[id] = key;
                    generatedValues.Add(key);
                    return key;
                }
            }
            throw new System.InvalidOperationException("Unable to generate an ID for: " + id);
        }
		#endregion
    }
}
