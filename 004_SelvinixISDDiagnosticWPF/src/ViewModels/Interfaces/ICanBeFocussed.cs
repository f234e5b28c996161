/*
 * Lets a view model raise FocusRequested to ask that its view be focused.
 */
using System;

namespace Selvinix.ISD.Diagnostic.WPF.ViewModels.Interfaces
{
	internal interface ICanBeFocussed
	{
		event EventHandler FocusRequested;
	}
}
