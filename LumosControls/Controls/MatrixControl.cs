using System;
using System.Drawing;
using System.Windows.Forms;
using org.symefen.lumos.Kernel.PropertyType;

namespace LumosControls.Controls
{
	/// <summary>
	/// Shows a colour matrix as a grid of cells. Clicking or dragging paints cells: the left mouse
	/// button with <see cref="Color1"/>, the right one with <see cref="Color2"/>. The control edits
	/// its own copy of the matrix given to <see cref="EditMatrix"/> and raises
	/// <see cref="MatrixChanged"/> after each painted cell.
	/// </summary>
	public class MatrixControl : UserControl
	{
		private Matrix editMatrix;

		public MatrixControl()
		{
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
			Color1 = Color.Blue;
			Color2 = Color.Red;
		}

		public event EventHandler MatrixChanged;

		public Color Color1 { get; set; }
		public Color Color2 { get; set; }

		/// <summary>The matrix shown (a copy of the one set); null shows an empty control.</summary>
		public Matrix EditMatrix
		{
			get { return editMatrix; }
			set
			{
				editMatrix = value == null ? null : Matrix.FromMatrix(value.Rows, value.Columns, value);
				Invalidate();
			}
		}

		/// <summary>Bounds of one cell of the current matrix.</summary>
		public Rectangle CellBounds(int row, int column)
		{
			if (editMatrix == null || editMatrix.Rows == 0 || editMatrix.Columns == 0)
				return Rectangle.Empty;
			int w = ClientSize.Width / editMatrix.Columns, h = ClientSize.Height / editMatrix.Rows;
			return new Rectangle(column * w, row * h, w, h);
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			PaintAt(e);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			PaintAt(e);
		}

		private void PaintAt(MouseEventArgs e)
		{
			if (!Enabled || editMatrix == null || editMatrix.Rows == 0 || editMatrix.Columns == 0)
				return;
			Color color;
			if (e.Button == MouseButtons.Left)
				color = Color1;
			else if (e.Button == MouseButtons.Right)
				color = Color2;
			else
				return;
			int w = Math.Max(1, ClientSize.Width / editMatrix.Columns), h = Math.Max(1, ClientSize.Height / editMatrix.Rows);
			int column = e.X / w, row = e.Y / h;
			if (row < 0 || column < 0 || row >= editMatrix.Rows || column >= editMatrix.Columns)
				return;
			if (editMatrix.ColorArray[row, column].ToArgb() == color.ToArgb())
				return;
			editMatrix.ColorArray[row, column] = color;
			Invalidate(CellBounds(row, column));
			MatrixChanged?.Invoke(this, EventArgs.Empty);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			if (editMatrix == null)
				return;
			using (var grid = new Pen(ForeColor))
				for (int r = 0; r < editMatrix.Rows; r++)
					for (int c = 0; c < editMatrix.Columns; c++) {
						var cell = CellBounds(r, c);
						using (var brush = new SolidBrush(editMatrix.ColorArray[r, c]))
							e.Graphics.FillRectangle(brush, cell);
						e.Graphics.DrawRectangle(grid, cell.X, cell.Y, cell.Width - 1, cell.Height - 1);
					}
		}
	}
}
