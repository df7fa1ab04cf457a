using System.Windows;
using System.Windows.Input;

namespace Aspen.Extensions
{
    /// <summary>
    /// Focus helpers for focus scopes.
    /// </summary>
    public static class EnhancedFocusScope
    {
        /// <summary>
        /// Gives keyboard focus to the focused element of the scope, else to the scope itself.
        /// </summary>
        /// <param name="scope">The focus scope.</param>
        public static void SetFocusOnActiveElementInScope(DependencyObject scope)
        {
            Keyboard.Focus(FocusManager.GetFocusedElement(scope) ?? scope as IInputElement);
        }
    }
}
