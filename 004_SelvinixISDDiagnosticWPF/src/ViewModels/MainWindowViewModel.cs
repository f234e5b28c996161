/*
 * Backs a main diagnostic window and every detached window that shows part of the circuits. All
 * live instances share a static list, and a handler on that list keeps at least one instance
 * marked as master. When the connection comes up, only the master reloads every circuit and then
 * hands each detached window fresh objects for the circuits it showed before, matched by ID. The
 * teach data, error data and configuration windows each exist at most once per process in static
 * fields, whichever instance opened them. When a window closes, its circuits move to the first
 * remaining instance; if it is the last window and still connected, the user must confirm
 * quitting, which disconnects.
 */
using Selvinix.ISD.Diagnostic.Models;
using Selvinix.ISD.Diagnostic.Services;
using Selvinix.ISD.Diagnostic.WPF.Commands;
using Selvinix.ISD.Diagnostic.WPF.Helpers;
using Selvinix.ISD.Diagnostic.WPF.ViewModels.Interfaces;
using Selvinix.Utilities;
using Selvinix.Utilities.Services;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Unclassified.TxLib;
using Unity;
using Unity.Resolution;

namespace Selvinix.ISD.Diagnostic.WPF.ViewModels
{
	#region class MainWindowViewModel

	/// <summary>
	/// The view calls CanCloseView before closing and ViewClosed afterwards; raising CloseRequested
	/// asks the view to start that sequence.
	/// </summary>
	internal class MainWindowViewModel : BaseViewModel, ICanCloseViews, IWantToBeNotifiedWhenMyViewIsBeingClosed, IWantToBeNotifiedWhenMyViewHasBeenClosed
	{
		/// <summary>
		/// Live instances in creation order, typed as an ObservableCollection so the static
		/// constructor can react to every Add and Remove.
		/// </summary>
		private static readonly IList<MainWindowViewModel> _instances;
		/// <summary>
		/// Only ever increments, so instance IDs are not reused after a window closes.
		/// </summary>
		private static int _nextInstanceID;
		private readonly int _instanceID;
		/// <summary>
		/// Shared across all instances; null while the window is closed, reset by its Closed
		/// handler.
		/// </summary>
		private static TeachDataWindowViewModel _teachDataWindowViewModel;
		private static ErrorDataWindowViewModel _errorDataWindowViewModel;
		private static ConfigurationWindowViewModel _configurationWindowViewModel;
		private bool _showSensorCountDifferenceNotice;
		private bool _isMaster;
		/// <summary>
		/// Kept so ViewClosed can detach exactly this delegate from the static Tx.DictionaryChanged
		/// event.
		/// </summary>
		private readonly EventHandler _dictionaryChangedHandler;



		static MainWindowViewModel()
		{
			_instances = new ObservableCollection<MainWindowViewModel>();
			_nextInstanceID = 0;

			((INotifyCollectionChanged) _instances).CollectionChanged += (sender, e) =>
			{
				// Runs after every add and remove. If instances remain and none is master, the
				// first is promoted. Example: list [A master, B]; A closes and is removed; the
				// list is [B] with no master, so B becomes master.
				var firstInstance = _instances.FirstOrDefault();

				if (firstInstance != null)
				{
					if (!_instances.Any(instance => instance.IsMaster))
					{
						firstInstance.IsMaster = true;
					}
				}
			};
		}

		/// <summary>
		/// Unity uses this constructor when resolving the type; the four-argument overload is
		/// called directly for detached windows.
		/// </summary>
		[InjectionConstructor]
		public MainWindowViewModel(IDialogService dialogService, ICommunicationService communicationService, IUnityContainer container)
		{
			Title = Tx.T("SDI.Diagnostic.WPF:ViewModels.MainWindowViewModel.Title");
			// The title is re-translated whenever the language dictionary changes.
			Tx.DictionaryChanged += _dictionaryChangedHandler = (sender, e) => Title = Tx.T("SDI.Diagnostic.WPF:ViewModels.MainWindowViewModel.Title");

			DialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));
			CommunicationService = communicationService ?? throw new ArgumentNullException(nameof(communicationService));
			DIContainer = container ?? throw new ArgumentNullException(nameof(container));

			// Child view models come from the container; their events are wired here and drive the
			// properties and notices below.
			ConnectionViewModel = container.Resolve<ConnectionViewModel>();
			ConnectionViewModel.PropertyChanged += ConnectionViewModel_PropertyChanged;

