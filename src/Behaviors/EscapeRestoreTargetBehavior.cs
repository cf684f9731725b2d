/*
 * Restores a UI element's displayed value from its binding source when Escape is pressed, dropping
 * edits not yet pushed. The key handler is hooked on attach and removed on detach. On Escape it
 * reads the attached DProperty from the associated element and calls UpdateTarget on that
 * property's binding expression, which rereads the source value into the element.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace QuadaRo.Presentation.CustomControls.Behaviors
{
    public class EscapeRestoreTargetBehavior : Behavior<UIElement>
    {
        private void DoUpdateTarget()
        {
            // This uses AssociatedObject rather than the key event's source, so DProperty must be
            // set on the element the behavior is attached to.
            UIElement element = AssociatedObject;
            if (element == null || (GetDProperty(element) == null)) return;

            var binding = BindingOperations.GetBindingExpression(element, GetDProperty(element));
            if (binding != null)
            {
                binding.UpdateTarget();
            }
        }

        #region DProperty

        /// <summary>
        /// The default is TextBox.Text, so on a TextBox Escape restores the text without any
        /// setting.
        /// </summary>
        public static readonly DependencyProperty DPropertyProperty =
            DependencyProperty.RegisterAttached(
                "DProperty",
                typeof(DependencyProperty),
                typeof(EscapeRestoreTargetBehavior),
                new UIPropertyMetadata(TextBox.TextProperty)
            );

        public static DependencyProperty GetDProperty(DependencyObject obj)
        {
            return (DependencyProperty)obj.GetValue(DPropertyProperty);
        }

        public static void SetDProperty(DependencyObject obj, DependencyProperty value)
        {
            obj.SetValue(DPropertyProperty, value);
        }

        #endregion

        /// <summary>
        /// Called after the behavior is attached to an AssociatedObject.
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.PreviewKeyDown += new KeyEventHandler(AssociatedObject_PreviewKeyDown);
        }
        /// <summary>
        /// Called when the behavior is being detached from its AssociatedObject, but before it has actually occurred.
        /// </summary>
        protected override void OnDetaching()
        {
            AssociatedObject.PreviewKeyDown -= new KeyEventHandler(AssociatedObject_PreviewKeyDown);
        }

        void AssociatedObject_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                DoUpdateTarget();
            }
        }
    }
}
