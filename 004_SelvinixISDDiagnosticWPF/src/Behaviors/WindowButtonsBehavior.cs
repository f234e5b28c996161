/*
 * Attached boolean properties that turn a Window's maximize and minimize buttons off or on through
 * extension methods on Window. A true value set before the window is initialized is deferred to
 * SourceInitialized. There the handler unsubscribes itself and applies whichever of the two
 * properties is true at that moment. Every other change is applied at once.
 */
using System;
using System.Windows;

namespace Selvinix.ISD.Diagnostic.WPF.Behaviors
{
	public static class WindowButtonsBehavior
	{
		public static bool GetDisableMaximizeButton(Window window)
		{
			return (bool)window.GetValue(DisableMaximizeButtonProperty);
		}

		public static void SetDisableMaximizeButton(Window window, bool value)
		{
			window.SetValue(DisableMaximizeButtonProperty, value);
		}

		public static readonly DependencyProperty DisableMaximizeButtonProperty =
			DependencyProperty.RegisterAttached("DisableMaximizeButton", typeof(bool), typeof(WindowButtonsBehavior), new PropertyMetadata(DisableMaximizeButton_Changed));

		private static void DisableMaximizeButton_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			// The cast throws if the property is attached to something other than a Window.
			var window = (Window)d;
			var disableMaximizeButton = (bool)e.NewValue;

			// False before initialization does not defer; it takes the immediate path and calls
			// EnableMaximizeButton.
			if (!window.IsInitialized && disableMaximizeButton)
			{
				window.SourceInitialized += Window_SourceInitialized;
			}
			else
			{
				if (disableMaximizeButton)
				{
					window.DisableMaximizeButton();
				}
				else
				{
					window.EnableMaximizeButton();
				}
			}
		}

		public static bool GetDisableMinimizeButton(Window window)
		{
			return (bool)window.GetValue(DisableMinimizeButtonProperty);
		}

		public static void SetDisableMinimizeButton(Window window, bool value)
		{
			window.SetValue(DisableMinimizeButtonProperty, value);
		}

		public static readonly DependencyProperty DisableMinimizeButtonProperty =
			DependencyProperty.RegisterAttached("DisableMinimizeButton", typeof(bool), typeof(WindowButtonsBehavior), new PropertyMetadata(DisableMinimizeButton_Changed));

		private static void DisableMinimizeButton_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var window = (Window)d;
			var disableMinimizeButton = (bool)e.NewValue;

			if (!window.IsInitialized && disableMinimizeButton)
			{
				window.SourceInitialized += Window_SourceInitialized;
			}
			else
			{
				if (disableMinimizeButton)
				{
					window.DisableMinimizeButton();
				}
				else
				{
					window.EnableMinimizeButton();
				}
			}
		}

		private static void Window_SourceInitialized(object sender, EventArgs e)
		{
			var window = (Window)sender;
			// Unsubscribing first makes each subscription fire only once.
			window.SourceInitialized -= Window_SourceInitialized;

			// Reads the current values, so a property reset to false before the source is
			// initialized is not applied.
			if (GetDisableMaximizeButton(window))
			{
				window.DisableMaximizeButton();
			}

			if (GetDisableMinimizeButton(window))
			{
				window.DisableMinimizeButton();
			}
		}
	}
}