			MachineInfoViewModel = container.Resolve<MachineInfoViewModel>();
			MachineInfoViewModel.PropertyChanged += MachineInfoViewModel_PropertyChanged;
			MachineInfoViewModel.WantsToShowConfigurationWindow += MachineInfoViewModel_WantsToShowConfigurationWindow;
			MachineInfoViewModel.WantsToShowSensorCountDifferenceNotice += MachineInfoViewModel_WantsToShowSensorCountDifferenceNotice;
			// Any change to this window's circuit list hides the sensor count notice.
			MachineInfoViewModel.Circuits.CollectionChanged += Circuits_CollectionChanged;

			LanguageSelectionViewModel = container.Resolve<LanguageSelectionViewModel>();

			QuitCommand = new RelayCommand(Quit, CanQuit);
			RenameAllCircuitsAndSensorsCommand = new RelayCommand(RenameAllCircuitsAndSensors, CanRenameAllCircuitsAndSensors);
			SaveCircuitAndSensorTextsCommand = new RelayCommand(SaveCircuitAndSensorTexts, CanSaveCircuitAndSensorTexts);
			LoadCircuitAndSensorTextsCommand = new RelayCommand(LoadCircuitAndSensorTexts, CanLoadCircuitAndSensorTexts);
			RefreshCircuitsCommand = new RelayCommand(RefreshCircuits, CanRefreshCircuits); ;
			ShowEditWindowForCircuitCommand = new RelayCommand<CircuitViewModel>(ShowEditWindowForCircuit, CanShowEditWindowForCircuit);
			ShowEditWindowForSelectedCircuitCommand = new RelayCommand(ShowEditWindowForSelectedCircuit, CanShowEditWindowForSelectedCircuit);
			ShowTeachDataWindowCommand = new RelayCommand(ShowTeachDataWindow, CanShowTeachDataWindow);
			ShowErrorDataWindowCommand = new RelayCommand(ShowErrorDataWindow, CanShowErrorDataWindow);
			ShowConfigurationWindowCommand = new RelayCommand(ShowConfigurationWindow, CanShowConfigurationWindow);
			ShowAboutWindowCommand = new RelayCommand(ShowAboutWindow, CanShowAboutWindow);
			ShowLicenseInfoWindowCommand = new RelayCommand(ShowLicenseInfoWindow, CanShowLicenseInfoWindow);
			ShowDebugWindowCommand = new RelayCommand(ShowDebugWindow, CanShowDebugWindow);
			ShowTriggerNotWithinSwitchOnRangeInfoCommand = new RelayCommand<SensorViewModel>(ShowTriggerNotWithinSwitchOnRangeInfo, CanShowTriggerNotWithinSwitchOnRangeInfo);
			ShowTurnOffConditionOfSafetyInputsHasBeenViolatedInfoCommand = new RelayCommand<SensorViewModel>(ShowTurnOffConditionOfSafetyInputsHasBeenViolatedInfo, CanShowTurnOffConditionOfSafetyInputsHasBeenViolatedInfo);

			// Every instance subscribes, but the handler acts only on the master, so one execution
			// opens one edit window when there is a single master.
			OpenCircuitEditWindowCommand.Executed += OpenCircuitEditWindowCommand_Executed;

