using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Microsoft.Win32;
using Selvinix.ISD.Diagnostic.WPF.ViewModels.Interfaces;
using Selvinix.Utilities;
using Selvinix.Utilities.Services;

namespace Selvinix.ISD.Diagnostic.WPF.Services
{
    /// <summary>
    /// Opens the view of a view model as a window, asks the user, shows messages and file
    /// dialogs. Every call may come from any thread; the work runs on the UI thread.
    /// </summary>
    internal class DialogService : IDialogService
    {
        private const string ViewModelSuffix = "ViewModel";
        private const string WindowSuffix = "Window";
        private const string ViewsNamespace = "Selvinix.ISD.Diagnostic.WPF.Views";

        /// <summary>
        /// Shows the view of <paramref name="viewModel"/> without waiting for it to close.
        /// </summary>
        public void ShowWindow(object viewModel)
        {
            OnUIThread(() =>
            {
                CreateWindow(viewModel).Show();
                return true;
            });
        }

        /// <summary>
        /// Shows the view of <paramref name="viewModel"/> modally and returns its dialog result.
        /// </summary>
        public bool? ShowDialog(object viewModel)
        {
            return OnUIThread(() => CreateWindow(viewModel).ShowDialog());
        }

        /// <summary>
        /// Asks the user; each answer is a button with its key as caption and its value as
        /// tooltip. Returns the index of the chosen answer, -1 when the dialog was dismissed.
        /// </summary>
        public int AskUser(string text, Dictionary<string, string> answers, string title = null, string headline = null)
        {
            return OnUIThread(() => ShowQuestion(text, answers, title, headline));
        }

        public Task<int> AskUserAsync(string text, Dictionary<string, string> answers, string title = null, string headline = null)
        {
            return OnUIThreadAsync(() => ShowQuestion(text, answers, title, headline));
        }

        public void ShowError(string message, string title = null, string headline = null)
        {
            OnUIThread(() => ShowMessage(message, title, headline, MessageBoxImage.Error));
        }

        public Task ShowErrorAsync(string message, string title = null, string headline = null)
        {
            return OnUIThreadAsync(() => ShowMessage(message, title, headline, MessageBoxImage.Error));
        }

        public void ShowInfo(string message, string title = null, string headline = null)
        {
            OnUIThread(() => ShowMessage(message, title, headline, MessageBoxImage.Information));
        }

        public Task ShowInfoAsync(string message, string title = null, string headline = null)
        {
            return OnUIThreadAsync(() => ShowMessage(message, title, headline, MessageBoxImage.Information));
        }

        /// <returns>The chosen path, or null when the dialog was cancelled.</returns>
        public Task<string> ShowOpenFileDialogAsync(string title = null, string initialDirectory = null, string filter = null, string defaultExtension = null)
        {
            return OnUIThreadAsync(() =>
            {
                var dialog = new OpenFileDialog();

                if (defaultExtension != null)
                {
                    dialog.DefaultExt = defaultExtension;
                }

                return ShowFileDialog(dialog, title, initialDirectory, filter);
            });
        }

        /// <returns>The chosen path, or null when the dialog was cancelled.</returns>
        public Task<string> ShowSaveFileDialogAsync(string title = null, string initialDirectory = null, string filter = null)
        {
            return OnUIThreadAsync(() => ShowFileDialog(new SaveFileDialog(), title, initialDirectory, filter));
        }

        /// <summary>
        /// Creates the view of <paramref name="viewModel"/> and connects it to the host
        /// interfaces the view model implements.
        /// </summary>
        private static Window CreateWindow(object viewModel)
        {
            if (viewModel == null)
            {
                throw new ArgumentNullException(nameof(viewModel));
            }

            var window = (Window)Activator.CreateInstance(GetViewType(viewModel.GetType()));
            window.DataContext = viewModel;

            // Main windows are never owned: an owned window closes with its owner, but a detached
            // main window has to outlive the one it came from.
            var owner = GetActiveWindow();
            if (owner != null && !(window is Views.MainWindow))
            {
                window.Owner = owner;
            }

            if (viewModel is ICanCloseViews canCloseViews)
            {
                EventHandler closeRequested = (sender, e) => OnUIThread(() =>
                {
                    window.Close();
                    return true;
                });
                canCloseViews.CloseRequested += closeRequested;
                window.Closed += (sender, e) => canCloseViews.CloseRequested -= closeRequested;
            }

            if (viewModel is ICanBeFocussed canBeFocussed)
            {
                EventHandler focusRequested = (sender, e) => OnUIThread(() =>
                {
                    if (window.WindowState == WindowState.Minimized)
                    {
                        window.WindowState = WindowState.Normal;
                    }

                    return window.Activate();
                });
                canBeFocussed.FocusRequested += focusRequested;
                window.Closed += (sender, e) => canBeFocussed.FocusRequested -= focusRequested;
            }

            if (viewModel is IWantToBeNotifiedWhenMyViewHasBeenLoaded loadedViewModel)
            {
                window.Loaded += (sender, e) => loadedViewModel.ViewLoaded();
            }

            if (viewModel is IWantToBeNotifiedWhenMyViewIsBeingClosed closingViewModel)
            {
                window.Closing += (sender, e) =>
                {
                    if (!closingViewModel.CanCloseView())
                    {
                        e.Cancel = true;
                    }
                };
            }

            if (viewModel is IWantToBeNotifiedWhenMyViewHasBeenClosed closedViewModel)
            {
                window.Closed += (sender, e) => closedViewModel.ViewClosed();
            }

            return window;
        }

