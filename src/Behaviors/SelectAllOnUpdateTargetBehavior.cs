/*
 * Selects all of a TextBox's text each time one of its bindings writes a new value into it.
 * TargetUpdated is raised only for bindings that set NotifyOnTargetUpdated, so other bindings do
 * not trigger the selection.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Interactivity;

namespace QuadaRo.Presentation.CustomControls.Behaviors
{
    public class SelectAllOnUpdateTargetBehavior : Behavior<TextBox>
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.TargetUpdated += AssociatedObject_TargetUpdated;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.TargetUpdated -= AssociatedObject_TargetUpdated;
        }

        private void AssociatedObject_TargetUpdated(object sender, DataTransferEventArgs e)
        {
            AssociatedObject.SelectAll();
        }
    }
}
