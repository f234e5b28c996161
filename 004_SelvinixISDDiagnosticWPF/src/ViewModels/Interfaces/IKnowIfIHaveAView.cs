/*
 * Combines the view-loaded and view-closed callbacks with a read-only HasView flag.
 */
namespace Selvinix.ISD.Diagnostic.WPF.ViewModels.Interfaces
{
	internal interface IKnowIfIHaveAView : IWantToBeNotifiedWhenMyViewHasBeenLoaded, IWantToBeNotifiedWhenMyViewHasBeenClosed
	{
		bool HasView { get; }
	}
}
