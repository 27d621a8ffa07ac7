using System;
using System.Collections;
using System.Collections.Generic;

namespace LumosLIB.Tools.Collections
{
    /// <summary>Keeps the last <c>capacity</c> items added; enumerates oldest first. Thread safe.</summary>
    public class CircularBuffer<T> : IEnumerable<T>
    {
        private readonly T[] items;
        private int start;
        private int count;

        public CircularBuffer(int capacity)
        {
            if (capacity <= 0) throw new ArgumentOutOfRangeException("capacity");
            items = new T[capacity];
        }

        public int Count { get { lock (items) return count; } }

        public void Add(T item)
        {
            lock (items)
            {
                items[(start + count) % items.Length] = item;
                if (count < items.Length)
                    count++;
                else
                    start = (start + 1) % items.Length;
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            T[] copy;
            lock (items)
            {
                copy = new T[count];
                for (int i = 0; i < count; i++)
                    copy[i] = items[(start + i) % items.Length];
            }
            return ((IEnumerable<T>)copy).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
