/*
 * A port belongs to a parent hub and holds its edges. It exposes its identity, its layout
 * geometry, its visibility and enabled flags, and an editable preview value.
 */
using Microsoft.Xna.Framework;
using System;

namespace org.symefen.lumos.XNAViews.InputView
{
	public interface IPort {
		PortHub Parent { get; }
		Edge[] Edges { get; }
		object ID { get; }
		String Name { get; }
		String ShortName { get; }
		Vector2 Position { get; }
		Vector2 Center { get; }
		int Width { get; }
		int Heigth { get; }
		bool AlwaysVisible { get; }
		bool Visible { get; }
		bool Enabled { get; }
		String PreviewValue { get; set; }
	}
}
