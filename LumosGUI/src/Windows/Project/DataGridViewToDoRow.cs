using System.Drawing;
using System.Windows.Forms;
using Lumos.GUI.Controls.DataGrid;
using org.symefen.lumos.Kernel.Project;

namespace Lumos.GUI.Windows.Project
{
    internal class DataGridViewTodoRow : DataGridViewRow
    {
        private static readonly Font normalFont = new Font("Microsoft Sans Serif", 13, FontStyle.Regular, GraphicsUnit.Pixel, 0);
        /// <summary>
        /// Built from normalFont, so it has the same family and size plus strikeout. Both fonts are
        /// static and shared by every row.
        /// </summary>
        private static readonly Font doneFont = new Font(normalFont, FontStyle.Strikeout);

        private readonly DataGridLumosCheckBoxCell doneCell = new DataGridLumosCheckBoxCell(false);
        private readonly DataGridViewLumosTextBoxCell nameCell = new DataGridViewLumosTextBoxCell();
        private readonly DataGridViewLumosTextBoxCell textCell = new DataGridViewLumosTextBoxCell();
        private readonly DataGridViewLumosTextBoxCell prioCell = new DataGridViewLumosTextBoxCell();

        private string _category;
        private readonly string _id;

        public DataGridViewTodoRow(ProjectToDo todo)
            : base()
        {
            _category = todo.Category;
            _id = todo.ID;

            // The cells must be added before their values are set. The order here fixes the
            // columns: done, name, text, priority.
            Cells.AddRange(this.doneCell, this.nameCell, this.textCell, this.prioCell);

            doneCell.Value = todo.Done;
            nameCell.Value = todo.Name;
            textCell.Value = todo.Text;
            prioCell.ValueType = typeof(int);
            prioCell.Value = todo.Priority;

            RefreshFormatOnDoneChanged();
        }

        private void ApplyFont(Font font)
        {
            nameCell.Style.Font = font;
            textCell.Style.Font = font;
        }

        /// <summary>
        /// Only a change in the done column alters formatting. Other column indexes are ignored.
        /// </summary>
        public void ApplyValuesChanged(int columnIndex)
        {
            if (columnIndex == doneCell.ColumnIndex)
                RefreshFormatOnDoneChanged();
        }

        private void RefreshFormatOnDoneChanged()
        {
            // The unboxing cast requires the done cell to hold a bool. Null or any other type
            // throws.
            if ((bool)doneCell.Value)
                ApplyFont(doneFont);
            else
                ApplyFont(normalFont);
        }

        public string ToDoID
        {
            get { return this._id; }
        }

        public ProjectToDo ToDo
        {
            get
            {
                // A fresh object is built on every call, so changing the returned to-do does not
                // change the row.
                ProjectToDo todo = new ProjectToDo(ToDoID);
                todo.Done = (bool)doneCell.Value;
                todo.Name = (string)nameCell.Value;
                todo.Text = (string)textCell.Value;
                todo.Priority = (int)prioCell.Value;
                todo.Category = _category;
                return todo;
            }
        }

        /// <summary>
        /// The category has no cell, so this is the only way to change it after construction.
        /// </summary>
        internal void UpdateCategory(string s)
        {
            _category = s;
        }
    }
}