        /// <summary>
        /// XxxWindowViewModel and XxxViewModel both have the view Views.XxxWindow.
        /// </summary>
        private static Type GetViewType(Type viewModelType)
        {
            var name = viewModelType.Name;

            if (name.EndsWith(ViewModelSuffix, StringComparison.Ordinal))
            {
                name = name.Substring(0, name.Length - ViewModelSuffix.Length);
            }

            if (!name.EndsWith(WindowSuffix, StringComparison.Ordinal))
            {
                name += WindowSuffix;
            }

            return typeof(DialogService).Assembly.GetType(ViewsNamespace + "." + name, throwOnError: true);
        }

        /// <summary>
        /// A plain modal window with the headline, the text and one button per answer.
        /// </summary>
        private static int ShowQuestion(string text, Dictionary<string, string> answers, string title, string headline)
        {
            var result = -1;
            var window = new Window
            {
                Title = title ?? string.Empty,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false,
                MaxWidth = 600,
                WindowStartupLocation = WindowStartupLocation.CenterScreen
            };

            var panel = new StackPanel { Margin = new Thickness(12) };

            if (!string.IsNullOrEmpty(headline))
            {
                panel.Children.Add(new TextBlock
                {
                    Text = headline,
                    FontWeight = FontWeights.Bold,
                    FontSize = 14,
                    TextWrapping = TextWrapping.Wrap,
                    Margin = new Thickness(0, 0, 0, 8)
                });
            }

            panel.Children.Add(new TextBlock
            {
                Text = text ?? string.Empty,
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0, 0, 0, 12)
            });

            var buttonPanel = new WrapPanel { HorizontalAlignment = HorizontalAlignment.Right };
            var index = 0;

            foreach (var answer in answers ?? new Dictionary<string, string>())
            {
                var answerIndex = index++;
                var button = new Button
                {
                    Content = answer.Key,
                    ToolTip = string.IsNullOrEmpty(answer.Value) ? null : answer.Value,
                    MinWidth = 80,
                    Margin = new Thickness(4, 0, 0, 0),
                    Padding = new Thickness(8, 2, 8, 2)
                };
                button.Click += (sender, e) =>
                {
                    result = answerIndex;
                    window.Close();
                };
                buttonPanel.Children.Add(button);
            }

            panel.Children.Add(buttonPanel);
            window.Content = panel;

            var owner = GetActiveWindow();
            if (owner != null)
            {
                window.Owner = owner;
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }

            window.ShowDialog();

            return result;
        }

        /// <summary>
        /// A message box with the title as caption and the headline above the message.
        /// </summary>
        private static bool ShowMessage(string message, string title, string headline, MessageBoxImage image)
        {
            var text = string.IsNullOrEmpty(headline) ? message ?? string.Empty : headline + Environment.NewLine + Environment.NewLine + message;
            var owner = GetActiveWindow();

            if (owner != null)
            {
                MessageBox.Show(owner, text, title ?? string.Empty, MessageBoxButton.OK, image);
            }
            else
            {
                MessageBox.Show(text, title ?? string.Empty, MessageBoxButton.OK, image);
            }

            return true;
        }

        private static string ShowFileDialog(FileDialog dialog, string title, string initialDirectory, string filter)
        {
            if (title != null)
            {
                dialog.Title = title;
            }

            if (initialDirectory != null)
            {
                dialog.InitialDirectory = initialDirectory;
            }

            if (filter != null)
            {
                dialog.Filter = filter;
            }

            var owner = GetActiveWindow();
            var result = owner != null ? dialog.ShowDialog(owner) : dialog.ShowDialog();

            return result == true ? dialog.FileName : null;
        }

        private static Window GetActiveWindow()
        {
            return Application.Current?.Windows.OfType<Window>().FirstOrDefault(window => window.IsActive);
        }

        private static Dispatcher UIDispatcher => DispatcherHelper.UIDispatcher ?? Application.Current.Dispatcher;

        /// <summary>
        /// Runs <paramref name="function"/> on the UI thread and waits for it.
        /// </summary>
        private static T OnUIThread<T>(Func<T> function)
        {
            return UIDispatcher.CheckAccess() ? function() : UIDispatcher.Invoke(function);
        }

        /// <summary>
        /// Runs <paramref name="function"/> on the UI thread; on the UI thread it runs at once.
        /// </summary>
        private static Task<T> OnUIThreadAsync<T>(Func<T> function)
        {
            return UIDispatcher.CheckAccess() ? Task.FromResult(function()) : UIDispatcher.InvokeAsync(function).Task;
        }
    }
}
