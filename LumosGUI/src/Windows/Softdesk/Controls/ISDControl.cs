using System;
using System.Windows.Controls;
using LumosLIB.Kernel;
using LumosLIB.Kernel.Log;
namespace Lumos.GUI.Windows.Softdesk.Controls
{
    public enum ESDControlType
    {
        /// <summary>
        /// Control is a button
        /// </summary>
        Button,

        /// <summary>
        /// Control is a slider
        /// </summary>
        Slider,

        /// <summary>
        /// Control is a color picker
        /// </summary>
        Color,

        /// <summary>
        /// Control contains styling information, x and y position / size of a control or a container
        /// </summary>
        Styling,

        /// <summary>
        /// Position
        /// </summary>
        Position,

        /// <summary>
        /// Identifies a control holding other controls (like panels or groups)
        /// </summary>
        Container,

        /// <summary>
        /// Toggle buttons
        /// </summary>
        Selector,

        /// <summary>
        /// (Voltage) Monitor for dimmer 
        /// </summary>
        Monitor
    }

    /// <summary>
    /// Softdesk element that lays out child controls in a WPF grid.
    /// </summary>
    public interface ISDContainer
    {
        Grid ContainerGrid { get; }
    }

    /// <summary>
    /// Element of the virtual control desk that can be linked to others through a link value.
    /// </summary>
    public interface ISDControl : IParameterable<GenericParameter>
    {
        //
        // Control behaviour and logic
        //
        string Type { get; }

        Softdesk ParentSoftdesk { get; set; }

        /// <summary>
        /// Value type is chosen by the control; compare against MinLinkValue and MaxLinkValue for
        /// its range.
        /// </summary>
        void SetLinkValue(object newValue);

        object GetLinkValue();

        object MinLinkValue { get; }

        object MaxLinkValue { get; }

        /// <summary>
        /// Source controls provide a link value, sink controls receive one; a control may report
        /// either, both or neither.
        /// </summary>
        bool IsSourceControl  { get; }

        bool IsSinkControl  { get; }

        /// <summary>
        /// Raised when the link value changes, for linked controls to follow.
        /// </summary>
        event EventHandler LinkValueChanged;

        //
        // Control infos. API only on the client side. 
        //
        ESDControlType SDControlType { get; }

        /// <summary>
        /// Identifies the control; DisplayName is the editable label shown to the user.
        /// </summary>
        string ID { get; }

        string DisplayName { get; set; }

        /// <summary>
        /// Notification event when this control object changes
        /// </summary>
        event EventHandler DisplayNameChanged;

        /// <summary>
        /// Called once loading has finished.
        /// </summary>
        void LoadDone();

        /// <summary>
        /// Called once the control has been cloned.
        /// </summary>
        void CloneDone();
    }
}
