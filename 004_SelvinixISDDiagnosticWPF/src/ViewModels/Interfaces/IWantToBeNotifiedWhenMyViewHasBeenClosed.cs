/*
 * Declares ViewClosed, a parameterless callback a view model implements for when its view closes.
 */
namespace Selvinix.ISD.Diagnostic.WPF.ViewModels.Interfaces
{
	internal interface IWantToBeNotifiedWhenMyViewHasBeenClosed
	{
		void ViewClosed();
	}
}
