/*
 * Parameter type for scene list groups, built on GenericParameter. Its nested settings class
 * describes how a group takes in scene lists by itself. Each settings constructor fixes the mode
 * and fills only the fields that mode uses, leaving the rest null or 0. ToString turns the
 * settings into display text for that mode.
 */
using System;
using System.Linq;
using LumosLIB.Kernel;
using org.symefen.lumos.Kernel.DeviceProperties;

namespace org.symefen.lumos.Kernel.SceneList
{
    [Serializable]
    public class SceneListGroupParameter : GenericParameter
    {
        /// <summary>
        /// Passes every argument to GenericParameter unchanged; no scene-list-specific checks are
        /// made here.
        /// </summary>
        public SceneListGroupParameter(string name, Type parameterType, EGenericParameterOptions options = EGenericParameterOptions.Default, object[] values = null)
            : base(name, parameterType, options, values) { }

        /// <summary>
        /// The rule a group uses to take in scene lists by itself: none, by name text, by a number
        /// range, or by the property types the lists use.
        /// </summary>
        [Serializable]
        public class ScenelistGroupIntelligentSettings
        {
            /// <summary>
            /// Off mode: Text and Propertys stay null, and Min and Max stay 0.
            /// </summary>
            public ScenelistGroupIntelligentSettings()
            {
                Type = ESceneListIntelligent.Off;
            }

            public ScenelistGroupIntelligentSettings(string text)
            {
                Type = ESceneListIntelligent.Text;
                Text = text;
            }

            /// <summary>
            /// The bounds are ordered whatever the argument order, so (10, 3) gives Min 3 and Max
            /// 10, and ToString prints "3-10".
            /// </summary>
            public ScenelistGroupIntelligentSettings(uint min, uint max)
            {
                Type = ESceneListIntelligent.NumMinMax;
                Min = Math.Min(min, max);
                Max = Math.Max(min, max);
            }

            public ScenelistGroupIntelligentSettings(EPropertyType[] propertys)
            {
                Type = ESceneListIntelligent.Propertys;
                // A null array becomes an empty one, so ToString can join it without a null check
                // and prints an empty string.
                Propertys = propertys ?? new EPropertyType[0];
            }

            public ESceneListIntelligent Type { get; private set; }
            public string Text { get; private set; }
            public uint Min { get; private set; }
            public uint Max { get; private set; }
            public EPropertyType[] Propertys { get; private set; }

            public override string ToString()
            {
                // Text mode can still return null when the settings were built with a null text.
                switch (Type)
                {
                    case ESceneListIntelligent.Text: return Text;
                    case ESceneListIntelligent.NumMinMax: return Min + "-" + Max;
                    case ESceneListIntelligent.Propertys: return string.Join(", ", Propertys.Select(p => p.ToString()));
                    // Off, and any value outside the three handled modes, gives an empty string.
                    default: return string.Empty;
                }
            }
        }
    }
}
