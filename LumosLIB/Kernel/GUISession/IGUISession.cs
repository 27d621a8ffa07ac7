/*
 * Declares what a GUI session offers on top of the command, lookup and message managers it
 * inherits. It reads and writes programmer values of a property within a device group, and sets
 * how that value is handled across the group and the group's size. It also reads and writes the
 * value's fade and delay as numeric fanned values, and gets or sets attachable parameters.
 */
using LumosLIB.Kernel.Scene.Fanning;
using org.symefen.lumos.Kernel.PropertyValue.Attachable;
using org.symefen.lumos.Kernel.PropertyValue;
using org.symefen.lumos.Kernel.Command;
using org.symefen.lumos.Kernel.Messaging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LumosLIB.Kernel;

namespace org.symefen.lumos.Kernel.GUISession
{
    public interface IGUISession : ICommandManager, ILookupProvider, IMessageManager
    {
        string Name { get; }
        string sendPing(string ping);
        bool Highlight { get; set; }
        /// <summary>
        /// Write-only: the interface offers no way to read the highlighted name back.
        /// </summary>
        string HighlightedFQN { set; }
        bool ProgrammerSourceUpdatePossible { get; }
        void WriteMessageToConsole(string message);

        /// <summary>The programmer value of a property of a device group.</summary>
        IGUIPropertyValue getProgrammerValue(string deviceGroupID, string propertyID);
        IGUIPropertyValue getRelativeProgrammerValue(string deviceGroupID, string propertyID);
        /// <summary>
        /// The single setter serves both kinds of value, chosen by relative, while reading uses two
        /// separate getters.
        /// </summary>
        void setProgrammerValue(string deviceGroupID, string propertyID, object value, bool relative);
        void setProgrammerGroupHandling(string deviceGroupID, string propertyID, EPropertyValueGroupHandling value);
        void setProgrammerGroupSize(string deviceGroupID, string propertyID, int value);
        NumericFannedValue getProgrammerFade(string deviceGroupID, string propertyID);
        void setProgrammerFade(string deviceGroupID, string propertyID, NumericFannedValue fade);
        NumericFannedValue getProgrammerDelay(string deviceGroupID, string propertyID);
        void setProgrammerDelay(string deviceGroupID, string propertyID, NumericFannedValue delay);
        object getAttachableParameter(AttachableParameter parameter);
        /// <summary>
        /// Unlike the setProgrammer methods, which return nothing, this reports whether the value
        /// was taken.
        /// </summary>
        bool setAttachableParameter(AttachableParameter parameter, object value);
    }
}
