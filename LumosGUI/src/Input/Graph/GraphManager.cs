using org.symefen.lumos.Kernel.Input.Graph;

namespace Lumos.GUI.Input.Graph
{
	/// <summary>The GUI's graph manager of the (first) input layer (one instance).</summary>
	public sealed class GraphManager : IGraphManager
	{
		private static readonly GraphManager instance = new GraphManager();

		private GraphManager()
		{
		}

		public static GraphManager getInstance()
		{
			return instance;
		}
	}
}
