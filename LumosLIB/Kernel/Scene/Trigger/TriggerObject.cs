/*
 * Serializable description of a trigger: a name, a regular expression and example strings, all
 * freely settable.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LumosLIB.Kernel;

namespace org.symefen.lumos.Kernel.Scene.Trigger
{
    [Serializable]
    public class TriggerObject
    {
        public string Name { get; set; }
        public System.Text.RegularExpressions.Regex Expression { get; set; }
        public IEnumerable<string> Examples { get; set; }
    }
}
