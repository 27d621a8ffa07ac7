/*
 * A 3×3 grid of colour swatches where clicking or touching a swatch makes its colour the control's
 * link value. The colours live in a [column, row] array, which the constructor fills with a
 * default palette and ColorList or Preset can overwrite. After each change, RenderColorGrid
 * rebuilds one cell per entry and stores its colour in the cell's Tag. The touch handlers set
 * isTouched, and the mouse handler skips presses while it is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using LumosLIB.Tools;

namespace Lumos.GUI.Windows.Softdesk.Controls
{
    /// <summary>
    /// Interaktionslogik für SDColorGrid.xaml
    /// </summary>
    public partial class SDColorGrid : AbstractSDControl
    {
        public SDColorGrid(String id = null) : base(id)
        {
            InitializeComponent();
            // Assigning an empty list renders the default palette below unchanged, because zero
            // colours are copied.
            ColorList = new List<System.Drawing.Color>();
            colors[0, 0] = System.Windows.Media.Colors.Black;
            colors[1, 0] = System.Windows.Media.Color.FromArgb(255, 128, 128, 128);
            colors[2, 0] = System.Windows.Media.Colors.White;

            colors[0, 1] = System.Windows.Media.Color.FromArgb(255, 255, 0, 0);
            colors[1, 1] = System.Windows.Media.Color.FromArgb(255, 0, 255, 0);
            colors[2, 1] = System.Windows.Media.Color.FromArgb(255, 0, 0, 255);

            colors[0, 2] = System.Windows.Media.Color.FromArgb(255, 255, 255, 0);
            colors[1, 2] = System.Windows.Media.Color.FromArgb(255, 0, 255, 255);
            colors[2, 2] = System.Windows.Media.Color.FromArgb(255, 255, 0, 255);

            RenderColorGrid();
        }

        

        /// <summary>
        /// Indexed [column, row]; cells that ColorList does not reach keep their earlier colours.
        /// </summary>
        private System.Windows.Media.Color[,] colors = new System.Windows.Media.Color[3, 3];

        private List<System.Drawing.Color> _colorlist;

        /// <summary>
        /// Copies up to nine colours row by row, left to right, dropping alpha: four colours fill
        /// (0,0), (1,0), (2,0) and (0,1), and a tenth or later colour is ignored. The whole grid is
        /// re-rendered afterwards.
        /// </summary>
        public List<System.Drawing.Color> ColorList
        {
            get { return _colorlist; }
            set
            {
                _colorlist = value;
                int max = 9;
                if (value.Count < max)
                    max = value.Count;
                var c = 0;
                var r = 0;
                for (int i = 0; i < max; i++)
                {

                    if (c == 3)
                    {
                        c = 0;
                        r++;
                    }
                    this.colors[c, r] = System.Windows.Media.Color.FromRgb(value[i].R, value[i].G, value[i].B);
                    c++;
                }
                RenderColorGrid();
            }
        }

        /// <summary>
        /// The colour of the last picked cell, given out as an opaque drawing colour by
        /// GetLinkValueInternal.
        /// </summary>
        private System.Windows.Media.Color Value;

        private string _preset;

        /// <summary>
        /// Loads only when the name keys a GradientStopCollection in this control's Resources; the
        /// first nine stop colours then fill the grid in order, as opaque colours.
        /// </summary>
        public string Preset
        {
            get
            {
                return _preset;
            }
            set
            {
                _preset = value;
                if (this.GradientStopNames.Contains(value))
                {
                    var resource = this.Resources[value] as System.Windows.Media.GradientStopCollection;
                    if (resource != null)
                    {
                        var newCP = new List<System.Drawing.Color>();
                        foreach (System.Windows.Media.GradientStop color in resource)
                        {
                            newCP.Add(System.Drawing.Color.FromArgb(color.Color.R, color.Color.G, color.Color.B));
                        }
                        this.ColorList = newCP;
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilt on every read from this control's own Resources, matching the exact
        /// GradientStopCollection type.
        /// </summary>
        private IEnumerable<string> GradientStopNames
        {
            get
            {
                var names = new List<string>();
                foreach (System.Collections.DictionaryEntry entry in this.Resources)
                {
                    if (entry.Value.GetType() == typeof(System.Windows.Media.GradientStopCollection))
                    {
                        names.Add(entry.Key.ToString());
                    }
                }
                return names;
            }
        }


        /// <summary>
        /// Rebuilds MainGrid from scratch. Cells go at row r*2 and column c*2, so swatches sit only
        /// on even grid positions. Each cell's Tag carries its colour for the click and touch
        /// handlers.
        /// </summary>
        public void RenderColorGrid()
        {
            MainGrid.Children.OfType<Button>().ForEach(n =>
            {
                n.MouseDown -= new MouseButtonEventHandler(B_Click);
                n.TouchDown -= new EventHandler<TouchEventArgs>(BOnTouchDown);
                n.TouchUp -= new EventHandler<TouchEventArgs>(BOnTouchUp);
            }
            , false);
            MainGrid.Children.Clear();
            for (int c = 0; c < 3; c++)
            {
                for (int r = 0; r < 3; r++)
                {
                    var b = new Grid();
                    b.SetValue(Grid.RowProperty, r * 2);
                    b.SetValue(Grid.ColumnProperty, c * 2);
                    b.Background = new System.Windows.Media.SolidColorBrush(colors[c, r]);
                    b.Tag = colors[c, r];    
                    b.MouseDown += new MouseButtonEventHandler(B_Click);
                    b.TouchDown += new EventHandler<TouchEventArgs>(BOnTouchDown);
                    b.TouchUp += new EventHandler<TouchEventArgs>(BOnTouchUp);
                    MainGrid.Children.Add(b);
                }
            }
        }

        /// <summary>
        /// Set on touch down and cleared on touch up, so presses that arrive as mouse input during
        /// a touch are ignored by B_Click.
        /// </summary>
        private bool isTouched = false;

        private void BOnTouchUp(object sender, TouchEventArgs e)
        {
            if (this.ParentSoftdesk.IsEditMode)
                return;

            isTouched = false;
            e.Handled = true;
        }

        /// <summary>
        /// Edit mode is checked first, so nothing is picked or flagged while editing; otherwise the
        /// touched cell's Tag colour becomes Value and the change is raised.
        /// </summary>
        private void BOnTouchDown(object sender, TouchEventArgs e)
        {
            if (this.ParentSoftdesk.IsEditMode)
                return;

            isTouched = true;
            var b = sender as Grid;
            if (b != null)
            {
                if (b.Tag is System.Windows.Media.Color)
                {
                    Value = (System.Windows.Media.Color)b.Tag;
                    OnLinkValueChanged();
                }
            }
            e.Handled = true;
        }

        private void B_Click(object sender, MouseEventArgs e)
        {
            if (this.ParentSoftdesk.IsEditMode)
                return;

            // Mouse picks run only while no touch is active.
            if (!isTouched)
            {
                var b = sender as Grid;
                if (b != null)
                {
                    if (b.Tag is System.Windows.Media.Color)
                    {
                        Value = (System.Windows.Media.Color)b.Tag;
                        OnLinkValueChanged();
                    }
                }
            }
        }

        public override string Type => Designer.ControlFactory.COLORGRID_TYPE;
        public override object MinLinkValue => System.Drawing.Color.White;
        public override object MaxLinkValue => System.Drawing.Color.Black;
        /// <summary>
        /// Source only: SetLinkValue ignores incoming values.
        /// </summary>
        public override bool IsSourceControl => true;
        public override bool IsSinkControl => false;
        public override ESDControlType SDControlType => ESDControlType.Color;

        protected override object GetLinkValueInternal()
        {
            return System.Drawing.Color.FromArgb(255, Value.R, Value.G, Value.B);
        }

        public override void SetLinkValue(object newValue)
        {
        }

        /// <summary>
        /// Only Preset is listed, although the get, set and test methods also handle Colors.
        /// </summary>
        public override List<LumosLIB.Kernel.GenericParameter> Parameters
        {
            get
            {
                var baseList = base.Parameters;

                baseList.Add(
                  new LumosLIB.Kernel.GenericParameter("Preset", typeof(string),
                                                       LumosLIB.Kernel.EGenericParameterOptions.Default, GradientStopNames.ToArray()));

                return baseList;
            }
        }

        public override object getParameter(LumosLIB.Kernel.GenericParameter parameter)
        {
            switch (parameter.Name)
            {
                case "Preset":
                    return Preset;
                case "Colors":
                    return ColorList;
            }
            return base.getParameter(parameter);
        }

        /// <summary>
        /// The Preset cast throws on a non-string; testParameter reports the accepted type for each
        /// name.
        /// </summary>
        public override bool setParameter(LumosLIB.Kernel.GenericParameter parameter, object value)
        {
            switch (parameter.Name)
            {
                case "Preset":
                    this.Preset = (string)value;
                    return true;
                case "Colors":
                    this.ColorList = value as List<System.Drawing.Color>;
                    return true;
            }
            return base.setParameter(parameter, value);
        }

        public override bool testParameter(LumosLIB.Kernel.GenericParameter parameter, object value)
        {
            switch (parameter.Name)
            {
                case "Preset":
                    return value is string;
                case "Colors":
                    return value is List<System.Drawing.Color>;
            }
            return base.testParameter(parameter, value);
        }
    }
}
