using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Lumos.GUI.Controls.DataGrid;
using Lumos.GUI.Facade.Scene;
using Lumos.GUI.Facade.Scene.Trigger;
using LumosLIB.Kernel.Log;
using LumosLIB.Kernel.Scene.Fanning;
using org.symefen.lumos.Kernel.Scene;

namespace Lumos.GUI.Controls
{
    /// <summary>
    /// One cue of the cue grid (SceneListEditor2). Its cells follow the grid's columns: progress,
    /// number, trigger, trigger value, name, fade, delay, fade down, delay down, active,
    /// autoprepare, take fades and comment. An edit in a cell is written to the scene.
    /// </summary>
    public class SceneRow : DataGridViewRow
    {
        private static readonly ILumosLog log = LumosLogger.getInstance(typeof(SceneRow));

        private const int COL_PROGRESS = 0, COL_NUMBER = 1, COL_TRIGGER = 2, COL_TRIGGER_VALUE = 3, COL_NAME = 4,
            COL_FADE = 5, COL_DELAY = 6, COL_FADE_DOWN = 7, COL_DELAY_DOWN = 8, COL_ACTIVE = 9,
            COL_AUTOPREPARE = 10, COL_TAKE_FADES = 11, COL_COMMENT = 12;

        private readonly ISceneFacade _scene;
        private readonly DataGridViewSceneProgressCell _progress = new DataGridViewSceneProgressCell();
        private readonly DataGridViewLumosTextBoxCell _number = new DataGridViewLumosTextBoxCell();
        private readonly DataGridViewComboBoxCell _trigger = new DataGridViewComboBoxCell();
        private readonly DataGridViewLumosTextBoxCell _triggerValue = new DataGridViewLumosTextBoxCell();
        private readonly DataGridViewLumosTextBoxCell _name = new DataGridViewLumosTextBoxCell();
        private readonly FannedValueCell _fade = new FannedValueCell { IsTimeValue = true };
        private readonly FannedValueCell _delay = new FannedValueCell { IsTimeValue = true };
        private readonly FannedValueCell _fadeDown = new FannedValueCell { IsTimeValue = true, AllowNull = true };
        private readonly FannedValueCell _delayDown = new FannedValueCell { IsTimeValue = true, AllowNull = true };
        private readonly DataGridViewCheckBoxCell _active = new DataGridViewCheckBoxCell();
        private readonly DataGridViewCheckBoxCell _autoprepare = new DataGridViewCheckBoxCell();
        private readonly DataGridViewCheckBoxCell _takeFades = new DataGridViewCheckBoxCell();
        private readonly DataGridViewLumosTextBoxCell _comment = new DataGridViewLumosTextBoxCell();

        /// <summary>
        /// Set while the cells are filled from the scene, so those changes are not written back.
        /// </summary>
        private bool _loading;
        private bool _cutted;

        public SceneRow(ISceneFacade scene)
        {
            _scene = scene;
            // the progress cell holds SceneProcessState values (Mono's grid formats a cell by its value type)
            _progress.ValueType = typeof(DataGridViewSceneProgressCell.SceneProcessState);
            // a change of the cue (renumbered, renamed elsewhere) is shown again
            ((org.symefen.lumos.Kernel.Naming.ILookupable)scene).PropertyChanged += (s, e) =>
            {
                DataGridView grid = DataGridView;
                if (grid != null && grid.IsHandleCreated && !grid.IsDisposed)
                    grid.BeginInvoke(new Action(ResetView));
            };
            Cells.AddRange(_progress, _number, _trigger, _triggerValue, _name, _fade, _delay, _fadeDown, _delayDown,
                _active, _autoprepare, _takeFades, _comment);
            try
            {
                _trigger.Items.AddRange(SceneTriggerManager.getInstance().TriggerNames.ToArray());
            }
            catch (Exception e)
            {
                log.Warn("Unable to read the trigger names: {0}", e, e.Message);
            }
        }

