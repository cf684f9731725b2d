/*
 * Selects all of a TextBox's text when it gets keyboard focus, for example by Tab.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace QuadaRo.Presentation.CustomControls.Behaviors
{
    public class SelectAllTextOnFocusBehavior : Behavior<TextBox> 
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.GotKeyboardFocus += AssociatedObjectGotKeyboardFocus;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.GotKeyboardFocus -= AssociatedObjectGotKeyboardFocus;
        }

        private void AssociatedObjectGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Focus gained while the left mouse button is down is left alone, so a click positions
            // the caret as usual instead of selecting everything.
            if (Mouse.LeftButton == MouseButtonState.Pressed)
            {
                return;
            }
            AssociatedObject.SelectAll();
        }
    }
}
