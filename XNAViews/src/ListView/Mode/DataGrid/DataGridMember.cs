using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace org.symefen.lumos.XNAViews.ListView.Mode.DataGrid
{
    /// <summary>
    /// Represents an element that resides within a <see cref="DataGridMode"/>
    /// </summary>
    public abstract class DataGridMember : IListViewMember, IDisposable
    {
        /// <summary>
        /// Indicates whether this instance is selected
        /// </summary>
        private bool isSelected;
        /// <summary>
        /// The <see cref="DataGridMode"/> that this instance belongs to
        /// </summary>
        private DataGridMode owner;

        /// <summary>
        /// Updates the value of this instance
        /// </summary>
        protected abstract void Update();

        /// <summary>
        /// Gets a boolean value indicating whether this instance is selected
        /// </summary>
        public virtual bool IsSelected
        {
            get
            {
                return isSelected;
            }
            private set
            {
                if (isSelected != value)
                {
                    isSelected = value;
                }
            }
        }
        /// <summary>
        /// Gets or sets a boolean value that indicates whether this instance can not be modified
        /// </summary>
        public bool ReadOnly { get; set; }
        /// <summary>
        /// The <see cref="Type"/> of the value of this instance, or null if not applicable
        /// </summary>
        public Type ValueType { get; set; }
        /// <summary>
        /// Gets or sets a custom object for user-defined information
        /// </summary>
        public object Tag { get; set; }

        /// <summary>
        /// Gets the <see cref="DataGridMode"/> that this instance belongs to
        /// </summary>
        public DataGridMode Owner
        {
            get
            {
                return owner;
            }
            private set
            {
                owner = value;
            }
        }
        /// <summary>
        /// Gets the <see cref="ContentManager"/> object of this instance
        /// </summary>
        public ContentManager Content
        {
            get
            {
                return Owner.Owner.ContentManager;
            }
        }
        /// <summary>
        /// Gets the <see cref="SpriteBatch"/> object of this instance
        /// </summary>
        public SpriteBatch SpriteBatch
        {
            get
            {
                return Owner.Owner.SpriteBatch;
            }
        }
        /// <summary>
        /// Gets the standart <see cref="SpriteFont"/> object of this instance
        /// </summary>
        public SpriteFont StandartFont
        {
            get
            {
                return Owner.Owner.StandartFont;
            }
        }
        /// <summary>
        /// Gets the scale <see cref="SpriteFont"/> object of this instance
        /// </summary>
        public SpriteFont ScaleFont
        {
            get
            {
                return Owner.Owner.ScaleFont;
            }
        }


        /// <summary>
        /// Gets the <see cref="Texture2D"/> object of this instance
        /// </summary>
        public Texture2D SimpleTexture
        {
            get
            {
                return Owner.Owner.SimpleTexture;
            }
        }
        /// <summary>
        /// Creates a new <see cref="DataGridMember"/> object
        /// </summary>
        public DataGridMember(DataGridMode owner)
        {
            if (owner == null)
                throw new NullReferenceException();
            this.owner = owner;
        }
        /// <summary>
        /// Updates the value of this instance
        /// </summary>
        public void RaiseUpdate()
        {
            Update();
        }
        /// <summary>
        /// Selects this instance
        /// </summary>
        public void Select(bool update = true)
        {
            IsSelected = true;
            Owner.needUpdateVertices = update;
            Owner?.Owner?.Invalidate();
        }

        /// <summary>
        /// Unselects this instance
        /// </summary>
        public void Unselect(bool update = true)
        {
            IsSelected = false;
            Owner.needUpdateVertices = update;          
            Owner?.Owner?.Invalidate();
        }
        /// <summary>
        /// Gets a boolean value indicating whether this object is disposed or not
        /// </summary>
        public bool IsDisposed { get; private set; }

        /// <summary>
        /// Disposes this instance
        /// </summary>
        public virtual void Dispose()
        {
            if (IsDisposed)
                return;
            IsDisposed = true;
        }
    }
}