			// Each instance starts as master; the detached-window overload clears this right
			// after.
			IsMaster = true;
			_instanceID = _nextInstanceID++;
			// Adding raises the static collection handler; as this instance is already master, it
			// changes nothing.
			_instances.Add(this);
		}

		/// <summary>
		/// Builds a detached window holding one circuit. The chained constructor has already
		/// registered the instance and made it master.
		/// </summary>
		public MainWindowViewModel(IDialogService dialogService, ICommunicationService communicationService, IUnityContainer container, CircuitViewModel circuit)
			: this(dialogService, communicationService, container)
		{
			if (circuit == null)
			{
				throw new ArgumentNullException(nameof(circuit));
			}

			// A detached window does not reload circuits on connect and does not open edit windows
			// for OpenCircuitEditWindowCommand.
			IsMaster = false;

			// Adding the circuit also raises Circuits_CollectionChanged, clearing the sensor count
			// notice.
			MachineInfoViewModel.Circuits.Add(circuit);
		}



		/// <summary>
		/// Decides whether this window may close. Any window may close while another instance
		/// exists, and the last one may close freely when disconnected.
		/// </summary>
		bool IWantToBeNotifiedWhenMyViewIsBeingClosed.CanCloseView()
		{
			if (_instances.Count > 1)
			{
				return true;
			}

			// Last window while connected: every edit window must agree to close, then the user
			// must confirm quitting.
			if (CommunicationService.IsConnected)
			{
				// Each open edit window is asked in turn. The first refusal aborts quitting, but
				// edit windows already closed in this loop stay closed.
				// A snapshot: a closed edit window leaves the list, at the latest while a later
				// window's question is shown.
				foreach (var viewModel in ViewModelsThatWantToTellIfTheyCanBeClosed.ToArray())
				{
					if (!viewModel.CanCloseView())
					{
						return false;
					}

					// An edit window that agreed is forced shut, skipping its own close question a
					// second time.
					if (viewModel is ICanOverrideCloseValues iCanOverrideCloseValuesViewModel)
					{
						iCanOverrideCloseValuesViewModel.CanCloseViewOverrideValue = true;
						iCanOverrideCloseValuesViewModel.Close();
					}
				}

				// The answer is compared with 0, the position of the Yes entry; any other answer
				// keeps the window open and the connection up.
				if (DialogService.AskUser(Tx.T("SDI.Diagnostic.WPF:ViewModels.MainWindowViewModel.Quit program dialog.Text"), new Dictionary<string, string>
				{
					{ Tx.T("SDI.Diagnostic.WPF:ViewModels.MainWindowViewModel.Quit program dialog.Answers.Yes.Title"), Tx.T("SDI.Diagnostic.WPF:ViewModels.MainWindowViewModel.Quit program dialog.Answers.Yes.Text") },
					{ Tx.T("SDI.Diagnostic.WPF:ViewModels.MainWindowViewModel.Quit program dialog.Answers.No.Title"), Tx.T("SDI.Diagnostic.WPF:ViewModels.MainWindowViewModel.Quit program dialog.Answers.No.Text") }
				}, Tx.T("SDI.Diagnostic.WPF:ViewModels.MainWindowViewModel.Quit program dialog.Title"), Tx.T("SDI.Diagnostic.WPF:ViewModels.MainWindowViewModel.Quit program dialog.Headline")) == 0)
				{
					// Disconnects before the last window closes, so the program does not quit with
					// a live connection.
					ConnectionViewModel.Disconnect();

					return true;
				}
				else
				{
					return false;
				}
			}
			else
			{
				return true;
			}
		}

		/// <summary>
		/// Cleanup after the view has closed; the order of steps matters for who becomes master.
		/// </summary>
		void IWantToBeNotifiedWhenMyViewHasBeenClosed.ViewClosed()
		{
			// Removal runs the static handler first; this instance is no longer in the list, so a
			// remaining instance is promoted if none is master.
			_instances.Remove(this);
			// The static events would otherwise keep the closed window's view model alive.
			Tx.DictionaryChanged -= _dictionaryChangedHandler;
			OpenCircuitEditWindowCommand.Executed -= OpenCircuitEditWindowCommand_Executed;
			// Circuits move to the first remaining instance. They are copied from a snapshot and
			// not removed from this instance's own collection.
			var replacementInstance = _instances.FirstOrDefault();

			if (replacementInstance != null)
			{
				foreach (var circuit in MachineInfoViewModel.Circuits.ToArray())
				{
					replacementInstance.MachineInfoViewModel.Circuits.Add(circuit);
				}
			}
			else
			{
				// Only when the last window closes is the shared error data window shut; teach and
				// configuration windows are left alone here.
				_errorDataWindowViewModel?.Close();
			}

			// Cleared only after removal, so the static handler never sees this closed instance as
			// a master.
			if (IsMaster)
			{
				IsMaster = false;
			}
		}

		/// <summary>
		/// Reacts only to IsConnected changes. As async void, any exception escaping the try block
		/// would not return to the caller.
		/// </summary>
		private async void ConnectionViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName != nameof(ConnectionViewModel.IsConnected))
			{
				return;
			}

			this.Log(LogLevel.Debug, "Der Verbindungszustand hat sich geändert: " + (ConnectionViewModel.IsConnected ? string.Empty : "nicht ") + "verbunden");

			// Its getter depends on IsConnected, so bindings must re-read it on every connection
			// change.
			OnPropertyChanged(nameof(ShowNoCircuitsAvailableInfo));

			if (((ConnectionViewModel) sender).IsConnected)
			{
				try
				{
					// Only the master reloads circuits; every instance, detached or not, refreshes
					// the timestamp.
					if (IsMaster)
					{
						ProgressViewModel.Text = Tx.T("SDI.Diagnostic.WPF:ViewModels.MainWindowViewModel.Loading circuits and sensors.Title");
						ProgressViewModel.Progress = 0d;
						ProgressViewModel.IsVisible = true;

						// Progress<T> posts callbacks to the context captured here, the UI thread.
						// When a value reaches 1, the bar stays visible 2 seconds, then hides.
						var progress = new Progress<double>(async value =>
						{
							this.Log(LogLevel.Debug, $"Fortschritt: {value * 100:N2} %");

							ProgressViewModel.Progress = value;

							if (value >= 1)
							{
								await System.Threading.Tasks.Task.Delay(2000);
								ProgressViewModel.IsVisible = false;
							}
						});

						// Old service data tabs are dropped before reloading;
						// MachineInfoViewModel_PropertyChanged adds a new one when the property
						// changes.
						foreach (var additionalTab in AdditionalTabs.OfType<ScrServiceDataWindowViewModel>().ToArray())
						{
							AdditionalTabs.Remove(additionalTab);
						}

						await MachineInfoViewModel.RefreshCircuitsAsync(progress);

						// Must follow the reload, because it matches detached windows' circuits
						// against the master's fresh list.
						RedistributeCircuitsToDetachedWindows();
					}

					await MachineInfoViewModel.RefreshTimestampAsync();
				}
				catch (Exception ex)
				{
					// On failure the error is shown, the progress bar hides after 3 seconds, and
					// the connection is dropped. Disconnecting raises IsConnected again and enters
					// the else branch below.
					await DialogService.ShowErrorAsync(
						Tx.T("SDI.Diagnostic.WPF:ViewModels.MainWindowViewModel.Error Messages.Data request error.Detailled text", "exceptionMessage", ex.ToDetailledString()),
						Tx.T("SDI.Diagnostic.WPF:ViewModels.MainWindowViewModel.Error Messages.Data request error.Title"),
						Tx.T("SDI.Diagnostic.WPF:ViewModels.MainWindowViewModel.Error Messages.Data request error.Text"));

					await System.Threading.Tasks.Task.Delay(3000);
					ProgressViewModel.IsVisible = false;

					ConnectionViewModel.Disconnect();
				}
			}
			else
			{
				// On disconnect the shared windows are closed; their Closed handlers reset the
				// static fields.
				_errorDataWindowViewModel?.Close();
				_teachDataWindowViewModel?.Close();
				_configurationWindowViewModel?.Close();
			}
		}

		/// <summary>
		/// After a reload the master holds every circuit. Each detached window gets back, by ID, the
		/// fresh objects for the circuits it showed before, and those move out of the master.
		/// </summary>
		private void RedistributeCircuitsToDetachedWindows()
		{
			// Snapshot of all other instances; the master itself is skipped.
			var otherInstances = _instances.Where(instance => instance != this).ToArray();

			foreach (var otherInstance in otherInstances)
			{
				// IDs are captured before clearing so the lost circuit objects can be matched.
				// Example: a window showed IDs [3, 5] and the master now holds 1–6; afterwards the
				// window holds 3 and 5, and the master holds 1, 2, 4, 6.
				var circuitIDs = otherInstance.MachineInfoViewModel.Circuits.Select(c => c.ID).ToList();

				// The window is emptied even if none of its IDs come back in the reload.
				otherInstance.MachineInfoViewModel.Circuits.Clear();

				// Iterates a copy because matched circuits are removed from the master's
				// collection inside the loop.
				foreach (var circuit in MachineInfoViewModel.Circuits.ToArray())
				{
					if (circuitIDs.Contains(circuit.ID))
					{
						otherInstance.MachineInfoViewModel.Circuits.Add(circuit);
						MachineInfoViewModel.Circuits.Remove(circuit);
						// Removing the ID means a second circuit with the same ID stays with the
						// master.
						circuitIDs.Remove(circuit.ID);
					}
				}
			}

			// A detached window whose circuits all vanished from the reload asks its view to
			// close.
			foreach (var otherInstance in otherInstances.Where(instance => !instance.MachineInfoViewModel.Circuits.Any()).ToArray())
			{
				otherInstance.OnCloseRequested();
			}
		}

		/// <summary>
		/// IsBusy changes re-raise ShowNoCircuitsAvailableInfo so bindings re-evaluate it after
		/// loading finishes.
		/// </summary>
		private void MachineInfoViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(MachineInfoViewModel.IsBusy))
			{
				OnPropertyChanged(nameof(ShowNoCircuitsAvailableInfo));
			}
			else if (e.PropertyName == nameof(MachineInfoViewModel.ScrServiceDataWindowViewModel))
			{
				// At most one service data tab is kept: any old one is removed and the current
				// one, if not null, is added.
				foreach (var additionalTab in AdditionalTabs.OfType<ScrServiceDataWindowViewModel>().ToArray())
				{
					AdditionalTabs.Remove(additionalTab);
				}

				if (MachineInfoViewModel.ScrServiceDataWindowViewModel != null)
				{
					AdditionalTabs.Add(MachineInfoViewModel.ScrServiceDataWindowViewModel);
				}
			}
		}

		private void MachineInfoViewModel_WantsToShowConfigurationWindow(object sender, EventArgs e)
		{
			// Routed through the command so the single-window logic of ShowConfigurationWindow
			// applies.
			ShowConfigurationWindowCommand.Execute(null);
		}

		private void MachineInfoViewModel_WantsToShowSensorCountDifferenceNotice(object sender, EventArgs e)
		{
			ShowSensorCountDifferenceNotice = true;
		}

		private void Circuits_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// Any add, remove or clear hides the notice, including changes made during
			// redistribution.
			ShowSensorCountDifferenceNotice = false;
		}

		private void TeachDataWindowViewModel_Closed(object sender, EventArgs e)
		{
			((TeachDataWindowViewModel)sender).Closed -= TeachDataWindowViewModel_Closed;
			_teachDataWindowViewModel = null;
		}

		private void ErrorDataWindowViewModel_Closed(object sender, EventArgs e)
		{
			((ErrorDataWindowViewModel)sender).Closed -= ErrorDataWindowViewModel_Closed;
			_errorDataWindowViewModel = null;
		}

		private void ConfigurationWindowViewModel_Closed(object sender, EventArgs e)
		{
			((ConfigurationWindowViewModel)sender).Closed -= ConfigurationWindowViewModel_Closed;
			_configurationWindowViewModel = null;
		}

		private void OpenCircuitEditWindowCommand_Executed(object sender, CircuitViewModel circuit)
		{
			// Only the master opens the edit window, so detached windows do not each open a copy.
			if (IsMaster)
			{
				ShowEditWindowForCircuitCommand.Execute(circuit);
			}
		}

		private void Quit(object parameter)
		{
			// The view then runs CanCloseView, which may still refuse.
			OnCloseRequested();
		}

		private bool CanQuit(object parameter)
		{
			return true;
		}

		/// <summary>
		/// Answer 0 renames every circuit and reloads the whole list; 1 renames only the selected
		/// circuit and refreshes it in place; any other answer does nothing.
		/// </summary>
		private async void RenameAllCircuitsAndSensors(object parameter)
		{
			IsBusy = true;

			try
			{
				// Negative progress values are logged as errors, all others as a percentage.
				var progress = new Progress<double>(value =>
				{
					if (value >= 0)
					{
						this.Log(LogLevel.Info, $"Fortschritt: {value * 100:N2} %");
					}
					else
					{
						this.Log(LogLevel.Error, $"Fehler!");
					}
				});

				var result = await DialogService.AskUserAsync(Tx.T("SDI.Diagnostic.WPF:ViewModels.MainWindowViewModel.Rename dialog.Text"), new Dictionary<string, string>
				{
					{ Tx.T("SDI.Diagnostic.WPF:ViewModels.MainWindowViewModel.Rename dialog.Answers.Yes, all.Title"), Tx.T("SDI.Diagnostic.WPF:ViewModels.MainWindowViewModel.Rename dialog.Answers.Yes, all.Text") },
					{ Tx.T("SDI.Diagnostic.WPF:ViewModels.MainWindowViewModel.Rename dialog.Answers.Yes, selected only.Title"), Tx.T("SDI.Diagnostic.WPF:ViewModels.MainWindowViewModel.Rename dialog.Answers.Yes, selected only.Text") },
					{ Tx.T("SDI.Diagnostic.WPF:ViewModels.MainWindowViewModel.Rename dialog.Answers.No.Title"), Tx.T("SDI.Diagnostic.WPF:ViewModels.MainWindowViewModel.Rename dialog.Answers.No.Text") }
				}, Tx.T("SDI.Diagnostic.WPF:ViewModels.MainWindowViewModel.Rename dialog.Title"), Tx.T("SDI.Diagnostic.WPF:ViewModels.MainWindowViewModel.Rename dialog.Headline"));

				var circuitAndSensorRenamer = new CircuitAndSensorRenamer();

				if (result == 0)
				{
					await circuitAndSensorRenamer.RenameAsync(MachineInfoViewModel.Circuits.Select(circuit => circuit.ModelObject), progress);

					// The full reload replaces circuit objects, so detached windows must be given
					// the new ones.
					await MachineInfoViewModel.RefreshCircuitsAsync(null);

					RedistributeCircuitsToDetachedWindows();
				}
				else if (result == 1)
				{
					var circuit = MachineInfoViewModel.SelectedCircuit;

					await circuitAndSensorRenamer.RenameAsync(circuit.ModelObject, progress);

					// The selected circuit keeps its object, so no redistribution is needed here.
					await circuit.RefreshCircuitAsync(null);

					await circuit.RefreshSensorsAsync(null);
				}
			}
			catch (Exception ex)
			{
				this.Log(ex, LogLevel.Error);

				await DialogService.ShowErrorAsync(
						Tx.T("SDI.Diagnostic.WPF:ViewModels.MainWindowViewModel.Error Messages.Renaming error.Detailled text", "exceptionMessage", ex.ToDetailledString()),
						Tx.T("SDI.Diagnostic.WPF:ViewModels.MainWindowViewModel.Error Messages.Renaming error.Title"),
						Tx.T("SDI.Diagnostic.WPF:ViewModels.MainWindowViewModel.Error Messages.Renaming error.Text"));
			}
			finally
			{
				// Cleared even after a failure, so commands gated on !IsBusy become available
				// again.
				IsBusy = false;
			}
		}

		private bool CanRenameAllCircuitsAndSensors(object parameter)
		{
			return
				CommunicationService.IsConnected &&
				MachineInfoViewModel.Circuits.Any() &&
				!IsBusy;
		}

		private void SaveCircuitAndSensorTexts(object parameter)
		{
			// ParameterOverride fills the constructor parameter named "circuits" with this
			// window's live collection, not a copy of it.
			var saveTextsWindowViewModel = DIContainer.Resolve<SaveTextsWindowViewModel>(new ParameterOverride("circuits", MachineInfoViewModel.Circuits));

			DialogService.ShowWindow(saveTextsWindowViewModel);
		}

		private bool CanSaveCircuitAndSensorTexts(object parameter)
		{
			return
				CommunicationService.IsConnected &&
				MachineInfoViewModel.Circuits.Any() &&
				!IsBusy;
		}

		private void LoadCircuitAndSensorTexts(object parameter)
		{
			var loadTextsWindowViewModel = DIContainer.Resolve<LoadTextsWindowViewModel>(new ParameterOverride("circuits", MachineInfoViewModel.Circuits));

			DialogService.ShowWindow(loadTextsWindowViewModel);
		}

		private bool CanLoadCircuitAndSensorTexts(object parameter)
		{
			return
				CommunicationService.IsConnected &&
				MachineInfoViewModel.Circuits.Any() &&
				!IsBusy;
		}

		/// <summary>
		/// Manual reload; unlike the connect path it reloads in any instance, not only the master.
		/// </summary>
		private async void RefreshCircuits(object parameter)
		{
			ProgressViewModel.Text = Tx.T("SDI.Diagnostic.WPF:ViewModels.MainWindowViewModel.Loading circuits and sensors.Title");
			ProgressViewModel.Progress = 0d;
			ProgressViewModel.IsVisible = true;
			
			try
			{
				var progress = new Progress<double>(async value =>
				{
					this.Log(LogLevel.Debug, $"Fortschritt: {value * 100:N2} %");

					ProgressViewModel.Progress = value;

					if (value >= 1)
					{
						await System.Threading.Tasks.Task.Delay(2000);
						ProgressViewModel.IsVisible = false;
					}
				});

				// Unlike the connect path, this does not disconnect on failure.
				await MachineInfoViewModel.RefreshCircuitsAsync(progress);

				RedistributeCircuitsToDetachedWindows();
			}
			catch (Exception ex)
			{
				await DialogService.ShowErrorAsync(
					Tx.T("SDI.Diagnostic.WPF:ViewModels.MainWindowViewModel.Error Messages.Data request error.Detailled text", "exceptionMessage", ex.ToDetailledString()),
					Tx.T("SDI.Diagnostic.WPF:ViewModels.MainWindowViewModel.Error Messages.Data request error.Title"),
					Tx.T("SDI.Diagnostic.WPF:ViewModels.MainWindowViewModel.Error Messages.Data request error.Text"));

				await System.Threading.Tasks.Task.Delay(3000);
				ProgressViewModel.IsVisible = false;
			}
			finally
			{
				// Asks WPF to re-query CanExecute on bound commands, since CanRefreshCircuits
				// depends on MachineInfoViewModel.IsBusy.
				System.Windows.Input.CommandManager.InvalidateRequerySuggested();
			}
		}

		private bool CanRefreshCircuits(object parameter)
		{
			// Uses MachineInfoViewModel.IsBusy, not this view model's own IsBusy.
			return
				ConnectionViewModel.IsConnected
				&& !MachineInfoViewModel.IsBusy;
		}

		private void ShowEditWindowForCircuit(CircuitViewModel circuit)
		{
			// The circuit's EditCommand puts the edit view model it creates into the wrapper's
			// Value.
			var editCircuitViewModelWrapper = new Wrapper<EditCircuitViewModel>();

			circuit.EditCommand.Execute(editCircuitViewModelWrapper);

			// Registered so CanCloseView asks it before the last window closes; the Closed handler
			// unregisters it.
			ViewModelsThatWantToTellIfTheyCanBeClosed.Add(editCircuitViewModelWrapper.Value);

			editCircuitViewModelWrapper.Value.Closed += (sender, e) =>
			{
				ViewModelsThatWantToTellIfTheyCanBeClosed.Remove(editCircuitViewModelWrapper.Value);
			};
		}

		private bool CanShowEditWindowForCircuit(CircuitViewModel circuit)
		{
			// Null circuit gives false; otherwise the circuit's own EditCommand decides.
			return circuit?.EditCommand.CanExecute(null) ?? false;
		}

		private void ShowEditWindowForSelectedCircuit(object parameter)
		{
			ShowEditWindowForCircuit(MachineInfoViewModel.SelectedCircuit);
		}

		private bool CanShowEditWindowForSelectedCircuit(object parameter)
		{
			return CanShowEditWindowForCircuit(MachineInfoViewModel?.SelectedCircuit);
		}

		private void ShowTeachDataWindow(object parameter)
		{
			// One teach data window per process; a second request focuses the existing one.
			if (_teachDataWindowViewModel == null)
			{
				_teachDataWindowViewModel = DIContainer.Resolve<TeachDataWindowViewModel>();

				_teachDataWindowViewModel.Closed += TeachDataWindowViewModel_Closed;

				DialogService.ShowWindow(_teachDataWindowViewModel);
			}
			else
			{
				_teachDataWindowViewModel.Focus();
			}
		}

		private bool CanShowTeachDataWindow(object parameter)
		{
			return ConnectionViewModel.IsConnected;
		}

		private void ShowErrorDataWindow(object parameter)
		{
			if (_errorDataWindowViewModel == null)
			{
				// The error collection service is built from the model objects of this instance's
				// circuits at the moment the window opens.
				var srfErrorCollectionService = DIContainer.Resolve<SRFErrorCollectionService>(
					new ParameterOverride("circuits", MachineInfoViewModel.Circuits.Select(circuit => circuit.ModelObject)),
					new ParameterOverride("dataRefreshService", MachineInfoViewModel.DataRefreshService));

				_errorDataWindowViewModel = DIContainer.Resolve<ErrorDataWindowViewModel>(
					new ParameterOverride("srfErrorCollectionService", srfErrorCollectionService));

				_errorDataWindowViewModel.Closed += ErrorDataWindowViewModel_Closed;

				DialogService.ShowWindow(_errorDataWindowViewModel);
			}
			else
			{
				_errorDataWindowViewModel.Focus();
			}
		}

		private bool CanShowErrorDataWindow(object parameter)
		{
			return ConnectionViewModel.IsConnected;
		}

		private void ShowConfigurationWindow(object parameter)
		{
			if (_configurationWindowViewModel == null)
			{
				_configurationWindowViewModel = DIContainer.Resolve<ConfigurationWindowViewModel>();

				_configurationWindowViewModel.Closed += ConfigurationWindowViewModel_Closed;

				DialogService.ShowWindow(_configurationWindowViewModel);
			}
			else
			{
				_configurationWindowViewModel.Focus();
			}
		}

		private bool CanShowConfigurationWindow(object parameter)
		{
			return ConnectionViewModel.IsConnected;
		}

		private void ShowAboutWindow(object parameter)
		{
			// Modal dialogs, created anew on each call, unlike the shared tool windows.
			DialogService.ShowDialog(DIContainer.Resolve<AboutWindowViewModel>());
		}

		private bool CanShowAboutWindow(object parameter)
		{
			return true;
		}

		private void ShowLicenseInfoWindow(object parameter)
		{
			DialogService.ShowDialog(DIContainer.Resolve<LicenseInfoWindowViewModel>());
		}

		private bool CanShowLicenseInfoWindow(object parameter)
		{
			return true;
		}

		private void ShowDebugWindow(object parameter)
		{
			// Not available
		}

		/// <summary>
		/// Always false, so controls bound to ShowDebugWindowCommand stay disabled.
		/// </summary>
		private bool CanShowDebugWindow(object parameter)
		{
			return false;
		}

		/// <summary>
		/// The sensor argument only matters for CanExecute; the message itself is the same for
		/// every sensor.
		/// </summary>
		private async void ShowTriggerNotWithinSwitchOnRangeInfo(SensorViewModel sensor)
		{
			await DialogService.ShowInfoAsync(Tx.T("SDI.Diagnostic.WPF:ViewModels.MainWindowViewModel.TriggerNotWithinSwitchOnRangeInfo.Text"),
				Tx.T("SDI.Diagnostic.WPF:ViewModels.MainWindowViewModel.TriggerNotWithinSwitchOnRangeInfo.Title"),
				Tx.T("SDI.Diagnostic.WPF:ViewModels.MainWindowViewModel.TriggerNotWithinSwitchOnRangeInfo.Headline"));
		}

		private bool CanShowTriggerNotWithinSwitchOnRangeInfo(SensorViewModel sensor)
		{
			// Null sensor gives false, so the info command is only available for a sensor with
			// this flag set.
			return sensor?.Data.IsTriggerNotWithinSwitchOnRange ?? false;
		}

		private async void ShowTurnOffConditionOfSafetyInputsHasBeenViolatedInfo(SensorViewModel sensor)
		{
			await DialogService.ShowInfoAsync(Tx.T("SDI.Diagnostic.WPF:ViewModels.MainWindowViewModel.TurnOffConditionOfSafetyInputsHasBeenViolatedInfo.Text"),
				Tx.T("SDI.Diagnostic.WPF:ViewModels.MainWindowViewModel.TurnOffConditionOfSafetyInputsHasBeenViolatedInfo.Title"),
				Tx.T("SDI.Diagnostic.WPF:ViewModels.MainWindowViewModel.TurnOffConditionOfSafetyInputsHasBeenViolatedInfo.Headline"));
		}

		private bool CanShowTurnOffConditionOfSafetyInputsHasBeenViolatedInfo(SensorViewModel sensor)
		{
			return sensor?.Data.HasTurnOffConditionOfSafetyInputsBeenViolated ?? false;
		}



		/// <summary>
		/// Edit windows opened from this instance that must agree before the last window may close.
		/// </summary>
		private ICollection<IWantToBeNotifiedWhenMyViewIsBeingClosed> ViewModelsThatWantToTellIfTheyCanBeClosed { get; } = new List<IWantToBeNotifiedWhenMyViewIsBeingClosed>();
		public ObservableCollection<ICanBeDisplayedAsTab> AdditionalTabs { get; } = new ObservableCollection<ICanBeDisplayedAsTab>();

		public ConnectionViewModel ConnectionViewModel { get; }
		public ProgressViewModel ProgressViewModel { get; } = new ProgressViewModel();
		public MachineInfoViewModel MachineInfoViewModel { get; }
		public LanguageSelectionViewModel LanguageSelectionViewModel { get; }

		public bool ShowNoCircuitsAvailableInfo
		{
			// True only when connected, circuits were requested, and none came back; false before
			// the first request.
			get => ConnectionViewModel.IsConnected && !MachineInfoViewModel.Circuits.Any() && MachineInfoViewModel.DidRequestCircuits;
		}

		public bool ShowSensorCountDifferenceNotice
		{
			get => _showSensorCountDifferenceNotice;
			private set
			{
				// Raises PropertyChanged only on an actual change.
				if (_showSensorCountDifferenceNotice == value)
				{
					return;
				}

				_showSensorCountDifferenceNotice = value;

				OnPropertyChanged(nameof(ShowSensorCountDifferenceNotice));
			}
		}

		public bool IsMaster
		{
			get => _isMaster;
			private set
			{
				if (_isMaster == value)
				{
					return;
				}

				_isMaster = value;

				OnPropertyChanged(nameof(IsMaster));
			}
		}

		public bool IsDebug { get; }

		public ICommand QuitCommand { get; }
		public ICommand RenameAllCircuitsAndSensorsCommand { get; }
		public ICommand SaveCircuitAndSensorTextsCommand { get; }
		public ICommand LoadCircuitAndSensorTextsCommand { get; }
		public ICommand RefreshCircuitsCommand { get; }
		public ICommand ShowEditWindowForSelectedCircuitCommand { get; }
		public ICommand ShowEditWindowForCircuitCommand { get; }
		public ICommand ShowTeachDataWindowCommand { get; }
		public ICommand ShowErrorDataWindowCommand { get; }
		public ICommand ShowConfigurationWindowCommand { get; }
		public ICommand ShowAboutWindowCommand { get; }
		public ICommand ShowLicenseInfoWindowCommand { get; }
		public ICommand ShowDebugWindowCommand { get; }
		public ICommand ShowTriggerNotWithinSwitchOnRangeInfoCommand { get; }
		public ICommand ShowTurnOffConditionOfSafetyInputsHasBeenViolatedInfoCommand { get; }

		private IDialogService DialogService { get; }
		private ICommunicationService CommunicationService { get; }
		private IUnityContainer DIContainer { get; }

		/// <summary>
		/// Raised by Quit and by redistribution for detached windows left without circuits.
		/// </summary>
		public event EventHandler CloseRequested;



		protected void OnCloseRequested()
		{
			CloseRequested?.Invoke(this, EventArgs.Empty);
		}
	}

	#endregion
}
