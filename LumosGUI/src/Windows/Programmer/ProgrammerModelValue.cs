/*
 * Holds one cell of the programmer grid: a read-only value together with the ids and group name it
 * belongs to, an ownership kind, a saved flag and a settable preset name and UI value type.
 * ToString first formats the raw value through ToValueFormated and then decorates it by ownership
 * and preset. GetCellValueWrapper picks a wrapper class by the column's type name. Each wrapper
 * gets the cell, a lambda that builds its display text without the arrow marker, and, for most
 * columns, a lambda that casts Value to the column's fanned type and returns its first fanning
 * value as an object array.
 */
using System;
using LumosLIB.Tools;
using LumosLIB.Kernel.Scene.Fanning;
using Lumos.GUI.UICustomization;
using org.symefen.lumos.Kernel.PropertyType;
using LumosLIB.GUI.Windows.Programmer;

using org.symefen.lumos.XNAViews.ListView.Mode.DataGrid;

namespace Lumos.GUI.Windows.Programmer
{
    /// <summary>
    /// Value of a cell in the Programmer's Model
    /// </summary>
    internal sealed class ProgrammerModelValue
    {
        /// <summary>
        /// Decides how ToString(string) decorates the text: NORMAL adds nothing, while the other
        /// two add an arrow prefix or a group-name suffix.
        /// </summary>
        public enum EValueType
        {
            NORMAL,
            GROUP_OWNED,
            FOREIGN_GROUP_OWNED
        }

        /// <summary>
        /// The current value of the cell
        /// </summary>
        public readonly object Value;
        /// <summary>
        /// The device-id or group-id the value belongs to. If it differs from <see cref="GroupID"/>
        /// the value is a device entry.
        /// </summary>
        public readonly string GroupOrDeviceID;
        /// <summary>
        /// The group-id the value belongs to.
        /// </summary>
        public readonly string GroupID;
        /// <summary>
        /// The name of the group the value belongs to
        /// </summary>
        public readonly string GroupName;
        /// <summary>
        /// The id of the entry the value belongs to
        /// </summary>
        public readonly string EntryID;
        /// <summary>
        /// The type of the value: <see cref="EValueType.GROUP_OWNED"/> values are shown with a leading arrow,
        /// <see cref="EValueType.FOREIGN_GROUP_OWNED"/> values are shown with the name of their group.
        /// </summary>
        public readonly EValueType Type;
        /// <summary>
        /// Stored by the constructor only; nothing in this class reads it.
        /// </summary>
        public readonly bool Saved;
        
        /// <summary>
        /// The uitype argument goes into the settable ValueType property rather than a readonly
        /// field. FromPreset is not set here, so it starts as null and adds no preset prefix until
        /// assigned.
        /// </summary>
        public ProgrammerModelValue(object value, string groupOrDeviceId, string groupId, string groupName, string entryId, EValueType type, bool saved, EUiValueType uitype) {
            Value = value;
            GroupOrDeviceID = groupOrDeviceId;
            GroupID = groupId;
            GroupName = groupName;
            EntryID = entryId;
            Type = type;
            Saved = saved;
            ValueType = uitype;
        }

        /// <summary>
        /// The preset the value was from, or null if it was not applied from
        /// a preset.
        /// </summary>
        public string FromPreset { get; set; }
        /// <summary>
        /// The PropertyValue.Type. This has nothing to do with
        /// <see cref="ProgrammerModelValue.EValueType"/>.
        /// </summary>
        public EUiValueType ValueType { get; set; }

        /// <summary>
        /// Calls Equals on GroupOrDeviceID, so that field must be non-null when this is read. An
        /// entry whose two ids match is treated as a group entry.
        /// </summary>
        public bool IsDeviceEntry {
            get { return !GroupOrDeviceID.Equals(GroupID); }
        }

        public override string ToString() {
            // A null Value yields an empty string, and this check comes before decoration, so an
            // empty cell also shows no preset prefix or group name.
            if (Value == null) return "";
            string ret = ToValueFormated();
            return ToString(ret);
        }

