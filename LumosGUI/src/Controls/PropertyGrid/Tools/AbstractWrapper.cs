/*
 * Keeps a wrapped object in step with one named parameter of an IParameterable. The constructor
 * reads the parameter, copies it into Value if it differs, subscribes to change events when the
 * parameterable is also ILookupable, and runs the changed callback once. Each later change to that
 * parameter is moved onto the main form's thread, copied into Value, raised as SelectedChanged and
 * passed to the callback. SetValue writes back to the parameterable. Dispose runs its steps once.
 */
using System;
using org.symefen.lumos.Kernel.Naming;
using Lumos.GUI.Windows;
using LumosLIB.Kernel;

namespace Lumos.GUI.Controls.PropertyGrid.Tools {
	public abstract class AbstractWrapper<TWrappedObject, TParameter, TValue> : IDisposable where TWrappedObject : class where TParameter : ParameterBase {

		public event EventHandler<EventArgs<TValue>> SelectedChanged;
		protected readonly TWrappedObject _wrappedObject;
		private readonly IParameterable<TParameter> _parameterable;
		private readonly TParameter _parameter;
		private readonly ILookupable _lookupable;
		private readonly Action<TParameter, TWrappedObject> _changedCallback; 
		private bool _disposed;

		protected AbstractWrapper(TWrappedObject objectToWrap, IParameterable<TParameter> parameterable, TParameter parameter, Action<TParameter, TWrappedObject> changedCallback) {
			_wrappedObject = objectToWrap;
			_parameterable = parameterable;
			_lookupable = parameterable as ILookupable;
			_parameter = parameter;
			_changedCallback = changedCallback;
			// This cast throws when the stored parameter is not a TValue.
			var initValue = (TValue)_parameterable.getParameter(_parameter);
			// The abstract Value setter runs here, before the derived constructor's body, so it
			// must not depend on fields that body assigns.
			if(!ValueEquals(initValue)) Value = initValue;
			if(_lookupable != null) _lookupable.PropertyChanged += Lookupable_OnPropertyChanged;
			InvokeChangedCallback();
		}

		private void Lookupable_OnPropertyChanged(object sender, PropertyChangedEventArgs args) {
			// Only this wrapper's parameter matters; with a parameter named "Speed", only
			// "Parameter#Speed" gets through.
			if(!args.PropertyName.Equals("Parameter#" + _parameter.Name)) return;
			MainForm main = WindowManager.getInstance().MainFormWindow;
			if(main.InvokeRequired) {
				// BeginInvoke calls this method again on the UI thread, where InvokeRequired is
				// false and the else branch applies the change.
				main.BeginInvoke(new Action<object, PropertyChangedEventArgs>(Lookupable_OnPropertyChanged), sender, args);
			} else {
				if(!ValueEquals((TValue)args.NewValue)) Value = (TValue)args.NewValue;
				// SelectedChanged and the callback fire even when Value already held the new
				// value.
				OnSelectedChanged(_wrappedObject, (TValue)args.NewValue);
				InvokeChangedCallback();
			}
		}

		public abstract TValue Value { get; protected set; }
		protected abstract void DisposeHook();

		protected virtual void OnSelectedChanged(object sender, TValue newValue) {
			if(SelectedChanged != null) {
				SelectedChanged(sender, new EventArgs<TValue>(newValue));
			}
		}

		protected virtual void InvokeChangedCallback() {
			if(_changedCallback == null) return;
			_changedCallback(_parameter, _wrappedObject);
		}

		public bool IsDisposed {
			get { return _disposed; }
		}

		public void Dispose() {
			// The flag makes every call after the first do nothing, so the hook and the
			// unsubscribe run once.
			if(_disposed) return;
			_disposed = true;
			DisposeHook();
			if (_lookupable != null) _lookupable.PropertyChanged -= Lookupable_OnPropertyChanged;
			// Setting the event to null drops all subscribers, so none is called after disposal.
			SelectedChanged = null;
		}

		protected void SetValue(TValue value) {
			_parameterable.setParameter(_parameter, value);
		}

		/// <summary>
		/// Equality goes through Object.Equals, so two nulls count as equal and no setter call is
		/// made; subclasses can override it.
		/// </summary>
		protected virtual bool ValueEquals(TValue newValue) {
			return Object.Equals(Value, newValue);
		}

	}
}
