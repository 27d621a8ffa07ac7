/*
 * Hosts other softdesk controls inside a group box whose header text is a user-editable parameter.
 * The inner grid is exposed to the designer through ISDContainer. Text is added to the base
 * parameter list and answered for get, set and test requests, while every other parameter name is
 * delegated to the base class.
 */
using System;
using System.Collections.Generic;
using Lumos.GUI.Windows.Softdesk.Designer;
using LumosLIB.Kernel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Lumos.GUI.Windows.Softdesk.Controls
{
    /// <summary>
    /// Interaktionslogik für SDGroupBox.xaml
    /// </summary>
    public partial class SDGroupBox : AbstractSDControl, ISDContainer
    {
        public SDGroupBox(string id = null) : base(id)
        {
            this.InitializeComponent();
            // Binds the XAML to the owning softdesk rather than to the control itself.
            DataContext = ParentSoftdesk;
        }

        public string Text { get { return MainGroupBox.Header.ToString(); } set { MainGroupBox.Header = value; } }

        public override string Type { get => Designer.ControlFactory.GROUPBOX_TYPE; }
        public override ESDControlType SDControlType { get => ESDControlType.Container; }

        /// <summary>
        /// Explicit implementation: child controls are placed in ContentGrid, not directly in the
        /// group box.
        /// </summary>
        Grid ISDContainer.ContainerGrid { get { return ContentGrid; }  }

        #region Parameter

        public override List<GenericParameter> Parameters
        {
            get
            {
                var returnValue = base.Parameters;
                // Text can be edited in the designer but cannot be linked to other controls.
                returnValue.Add(new GenericParameter("Text", typeof(string), EGenericParameterOptions.UserEditable | EGenericParameterOptions.NotLinkable));
                return returnValue;
            }
        }

        public override object getParameter(GenericParameter parameter)
        {
            switch (parameter.Name)
            {
                case "Text":
                    return Text;
            }

            return base.getParameter(parameter);
        }

        public override bool setParameter(GenericParameter parameter, object value)
        {
            switch (parameter.Name)
            {
                case "Text":
                    Text = (string)value;
                    return true;
            }
            return base.setParameter(parameter, value);
        }

        public override bool testParameter(GenericParameter parameter, object value)
        {
            switch (parameter.Name)
            {
                case "Text":
                    // Only strings pass, so setParameter's cast to string holds for any value that
                    // was tested first.
                    return value is string;
            }

            return base.testParameter(parameter, value);
        }
        #endregion

    }
}
