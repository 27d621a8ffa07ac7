/*
 * A node exposes input and output port hubs and reports whether edges attach on either side.
 */
using Microsoft.Xna.Framework;

namespace org.symefen.lumos.XNAViews.InputView {
	public interface INode {
		object ID { get; }
		string Name { get; set; }

		// Properties
		PortHub InputHub { get; }
		PortHub OutputHub { get; }
		bool HasInputEdges { get; }
		bool HasOutputEdges { get; }
		Vector2 Position { get; set; }
	}
}
