/*
 * Shows one graph as a grid row with five cells in fixed order: active checkbox, name, inputs,
 * nodes, outputs. The constructor fills the cells from the graph and subscribes to its
 * ActiveChanged, NodesChanged and NameChanged events. Each event refreshes only its own cells.
 * Edits made in the grid go the other way through CellValueChanged, which the grid owner calls
 * with a column index. Dispose marks the row and detaches all three handlers.
 */
using System.Windows.Forms;
using org.symefen.lumos.Kernel.Input.v2;
using log4net;
using Lumos.GUI.Controls.DataGrid;
using Lumos.GUI.Facade.Input;
using LumosControls.Theme;
using System.Drawing;

namespace Lumos.GUI.Windows.InputLayer.v2
{
    internal class ConnectionRow : DataGridViewRow, IDataGridThemingSupport, IRowHeaderImage
	{
        private readonly IGraphFacade _graph;
        private readonly DataGridViewLumosTextBoxCell nameCell = new DataGridViewLumosTextBoxCell();
        private readonly DataGridViewLumosTextBoxCell inputCell = new DataGridViewLumosTextBoxCell();
        private readonly DataGridViewLumosTextBoxCell nodeCell = new DataGridViewLumosTextBoxCell();
        private readonly DataGridViewLumosTextBoxCell outputCell = new DataGridViewLumosTextBoxCell();
        private readonly DataGridViewCheckBoxCell activeCell = new DataGridViewCheckBoxCell();

        /// <summary>
        /// Set by Dispose. A handler that still fires afterwards removes itself instead of touching
        /// the cells.
        /// </summary>
        private bool _isDisposed = false;

        public ConnectionRow(IGraphFacade graph)
        {
            CellBackColor = EBackColor.Default;

            _graph = graph;

            // The add order decides which grid column each cell lands in, so the grid's column
            // headers have to follow this order.
            Cells.Add(activeCell);
            Cells.Add(nameCell);
            Cells.Add(inputCell);
            Cells.Add(nodeCell);
            Cells.Add(outputCell);

            // Initial values are read once here. Later changes arrive only through the events
            // subscribed below.
            UpdateActive();
            UpdateName();
            UpdateIO();
            _graph.ActiveChanged += _graph_ActiveChanged;
            _graph.NodesChanged += _graph_NodesChanged;
            _graph.NameChanged += _graph_NameChanged;
        }

        void _graph_NodesChanged(object sender, System.EventArgs e)
        {
            var graph = sender as IGraphFacade;
            if (graph == null) return;
            // The handler unsubscribes itself when the row is disposed or when the sender is a
            // graph other than this row's. Stale subscriptions therefore drop off on their next
            // event.
            if (this._isDisposed || !ReferenceEquals(graph, _graph))
            {
                graph.NodesChanged -= _graph_NodesChanged;
            }
            else
            {
                this.UpdateIO();
            }
        }

        void _graph_ActiveChanged(object sender, System.EventArgs e)
        {
            var graph = sender as IGraphFacade;
            if (graph == null) return;
            if (this._isDisposed || !ReferenceEquals(graph, _graph))
            {
                graph.ActiveChanged -= _graph_ActiveChanged;
            }
            else
            {
                this.UpdateActive();
            }
        }

        void _graph_NameChanged(object sender, System.EventArgs e)
        {
            var graph = sender as IGraphFacade;
            if (graph == null) return;
            if (this._isDisposed || !ReferenceEquals(graph, _graph))
            {
                graph.NameChanged -= _graph_NameChanged;
            }
            else
            {
                this.UpdateName();
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            this._isDisposed = true;
            if (this._graph != null)
            {
                _graph.ActiveChanged -= _graph_ActiveChanged;
                _graph.NodesChanged -= _graph_NodesChanged;
                _graph.NameChanged -= _graph_NameChanged;
            }
        }

        public IGraphFacade Graph
        {
            get { return _graph; }
        }

        private void UpdateActive()
        {
            activeCell.Value = _graph.Active;
        }

        private void UpdateName()
        {
            nameCell.Value = _graph.Name;
        }

        private void UpdateIO()
        {
            // Each display string is fetched twice: with " | " as separator for the one-line cell
            // text, and with a newline for the multi-line tooltip.
            inputCell.Value = _graph.getInputDisplayString(" | ");
            nodeCell.Value = _graph.getNodeDisplayString(" | ");
            outputCell.Value = _graph.getOutputDisplayString(" | ");

            inputCell.ToolTipText = _graph.getInputDisplayString(System.Environment.NewLine);
            nodeCell.ToolTipText = _graph.getNodeDisplayString(System.Environment.NewLine);
            outputCell.ToolTipText = _graph.getOutputDisplayString(System.Environment.NewLine);

            EGraphState state = _graph.State;
            // Any one of Stopped, Blocked or Broken marks the row as an error. For example, a
            // state holding Blocked alongside other flags still gives Error, while a state with
            // none of the three gives Default.
            if ((state & (EGraphState.Stopped | EGraphState.Blocked | EGraphState.Broken)) != 0)
                CellBackColor = EBackColor.Error;
            else
                CellBackColor = EBackColor.Default;

            //falls Row momentan im Grid verfügbar
            if (DataGridView != null)
                DataGridView.InvalidateRow(Index);
        }

        /// <summary>
        /// Returns true when the column is the active or name cell and its new value has been
        /// written to the graph. Any other column returns false and leaves the graph untouched.
        /// </summary>
        public bool CellValueChanged(int colIndex)
        {
            if (colIndex == activeCell.ColumnIndex)
            {
                bool active = (bool)activeCell.Value;
                _graph.Active = active;
                return true;
            }

            if (colIndex == nameCell.ColumnIndex)
            {
                string name = (string)nameCell.Value;
                _graph.Name = name;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Set only by the constructor and UpdateIO, from the graph's state flags.
        /// </summary>
        public EBackColor CellBackColor { get; private set; }


        /// <summary>
        /// Always null, so this row supplies no header image.
        /// </summary>
        Image IRowHeaderImage.Image
        {
            get { return null; }
        }
	}
}
