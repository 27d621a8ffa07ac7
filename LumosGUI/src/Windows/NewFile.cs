/*
 * Shows a dialog where the user picks files and gives each a unique import name; FileNames returns
 * (path, name) pairs read from the grid rows. Showing the form opens the file picker straight
 * away, and the browse handler adds rows, skipping paths already listed and suffixing names that
 * are taken. Name edits are checked in CellValidating. The changing flag turns that check off
 * while rows are added in code.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Lumos.GUI.BaseWindow;
using Lumos.GUI.Controls.DataGrid;
using LumosControls.Controls;
using LumosLIB.Tools;
using LumosLIB.Tools.I18n;
using System.IO;

namespace Lumos.GUI.Windows
{
	public partial class NewFile : LumosForm
	{
		/// <summary>
		/// True only while the browse handler adds rows, so CellValidating skips its checks then.
		/// </summary>
		bool changing = false;

		public NewFile()
		{
			InitializeComponent();
			TranslateForm();
		}

		/// <summary>
		/// Returns the list of filenames to import into the project
		/// </summary>
		public IEnumerable<Pair<string, string>> FileNames => 
			gridViewFiles.Rows.Cast<DataGridViewRow>().Select(c => Pair.Create((string)c.Cells[this.ColumnFile.Index].Value, (string)c.Cells[this.ColumnName.Index].Value));
		
		#region Method Overrides

		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);
			// Opens the file picker as soon as the dialog appears.
			this.buttonOpenDialog.PerformClick();
		}

		#endregion

		#region Private
		#region Methods
		private void buttonOpenDialog_Click(object sender, EventArgs e)
		{
			var filedialog = new OpenFileDialog()
			{
				RestoreDirectory = true,
				Multiselect = true,
			};

			if (filedialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				changing = true;
				// Paths already in the grid are skipped, so picking the same file again adds no
				// row.
				foreach (var filename in filedialog.FileNames.Where(c => !ExistsRowWithFilename(c)))
				{
					// The first suffix is _2, not _1, because ++i runs before the name is built:
					// if "a.txt" is taken, the next try is "a_2.txt", then "a_3.txt".
					var name = Path.GetFileName(filename);
					// iterate the filename until there is no existing row
					for (int i = 1; ExistsRowWithName(name); ++i, name = $"{Path.GetFileNameWithoutExtension(filename)}_{i}{Path.GetExtension(filename)}") ;
					var index = this.gridViewFiles.Rows.Add(filename, name);
				}
				changing = false;
			}
		}

		private bool ExistsRowWithFilename(string filename) => gridViewFiles.Rows.Cast<DataGridViewRow>().Any(r => Object.Equals(r.Cells[ColumnFile.Index].Value, filename));
		private bool ExistsRowWithName(string name) => gridViewFiles.Rows.Cast<DataGridViewRow>().Any(r => Object.Equals(r.Cells[ColumnName.Index].Value, name));
		#endregion
		#region Form and Eventhandler
		private void gridViewFiles_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
		{
			// Checks only Import Name cells of real rows.
			if (e.ColumnIndex == this.ColumnName.Index && e.RowIndex >= 0 && !changing)
			{
				if (string.IsNullOrEmpty(e.FormattedValue.ToString()))
				{
					this.gridViewFiles.Rows[e.RowIndex].ErrorText = T._("Name must not be empty!");
					// Cancelling keeps the cell in edit mode until the value is valid.
					e.Cancel = true;
				}
				else if (gridViewFiles.Rows.Cast<DataGridViewRow>().Any(r => r.Index != e.RowIndex && Object.Equals(r.Cells[this.ColumnName.Index].Value, e.FormattedValue.ToString())))
				{
					// The edited row is excluded, so keeping its current name passes.
					this.gridViewFiles.Rows[e.RowIndex].ErrorText = T._("Name already existing. Please change.");
					e.Cancel = true;
				}
			}
		}

		private void gridViewFiles_CellEndEdit(object sender, DataGridViewCellEventArgs e)
		{
			// Clears the row's error once the edit is committed.
			this.gridViewFiles.Rows[e.RowIndex].ErrorText = string.Empty;
		}
		#endregion
		#endregion


		#region I18n

		bool IsInitTranslated { get; set; }

		private void TranslateForm()
		{
			// IsInitTranslated is set only if every text is translated; on failure a warning is
			// logged and the designer texts stay.
			try
			{

				this.buttonCancel.Text = T._p("NewFile.buttonCancel.Text", "Cancel");
				this.buttonOK.Text = T._p("NewFile.buttonOK.Text", "OK");
				this.buttonOpenDialog.Text = T._p("NewFile.buttonOpenDialog.Text", "Browse Files ...");
				this.Text = T._p("NewFile.Text", "Import File into Project...");
				this.ColumnFile.HeaderText = T._p("NewFile.ColumnFile.HeaderText", "File");
				this.ColumnName.HeaderText = T._p("NewFile.ColumnName.HeaderText", "Import Name");

				IsInitTranslated = true;
			}
			catch (Exception ex)
			{
				log.Warn("Unable to Translate Form: {0}", ex, ex.Message);
			}

		}

		#endregion


	}
}
