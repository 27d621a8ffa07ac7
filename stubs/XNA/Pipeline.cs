// Stand-in for the XNA content pipeline (Microsoft.Xna.Framework.Content.Pipeline*): HLSL can't be compiled here, so the
// "compiled" effect code is the effect source itself, which the stand-in Effect keeps without running it.
using System.Text;

namespace Microsoft.Xna.Framework.Content.Pipeline
{
	public abstract class ContentProcessorContext
	{
	}
}

namespace Microsoft.Xna.Framework.Content.Pipeline.Graphics
{
	public class EffectContent
	{
		public string EffectCode { get; set; }
	}
}

namespace Microsoft.Xna.Framework.Content.Pipeline.Processors
{
	using Microsoft.Xna.Framework.Content.Pipeline.Graphics;

	public enum EffectProcessorDebugMode { Auto, Debug, Optimize }

	public class CompiledEffectContent
	{
		private readonly byte[] effectCode;
		public CompiledEffectContent(byte[] effectCode) { this.effectCode = effectCode; }
		public byte[] GetEffectCode() => effectCode;
	}

	public class EffectProcessor
	{
		public EffectProcessorDebugMode DebugMode { get; set; }
		public string Defines { get; set; }

		public virtual CompiledEffectContent Process(EffectContent input, ContentProcessorContext context)
		{
			return new CompiledEffectContent(Encoding.UTF8.GetBytes(input?.EffectCode ?? ""));
		}
	}
}
