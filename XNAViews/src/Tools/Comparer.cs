using System;
using System.Collections.Generic;

namespace org.symefen.lumos.XNAViews.Tools
{
	/// <summary>
	/// Orders the members of a view by a comparison delegate.
	/// </summary>
	public class Comparer : IComparer<object>
	{
		/// <summary>Keeps the given order.</summary>
		public static readonly Comparer Empty = new Comparer((a, b) => 0);

		/// <summary>Orders by the members' text.</summary>
		public static readonly Comparer EmptyString = new Comparer((a, b) => string.Compare(a?.ToString(), b?.ToString(), StringComparison.CurrentCultureIgnoreCase));

		private readonly Comparison<object> comparison;

		public Comparer(Comparison<object> comparison)
		{
			this.comparison = comparison ?? throw new ArgumentNullException(nameof(comparison));
		}

		public int Compare(object x, object y)
		{
			return comparison(x, y);
		}
	}

	public static class ComparerTools
	{
		/// <summary>Whether the comparer is missing or keeps the given order.</summary>
		public static bool IsNullOrEmpty(Comparer comparer)
		{
			return comparer == null || comparer == Comparer.Empty;
		}

		/// <summary>
		/// Compares strings as people read them: runs of digits by their number, the rest ignoring case (-1, 0 or 1).
		/// </summary>
		public static int CompareLogical(string x, string y)
		{
			x = x ?? string.Empty;
			y = y ?? string.Empty;
			int i = 0, j = 0;
			while (i < x.Length && j < y.Length)
			{
				if (char.IsDigit(x[i]) && char.IsDigit(y[j]))
				{
					int si = i, sj = j;
					while (i < x.Length && char.IsDigit(x[i])) i++;
					while (j < y.Length && char.IsDigit(y[j])) j++;
					string a = x.Substring(si, i - si).TrimStart('0'), b = y.Substring(sj, j - sj).TrimStart('0');
					int c = a.Length != b.Length ? a.Length.CompareTo(b.Length) : string.CompareOrdinal(a, b);
					if (c != 0)
						return Math.Sign(c);
				}
				else
				{
					int c = string.Compare(x[i].ToString(), y[j].ToString(), StringComparison.CurrentCultureIgnoreCase);
					if (c != 0)
						return Math.Sign(c);
					i++;
					j++;
				}
			}
			return Math.Sign((x.Length - i).CompareTo(y.Length - j));
		}
	}
}
