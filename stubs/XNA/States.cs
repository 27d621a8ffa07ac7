// Stand-in for XNA (Microsoft.Xna.Framework.Graphics): render states. They are kept; only blending and the scissor test affect drawing.
namespace Microsoft.Xna.Framework.Graphics
{
	public enum Blend { One, Zero, SourceAlpha, InverseSourceAlpha, SourceColor, InverseSourceColor, DestinationAlpha, DestinationColor }
	public enum BlendFunction { Add, Subtract, ReverseSubtract, Min, Max }
	public enum TextureAddressMode { Wrap, Clamp, Mirror }
	public enum TextureFilter { Linear, Point, Anisotropic, LinearMipPoint, PointMipLinear, MinLinearMagPointMipLinear, MinLinearMagPointMipPoint, MinPointMagLinearMipLinear, MinPointMagLinearMipPoint }
	public enum CullMode { None, CullClockwiseFace, CullCounterClockwiseFace }
	public enum FillMode { Solid, WireFrame }

	public class BlendState : GraphicsResource
	{
		public static readonly BlendState Opaque = new BlendState { Name = "BlendState.Opaque", ColorSourceBlend = Blend.One, AlphaSourceBlend = Blend.One, ColorDestinationBlend = Blend.Zero, AlphaDestinationBlend = Blend.Zero };
		public static readonly BlendState AlphaBlend = new BlendState { Name = "BlendState.AlphaBlend", ColorSourceBlend = Blend.One, AlphaSourceBlend = Blend.One, ColorDestinationBlend = Blend.InverseSourceAlpha, AlphaDestinationBlend = Blend.InverseSourceAlpha };
		public static readonly BlendState NonPremultiplied = new BlendState { Name = "BlendState.NonPremultiplied", ColorSourceBlend = Blend.SourceAlpha, AlphaSourceBlend = Blend.SourceAlpha, ColorDestinationBlend = Blend.InverseSourceAlpha, AlphaDestinationBlend = Blend.InverseSourceAlpha };
		public static readonly BlendState Additive = new BlendState { Name = "BlendState.Additive", ColorSourceBlend = Blend.SourceAlpha, AlphaSourceBlend = Blend.SourceAlpha, ColorDestinationBlend = Blend.One, AlphaDestinationBlend = Blend.One };

		public Blend ColorSourceBlend { get; set; } = Blend.One;
		public Blend AlphaSourceBlend { get; set; } = Blend.One;
		public Blend ColorDestinationBlend { get; set; } = Blend.Zero;
		public Blend AlphaDestinationBlend { get; set; } = Blend.Zero;
		public BlendFunction ColorBlendFunction { get; set; }
		public BlendFunction AlphaBlendFunction { get; set; }
	}

	public class SamplerState : GraphicsResource
	{
		public static readonly SamplerState LinearClamp = new SamplerState { Filter = TextureFilter.Linear };
		public static readonly SamplerState PointClamp = new SamplerState { Filter = TextureFilter.Point };
		public static readonly SamplerState AnisotropicClamp = new SamplerState { Filter = TextureFilter.Anisotropic };
		public static readonly SamplerState AnisotropicWrap = new SamplerState { Filter = TextureFilter.Anisotropic, AddressU = TextureAddressMode.Wrap, AddressV = TextureAddressMode.Wrap, AddressW = TextureAddressMode.Wrap };

		/// <summary>
		/// A new sampler state clamps by default here; XNA's constructor sets Wrap on all three
		/// axes, so only the named statics match.
		/// </summary>
		public TextureAddressMode AddressU { get; set; } = TextureAddressMode.Clamp;
		public TextureAddressMode AddressV { get; set; } = TextureAddressMode.Clamp;
		public TextureAddressMode AddressW { get; set; } = TextureAddressMode.Clamp;
		public TextureFilter Filter { get; set; }
		public int MaxAnisotropy { get; set; } = 4;
		public int MaxMipLevel { get; set; }
		public float MipMapLevelOfDetailBias { get; set; }
	}

	public class RasterizerState : GraphicsResource
	{
		public static readonly RasterizerState CullNone = new RasterizerState { CullMode = CullMode.None };
		public static readonly RasterizerState CullCounterClockwise = new RasterizerState { CullMode = CullMode.CullCounterClockwiseFace };

		public CullMode CullMode { get; set; } = CullMode.CullCounterClockwiseFace;
		public FillMode FillMode { get; set; }
		public bool ScissorTestEnable { get; set; }
	}

	public class DepthStencilState : GraphicsResource
	{
		public static readonly DepthStencilState Default = new DepthStencilState { DepthBufferEnable = true, DepthBufferWriteEnable = true };
		public static readonly DepthStencilState DepthRead = new DepthStencilState { DepthBufferEnable = true };
		public static readonly DepthStencilState None = new DepthStencilState();

		/// <summary>
		/// A new DepthStencilState has depth testing and writing off here, unlike XNA, whose
		/// constructor turns both on; None relies on these defaults.
		/// </summary>
		public bool DepthBufferEnable { get; set; }
		public bool DepthBufferWriteEnable { get; set; }
	}
}
