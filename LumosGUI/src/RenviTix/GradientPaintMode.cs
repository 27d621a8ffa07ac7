/*
 * Choices for how a gradient's direction is given: mouse points, an angle, or a linear gradient
 * mode.
 */
namespace RenviTix
{
    public enum GradientPaintMode
    {
        MousePoints,
        Angle,
        LinearGradientMode,
    }
}
