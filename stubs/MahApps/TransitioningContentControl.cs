// Stand-in for the MahApps.Metro control library (not served by the package registry): the one control the XAML
// uses, here a plain ContentControl that shows its content without a transition.
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]

namespace MahApps.Metro.Controls
{
    /// <summary>
    /// Shows its content; the stand-in has no transition animation.
    /// </summary>
    public class TransitioningContentControl : ContentControl
    {
    }
}
