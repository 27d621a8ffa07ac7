/*
 * Holds a gobo's texture name and rotation state for one parent icon. It combines an index angle
 * in degrees with a continuous speed to give one angle per frame. Changing the name or index
 * redraws the parent's area. Parent must be set before GraphicsDevice or XnaGobo is read.
 */
using System;
using LumosLIB.XNA;
using Microsoft.Xna.Framework.Graphics;
namespace org.symefen.lumos.XNAViews.StageView
{
	public class IconGobo
	{	
		public IconGobo()
		{}
		
		public GraphicsDevice GraphicsDevice { get { return Parent.GraphicsDevice;}}
		
		public DeviceOrBeamIcon Parent { get; internal set;}
		
		private string goboName;
		
		public string GoboName
		{
			get { return goboName; }
			set
			{
				if (goboName == value) return;
				goboName = value;
				goboRotationAngle = 0f;
				Parent?.ParentStageView?.InvalidateTransform(Parent.Bounds.ToRectangle());
			}
		}
		
		internal Texture2D XnaGobo { 
			get {
				return GoboName == null ? null : TextureManager.getInstance().GetTexture(GraphicsDevice, GoboName);
			}
		}
		
		public float RotationSpeed { get; set;}
		
		private float _rotIndex;
		private float goboIndexAngle;
        private float goboRotationAngle;
        private float lastUpdateTime;
		
		public float RotationIndex { 
			get{ 
				return _rotIndex; 
			} 
			set 
			{
				if(_rotIndex == value) return;
				_rotIndex = value;
				// Degrees to radians: 90 gives π/2.
				goboIndexAngle = (float)(2 * Math.PI * (_rotIndex / 360f));
				Parent?.ParentStageView?.InvalidateTransform(Parent.Bounds.ToRectangle());
			} 
		}
		
		
		/// <summary>
		/// Speed is in turns per time unit: at 0.5, one elapsed unit moves the angle by -π. The
		/// first call after a stop only records the time. The stored angle is not wrapped; the
		/// result is taken modulo 2π and keeps its sign.
		/// </summary>
		public float CalculateRotation(float time)
        {
			if (RotationSpeed != 0f) {
                if (lastUpdateTime == 0) {
                    lastUpdateTime = time;
                }
                float timeDif = time - lastUpdateTime;
                lastUpdateTime = time;
                goboRotationAngle += (float)(timeDif) * (float)(2 * Math.PI * -RotationSpeed);
            }
            else
            {
                goboRotationAngle = 0f;
                lastUpdateTime = 0f;
            }
			return (-goboIndexAngle + goboRotationAngle) % (float)(2 * Math.PI);
        }
	}
}
