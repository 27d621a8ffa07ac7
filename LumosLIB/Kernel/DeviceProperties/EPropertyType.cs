/*
 * Kinds of device property, from NONE through device-level, boolean, intensity, colour, position,
 * optics, gobo and matrix attributes to a fog machine.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LumosLIB.Kernel;

namespace org.symefen.lumos.Kernel.DeviceProperties
{
    public enum EPropertyType
    {
        /// <summary>
        /// Being first, NONE is zero and is therefore the default value of the enum.
        /// </summary>
        NONE,
        DEVICE,
        VIRTUAL,
        BOOLEAN,
        INTENSITY,
        COLOR,
        COLOR_TEMPERATURE,
        POSITION,
        PAN,
        TILT,
        SHUTTER,
        STROBE,
        IRIS,
        ZOOM_ANGLE,
        FOCUS_RANGE,
        FROST_AMOUNT,
        BLADES,
        BLADES_INDEX,
        GOBO,
        GOBO_INDEX,
        GOBO_ROTATION,
        MATRIX,
        RADIX,
        FOGMACHINE
    }
}
