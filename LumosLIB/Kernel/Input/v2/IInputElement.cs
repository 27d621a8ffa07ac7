/*
 * Declares what every input element shows: an ID, a display name and a parameter category.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LumosLIB.Kernel;

namespace org.symefen.lumos.Kernel.Input.v2
{
    public interface IInputElement
    {
        string ID { get; }
        string DisplayName { get; }
        ParameterCategory Category { get; }
    }
}