        /// <summary>
        /// Ownership decoration is applied first and the preset prefix last, so the preset ends up
        /// outermost. Example: "50" with GROUP_OWNED and FromPreset "P1" gives "(P1) --&gt; 50";
        /// with FOREIGN_GROUP_OWNED and group "Front" it gives "(P1) 50 (Front)".
        /// </summary>
        private string ToString(string ret) {
            if (Type == EValueType.GROUP_OWNED)
                ret = "--> " + ret;
            else if (Type == EValueType.FOREIGN_GROUP_OWNED)
                ret = ret + " (" + GroupName + ")";

            if (FromPreset != null) ret = "(" + FromPreset + ") " + ret;
            return ret;
        }

        /// <summary>
        /// Removes every "--&gt; " in the full text, which strips the arrow. Any identical sequence
        /// inside the formatted value itself is removed as well.
        /// </summary>
        private string ToStringXNAProgrammer() {
            return ToString().Replace("--> ", string.Empty);
        }

        /// <summary>
        /// Does the same arrow stripping for caller-supplied text; the strobe column uses it to
        /// decorate its own value text.
        /// </summary>
        private string ToStringXNAProgrammer(string ret) {
            return ToString(ret).Replace("--> ", string.Empty);
        }

        /// <summary>
        /// The order of the checks matters. Doubles and floats are IFormattable too, so they must
        /// be caught first to go through LumosTools.FormatDouble. Other IFormattable values use the
        /// format provider that UIManager returns for this cell's ValueType.
        /// </summary>
        private string ToValueFormated() {
            if (Value == null) return string.Empty;
            if (Value is double || Value is float)
                return LumosTools.FormatDouble(Convert.ToDouble(Value), null, true);
            if (Value is IFormattable) {
                return ((IFormattable) Value).ToString(null, UIManager.getInstance().GetProvider(ValueType));
            }
            if (Value is IProgrammerFormattable) {
                return ((IProgrammerFormattable)Value).ToProgrammerString();
            }
            return Value.ToString();
        }

