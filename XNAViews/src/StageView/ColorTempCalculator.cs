/*
 * Approximates the RGB colour of a light source from its temperature in kelvin, using separate
 * curve fits for each channel below and above 6600, and offers the result both as an XNA colour
 * and as a System.Drawing colour.
 */
using System;
using Microsoft.Xna.Framework;
namespace org.symefen.lumos.XNAViews.StageView {
    public class ColorTempCalculator {
        public static Color GetXNAColorTemprature(float kelvin) {
            double tempR;
            double tempG;
            double tempB;
            double temperature = kelvin / 100f;
            // Example at 2700: temperature 27, red 255, green 99.47 * ln 27 - 161.12 ≈ 167, blue
            // 138.52 * ln 17 - 305.04 ≈ 87.
            if (kelvin <= 6600f) {
                tempR = 255;
            } else {
                tempR = temperature - 60;
                tempR = 329.698727446 * Math.Pow(tempR, -0.1332047592);
            }
            if (kelvin <= 6600f) {
                tempG = temperature;
                tempG = (99.4708025861 * Math.Log(tempG, Math.E)) - 161.1195681661;
            } else {
                tempG = temperature - 60;
                tempG = 288.1221695283 * Math.Pow(tempG, -0.0755148492);
            }
            if (kelvin >= 6600f) {
                tempB = 255;
            } else {
                tempB = temperature - 10;
                tempB = 138.5177312231 * Math.Log(tempB, Math.E) - 305.0447927307;
            }
            // Clamping absorbs curve overshoot; green at 6600 computes to about 255.6.
            tempR = Math.Max(0, Math.Min(255, tempR));
            tempG = Math.Max(0, Math.Min(255, tempG));
            tempB = Math.Max(0, Math.Min(255, tempB));
            return new Color((float)tempR / 255f, (float)tempG / 255f, (float)tempB / 255f);
        }
        public static System.Drawing.Color GetColorTemprature(float kelvin) {
            Color result = ColorTempCalculator.GetXNAColorTemprature(kelvin);
            // Alpha is fixed at 255; the channels come from the clamped XNA colour.
            return System.Drawing.Color.FromArgb(255, result.R, result.G, result.B);
        }
    }
}
