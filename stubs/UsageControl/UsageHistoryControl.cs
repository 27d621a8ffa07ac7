// Stand-in for the UsageControl library: a control that draws the recent history of named usage
// values (CPU, memory ...) as line graphs. Only the members the monitoring window calls.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace UsageControl
{
	public class UsageHistoryControl : Control
	{
		private const int HistoryLength = 120;

		private class Series
		{
			public readonly List<int> Values = new List<int>();
			public Color Color = Color.Green;
			public bool Displayed = true;
			public bool AutoFactor;
		}

		private readonly Dictionary<string, Series> _series = new Dictionary<string, Series>();

		public UsageHistoryControl()
		{
			DoubleBuffered = true;
		}

		/// <summary>
		/// Appends a value to the history of the key; true when the key is new.
		/// </summary>
		public bool AddValue(string key, int value)
		{
			Series series;
			bool added = !_series.TryGetValue(key, out series);
			if (added)
				_series[key] = series = new Series();
			series.Values.Add(value);
			if (series.Values.Count > HistoryLength)
				series.Values.RemoveAt(0);
			Invalidate();
			return added;
		}

		public void RemoveValues()
		{
			_series.Clear();
			Invalidate();
		}

		/// <summary>
		/// With auto factor the graph is scaled to the largest value seen, else to 0..100 (percent).
		/// </summary>
		public void SetAutoFactor(string key, bool autoFactor)
		{
			Series series;
			if (_series.TryGetValue(key, out series))
				series.AutoFactor = autoFactor;
			Invalidate();
		}

		public void SetColor(string key, Color color)
		{
			Series series;
			if (_series.TryGetValue(key, out series))
				series.Color = color;
			Invalidate();
		}

		public void SetDisplayed(string key, bool displayed)
		{
			Series series;
			if (_series.TryGetValue(key, out series))
				series.Displayed = displayed;
			Invalidate();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			if (Width < 2 || Height < 2)
				return;
			float step = (float)Width / (HistoryLength - 1);
			foreach (var series in _series.Values.Where(s => s.Displayed && s.Values.Count > 1))
			{
				float max = series.AutoFactor ? Math.Max(1, series.Values.Max()) : 100f;
				int offset = HistoryLength - series.Values.Count;
				var points = series.Values.Select((v, i) => new PointF((offset + i) * step, Height - 1 - Math.Min(1f, v / max) * (Height - 1))).ToArray();
				using (var pen = new Pen(series.Color))
					e.Graphics.DrawLines(pen, points);
			}
		}
	}
}
