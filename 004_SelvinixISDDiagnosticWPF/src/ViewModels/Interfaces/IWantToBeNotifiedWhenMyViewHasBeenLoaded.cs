/*
 * Declares ViewLoaded, a parameterless callback a view model implements for when its view loads.
 */
namespace Selvinix.ISD.Diagnostic.WPF.ViewModels.Interfaces
{
	internal interface IWantToBeNotifiedWhenMyViewHasBeenLoaded
	{
		void ViewLoaded();
	}
}
