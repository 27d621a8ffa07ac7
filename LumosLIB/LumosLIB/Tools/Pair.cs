using System;
using System.Collections.Generic;

namespace LumosLIB.Tools
{
    [Serializable]
    public class Pair<TLeft, TRight>
    {
        public Pair(TLeft left, TRight right)
        {
            Left = left;
            Right = right;
        }

        public TLeft Left { get; set; }
        public TRight Right { get; set; }

        public override bool Equals(object obj)
        {
            var o = obj as Pair<TLeft, TRight>;
            return o != null && EqualityComparer<TLeft>.Default.Equals(Left, o.Left) && EqualityComparer<TRight>.Default.Equals(Right, o.Right);
        }

        public override int GetHashCode()
        {
            return (Left == null ? 0 : Left.GetHashCode()) * 31 + (Right == null ? 0 : Right.GetHashCode());
        }

        public override string ToString()
        {
            return "(" + Left + ", " + Right + ")";
        }
    }

    /// <summary>A pair that compares by its left value, then by its right value.</summary>
    [Serializable]
    public class CompareContainer<TLeft, TRight> : Pair<TLeft, TRight>, IComparable<CompareContainer<TLeft, TRight>>, IComparable
    {
        public CompareContainer(TLeft left, TRight right) : base(left, right) { }

        public int CompareTo(CompareContainer<TLeft, TRight> other)
        {
            if (other == null) return 1;
            int c = Comparer<TLeft>.Default.Compare(Left, other.Left);
            return c != 0 ? c : (Right is IComparable ? Comparer<TRight>.Default.Compare(Right, other.Right) : 0);
        }

        int IComparable.CompareTo(object obj)
        {
            return CompareTo(obj as CompareContainer<TLeft, TRight>);
        }
    }

    public static class Pair
    {
        public static CompareContainer<TLeft, TRight> CreateCC<TLeft, TRight>(TLeft left, TRight right)
        {
            return new CompareContainer<TLeft, TRight>(left, right);
        }

        public static Pair<TLeft, TRight> Create<TLeft, TRight>(TLeft left, TRight right)
        {
            return new Pair<TLeft, TRight>(left, right);
        }
    }
}
