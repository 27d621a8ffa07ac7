using System;
using System.Linq;
using System.Windows.Forms;
using Lumos.GUI.Connection;
using Lumos.GUI.Facade.Project;
using Lumos.GUI.Project;
using LumosLIB.GUI.Windows;
using LumosLIB.Tools.I18n;
using org.symefen.lumos.Kernel.Project;

namespace Lumos.GUI.Windows.Project
{
	/// <summary>
	/// The to-do list of the open project (e.g. the tasks left by a migration): one row per to-do,
	/// whose done flag, name, text and priority can be edited; every edit is written back to the
	/// project.
	/// </summary>
	public class ProjectToDos : BaseWindow.ToolWindow
	{
		private readonly DataGridView grid;
		private bool _filling;
		private bool _writing;
		private IProjectFacade _project;

		public ProjectToDos()
		{
			MainFormMenu = MenuType.Windows;
			grid = new DataGridView
			{
				Dock = DockStyle.Fill,
				AllowUserToAddRows = false,
				AllowUserToDeleteRows = false,
				RowHeadersVisible = false,
				SelectionMode = DataGridViewSelectionMode.FullRowSelect,
				AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
			};
			grid.Columns.Add(new DataGridViewCheckBoxColumn { Name = "colDone", FillWeight = 10 });
			grid.Columns.Add(new DataGridViewTextBoxColumn { Name = "colName", FillWeight = 30 });
			grid.Columns.Add(new DataGridViewTextBoxColumn { Name = "colText", FillWeight = 50 });
			grid.Columns.Add(new DataGridViewTextBoxColumn { Name = "colPriority", FillWeight = 10, ValueType = typeof(int) });
			grid.CurrentCellDirtyStateChanged += (s, e) =>
			{
				if (grid.IsCurrentCellDirty && grid.CurrentCell is DataGridViewCheckBoxCell)
					grid.CommitEdit(DataGridViewDataErrorContexts.Commit);
			};
			grid.CellValueChanged += grid_CellValueChanged;
			Controls.Add(grid);
			TranslateForm();
		}

		private void TranslateForm()
		{
			Text = T._("Project ToDo's");
			grid.Columns["colDone"].HeaderText = T._("Done");
			grid.Columns["colName"].HeaderText = T._("Name");
			grid.Columns["colText"].HeaderText = T._("Description");
			grid.Columns["colPriority"].HeaderText = T._("Priority");
		}

		public override EMenuGroups MenuGroup
		{
			get { return EMenuGroups.Configuration; }
		}

		private static IProjectFacade Project
		{
			get { return ConnectionManager.getInstance().Connected ? ProjectManager.getInstance().CurrentProject : null; }
		}

		public override void loadProject()
		{
			Fill();
		}

		public override void connectionEstablished()
		{
			Fill();
		}

		public override void closeProject()
		{
			Clear();
		}

		public override void connectionClosing()
		{
			Clear();
		}

		private void Clear()
		{
			Watch(null);
			if (InvokeRequired)
			{
				BeginInvoke(new Action(() => grid.Rows.Clear()));
				return;
			}
			grid.Rows.Clear();
		}

		/// <summary>
		/// Follows the to-do changes of the given project (those made elsewhere are shown at once).
		/// </summary>
		private void Watch(IProjectFacade project)
		{
			if (_project != null)
				_project.ToDosChanged -= project_ToDosChanged;
			_project = project;
			if (_project != null)
				_project.ToDosChanged += project_ToDosChanged;
		}

		private void project_ToDosChanged(object sender, EventArgs e)
		{
			if (!_writing)
				Fill();
		}

		/// <summary>
		/// Shows the project's to-dos, the open ones first, by priority.
		/// </summary>
		private void Fill()
		{
			IProjectFacade project = Project;
			if (project != _project)
				Watch(project);
			ProjectToDo[] todos = project == null ? null : project.ToDos;
			if (InvokeRequired)
			{
				BeginInvoke(new Action(() => Fill(todos)));
				return;
			}
			Fill(todos);
		}

		private void Fill(ProjectToDo[] todos)
		{
			_filling = true;
			try
			{
				grid.Rows.Clear();
				foreach (ProjectToDo todo in (todos ?? new ProjectToDo[0]).OrderBy(t => t.Done).ThenBy(t => t.Priority))
					grid.Rows.Add(new DataGridViewTodoRow(todo));
			}
			finally
			{
				_filling = false;
			}
		}

		private void grid_CellValueChanged(object sender, DataGridViewCellEventArgs e)
		{
			if (_filling || e.RowIndex < 0)
				return;
			DataGridViewTodoRow row = grid.Rows[e.RowIndex] as DataGridViewTodoRow;
			if (row == null)
				return;
			row.ApplyValuesChanged(e.ColumnIndex);
			IProjectFacade project = Project;
			if (project == null)
				return;
			_writing = true;
			try
			{
				project.ToDos = grid.Rows.OfType<DataGridViewTodoRow>().Select(r => r.ToDo).ToArray();
			}
			finally
			{
				_writing = false;
			}
		}
	}
}
