/*
 * Identifies a programmer column by a fixed name and gives callers a free Tag slot.
 */
namespace Lumos.GUI.Windows.Programmer {
	internal sealed class ProgrammerModelColumn {
		
		public readonly string Name;
		
		private object tag;
		
		public ProgrammerModelColumn(string name) {
			this.Name = name;
		}
		
		public object Tag {
			get {
				return this.tag;
			}
			set {
				this.tag = value;
			}
		}
	}
}