        /// <summary>
        /// If Value is itself a ProgrammerModelValue, that inner cell is the one handed to the
        /// wrapper, so its ids, type and preset drive the display.
        /// </summary>
        public CellValueWrapper GetCellValueWrapper(string ColumnType) {
            ProgrammerModelValue cellValue = this;
            if (Value is ProgrammerModelValue)
                cellValue = (ProgrammerModelValue)Value;
            else
                cellValue = this;
            // Matching is an exact, case-sensitive string comparison. Any name not listed,
            // including a different spelling, falls through to the default branch.
            switch (ColumnType) {
                case "Color":
                    // The extractor returns the red, green and blue of the first fanning value as
                    // floats. It assumes Value is a ColorFannedValue whose first entry is a
                    // LumosColor.
                    return new ColorWrapper(cellValue, (v) => { return ((ProgrammerModelValue)v).ToStringXNAProgrammer(); },
                        (v) => {
                            ProgrammerModelValue mValue = (ProgrammerModelValue)v;
                            if (mValue.Value == null) return null;
                            LumosColor color = ((ColorFannedValue)mValue.Value).FanningValues[0] as LumosColor;
                            return new object[] { (float)color.Red, (float)color.Green, (float)color.Blue };
                        });
                case "Position":
                    // The extractor returns six floats in a fixed order: pan and tilt of the first
                    // fanning value, then of the low bound LB, then of the high bound HB. The four
                    // trailing constructor arguments are -90 to 90 limits, passed as float pairs.
                    return new PositionWrapper(cellValue, (v) => { return ((ProgrammerModelValue)v).ToStringXNAProgrammer(); },
                        (v) => {
                            ProgrammerModelValue mValue = (ProgrammerModelValue)v;
                            if (mValue.Value == null) return null;
                            PositionFannedValue fvalue = (PositionFannedValue) mValue.Value;
                            Position posvalue = fvalue.FanningValues[0] as Position;
                            Position posvalueLB = fvalue.LB;
                            Position posvalueHB = fvalue.HB;
                            return new object[] { (float) posvalue.Pan, (float) posvalue.Tilt,
                                                  (float) posvalueLB.Pan, (float) posvalueLB.Tilt,
                                                  (float) posvalueHB.Pan, (float) posvalueHB.Tilt};
                        },
                        -90.0f, 90.0f, -90.0f, 90.0f);
                case "Dimmer":
                    // Dimmer and the following numeric columns share one extractor shape: the
                    // first fanning value of a NumericFannedValue, converted with Convert.ToSingle
                    // into a one-element array.
                    return new DimmerWrapper(cellValue, (v) => { return ((ProgrammerModelValue)v).ToStringXNAProgrammer(); },
                        (v) => {
                            ProgrammerModelValue mValue = (ProgrammerModelValue)v;
                            if (mValue.Value == null) return null;
                            object val = ((NumericFannedValue)mValue.Value).FanningValues[0];
                            return new object[] { Convert.ToSingle(val)};
                        });
                case "Zoom":
                    return new ZoomWrapper(cellValue, (v) => { return ((ProgrammerModelValue)v).ToStringXNAProgrammer(); },
                        (v) => {
                            ProgrammerModelValue mValue = (ProgrammerModelValue)v;
                            if (mValue.Value == null) return null;
                            object val = ((NumericFannedValue)mValue.Value).FanningValues[0];
                            return new object[] { Convert.ToSingle(val) };
                        });
                case "Focus":
                    return new FocusWrapper(cellValue, (v) => { return ((ProgrammerModelValue)v).ToStringXNAProgrammer(); },
                        (v) => {
                            ProgrammerModelValue mValue = (ProgrammerModelValue)v;
                            if (mValue.Value == null) return null;
                            object val = ((NumericFannedValue)mValue.Value).FanningValues[0];
                            return new object[] { Convert.ToSingle(val) };
                        });
                case "Frost":
                    return new FrostWrapper(cellValue, (v) => { return ((ProgrammerModelValue)v).ToStringXNAProgrammer(); },
                        (v) => {
                            ProgrammerModelValue mValue = (ProgrammerModelValue)v;
                            if (mValue.Value == null) return null;
                            object val = ((NumericFannedValue)mValue.Value).FanningValues[0];
                            return new object[] { Convert.ToSingle(val) };
                        });
                case "Iris":
                    return new IrisWrapper(cellValue, (v) => { return ((ProgrammerModelValue)v).ToStringXNAProgrammer(); },
                        (v) => {
                            ProgrammerModelValue mValue = (ProgrammerModelValue)v;
                            if (mValue.Value == null) return null;
                            object val = ((NumericFannedValue)mValue.Value).FanningValues[0];
                            return new object[] { Convert.ToSingle(val) };
                        });
                case "Shutter":
                    return new ShutterWrapper(cellValue, (v) => { return ((ProgrammerModelValue)v).ToStringXNAProgrammer(); },
                        (v) => {
                            ProgrammerModelValue mValue = (ProgrammerModelValue)v;
                            if (mValue.Value == null) return null;
                            // Shutter casts Value straight to LumosBoolean, not to a fanned value,
                            // and returns its Value as the only element.
                            LumosBoolean val = (LumosBoolean)mValue.Value;
                            return new object [] { val.Value };
                        });
                case "Strobe":
                    // The display lambda returns early for a null Value, so the casts that follow
                    // only run on a non-null value.
                    return new StrobeWrapper(cellValue, (v) => {
                            // Unlike the other columns, the strobe text is built from the first
                            // fanning value rather than from ToValueFormated; a strobe cell with a
                            // null Value shows as empty text, like the other columns.
                            if (((ProgrammerModelValue)v).Value == null) return ((ProgrammerModelValue)v).ToStringXNAProgrammer();
                            // Example: Speed 5, a Type whose text is "Fast" and Duration 2 give "5
                            // Fast 2". The Type is skipped when its text is blank, and the
                            // Duration is skipped when it has no value. The result then gets the
                            // usual group and preset decoration, without the arrow.
                            var lsfv = (Strobe)((StrobeFannedValue)((ProgrammerModelValue)v).Value).FanningValues[0];
                            string finalVal = lsfv.Speed.ToString();
                            if (!string.IsNullOrWhiteSpace(lsfv.Type.ToString()))
                            {
                                finalVal += " " + lsfv.Type;
                            }
                            if (lsfv.Duration.HasValue)
                            {
                                finalVal += " " + lsfv.Duration;
                            }
                            return ((ProgrammerModelValue)v).ToStringXNAProgrammer(finalVal);
                        },
                        (v) => {
                            ProgrammerModelValue mValue = (ProgrammerModelValue)v;
                            if (mValue.Value == null) return null;
                            Strobe val = (Strobe)((StrobeFannedValue)mValue.Value).FanningValues[0];
                            // Duration is cast to a nullable float, so a missing duration stays
                            // null in the array instead of becoming zero. Type is passed as its
                            // Caption.
                            return new object[] { val.Speed, val.Type.Caption, (float?)val.Duration };
                        });
                case "Color Temperature":
                    return new ColorTemperatureWrapper(cellValue, (v) => { return ((ProgrammerModelValue)v).ToStringXNAProgrammer(); },
                        (v) => {
                            ProgrammerModelValue mValue = (ProgrammerModelValue)v;
                            if (mValue.Value == null) return null;
                            // The first fanning value is cast to Kelvin and then explicitly to
                            // float for the single array element.
                            Kelvin val = (Kelvin)((ColorTempNumericFannedValue)mValue.Value).FanningValues[0];
                            return new object[] { (float)val };
                        });
                case "Gobo":
                    return new GoboWrapper(cellValue, (v) => { return ((ProgrammerModelValue)v).ToStringXNAProgrammer(); },
                        (v) => {
                            ProgrammerModelValue mValue = (ProgrammerModelValue)v;
                            if (mValue.Value == null) return null;
                            // Gobo reads MinValue from a LumosGobo and returns its caption and
                            // image file, not a fanning value.
                            Gobo val = ((LumosGobo)mValue.Value).MinValue;
                            return new object[] { val.Caption, val.ImageFile};
                        });
                case "Blades":
                    return new BladesWrapper(cellValue, (v) => { return ((ProgrammerModelValue)v).ToStringXNAProgrammer(); },
                        (v) => {
                            ProgrammerModelValue mValue = (ProgrammerModelValue)v;
                            if (mValue.Value == null) return null;
                            // The cast still requires a BladesFannedValue whose first entry is
                            // Blades, but the array returned for a non-null value is empty.
                            Blades val = (Blades)((BladesFannedValue)mValue.Value).FanningValues[0];
                            return new object[] { };
                        });
                default:
                    // This branch tests this instance's Value, not the unwrapped cellValue chosen
                    // above. For a nested cell, the outer value's type decides the wrapper.
                    if (Value is NumericFannedValue)
                    {
                        return new NummericWrapper(cellValue, (v) => { return ((ProgrammerModelValue)v).ToStringXNAProgrammer(); },
                                (v) => {
                                ProgrammerModelValue mValue = (ProgrammerModelValue)v;
                                if (mValue.Value == null) return null;
                                object val = ((NumericFannedValue)mValue.Value).FanningValues[0];
                                return new object[] { Convert.ToSingle(val) };
                            });
                    }
                    else if (Value is LumosBoolean)
                    {
                        // Booleans outside the Shutter column use the same direct LumosBoolean
                        // extraction as Shutter.
                        return new BooleanWrapper(cellValue, (v) => { return ((ProgrammerModelValue)v).ToStringXNAProgrammer(); },
                            (v) => {
                                ProgrammerModelValue mValue = (ProgrammerModelValue)v;
                                if (mValue.Value == null) return null;
                                LumosBoolean val = (LumosBoolean)mValue.Value;
                                return new object[] { val.Value };
                            });
                    }
                    // For any other value the text is computed once, right here, rather than
                    // through a lambda. A later change to FromPreset or ValueType is therefore not
                    // reflected in this wrapper.
                    return new StringWrapper(ToStringXNAProgrammer());
            }
        }
    }
}
