namespace Selvinix.ISD.Diagnostic.WPF.ViewModels.Interfaces
{
    /// <summary>
    /// Denotes that a viewmodel class can override the close methods
    /// as well as the IWantToBeNotifiedWhenMyViewIsBeingClosed methods and values within
    /// them.
    /// </summary>
	internal interface ICanOverrideCloseValues : ICanCloseViews, IWantToBeNotifiedWhenMyViewIsBeingClosed
	{
        /// <summary>
        /// Close the parent view of this object.
        /// </summary>
		void Close();

        /// <summary>
        /// Gets or sets the override value of the CanCloseView method.
        /// </summary>
        bool? CanCloseViewOverrideValue { get; set; }
	}
}
