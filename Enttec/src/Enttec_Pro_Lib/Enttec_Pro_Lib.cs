using System.IO.Ports;
using System.Runtime.InteropServices;

namespace Enttec_Pro_Lib {
    /// <summary>
    /// DMX in-/output mode
    /// </summary>
    public enum DMXMode :int {
        /// <summary>
        /// Input-Mode
        /// </summary>
        In = 0,
        /// <summary>
        /// Output-Mode
        /// </summary>
        Out = 1,
    }

    /// <summary>
    /// Interface mode
    /// </summary>
    public enum InterfaceMode {
        /// <summary>
        /// COM Mode
        /// </summary>
        COM,
        /// <summary>
        /// D2XX Mode
        /// </summary>
        D2XX,
    }
}
