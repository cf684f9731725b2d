using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;
using System.Text.RegularExpressions;

namespace QuadaRo.Presentation.CustomControls.Behaviors
{
    /// <summary>
    /// Rejects typing, Space and pasting when the text that would result does not match the Mask
    /// regex. Deleting characters is not checked.
    /// </summary>
    public class MaskedTextBoxBehavior : Behavior<TextBox>
    {
        #region "Pprivate static DependancyPropertyKeys."

        /// <summary>
        /// Holds the compiled Regex built from Mask. It is read-only so it can only change through
        /// Mask.
        /// </summary>
        private static readonly DependencyPropertyKey _maskExpressionPropertyKey
          = DependencyProperty.RegisterAttachedReadOnly("MaskExpression",
          typeof(Regex), typeof(MaskedTextBoxBehavior), new FrameworkPropertyMetadata());

        #endregion

        #region "Public static DependancyProperties."

        /// <summary>
        /// Read access to the MaskExpressionProperty DependancyProperty.
        /// </summary>
        public static readonly DependencyProperty MaskExpressionProperty = _maskExpressionPropertyKey.DependencyProperty;

        /// <summary>
        /// Assign this attached property to masked TextBoxes as a regular expression designating valid input.
        /// </summary>
        public static readonly DependencyProperty MaskProperty =
                DependencyProperty.RegisterAttached("Mask", typeof(string), typeof(MaskedTextBoxBehavior),
                                                        new FrameworkPropertyMetadata(OnMaskChanged));

        #endregion

        #region "Methods."

        /// <summary>
        /// Gets the mask DependancyProperty.
        /// </summary>
        public static string GetMask(DependencyObject obj)
        {
            return (string)obj.GetValue(MaskProperty);
        }

        /// <summary>
        /// Sets the mask DependancyProperty.
        /// </summary>
        public static void SetMask(DependencyObject obj, string value)
        {
            obj.SetValue(MaskProperty, value);
        }

        /// <summary>
        /// OnMaskChanged.
        /// </summary>
        private static void OnMaskChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            var textBox = dependencyObject as TextBox;
            if (textBox != null)
            {
                // A non-string value, including null, clears both the mask and the compiled
                // expression, so all input is then accepted.
                if (e.NewValue is string)
                {
                    var mask = (string)e.NewValue;
                    textBox.SetValue(MaskProperty, mask);
                    // IgnorePatternWhitespace makes unescaped spaces in the mask insignificant. A
                    // literal space must be escaped. An invalid pattern throws here.
                    SetMaskExpression(textBox,
                      new Regex(mask, RegexOptions.Compiled | RegexOptions.IgnorePatternWhitespace));
                }
                else
                {
                    textBox.ClearValue(MaskProperty);
                    textBox.ClearValue(_maskExpressionPropertyKey);
                }
            }
        }

        /// <summary>
        /// Gets the MaskExpress read-only attached property from a given DependencyObject.
        /// </summary>
        public static Regex GetMaskExpression(TextBox textBox)
        {
            if (textBox == null)
            {
                throw new ArgumentNullException("textBox");
            }
            return textBox.GetValue(MaskExpressionProperty) as Regex;
        }

        /// <summary>
        /// Sets the MaskExpress read-only attached property on a given DependencyObject.
        /// </summary>
        private static void SetMaskExpression(TextBox textBox, Regex regex)
        {
            textBox.SetValue(_maskExpressionPropertyKey, regex);
        }

        /// <summary>
        /// Called after the behavior is attached to an AssociatedObject.
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.PreviewTextInput += AssociatedObject_PreviewTextInput;
            AssociatedObject.PreviewKeyDown += AssociatedObject_PreviewKeyDown;
            DataObject.AddPastingHandler(AssociatedObject, OnClipboardPaste);
        }

        /// <summary>
        /// Called when the behavior is being detached from its AssociatedObject, but before it has actually occurred.
        /// </summary>
        protected override void OnDetaching()
        {
            // Clearing Mask fires OnMaskChanged, which clears the expression once more.
            AssociatedObject.ClearValue(_maskExpressionPropertyKey);
            AssociatedObject.ClearValue(MaskProperty);
            AssociatedObject.PreviewKeyDown -= AssociatedObject_PreviewKeyDown;
            AssociatedObject.PreviewTextInput -= AssociatedObject_PreviewTextInput;
            DataObject.RemovePastingHandler(AssociatedObject, OnClipboardPaste);
        }

        /// <summary>
        /// Handles the PreviewTextInput event for the AssociatedObject.
        /// </summary>
        void AssociatedObject_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            // We always make "IsHandled" to true if the result doesn't match the masked input.
            if (textBox != null && !Validate(textBox, e.Text))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Handles the PreviewKeyDown event for the AssociatedObject.
        /// </summary>
        void AssociatedObject_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            // Space does not always arrive through PreviewTextInput, so it is checked separately
            // on key down.
            if (textBox != null && (e.Key == Key.Space && !Validate(textBox, " ")))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Handles the clipboard past check.
        /// </summary>
        private static void OnClipboardPaste(object sender, DataObjectPastingEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            // A paste of non-string or empty data is let through without checking.
            string pastedText = e.SourceDataObject.GetData(e.FormatToApply) as string;

            if (textBox != null && !string.IsNullOrEmpty(pastedText))
            {
                if (!Validate(textBox, pastedText))
                {
                    // Pasted text doesn't match the mask, cancel the paste command.
                    e.CancelCommand();
                }
            }
        }

        /// <summary>
        /// Validate the text being passed in with the regular Expression or return true if there is no regular Expression defined.
        /// </summary>
        private static bool Validate(TextBox tb, string newContent)
        {
            // Builds the text as it would look after the input, replacing the selection if there
            // is one, and otherwise inserting at the caret.
            string completeText = string.Empty;

            if (!string.IsNullOrEmpty(tb.SelectedText))
            {
                //Replace the text at the selected zone :
                string tbBeforeSelection = tb.Text.Substring(0, tb.SelectionStart);
                string tbAfterSelection = tb.Text.Substring(tb.SelectionStart + tb.SelectionLength, 
                    tb.Text.Length - (tb.SelectionStart + tb.SelectionLength));
                completeText = tbBeforeSelection + newContent + tbAfterSelection;
            }
            else
            {
                //Insert inline :
                int curIdx = Math.Min(tb.CaretIndex, tb.Text.Length);
                string tbBeforeCaretIndex = tb.Text.Substring(0, curIdx);
                string tbAfterCaretIndex = tb.Text.Substring(curIdx, 
                    tb.Text.Length - curIdx);
                completeText = tbBeforeCaretIndex + newContent + tbAfterCaretIndex ;
            }

            // Validate mask.
            var maskExpression = GetMaskExpression(tb);
            // The pattern is matched with IsMatch, so it must be anchored to constrain the whole
            // text.
            if (maskExpression != null)
            {
                if (maskExpression.IsMatch(completeText))
                {
                    return true;
                }
                return false;
            }
            return true;
        }

        #endregion
    }
}
