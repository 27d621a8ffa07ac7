// Stand-in for the OpenMacroBoard SDK's key layout: the positions and sizes of a board's keys, indexed by key id.
using System.Collections;
using System.Collections.Generic;
using System.Drawing;

namespace OpenMacroBoard.SDK
{
    public interface IKeyPositionCollection : IReadOnlyList<Rectangle>
    {
    }

    public class KeyPositionCollection : IKeyPositionCollection
    {
        private readonly List<Rectangle> keys;

        public KeyPositionCollection(IEnumerable<Rectangle> keyPositions)
        {
            keys = new List<Rectangle>(keyPositions);
        }

        public Rectangle this[int keyId] => keys[keyId];
        public int Count => keys.Count;
        public IEnumerator<Rectangle> GetEnumerator() => keys.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => keys.GetEnumerator();
    }
}
