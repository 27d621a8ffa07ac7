/*
 * Exercises the views by docking each in a shown 640x480 form, pumping the message loop so it
 * paints, and capturing it with DrawToBitmap to compare pixels against a sampled background. Mouse
 * input is driven by invoking the views' protected On* handlers through reflection rather than
 * sending window messages. Any change meant to show must be followed by Pump or Capture, since
 * painting and layout only happen while queued messages are processed. Each form is disposed at
 * the end of its test, so nothing carries over between tests.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using org.symefen.lumos.XNAViews;
using org.symefen.lumos.XNAViews.InputView;
using org.symefen.lumos.XNAViews.ListView.Mode;
using org.symefen.lumos.XNAViews.ListView.Mode.DataGrid;
using org.symefen.lumos.XNAViews.StageView;
using org.symefen.lumos.XNAViews.TimecodePlayerView;
using org.symefen.lumos.XNAViews.TimecodePlayerView.Tracks;
using Xunit;
using XnaVector2 = Microsoft.Xna.Framework.Vector2;

namespace Lumos.Tests.XNAViews
{
	/// <summary>
	/// Each view on a shown form draws its content (through the XNA stand-in) and reacts to the mouse as the GUI uses it.
	/// </summary>
	public class XNAViewsTests
	{
		/// <summary>
		/// Calls Application.DoEvents every 10 ms until the time is up (300 ms by default),
		/// standing in for a running message loop.
		/// </summary>
		private static void Pump(int milliseconds = 300)
		{
			DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
			while (DateTime.Now < end)
			{
				Application.DoEvents();
				System.Threading.Thread.Sleep(10);
			}
		}

		private static Form Show(GraphicsDeviceControl view)
		{
			// A manual start position at the screen origin gives a predictable window, and the
			// 640x480 client area is the size the docked view takes, so sample points such as
			// (600,450) fall inside it.
			Form form = new Form { ClientSize = new Size(640, 480), StartPosition = FormStartPosition.Manual, Location = new Point(0, 0) };
			view.Dock = DockStyle.Fill;
			form.Controls.Add(view);
			form.Show();
			// Pumping once after Show lets the form finish showing and laying out before the
			// caller adds content.
			Pump();
			return form;
		}

		private static Bitmap Capture(System.Windows.Forms.Control view)
		{
			// Invalidating and pumping first forces a fresh paint, so the bitmap reflects changes
			// made since the previous one.
			view.Invalidate();
			Pump();
			Bitmap bitmap = new Bitmap(view.Width, view.Height);
			// The bitmap has the control's current size and belongs to the caller, who disposes
			// it.
			view.DrawToBitmap(bitmap, new Rectangle(0, 0, view.Width, view.Height));
			return bitmap;
		}

		/// <summary>
		/// Counts the pixels in the area that match the predicate; the area must lie inside the
		/// bitmap, because GetPixel throws outside it.
		/// </summary>
		private static int CountPixels(Bitmap bitmap, Rectangle area, Func<Color, bool> predicate)
		{
			int count = 0;
			for (int x = area.Left; x < area.Right; x++)
				for (int y = area.Top; y < area.Bottom; y++)
					if (predicate(bitmap.GetPixel(x, y)))
						count++;
			return count;
		}

		private static void Raise(System.Windows.Forms.Control control, string method, EventArgs e)
		{
			// Looks up a non-public instance method taking exactly e's runtime type, so the
			// handler runs synchronously; if none matches, GetMethod returns null and the Invoke
			// call fails.
			control.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { e.GetType() }, null).Invoke(control, new object[] { e });
		}

		private static DeviceIcon AddIcon(StageView view, string id, int x, string name)
		{
			// Icons sit at y = 100, so the spot and wash at x = 100 and x = 300 do not overlap.
			var icon = new DeviceIcon(id, new Point(x, 100), name);
			view.AddNewIcon(icon);
			return icon;
		}

		[Fact]
		public void StageView_DrawsTwoDeviceIcons_AndAClickSelectsOne()
		{
			StageView view = new StageView();
			using (Form form = Show(view))
			{
				DeviceIcon spot = AddIcon(view, "1", 100, "Spot"), wash = AddIcon(view, "2", 300, "Wash");
				IIcon selected = null;
				view.IconSelected += (s, e) => selected = e.Icon;

				using (Bitmap shot = Capture(view))
				{
					// (20,400) is taken as background because both icons are placed near the top.
					Color background = shot.GetPixel(20, 400);
					Assert.NotEqual(background, shot.GetPixel((int)spot.Bounds.X + 10, (int)spot.Bounds.Y + 10));
					Assert.NotEqual(background, shot.GetPixel((int)wash.Bounds.X + 10, (int)wash.Bounds.Y + 10));
				}

				var at = new MouseEventArgs(MouseButtons.Left, 1, (int)wash.Bounds.X + 10, (int)wash.Bounds.Y + 10, 0);
				// Move, press and release share one point 10 px inside the wash icon, so the
				// sequence reads as a click on it rather than a drag.
				Raise(view, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, at.X, at.Y, 0));
				Raise(view, "OnMouseDown", at);
				Raise(view, "OnMouseUp", at);

				Assert.Same(wash, selected);
				// Exactly one icon ends up selected.
				Assert.Equal(new IIcon[] { wash }, view.SelectedIcons.ToArray());
			}
		}

		[Fact]
		public void StageView_FindsTheBeamOfTheSecondDeviceAtItsPosition()
		{
			StageView view = new StageView();
			using (Form form = Show(view))
			{
				DeviceIcon spot = AddIcon(view, "1", 100, "Spot"), wash = AddIcon(view, "2", 300, "Wash");
				var spotBeam = new BeamIcon("1.1", "Beam") { MasterBeam = spot, BeamNumber = "1" };
				var washBeam = new BeamIcon("2.1", "Beam") { MasterBeam = wash, BeamNumber = "1" };
				spot.SlaveBeams.Add(spotBeam);
				wash.SlaveBeams.Add(washBeam);
				// Bounds are read only after a render and GetBounds on each device; the hit test
				// then goes 2 px into washBeam's bounds and expects that beam itself.
				Capture(view).Dispose();
				spot.GetBounds();
				wash.GetBounds();

				Assert.Same(washBeam, view.GetIconAtPosition((int)washBeam.Bounds.X + 2, (int)washBeam.Bounds.Y + 2));
			}
		}

		[Fact]
		public void StageView_CameraTurnedPastAQuarterReportsItsAngle_AndAPositionDragHoldsAtAnOffset()
		{
			StageView view = new StageView();
			using (Form form = Show(view))
			{
				// 120 degrees is past a quarter turn; the check allows for rounding to 2 decimal
				// places.
				view.Camera.DoRotation(120, false);
				Assert.Equal(120, view.Rotation, 2);

				// placed off its container's corner, a frame keeps the drag on the position control
				view.Dock = DockStyle.None;
				// The view moves 40 px off its container's corner, and the 600 px width still fits
				// the 640 px form.
				view.SetBounds(40, 0, 600, 480);
				view.ShowCameraControlOverlay = true;
				Capture(view).Dispose();
				// The press lands 80 px from the view's left edge and 70 px above its bottom,
				// which is where the test expects the position control.
				var at = new MouseEventArgs(MouseButtons.Left, 1, 80, view.Height - 70, 0);
				Raise(view, "OnMouseDown", at);
				// The flag is checked after another render pass rather than straight after the
				// press.
				Capture(view).Dispose();
				Assert.True(view.Camera.IsMouseDownOnPositionControl);
				// Releasing ends the drag before the form is disposed.
				Raise(view, "OnMouseUp", at);
			}
		}

		[Fact]
		public void ListView_DataGridShowsRows_AndAClickSelectsACell()
		{
			// Fully qualified because System.Windows.Forms, also imported, has its own ListView.
			var view = new org.symefen.lumos.XNAViews.ListView.ListView();
			var grid = new TreeGridMode();
			view.DrawMode = grid;
			using (Form form = Show(view))
			{
				grid.AddColumn("Name");
				grid.AddColumn("Value");
				for (int i = 0; i < 3; i++)
				{
					var node = grid.AddNode("Row " + i);
					node.Cells[0].Value = new StringWrapper("Device " + i);
					node.Cells[1].Value = new StringWrapper((i * 10).ToString());
				}
				// ResumeUpdate comes once all columns and nodes are added; the Pump that follows
				// lets the grid lay them out before cell bounds are read.
				view.ResumeUpdate();
				Pump();

				Cell cell = grid.Nodes[1].Cells[0];
				Rectangle bounds = new Rectangle(cell.Bounds.X, cell.Bounds.Y, cell.Bounds.Width, cell.Bounds.Height);
				using (Bitmap shot = Capture(view))
				{
					Assert.Equal(3, grid.Rows.Count);
					// the cell's text is drawn in the (white) fore colour over the dark cell
					Assert.True(CountPixels(shot, bounds, c => c.R > 200 && c.G > 200 && c.B > 200) > 5);
				}

				// Clicks 5 px inside the top-left corner of the second row's first cell.
				Raise(view, "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, bounds.X + 5, bounds.Y + 5, 0));

				Assert.Equal(new[] { cell }, grid.SelectedCells.ToArray());
			}
		}

		[Fact]
		public void ListView_TreeGridWithoutColumns_LaysOutItsNodes()
		{
			var view = new org.symefen.lumos.XNAViews.ListView.ListView();
			var grid = new TreeGridMode();
			view.DrawMode = grid;
			using (Form form = Show(view))
			{
				// With no columns added, the node has no cells.
				var node = grid.AddNode("Row 0");
				view.ResumeUpdate();
				Pump();
				Capture(view).Dispose();

				// a row without cells takes its minimal height
				Assert.Equal(node.MinHeight, node.Bounds.Height);
			}
		}

		[Fact]
		public void InputView_DrawsTwoConnectedNodes_AndFindsTheNodeAtAPoint()
		{
			InputViewControl view = new InputViewControl();
			using (Form form = Show(view))
			{
				var output = new OutputPort("out", "Output", "Out");
				var input = new InputPort("in", "Input", "In");
				// The nodes sit far apart, so the midpoint between the ports lies in open space
				// between them.
				var source = new Node("source", "Source", new XnaVector2(20, 40), new InputPort[0], new[] { output });
				var target = new Node("target", "Target", new XnaVector2(360, 200), new[] { input }, new OutputPort[0]);
				view.ConnectionSet = new ConnectionSet(view, new List<Node> { source, target });
				// The edge is added only after ConnectionSet is assigned, because it uses the
				// view's LineFactory.
				view.ConnectionSet.AddEdge(new Edge(output, input, view.LineFactory));

				using (Bitmap shot = Capture(view))
				{
					// (600,450) lies away from both nodes and the edge.
					Color background = shot.GetPixel(600, 450);
					Assert.NotEqual(background, shot.GetPixel(source.DrawRect.X + 5, source.DrawRect.Bottom - 5));
					Assert.NotEqual(background, shot.GetPixel(target.DrawRect.X + 5, target.DrawRect.Bottom - 5));
					// the edge passes the middle between its ports
					var middle = (output.Center + input.Center) / 2;
					// A 9x9 box centred on the midpoint tolerates small offsets in how the line is
					// drawn.
					Rectangle around = new Rectangle((int)middle.X - 4, (int)middle.Y - 4, 9, 9);
					Assert.True(CountPixels(shot, around, c => c != background) > 0);
				}

				Assert.Same(target, view.GetNodeAtPosition(new Point(target.DrawRect.X + 10, target.DrawRect.Y + 10)));
				// The input port records the one added edge.
				Assert.Single(input.Edges);
			}
		}

		[Fact]
		public void TimecodePlayerView_ShowsATrackWithItsName()
		{
			// Distinct colours let the header be found by exact SteelBlue pixels and its name by
			// near-white ones.
			TimecodePlayerView view = new TimecodePlayerView
			{
				BackColor = Color.DimGray,
				TimeBackColor = Color.Black,
				TimeForeColor = Color.White,
				TrackBackColorHeader = Color.SteelBlue,
				TrackBackColorHeaderName = Color.Navy,
				TrackBackColorLandscape = Color.Gray,
				TrackForeColor = Color.White
			};
			view.Timecode = new Timecode("timecode", "Show");
			using (Form form = Show(view))
			{
				view.Timecode.AddTrackToTimecode(new CuelistTrack("track", "Cuelist 1"));

				using (Bitmap shot = Capture(view))
				{
					Assert.Single(view.Timecode.Tracks);
					// The area spans 160x60 px starting at y = 82; over 1000 of those 9600 pixels
					// must be SteelBlue.
					Rectangle header = new Rectangle(0, 82, 160, 60);
					Assert.True(CountPixels(shot, header, c => c.ToArgb() == Color.SteelBlue.ToArgb()) > 1000);
					Assert.True(CountPixels(shot, header, c => c.R > 200 && c.G > 200 && c.B > 200) > 5);
				}
			}
		}

		[Fact]
		public void TimecodePlayerView_AButtonHeldLongerThanAClickIsNotPressedAfterItsRelease()
		{
			TimecodePlayerView view = new TimecodePlayerView { Timecode = new Timecode("timecode", "Show") };
			using (Form form = Show(view))
			{
				CuelistTrack track = new CuelistTrack("track", "Cuelist 1");
				view.Timecode.AddTrackToTimecode(track);
				Pump();
				// The OFF button is found by name among the track's controls.
				ToggleButton off = (ToggleButton)track.Controls.First(c => c.Name == "OFF");
				// the first track's header starts below the time line (40) and the track's title row (40)
				MouseEventArgs at = new MouseEventArgs(MouseButtons.Left, 1, (int)off.X + 5, 81 + (int)off.Y + 5, 0);
				Raise(view, "OnMouseDown", at);
				// A press sets Pressed straight away.
				Assert.True(off.Pressed);
				// Pumping 300 ms between press and release makes the hold last longer than a
				// click, after which the release must leave the button unpressed.
				Pump();
				Raise(view, "OnMouseUp", at);
				Assert.False(off.Pressed);
			}
		}
	}
}
