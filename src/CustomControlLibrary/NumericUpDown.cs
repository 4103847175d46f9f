/*
 * A WPF spinner control holding a decimal Value that is always clamped to Minimum and Maximum,
 * edited through a text box and two repeat buttons. Each parsable keystroke pushes the typed
 * number into Value at once. The typing flag stops the change callback from rewriting the text
 * mid-edit. Losing focus or pressing Return reformats the text from Value. Changing the range
 * re-coerces Value, and each Value change raises the bubbling ValueChanged routed event.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace CustomControlLibrary
{
    /// <summary>
    /// 数値入力コントロール（テキストボックス＋上下ボタン）
    /// </summary>
    public class NumericUpDown : UserControl
    {
        /// <summary>
        /// Two-way binding is the default, and CoerceValue runs before OnValueChanged, so bound
        /// sources only ever receive in-range values.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof(decimal), typeof(NumericUpDown),
            new FrameworkPropertyMetadata(0m, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged, CoerceValue));

        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(
            "Minimum", typeof(decimal), typeof(NumericUpDown), new FrameworkPropertyMetadata(0m, OnRangeChanged));

        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(
            "Maximum", typeof(decimal), typeof(NumericUpDown), new FrameworkPropertyMetadata(100m, OnRangeChanged));

        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent(
            "ValueChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<decimal>), typeof(NumericUpDown));

        private readonly TextBox textBox = new TextBox();
        private bool typing;

        public NumericUpDown()
        {
            RepeatButton upButton = new RepeatButton() { Content = "▲", FontSize = 7 };
            RepeatButton downButton = new RepeatButton() { Content = "▼", FontSize = 7 };
            // Increments pass through coercion, so at Maximum (100 by default) another click
            // leaves Value at 100.
            upButton.Click += (s, e) => Value++;
            downButton.Click += (s, e) => Value--;

            textBox.VerticalContentAlignment = VerticalAlignment.Center;
            // Seeds the text with the default value, since OnValueChanged only fires on a change.
            textBox.Text = Value.ToString(CultureInfo.CurrentCulture);
            textBox.TextChanged += (s, e) => FollowText();
            textBox.LostFocus += (s, e) => CommitText();
            textBox.KeyDown += (s, e) => { if (e.Key == Key.Return) CommitText(); };

            Grid buttons = new Grid();
            buttons.RowDefinitions.Add(new RowDefinition());
            buttons.RowDefinitions.Add(new RowDefinition());
            Grid.SetRow(downButton, 1);
            buttons.Children.Add(upButton);
            buttons.Children.Add(downButton);

            Grid grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(16) });
            Grid.SetColumn(buttons, 1);
            grid.Children.Add(textBox);
            grid.Children.Add(buttons);
            Content = grid;
        }

        public decimal Value
        {
            get { return (decimal)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public decimal Minimum
        {
            get { return (decimal)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public decimal Maximum
        {
            get { return (decimal)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public event RoutedPropertyChangedEventHandler<decimal> ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        private void FollowText()
        {
            decimal value;
            // A failed parse, such as "-" or an empty box, leaves Value untouched and keeps the
            // user's text until the next commit.
            if (decimal.TryParse(textBox.Text, NumberStyles.Number, CultureInfo.CurrentCulture, out value))
            {
                // Keeps OnValueChanged from overwriting what the user is typing. With Maximum 100,
                // typing 150 sets Value to 100 but still shows 150 until the text is committed.
                typing = true;
                Value = value;
                typing = false;
            }
        }

        private void CommitText()
        {
            // Replaces clamped or unparsable text with the real Value.
            textBox.Text = Value.ToString(CultureInfo.CurrentCulture);
        }

        private static object CoerceValue(DependencyObject d, object baseValue)
        {
            NumericUpDown control = (NumericUpDown)d;
            // Min is applied before Max, so Minimum wins when the range is inverted. For example,
            // with Minimum 10, Maximum 5 and 7 requested, Min(5,7) gives 5, then Max(10,5) gives
            // 10.
            return Math.Max(control.Minimum, Math.Min(control.Maximum, (decimal)baseValue));
        }

        private static void OnRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Re-runs CoerceValue so that narrowing the range immediately pulls Value inside it.
            d.CoerceValue(ValueProperty);
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NumericUpDown control = (NumericUpDown)d;
            if (!control.typing) control.textBox.Text = ((decimal)e.NewValue).ToString(CultureInfo.CurrentCulture);
            // Raised even during typing, so handlers see each parsed intermediate value.
            control.RaiseEvent(new RoutedPropertyChangedEventArgs<decimal>((decimal)e.OldValue, (decimal)e.NewValue, ValueChangedEvent));
        }
    }
}
