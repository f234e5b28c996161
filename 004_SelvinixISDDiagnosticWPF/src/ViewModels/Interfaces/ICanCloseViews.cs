/*
 * Lets a view model raise CloseRequested to ask that its view be closed.
 */
using System;

namespace Selvinix.ISD.Diagnostic.WPF.ViewModels.Interfaces
{
	internal interface ICanCloseViews
	{
		event EventHandler CloseRequested;
	}
}
