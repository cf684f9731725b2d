/*
 * Pushes a bound value from a UI element back to its binding source when Return is pressed. The
 * key handler is hooked on attach and removed on detach. On Return it takes the element that
 * raised the key event and reads the attached DProperty from that element to learn which
 * dependency property to push. It then calls UpdateSource on that property's binding expression.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace QuadaRo.Presentation.CustomControls.Behaviors
{
    public class EnterUpdateSourceBehavior : Behavior<UIElement>
    {
        private void DoUpdateSource(object source)
        {
            // The element comes from the routed event's Source, so it can be a child of the
            // associated element, and DProperty is read from that child. A source that is not a
            // UIElement, or a null DProperty, ends the call with nothing pushed.
            var element = source as UIElement;
            if (element == null || (GetDProperty(element) == null))
            {
                return;
            }

            var binding = BindingOperations.GetBindingExpression(element, GetDProperty(element));
            if (binding != null)
            {
                binding.UpdateSource();
            }
        }

        #region DProperty

        /// <summary>
        /// Names the dependency property whose binding is pushed; the default is TextBox.Text, so a
        /// TextBox needs no setting.
        /// </summary>
        public static readonly DependencyProperty DPropertyProperty =
            DependencyProperty.RegisterAttached(
                "DProperty",
                typeof(DependencyProperty),
                typeof(EnterUpdateSourceBehavior),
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
            // Handled is never set, so Return still reaches the element after the push.
            if (e.Key == Key.Return)
            {
                DoUpdateSource(e.Source);
            }
        }
    }
}
