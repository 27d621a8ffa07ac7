// Stand-in for the WPF splash-screen control library WPFCustomControlLIB: a plain splash window
// that shows the bound version, build, status and progress, and fades in and out.
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Animation;

namespace WPFCustomControlLIB
{
	public class SplashScreenBindingContext : INotifyPropertyChanged
	{
		private string _version, _build, _status, _status3, _progStatus;
		private int _progress;

		public event PropertyChangedEventHandler PropertyChanged;

		public string Version { get { return _version; } set { Set(ref _version, value); } }
		public string Build { get { return _build; } set { Set(ref _build, value); } }
		public string Status { get { return _status; } set { Set(ref _status, value); } }
		public string Status_3 { get { return _status3; } set { Set(ref _status3, value); } }
		public string ProgStatus { get { return _progStatus; } set { Set(ref _progStatus, value); } }
		public int Progress { get { return _progress; } set { Set(ref _progress, value); } }

		private void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
		{
			field = value;
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(name));
		}
	}

	public class SplashScreenWPF_v2 : Window
	{
		public event EventHandler FadeInDone;

		public SplashScreenWPF_v2()
		{
			WindowStyle = WindowStyle.None;
			ResizeMode = ResizeMode.NoResize;
			WindowStartupLocation = WindowStartupLocation.CenterScreen;
			Width = 420;
			Height = 160;
			var panel = new StackPanel { Margin = new Thickness(16) };
			foreach (var path in new[] { "ProgStatus", "Version", "Build", "Status" })
			{
				var text = new TextBlock();
				text.SetBinding(TextBlock.TextProperty, new Binding(path));
				panel.Children.Add(text);
			}
			var bar = new ProgressBar { Height = 12, Maximum = 100 };
			bar.SetBinding(ProgressBar.ValueProperty, new Binding("Progress"));
			panel.Children.Add(bar);
			Content = panel;
		}

		public void FadeIn()
		{
			Fade(1, () => { if (FadeInDone != null) FadeInDone(this, EventArgs.Empty); });
		}

		public void FadeOut()
		{
			Fade(0, Close);
		}

		private void Fade(double to, Action done)
		{
			var animation = new DoubleAnimation(to, TimeSpan.FromMilliseconds(300));
			animation.Completed += (s, e) => done();
			BeginAnimation(OpacityProperty, animation);
		}
	}
}
