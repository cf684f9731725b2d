/*
 * Shows a number as three text runs so that a chosen group of characters near its end is drawn
 * larger than the rest. The text comes either from Value, formatted with the "N" format to
 * Precision decimals, or from StringValue as given, and _showsStringValue remembers which one
 * changed last. UpdateDigitsParts cuts that text into the read-only LeadingDigits, MagnifiedDigits
 * and TrailingDigits. OnApplyTemplate binds the three template TextBlocks to those runs, scales
 * the font of the magnified and trailing runs, and can shift the smaller runs vertically against
 * the magnified one. Changes of Precision, MagnificationStartReverseIndex or MagnificationWidth
 * re-split the text at once.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using QuadaRo.Presentation.CustomControls.Converters;

namespace QuadaRo.Presentation.CustomControls
{
    /// <summary>
    /// OnApplyTemplate looks up each part by these names and binds it directly, so the template
    /// must supply all three as TextBlocks.
    /// </summary>
    [TemplatePart(Name="PART_TrailingDigits", Type=typeof(TextBlock))]
    [TemplatePart(Name="PART_LeadingDigits", Type=typeof(TextBlock))]
    [TemplatePart(Name="PART_MagnifiedDigits", Type=typeof(TextBlock))]
    public class VariableHeightNumberView : Control
    {
        #region Properties

        /// <summary>
        /// The number to show. A change marks Value as the text source and formats it with
        /// Precision. AffectsMeasure and AffectsRender make layout measure and draw the control
        /// again.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
          DependencyProperty.Register("Value",
                                      typeof(double),
                                      typeof(VariableHeightNumberView),
                                      new FrameworkPropertyMetadata(
                                          0.0,
                                          FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsRender,
                                          ValueChangedCallback
                                          )
                                      );
        public double Value
        {
            get { 
                return (double)GetValue(VariableHeightNumberView.ValueProperty); 
            }
            set { 
                SetValue(VariableHeightNumberView.ValueProperty, value); 
            }
        }

        /// <summary>
        /// Text shown as given, with no formatting and no check that it is numeric. A change marks
        /// StringValue as the text source until Value changes again. A null string clears all three
        /// runs.
        /// </summary>
        public static readonly DependencyProperty StringValueProperty =
          DependencyProperty.Register("StringValue",
                                      typeof(string),
                                      typeof(VariableHeightNumberView),
                                      new FrameworkPropertyMetadata(
                                          string.Empty,
                                          FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsRender,
                                          StringValueChangedCallback
                                          )
                                      );
        public string StringValue
        {
            get
            {
                return (string)GetValue(VariableHeightNumberView.StringValueProperty);
            }
            set
            {
                SetValue(VariableHeightNumberView.StringValueProperty, value);
            }
        }

        /// <summary>
        /// Number of decimals used by the "N" format. A change rounds Value and splits it again,
        /// unless StringValue was set last and the rounding leaves Value as it was.
        /// </summary>
        public static readonly DependencyProperty PrecisionProperty =
          DependencyProperty.Register("Precision",
                                      typeof(int),
                                      typeof(VariableHeightNumberView),
                                      new FrameworkPropertyMetadata(
                                          3,
                                          FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsRender,
                                          PrecisionChangedCallback
                                          )
                                      );
        public int Precision
        {
            get
            {
                return (int)GetValue(VariableHeightNumberView.PrecisionProperty);
            }
            set
            {
                SetValue(VariableHeightNumberView.PrecisionProperty, value);
            }
        }
        
        /// <summary>
        /// Passed together with the control's font size to FontSizeToMagnifiedFontSize for the
        /// magnified run. It has no change callback and reaches the display only through that
        /// binding.
        /// </summary>
        public static readonly DependencyProperty MagnificationProperty =
          DependencyProperty.Register("Magnification",
                                      typeof(double),
                                      typeof(VariableHeightNumberView),
                                      new FrameworkPropertyMetadata(
                                          4.0,
                                          FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsRender
                                          )
                                      );
        public double Magnification
        {
            get
            {
                return (double)GetValue(VariableHeightNumberView.MagnificationProperty);
            }
            set
            {
                SetValue(VariableHeightNumberView.MagnificationProperty, value);
            }
        }

        /// <summary>
        /// Number of characters at the end of the text that form the trailing run; the magnified
        /// run sits just before them. Example: "1,234.567" with index 1 and width 2 gives leading
        /// "1,234.", magnified "56" and trailing "7".
        /// </summary>
        public static readonly DependencyProperty MagnificationStartReverseIndexProperty =
          DependencyProperty.Register("MagnificationStartReverseIndex",
                                      typeof(int),
                                      typeof(VariableHeightNumberView),
                                      new FrameworkPropertyMetadata(
                                          1,
                                          FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsRender,
                                          MagnificationIndexChangedCallback
                                          )
                                      );
        public int MagnificationStartReverseIndex
        {
            get
            {
                return (int)GetValue(VariableHeightNumberView.MagnificationStartReverseIndexProperty);
            }
            set
            {
                SetValue(VariableHeightNumberView.MagnificationStartReverseIndexProperty, value);
            }
        }

        /// <summary>
        /// Number of characters in the magnified run; 0 puts the whole text into the leading run.
        /// </summary>
        public static readonly DependencyProperty MagnificationWidthProperty =
          DependencyProperty.Register("MagnificationWidth",
                                      typeof(int),
                                      typeof(VariableHeightNumberView),
                                      new FrameworkPropertyMetadata(
                                          2,
                                          FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsRender,
                                          MagnificationWidthChangedCallback
                                          )
                                      );
        public int MagnificationWidth
        {
            get
            {
                return (int)GetValue(VariableHeightNumberView.MagnificationWidthProperty);
            }
            set
            {
                SetValue(VariableHeightNumberView.MagnificationWidthProperty, value);
            }
        }

        /// <summary>
        /// Second font-size input for the trailing run, used like Magnification. The leading run
        /// gets no font-size binding from this class.
        /// </summary>
        public static readonly DependencyProperty TrailingMagnificationProperty =
          DependencyProperty.Register("TrailingMagnification",
                                      typeof(double),
                                      typeof(VariableHeightNumberView),
                                      new FrameworkPropertyMetadata(
                                          2.0,
                                          FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsRender
                                          )
                                      );
        public double TrailingMagnification
        {
            get
            {
                return (double)GetValue(VariableHeightNumberView.TrailingMagnificationProperty);
            }
            set
            {
                SetValue(VariableHeightNumberView.TrailingMagnificationProperty, value);
            }
        }

        /// <summary>
        /// Vertical placement of the trailing run relative to the magnified run, handed to
        /// MultipleToYOffset; Unmodified leaves the run without a transform. OnApplyTemplate reads
        /// it once to decide whether to build the transform. After that, only the binding follows
        /// later changes.
        /// </summary>
        public static readonly DependencyProperty TrailingPositionProperty =
          DependencyProperty.Register("TrailingPosition",
                                      typeof(SmallerDigitY),
                                      typeof(VariableHeightNumberView),
                                      new UIPropertyMetadata(SmallerDigitY.Center)
                                      );
        public SmallerDigitY TrailingPosition
        {
            get
            {
                return (SmallerDigitY)GetValue(VariableHeightNumberView.TrailingPositionProperty);
            }
            set
            {
                SetValue(VariableHeightNumberView.TrailingPositionProperty, value);
            }
        }

        /// <summary>
        /// Same as TrailingPosition, but for the leading run.
        /// </summary>
        public static readonly DependencyProperty LeadingPositionProperty =
          DependencyProperty.Register("LeadingPosition",
                                      typeof(SmallerDigitY),
                                      typeof(VariableHeightNumberView),
                                      new UIPropertyMetadata(SmallerDigitY.Center)
                                      );
        public SmallerDigitY LeadingPosition
        {
            get
            {
                return (SmallerDigitY)GetValue(VariableHeightNumberView.LeadingPositionProperty);
            }
            set
            {
                SetValue(VariableHeightNumberView.LeadingPositionProperty, value);
            }
        }

        /// <summary>
        /// Characters before the magnified run. The three digit properties are read-only to callers
        /// of the CLR properties, and in this class only UpdateDigitsParts writes them through the
        /// private setters. Each stays null until a callback first splits a text.
        /// </summary>
        public static readonly DependencyPropertyKey LeadingDigitsPropertyKey =
            DependencyProperty.RegisterReadOnly("LeadingDigits",
                                                        typeof(string),
                                                        typeof(VariableHeightNumberView),
                                                        new UIPropertyMetadata(null)
                                                        );
        public static readonly DependencyProperty LeadingDigitsProperty =
            LeadingDigitsPropertyKey.DependencyProperty;
        public string LeadingDigits
        {
            get { return (string)GetValue(VariableHeightNumberView.LeadingDigitsProperty); }
            private set { SetValue(VariableHeightNumberView.LeadingDigitsPropertyKey, value); }
        }

        public static readonly DependencyPropertyKey MagnifiedDigitsPropertyKey =
            DependencyProperty.RegisterReadOnly("MagnifiedDigits",
                                                        typeof(string),
                                                        typeof(VariableHeightNumberView),
                                                        new UIPropertyMetadata(null)
                                                        );
        public static readonly DependencyProperty MagnifiedDigitsProperty =
            MagnifiedDigitsPropertyKey.DependencyProperty;
        public string MagnifiedDigits
        {
            get { return (string)GetValue(VariableHeightNumberView.MagnifiedDigitsProperty); }
            private set { SetValue(VariableHeightNumberView.MagnifiedDigitsPropertyKey, value); }
        }

        /// <summary>
        /// The last MagnificationStartReverseIndex characters. This is null when that index is 0,
        /// or when the text is too short to leave a leading run.
        /// </summary>
        public static readonly DependencyPropertyKey TrailingDigitsPropertyKey =
            DependencyProperty.RegisterReadOnly("TrailingDigits",
                                                        typeof(string),
                                                        typeof(VariableHeightNumberView),
                                                        new UIPropertyMetadata(null)
                                                        );
        public static readonly DependencyProperty TrailingDigitsProperty =
            TrailingDigitsPropertyKey.DependencyProperty;
        public string TrailingDigits
        {
            get { return (string)GetValue(VariableHeightNumberView.TrailingDigitsProperty); }
            private set { SetValue(VariableHeightNumberView.TrailingDigitsPropertyKey, value); }
        }

        #endregion Properties

        #region Constructors

        static VariableHeightNumberView()
        {
            // This OverrideMetadata call tells the system that this element wants to provide a style that is different than its 
            // base class.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(VariableHeightNumberView), new FrameworkPropertyMetadata((typeof(VariableHeightNumberView))));
        }

        public VariableHeightNumberView()
        {
            // The control only displays text and is skipped by Tab navigation.
            this.IsTabStop = false;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // One converter instance of each kind is shared by all the bindings built below.
            IValueConverter sToVis = new StringContentToVisibility();
            IMultiValueConverter yOffsetConv  = new MultipleToYOffset();
            IMultiValueConverter fontSizeConv  = new FontSizeToMagnifiedFontSize();

            // Text and visibility of each run are bound to the same digit property, so the run's
            // visibility follows its text through StringContentToVisibility.
            var leading = this.GetTemplateChild("PART_LeadingDigits") as TextBlock;
            leading.SetBinding(TextBlock.TextProperty,
                               new Binding(VariableHeightNumberView.LeadingDigitsProperty.Name) { Source = this }
                               );
            leading.SetBinding(TextBlock.VisibilityProperty,
                               new Binding(VariableHeightNumberView.LeadingDigitsProperty.Name) { Source = this, Converter = sToVis }
                               );

            var magnified = this.GetTemplateChild("PART_MagnifiedDigits") as TextBlock;
            magnified.SetBinding(TextBlock.TextProperty,
                               new Binding(VariableHeightNumberView.MagnifiedDigitsProperty.Name) { Source = this }
                               );
            magnified.SetBinding(TextBlock.VisibilityProperty,
                               new Binding(VariableHeightNumberView.MagnifiedDigitsProperty.Name) { Source = this, Converter = sToVis }
                               );
            {
                // The magnified font size has two inputs: the control's own FontSize, reached
                // through RelativeSource.TemplatedParent because this TextBlock lives in the
                // control's template, and Magnification. The bare braces let the trailing block
                // reuse the name mBind.
                var mBind = new MultiBinding() { Converter = fontSizeConv };
                mBind.Bindings.Add(new Binding() { RelativeSource = RelativeSource.TemplatedParent, Path = new PropertyPath(TextBlock.FontSizeProperty) } );
                mBind.Bindings.Add(new Binding(VariableHeightNumberView.MagnificationProperty.Name) { Source = this });
                magnified.SetBinding(TextBlock.FontSizeProperty,
                                     mBind
                                     );
            }

            var trailing = this.GetTemplateChild("PART_TrailingDigits") as TextBlock;
            trailing.SetBinding(TextBlock.TextProperty,
                               new Binding(VariableHeightNumberView.TrailingDigitsProperty.Name) { Source = this }
                               );
            trailing.SetBinding(TextBlock.VisibilityProperty,
                               new Binding(VariableHeightNumberView.TrailingDigitsProperty.Name) { Source = this, Converter = sToVis }
                               );
            {
                // Same as for the magnified run, with TrailingMagnification as the second input.
                var mBind = new MultiBinding() { Converter = fontSizeConv };
                mBind.Bindings.Add(new Binding() { RelativeSource = RelativeSource.TemplatedParent, Path = new PropertyPath(TextBlock.FontSizeProperty) });
                mBind.Bindings.Add(new Binding(VariableHeightNumberView.TrailingMagnificationProperty.Name) { Source = this });
                trailing.SetBinding(TextBlock.FontSizeProperty,
                                     mBind
                                     );
            }

            // The position is read once per template application. With Unmodified no transform is
            // created, so switching away from Unmodified later has no effect until the template is
            // applied again.
            if (this.TrailingPosition != SmallerDigitY.Unmodified)
            {
                // Top alignment anchors the run at the top of its slot, and the TranslateTransform
                // below then moves it by the computed Y.
                trailing.VerticalAlignment = VerticalAlignment.Top;
                var translate_trailing_bind = new MultiBinding()
                {
                    Converter = yOffsetConv
                };
                // A Binding with a Source and no Path yields the object itself, so the converter
                // receives the magnified and trailing TextBlocks, not values taken from them.
                translate_trailing_bind.Bindings.Add(new Binding() { Source = magnified });
                translate_trailing_bind.Bindings.Add(new Binding() { Source = trailing });
                // TrailingPosition is binding to this.
                translate_trailing_bind.Bindings.Add(new Binding(VariableHeightNumberView.TrailingPositionProperty.Name)
                {
                    Source = this
                });

                // A render transform moves the drawn text without changing the layout slot the run
                // occupies.
                var translate = new TranslateTransform();

                BindingOperations.SetBinding(translate, TranslateTransform.YProperty, translate_trailing_bind);

                trailing.RenderTransform = translate;
            }

            if (this.LeadingPosition != SmallerDigitY.Unmodified)
            {
                leading.VerticalAlignment = VerticalAlignment.Top;
                var translate_leading_bind = new MultiBinding()
                {
                    Converter = yOffsetConv
                };
                // Same inputs as for the trailing run: the magnified TextBlock, the leading
                // TextBlock and LeadingPosition.
                translate_leading_bind.Bindings.Add(new Binding() { Source = magnified });
                translate_leading_bind.Bindings.Add(new Binding() { Source = leading });
                // LeadingPosition is binding to this.
                translate_leading_bind.Bindings.Add(new Binding(VariableHeightNumberView.LeadingPositionProperty.Name)
                {
                    Source = this
                });

                var translate = new TranslateTransform();

                BindingOperations.SetBinding(translate, TranslateTransform.YProperty, translate_leading_bind);

                leading.RenderTransform = translate;
            }
        }
        #endregion Constructors

        #region Enums

        /// <summary>
        /// Where a smaller run is placed vertically against the magnified run. Unmodified means no
        /// transform is attached; the other values are handed to MultipleToYOffset.
        /// </summary>
        public enum SmallerDigitY
        {
            Unmodified,
            Top,
            Bottom,
            Center
        }

        #endregion Enums

        #region Methods

        /// <summary>
        /// True while StringValue, not Value, was set last, so that a change of the magnification
        /// index or width splits it again rather than the formatted Value.
        /// </summary>
        private bool _showsStringValue;

        /// <summary>
        /// The "N" format uses the current culture, so group and decimal separators vary.
        /// </summary>
        static void ValueChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var view = d as VariableHeightNumberView;
            view._showsStringValue = false;

            // Doubled braces are literal, so Precision 3 builds "{0:N3}", and 1234.5678 then
            // formats as "1,234.568" under an English culture.
            var format = String.Format("{{0:N{0}}}", view.Precision);
            var sValue = String.Format(format, view.Value);

            // Index and width are read from the properties because only Value changed.
            UpdateDigitsParts(view, sValue, view.MagnificationStartReverseIndex, view.MagnificationWidth);
        }

        static void StringValueChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var view = d as VariableHeightNumberView;
            // The string is split unformatted, so any grouping or decimal places must already be
            // in it.
            view._showsStringValue = true;

            UpdateDigitsParts(view, view.StringValue, view.MagnificationStartReverseIndex, view.MagnificationWidth);
        }

        static void PrecisionChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var view = d as VariableHeightNumberView;

            // Math.Round accepts only 0 to 15 digits, so a Precision outside that range throws
            // here.
            var newVal = (int)e.NewValue;
            // Setting Value here raises ValueChangedCallback only when the rounded value differs
            // from the old one, so the formatted Value is split again here for the new Precision.
            view.Value = Math.Round(view.Value, newVal);
            // Example: Value 2.5 with Precision going from 3 to 2 rounds to 2.5, which raises no
            // change, so this call formats "2.50". Value 2.718 rounds to 2.72, which already ran
            // ValueChangedCallback and cleared the flag, so the split runs twice. The rounded
            // number is written back into Value, so a later larger Precision pads with zeros: 2.72
            // at Precision 3 shows "2.720".
            if (!view._showsStringValue)
            {
                ValueChangedCallback(d, e);
            }
        }


        static void MagnificationIndexChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var view = d as VariableHeightNumberView;
            // By the time this runs the property already holds this new value; e.NewValue is
            // simply read directly.
            var newVal = (int)e.NewValue;

            var format = String.Format("{{0:N{0}}}", view.Precision);
            // Rebuilds the same text that the last Value or StringValue change produced, then
            // splits it with the new index.
            var sValue = view._showsStringValue ? view.StringValue : String.Format(format, view.Value);

            UpdateDigitsParts(view, sValue, newVal, view.MagnificationWidth);
        }

        static void MagnificationWidthChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var view = d as VariableHeightNumberView;
            var newVal = (int)e.NewValue;

            var format = String.Format("{{0:N{0}}}", view.Precision);
            // As for the index, the last source text is rebuilt and split with the new width.
            var sValue = view._showsStringValue ? view.StringValue : String.Format(format, view.Value);

            UpdateDigitsParts(view, sValue, view.MagnificationStartReverseIndex, newVal);
        }

        /// <summary>
        /// Cuts svalue into three runs counting from its end: the last startindex characters are
        /// trailing, and the width characters before them are magnified. Example with "12.345",
        /// width 2, startindex 1: 6 - 2 - 1 = 3, giving leading "12.", magnified "34" and trailing
        /// "5".
        /// </summary>
        static void UpdateDigitsParts(VariableHeightNumberView view, String svalue, int startindex, int width)
        {
            if (svalue == null)
            {
                view.LeadingDigits = null;
                view.MagnifiedDigits = null;
                view.TrailingDigits = null;
                return;
            }
            // Width 0 shows the whole text unmagnified in the leading run, whatever startindex is.
            if (width == 0)
            {
                view.LeadingDigits = svalue;
                view.MagnifiedDigits = null;
                view.TrailingDigits = null;
                return;
            }
            // When the string is not longer than width plus startindex, the whole string is
            // magnified and there is no trailing part.
            if (svalue.Length - width - startindex <= 0)
            {
                // Example: "0.5" with width 2 and startindex 1 gives 3 - 2 - 1 = 0, so all of
                // "0.5" is magnified even though startindex asks for a trailing character.
                view.LeadingDigits = null;
                view.MagnifiedDigits = svalue;
                view.TrailingDigits = null;
                return;
            }
            else
            {
                // From here on at least one character is left for the leading run.
                view.LeadingDigits = svalue.Substring(0, svalue.Length - width - startindex);
                view.MagnifiedDigits = svalue.Substring(svalue.Length - width - startindex, width);
            }

            // With startindex 0 the magnified run ends the text, so there is no trailing run.
            if (startindex == 0)
            {
                view.TrailingDigits = null;
                return;
            }
            // The trailing run is the last startindex characters, directly after the magnified
            // run.
            view.TrailingDigits = svalue.Substring(svalue.Length - startindex, startindex);
        }
        
        #endregion Methods
    }
}
