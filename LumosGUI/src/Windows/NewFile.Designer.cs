using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Lumos.GUI.Controls.DataGrid;
using LumosControls.Controls;
namespace Lumos.GUI.Windows
{
	partial class NewFile
	{
		/// <summary>
		/// Variable nécessaire au concepteur.
		/// </summary>
		private IContainer components = null;

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Composants Windows Form


        private LumosButton buttonCancel;
		private LumosButton buttonOK;
        private LumosButton buttonOpenDialog;
        private LumosDataGridView gridViewFiles;
        private DataGridViewLumosTextBoxColumn ColumnFile;
        private DataGridViewLumosTextBoxColumn ColumnName;

        /// <summary>
        /// Methode requerie pour le concepteur - ne modifiez pas
        /// le contenu de cette methode avec l'éditeur de code.
        /// </summary>
        private void InitializeComponent()
		{
            ComponentResourceManager resources = new ComponentResourceManager(typeof(NewFile));
            buttonCancel = new LumosButton();
            buttonOK = new LumosButton();
            buttonOpenDialog = new LumosButton();
            gridViewFiles = new LumosDataGridView();
            ColumnFile = new DataGridViewLumosTextBoxColumn();
            ColumnName = new DataGridViewLumosTextBoxColumn();
            ((ISupportInitialize)gridViewFiles).BeginInit();
            SuspendLayout();
            // 
            // buttonCancel
            // 
            buttonCancel.Anchor = (AnchorStyles)(AnchorStyles.Bottom | AnchorStyles.Right);
            buttonCancel.DialogResult = DialogResult.Cancel;
            buttonCancel.Location = new Point(245, 248);
            buttonCancel.Name = "buttonCancel";
            buttonCancel.Size = new Size(75, 23);
            buttonCancel.TabIndex = 4;
            buttonCancel.Text = "Cancel";
            // 
            // buttonOK
            // 
            buttonOK.Anchor = (AnchorStyles)(AnchorStyles.Bottom | AnchorStyles.Right);
            buttonOK.DialogResult = DialogResult.OK;
            buttonOK.Location = new Point(164, 248);
            buttonOK.Name = "buttonOK";
            buttonOK.Size = new Size(75, 23);
            buttonOK.TabIndex = 3;
            buttonOK.Text = "OK";
            // 
            // buttonOpenDialog
            // 
            buttonOpenDialog.Anchor = (AnchorStyles)(AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
            buttonOpenDialog.Location = new Point(12, 10);
            buttonOpenDialog.Name = "buttonOpenDialog";
            buttonOpenDialog.Size = new Size(308, 23);
            buttonOpenDialog.TabIndex = 1;
            buttonOpenDialog.Text = "Browse Files ...";
            buttonOpenDialog.Click += new System.EventHandler(buttonOpenDialog_Click);
            // 
            // gridViewFiles
            // 
            gridViewFiles.AllowUserToAddRows = false;
            gridViewFiles.AllowUserToResizeRows = false;
            gridViewFiles.Anchor = (AnchorStyles)(AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
            gridViewFiles.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            gridViewFiles.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            gridViewFiles.Columns.AddRange(new DataGridViewColumn[] { ColumnFile, ColumnName });
            gridViewFiles.Location = new Point(12, 39);
            gridViewFiles.Name = "gridViewFiles";
            gridViewFiles.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            gridViewFiles.Size = new Size(308, 203);
            gridViewFiles.TabIndex = 6;
            gridViewFiles.CellValidating += new DataGridViewCellValidatingEventHandler(gridViewFiles_CellValidating);
            gridViewFiles.CellEndEdit += new DataGridViewCellEventHandler(gridViewFiles_CellEndEdit);
            // 
            // ColumnFile
            // 
            ColumnFile.HeaderText = "File";
            ColumnFile.Name = "ColumnFile";
            ColumnFile.ReadOnly = true;
            // 
            // ColumnName
            // 
            ColumnName.HeaderText = "Import Name";
            ColumnName.Name = "ColumnName";
            // 
            // NewFile
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.None;
            ClientSize = new Size(333, 283);
            Controls.Add(gridViewFiles);
            Controls.Add(buttonOpenDialog);
            Controls.Add(buttonCancel);
            Controls.Add(buttonOK);
            Icon = ((Icon)(resources.GetObject("$this.Icon")));
            Name = "NewFile";
            Text = "Import File into Project...";
            ((ISupportInitialize)gridViewFiles).EndInit();
            ResumeLayout(false);
        }

		#endregion


	}
}
