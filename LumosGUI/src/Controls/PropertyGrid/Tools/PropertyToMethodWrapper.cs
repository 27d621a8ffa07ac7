/*
 * Exposes one property of some object as a single Value through get, set and test delegates. In
 * INSTANT mode a write goes straight to the setter. In COMMIT mode a write goes into a one-slot
 * buffer that reads return until commit passes it to setD. READONLY ignores writes. When a test
 * delegate is given, every write must pass it first. Switching to any mode other than COMMIT
 * discards the buffer.
 */
using org.symefen.lumos.Kernel.Naming;
using org.symefen.lumos.Kernel.PropertyType;

namespace Lumos.GUI.Controls.PropertyGrid.Tools {
	public class PropertyToMethodWrapper<T> : IPropertyToMethodWrapper {
		
		private readonly PropertyGetDelegate<T> getD;
		private readonly PropertySetDelegate<T> setD;
		private readonly PropertySetDelegate<T> setID;
		private readonly PropertyTestDelegate<T> testD;
		
		private readonly T property;
		private readonly object wrappedObject;
		
		/// <summary>
		/// The constructors chain from the one with the most arguments down to the one with four,
		/// and each sets only its own extra delegate.
		/// </summary>
		public PropertyToMethodWrapper(T property, PropertyGetDelegate<T> getD, PropertySetDelegate<T> setD, PropertySetDelegate<T> setID, PropertyTestDelegate<T> testD, object wrappedObject) : this(property, getD, setD, testD, wrappedObject) {
			this.setID = setID;
		}
		
		public PropertyToMethodWrapper(T property, PropertyGetDelegate<T> getD, PropertySetDelegate<T> setD, PropertyTestDelegate<T> testD, object wrappedObject) : this(property, getD, setD, wrappedObject) {
			this.testD = testD;
		}

		public enum EWrapperMode {
			INSTANT, COMMIT, READONLY
		}

		private EWrapperMode mode = EWrapperMode.INSTANT;
		/// <summary>
		/// A separate flag lets a buffered null count as a pending value instead of as an empty
		/// buffer.
		/// </summary>
		private bool commitBufferEmpty = true;
		private object commitBuffer = null;
		
		public PropertyToMethodWrapper(T property, PropertyGetDelegate<T> getD, PropertySetDelegate<T> setD, object wrappedObject) {
			this.getD = getD;
			this.setD = setD;
			this.property = property;
			this.wrappedObject = wrappedObject;
		}
		
		public T Property {
			get { return this.property; }
		}

		public object WrappedObject {
			get { return this.wrappedObject; }
		}

		public object Value {
			get {
				switch(Mode) {
					case EWrapperMode.READONLY:
					case EWrapperMode.INSTANT:
						break;
					case EWrapperMode.COMMIT:
						// After Value = 5 in COMMIT mode, reads return 5, not the getter's value,
						// until rollback or a switch to another mode.
						if(!commitBufferEmpty) {
							return commitBuffer;
						}
						break;
				}
				return getD(property);
			}
			set {
				// A value that testD rejects is dropped silently in every mode, with no exception.
				if(testD == null || testD(property,value)) {
					switch(Mode) {
						case EWrapperMode.INSTANT:
							// INSTANT writes use setID when it is given, but commit always uses
							// setD.
							if(setID != null) setID(property, value);
							else setD(property, value);
							break;
						
						case EWrapperMode.COMMIT:
							commitBuffer = value;
							commitBufferEmpty = false;
							break;
					}
				}
			}
		}
		
		public EWrapperMode Mode {
			get { return mode; }
			set {
				// Setting COMMIT while already in COMMIT keeps the buffer; any other value clears
				// it first.
				if(value != EWrapperMode.COMMIT) rollback();
				mode = value;
			}
		}
		
		public void commit() {
			// The buffer is not cleared here, so reads keep returning the committed value and a
			// second commit writes it again.
			if(!commitBufferEmpty && Mode == EWrapperMode.COMMIT) setD(property, commitBuffer);
		}
		
		public void rollback() {
			commitBuffer = null;
			commitBufferEmpty = true;
		}
	}
}
