using System.Windows;
using System.Windows.Controls;

namespace Selvinix.Controls
{
    /// <summary>
    /// Extension methods for <see cref="VisualState"/>.
    /// </summary>
    public static class VisualStateExtensions
    {
        /// <summary>
        /// Switches <paramref name="control"/> to <paramref name="state"/>. The state groups are
        /// looked up on the control itself and, where it does not hold the state, on its content
        /// (a user control keeps them on its root element, such as its main grid).
        /// </summary>
        public static void Activate(this VisualState state, FrameworkElement control, bool useTransitions)
        {
            FrameworkElement stateGroupsRoot = control;

            if (!HoldsState(control, state) && control is ContentControl contentControl
                && contentControl.Content is FrameworkElement content)
            {
                stateGroupsRoot = content;
            }

            VisualStateManager.GoToElementState(stateGroupsRoot, state.Name, useTransitions);
        }

        static bool HoldsState(FrameworkElement element, VisualState state)
        {
            foreach (VisualStateGroup group in VisualStateManager.GetVisualStateGroups(element))
            {
                if (group.States.Contains(state))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
