using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace GrapeCity.Installers.Ultimate.Operations
{
	static class GraphicOps
	{
		/// <summary>
		/// Brings the window (else the main window) to that size: at once for None, animated for
		/// the other modes, Fast being the quickest.
		/// </summary>
		internal static void AnimateSize(double height, double width, AnimationMode mode, Window window = null)
		{
			var target = window ?? Application.Current.MainWindow;
			if (target == null)
			{
				return;
			}

			if (mode == AnimationMode.None)
			{
				target.BeginAnimation(Window.HeightProperty, null);
				target.BeginAnimation(Window.WidthProperty, null);
				target.Height = height;
				target.Width = width;
				return;
			}

			var duration = new Duration(TimeSpan.FromMilliseconds(mode == AnimationMode.Slow ? 800 : mode == AnimationMode.Medium ? 500 : 250));
			target.BeginAnimation(Window.HeightProperty, new DoubleAnimation(height, duration));
			target.BeginAnimation(Window.WidthProperty, new DoubleAnimation(width, duration));
		}
	}
}
