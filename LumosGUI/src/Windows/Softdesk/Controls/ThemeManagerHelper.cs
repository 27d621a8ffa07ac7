/*
 * Exposes the currently selected GUI theme as one shared object that bindings can observe. At
 * construction it reads the theme manager's selected theme and subscribes to its ThemeChanged
 * event. Each later switch goes through the Theme setter and raises PropertyChanged.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Lumos.GUI.Themes;

namespace Lumos.GUI.Windows.Softdesk.Controls {
  public class ThemeManagerHelper : INotifyPropertyChanged {
    private static ThemeManagerHelper _instance = new ThemeManagerHelper();

    private AbstractGUITheme _theme;

    private ThemeManagerHelper() {
      if (_theme == null) {
        _theme = ThemeManager.getInstance().SelectedTheme;
      }

      // Every ThemeChanged event goes through the Theme setter, so bindings are notified of the
      // new theme.
      ThemeManager.getInstance().ThemeChanged += ThemeChanged;
    }

    private void ThemeChanged(object sender, AbstractGUITheme theme) {
      Theme = theme;
    }

    public static ThemeManagerHelper Instance {
      get {
        if (_instance == null) _instance = new ThemeManagerHelper();
        return _instance;
      }
    }

    public AbstractGUITheme Theme {
      get { return _theme; }
      set { SetProperty(ref _theme, value); }
    }

    /// <summary>
    /// Occurs when a property value changes.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Assigns and raises PropertyChanged only when the default equality comparer sees a different
    /// value. Setting the same theme again returns false with no notification. The Theme setter
    /// reports the name "Theme" through the caller member name.
    /// </summary>
    protected bool SetProperty<T>(ref T field, T newValue, [CallerMemberName] string propertyName = null) {
      if (!EqualityComparer<T>.Default.Equals(field, newValue)) {
        field = newValue;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        return true;
      }
      return false;
    }
  }
}
