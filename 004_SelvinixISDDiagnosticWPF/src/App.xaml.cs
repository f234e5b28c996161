using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Selvinix.ISD.Diagnostic.Services;
using Selvinix.ISD.Diagnostic.WPF.Services;
using Selvinix.ISD.Diagnostic.WPF.ViewModels;
using Selvinix.Utilities;
using Selvinix.Utilities.Services;
using Unclassified.TxLib;
using Unity;
using Unity.Lifetime;
using Unity.Resolution;

namespace Selvinix.ISD.Diagnostic.WPF
{
    /// <summary>
    /// Starts the program: loads the texts, builds the container and shows the main window.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Name of the embedded text dictionary (German and English).
        /// </summary>
        private const string TextsResourceName = "Selvinix.ISD.Diagnostic.WPF.Texts.txd";

        /// <summary>
        /// The container every view model and service is resolved from. It resolves
        /// IUnityContainer to itself.
        /// </summary>
        internal IUnityContainer Container { get; private set; }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            DispatcherHelper.Initialize();

            using (var stream = typeof(App).Assembly.GetManifestResourceStream(TextsResourceName))
            {
                Tx.LoadFromStream(stream);
            }

            // The language of the system is used when the dictionary has it, otherwise the first
            // one, so the language selection shows one of its entries.
            var languageName = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
            Tx.SetCulture(Tx.AvailableCultures.Any(culture => culture.Name == languageName) ? languageName : Tx.AvailableCultures.First().Name);

            Container = new UnityContainer();
            Container.RegisterType<ICommunicationService, CommunicationService>(new ContainerControlledLifetimeManager());
            var dialogService = new DialogService();
            Container.RegisterInstance<IDialogService>(dialogService);
            Container.RegisterInstance<ISimpleDialogService>(dialogService);
            Container.RegisterType<LanguageService>(new ContainerControlledLifetimeManager());

            DispatcherUnhandledException += App_DispatcherUnhandledException;

            Container.Resolve<IDialogService>().ShowWindow(Container.Resolve<MainWindowViewModel>());
        }

        protected override void OnExit(ExitEventArgs e)
        {
            Container?.Resolve<ICommunicationService>().Dispose();

            base.OnExit(e);
        }

        /// <summary>
        /// Shows an exception that nothing else caught in the error report window and keeps the
        /// program running.
        /// </summary>
        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            e.Handled = true;

            var errorReportWindowViewModel = Container.Resolve<ErrorReportWindowViewModel>(new ParameterOverride("exception", e.Exception));

            Container.Resolve<IDialogService>().ShowDialog(errorReportWindowViewModel);
        }
    }
}
