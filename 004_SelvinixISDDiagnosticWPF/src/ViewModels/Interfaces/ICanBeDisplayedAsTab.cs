/*
 * Lets a view model supply the Name it is shown under as a tab.
 */
namespace Selvinix.ISD.Diagnostic.WPF.ViewModels.Interfaces
{
	internal interface ICanBeDisplayedAsTab
	{
		string Name { get; }
	}
}