        public ISceneFacade Scene
        {
            get { return _scene; }
        }

        /// <summary>
        /// The trigger chosen in this row; the trigger value is checked against it.
        /// </summary>
        public string TriggerName
        {
            get { return _trigger.Value as string; }
        }

        /// <summary>
        /// A cut cue (waiting to be pasted elsewhere) is shown greyed.
        /// </summary>
        public bool Cutted
        {
            get { return _cutted; }
            set
            {
                if (_cutted == value)
                    return;
                _cutted = value;
                FormatView();
            }
        }

        /// <summary>
        /// Sets which cells can be edited and how the row looks. Number and trigger are shown
        /// only: the kernel contract offers no way to set them from text.
        /// </summary>
        public void FormatView()
        {
            _progress.ReadOnly = true;
            _number.ReadOnly = true;
            _trigger.ReadOnly = true;
            _triggerValue.ReadOnly = true;
            DefaultCellStyle.ForeColor = _cutted ? Color.Gray : Color.Empty;
        }

        /// <summary>
        /// Shows the scene's current values again and clears its progress display.
        /// </summary>
        public void ResetView()
        {
            _loading = true;
            try
            {
                _progress.Value = new DataGridViewSceneProgressCell.SceneProcessState(ESceneState.NONE, 0, string.Empty);
                _number.Value = _scene.GUINumber == null ? string.Empty : _scene.GUINumber.ToString();
                _triggerValue.Value = _scene.GUITriggerValue == null ? string.Empty : _scene.GUITriggerValue.ToString();
                _name.Value = _scene.Name;
                _fade.Value = _scene.GUIFade;
                _delay.Value = _scene.GUIDelay;
                _fadeDown.Value = _scene.GUIFadeDown;
                _delayDown.Value = _scene.GUIDelayDown;
                _active.Value = _scene.GUISceneEnabled;
                _autoprepare.Value = _scene.GUIAutoprepareEnabled;
                _takeFades.Value = _scene.TakeFades;
                _comment.Value = _scene.GUIComment;
            }
            catch (Exception e)
            {
                log.Warn("Unable to show scene {0}: {1}", e, _scene, e.Message);
            }
            finally
            {
                _loading = false;
            }
        }

        /// <summary>
        /// Writes the edited cell of the given column to the scene.
        /// </summary>
        public void CellValueChanged(int columnIndex)
        {
            if (_loading || columnIndex < 0 || columnIndex >= Cells.Count)
                return;
            object v = Cells[columnIndex].Value;
            try
            {
                switch (columnIndex)
                {
                    case COL_NAME:
                        _scene.Name = v == null ? string.Empty : v.ToString();
                        break;
                    case COL_FADE:
                        _scene.GUIFade = v as NumericFannedValue;
                        break;
                    case COL_DELAY:
                        _scene.GUIDelay = v as NumericFannedValue;
                        break;
                    case COL_FADE_DOWN:
                        _scene.GUIFadeDown = v as NumericFannedValue;
                        break;
                    case COL_DELAY_DOWN:
                        _scene.GUIDelayDown = v as NumericFannedValue;
                        break;
                    case COL_ACTIVE:
                        _scene.GUISceneEnabled = true.Equals(v);
                        break;
                    case COL_AUTOPREPARE:
                        _scene.GUIAutoprepareEnabled = true.Equals(v);
                        break;
                    case COL_TAKE_FADES:
                        _scene.TakeFades = true.Equals(v);
                        break;
                    case COL_COMMENT:
                        _scene.GUIComment = v == null ? string.Empty : v.ToString();
                        break;
                }
            }
            catch (Exception e)
            {
                log.Warn("Unable to change scene {0}: {1}", e, _scene, e.Message);
                ResetView();
            }
        }

        public override object Clone()
        {
            var row = new SceneRow(_scene);
            row.Tag = Tag;
            return row;
        }
    }
}
