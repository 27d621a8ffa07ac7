/*
 * Shows the gobo wheel of a selection as a grid of picture buttons above two fanned sliders, and
 * hands their input on as its own events. LoadGobos rebuilds the buttons and fetches each picture
 * through the resource manager. Each button's Tag holds its gobo, and the click handler reads it
 * back there to raise GoboPressed. The rotation and index sliders stay disabled until
 * ConfigureRotation or ConfigureIndex gives them a value and bounds. After that, SetRotation and
 * SetIndexing only pass new values on.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using LumosLIB.Kernel.Scene.Fanning;
using org.symefen.lumos.Kernel.PropertyType;
using org.symefen.lumos.Kernel.Resource;

namespace LumosControls.Controls
{
	/// <summary>The gobo a <see cref="GoboControl"/> button was pressed for.</summary>
	public class GoboEventArgs : EventArgs
	{
		public GoboEventArgs(Gobo gobo)
		{
			Gobo = gobo;
		}

		public Gobo Gobo { get; private set; }
	}

	/// <summary>
	/// The gobo wheel of the selected devices: one button per gobo (pressing it raises
	/// <see cref="GoboPressed"/>) and sliders for the gobo rotation and indexing.
	/// </summary>
	public class GoboControl : UserControl
	{
		private readonly FlowLayoutPanel gobos = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoScroll = true };
		private readonly NumericFannedSlider rotation = new NumericFannedSlider { Text = "Rotation", Dock = DockStyle.Bottom };
		private readonly NumericFannedSlider index = new NumericFannedSlider { Text = "Index", Dock = DockStyle.Bottom };

		public GoboControl()
		{
			// Docked controls are laid out from the last one added, so index takes the very
			// bottom, rotation sits above it and gobos fills the rest.
			Controls.AddRange(new Control[] { gobos, rotation, index });
			rotation.Enabled = index.Enabled = false;
			// Slider changes are re-raised with this control as sender, keeping the slider's event
			// args.
			rotation.ValueChanged += (s, e) => RotationChanged?.Invoke(this, e);
			index.ValueChanged += (s, e) => IndexChanged?.Invoke(this, e);
		}

		public event EventHandler<GoboEventArgs> GoboPressed;
		public event EventHandler<NumericFannedEventArgs> RotationChanged;
		public event EventHandler<NumericFannedEventArgs> IndexChanged;

		public IEnumerable<Button> GoboButtons { get { foreach (Control c in gobos.Controls) if (c is Button) yield return (Button)c; } }

		/// <summary>
		/// Replaces the gobo buttons; each shows the gobo's caption and, when
		/// <paramref name="resources"/> holds its image, the picture.
		/// </summary>
		public void LoadGobos(IEnumerable<Gobo> list, IResourceManager resources)
		{
			gobos.SuspendLayout();
			foreach (Control old in gobos.Controls)
				old.Dispose();
			gobos.Controls.Clear();
			// A null list gives an empty panel, and null entries get no button.
			foreach (var gobo in list ?? new Gobo[0]) {
				if (gobo == null)
					continue;
				var button = new Button { Size = new Size(64, 64), Text = gobo.ToString(), Tag = gobo, Margin = new Padding(2) };
				var image = LoadImage(gobo, resources);
				if (image != null) {
					button.Image = image;
					button.TextImageRelation = TextImageRelation.ImageAboveText;
				}
				// The gobo is read back from the clicked button's Tag.
				button.Click += (s, e) => GoboPressed?.Invoke(this, new GoboEventArgs((Gobo)((Control)s).Tag));
				gobos.Controls.Add(button);
			}
			gobos.ResumeLayout(true);
		}

		/// <summary>The gobo's picture scaled to 40x40, or null when there is none.</summary>
		private static Image LoadImage(Gobo gobo, IResourceManager resources)
		{
			// Without a resource manager or an image file name, the button shows only its caption.
			if (resources == null || string.IsNullOrEmpty(gobo.ImageFile))
				return null;
			try {
				if (!resources.existsResource(EResourceDataType.IMAGE_DATA, gobo.ImageFile))
					return null;
				var data = resources.loadResource(EResourceDataType.IMAGE_DATA, gobo.ImageFile);
				if (data == null)
					return null;
				// The 40x40 Bitmap is a new image, so the stream and the decoded picture can be
				// disposed here. Data that is not an image makes Image.FromStream throw
				// ArgumentException, which is caught below and treated as no picture.
				using (var stream = new MemoryStream(data))
				using (var picture = Image.FromStream(stream))
					return new Bitmap(picture, new Size(40, 40));
			} catch (ArgumentException) {
				return null;
			}
		}

		public void ConfigureRotation(NumericFannedValue value, double? lower, double? upper)
		{
			rotation.Enabled = true;
			rotation.Configure(value, lower, upper);
		}

		public void ConfigureIndex(NumericFannedValue value, double? lower, double? upper)
		{
			index.Enabled = true;
			index.Configure(value, lower, upper);
		}

		public void SetRotation(NumericFannedValue value) { rotation.SetValue(value); }
		public void SetIndexing(NumericFannedValue value) { index.SetValue(value); }
	}
}
