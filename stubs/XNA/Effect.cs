// Stand-in for XNA (Microsoft.Xna.Framework.Graphics): effects. Shaders can't run here: parameters are kept, passes only mark the
// effect as applied. BasicEffect's World/View/Projection are used by GraphicsDevice.DrawUserPrimitives.
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Xna.Framework.Graphics
{
	public class EffectParameter
	{
		internal EffectParameter(string name) { Name = name; }

		public string Name { get; private set; }
		/// <summary>stand-in: the value set last.</summary>
		public object Value { get; private set; }

		public void SetValue(bool value) { Value = value; }
		public void SetValue(int value) { Value = value; }
		public void SetValue(float value) { Value = value; }
		public void SetValue(float[] value) { Value = value; }
		public void SetValue(Vector2 value) { Value = value; }
		public void SetValue(Vector3 value) { Value = value; }
		public void SetValue(Vector3[] value) { Value = value; }
		public void SetValue(Vector4 value) { Value = value; }
		public void SetValue(Matrix value) { Value = value; }
		public void SetValue(Texture value) { Value = value; }

	}

	public class EffectParameterCollection : IEnumerable<EffectParameter>
	{
		private readonly Dictionary<string, EffectParameter> parameters = new Dictionary<string, EffectParameter>();

		public EffectParameter this[string name]
		{
			get
			{
				// A name that has no parameter yet creates and keeps an empty one here, whereas
				// XNA returns null, so a check for a missing parameter never fires in this stub.
				if (!parameters.TryGetValue(name, out EffectParameter p))
					parameters[name] = p = new EffectParameter(name);
				return p;
			}
		}

		public int Count => parameters.Count;

		public IEnumerator<EffectParameter> GetEnumerator() => parameters.Values.GetEnumerator();

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
	}

	public class EffectPass
	{
		private readonly Effect effect;
		internal EffectPass(Effect effect, string name) { this.effect = effect; Name = name; }
		public string Name { get; private set; }
		public void Apply() { if (effect.GraphicsDevice != null) effect.GraphicsDevice.AppliedEffect = effect; }
	}

	public class EffectPassCollection : List<EffectPass>
	{
	}

	public class EffectTechnique
	{
		internal EffectTechnique(Effect effect, string name)
		{
			Name = name;
			Passes = new EffectPassCollection { new EffectPass(effect, "P0") };
		}

		public string Name { get; private set; }
		public EffectPassCollection Passes { get; private set; }
	}

	public class EffectTechniqueCollection : IEnumerable<EffectTechnique>
	{
		private readonly Effect effect;
		private readonly List<EffectTechnique> techniques = new List<EffectTechnique>();

		/// <summary>stand-in: the shaders aren't compiled, so an effect has one technique (more when asked for by name).</summary>
		internal EffectTechniqueCollection(Effect effect)
		{
			this.effect = effect;
			techniques.Add(new EffectTechnique(effect, "Technique0"));
		}

		public EffectTechnique this[int index] => techniques[index];

		public EffectTechnique this[string name]
		{
			get
			{
				// An unknown technique name adds a new one-pass technique here instead of
				// returning null as XNA does.
				EffectTechnique t = techniques.FirstOrDefault(x => x.Name == name);
				if (t == null)
					techniques.Add(t = new EffectTechnique(effect, name));
				return t;
			}
		}

		public int Count => techniques.Count;

		public IEnumerator<EffectTechnique> GetEnumerator() => techniques.GetEnumerator();

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
	}

	public class Effect : GraphicsResource
	{
		private EffectTechnique currentTechnique;

		public Effect(GraphicsDevice graphicsDevice, byte[] effectCode)
		{
			GraphicsDevice = graphicsDevice;
			EffectCode = effectCode;
			Parameters = new EffectParameterCollection();
			Techniques = new EffectTechniqueCollection(this);
		}

		/// <summary>
		/// The clone gets fresh, empty parameters and starts on the first technique, unlike XNA's
		/// clone, which copies the source's parameter values.
		/// </summary>
		protected Effect(Effect cloneSource) : this(cloneSource.GraphicsDevice, cloneSource.EffectCode) { Name = cloneSource.Name; }

		internal byte[] EffectCode { get; private set; }
		public EffectParameterCollection Parameters { get; private set; }
		public EffectTechniqueCollection Techniques { get; private set; }

		public EffectTechnique CurrentTechnique
		{
			get { return currentTechnique ?? (currentTechnique = Techniques[0]); }
			set { currentTechnique = value; }
		}

		public virtual Effect Clone() => new Effect(this);
	}

	public class DirectionalLight
	{
		public bool Enabled { get; set; }
	}

	public class BasicEffect : Effect
	{
		public BasicEffect(GraphicsDevice device) : base(device, new byte[0]) { }

		public Matrix World { get; set; } = Matrix.Identity;
		public Matrix View { get; set; } = Matrix.Identity;
		public Matrix Projection { get; set; } = Matrix.Identity;
		public bool VertexColorEnabled { get; set; }
		public bool TextureEnabled { get; set; }
		public Texture2D Texture { get; set; }
		public bool LightingEnabled { get; set; }
		public bool FogEnabled { get; set; }
		public Vector3 FogColor { get; set; }
		public float Alpha { get; set; } = 1f;
		public Vector3 AmbientLightColor { get; set; }
		public Vector3 DiffuseColor { get; set; } = Vector3.One;
		public DirectionalLight DirectionalLight0 { get; } = new DirectionalLight();

		public override Effect Clone()
		{
			// Lighting, fog, FogColor, AmbientLightColor and DirectionalLight0 aren't copied, so
			// the clone has their defaults, whereas XNA's BasicEffect clone copies all its
			// settings.
			return new BasicEffect(GraphicsDevice)
			{
				World = World, View = View, Projection = Projection, VertexColorEnabled = VertexColorEnabled, TextureEnabled = TextureEnabled,
				Texture = Texture, Alpha = Alpha, DiffuseColor = DiffuseColor
			};
		}
	}
}
