/*
 * Gradient shapes to pick from: regular, triangular, sigma bell, blend or color blend.
 */
namespace RenviTix
{
    public enum GradientShape
    {
        Regular,
        Triangular,
        SigmaBell,
        Blend,
        ColorBlend,
    }
}
