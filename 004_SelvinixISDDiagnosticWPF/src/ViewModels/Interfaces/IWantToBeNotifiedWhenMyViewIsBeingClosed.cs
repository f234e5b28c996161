namespace Selvinix.ISD.Diagnostic.WPF.ViewModels.Interfaces
{
	/// <summary>
	/// Asked before a view closes; returning false keeps the view open.
	/// </summary>
	internal interface IWantToBeNotifiedWhenMyViewIsBeingClosed
	{
		/// <summary>
		/// Can close the view in which this viewmodel is a datacontext.
		/// </summary>
		/// <returns>True if the view can close.</returns>
		bool CanCloseView();
	}
}
