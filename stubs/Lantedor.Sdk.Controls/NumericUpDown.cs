// Stand-in for the platform SDK's controls (Lantedor.Sdk.Controls): a number box with up and down buttons.
// Compile-only: WPF does not run here.
using System.Windows;
using System.Windows.Controls;

namespace Lantedor.Sdk.Controls
{
    /// <summary>
    /// A whole number kept between Minimum and Maximum, typed in or stepped by one.
    /// </summary>
    public class NumericUpDown : Control
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(nameof(Value), typeof(decimal),
            typeof(NumericUpDown), new FrameworkPropertyMetadata(0m, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, null, CoerceValue));

        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(nameof(Minimum), typeof(decimal),
            typeof(NumericUpDown), new PropertyMetadata(0m));

        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(nameof(Maximum), typeof(decimal),
            typeof(NumericUpDown), new PropertyMetadata(decimal.MaxValue));

        public decimal Value
        {
            get => (decimal)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public decimal Minimum
        {
            get => (decimal)GetValue(MinimumProperty);
            set => SetValue(MinimumProperty, value);
        }

        public decimal Maximum
        {
            get => (decimal)GetValue(MaximumProperty);
            set => SetValue(MaximumProperty, value);
        }

        private static object CoerceValue(DependencyObject d, object value)
        {
            var control = (NumericUpDown)d;
            var number = (decimal)value;
            return number < control.Minimum ? control.Minimum : number > control.Maximum ? control.Maximum : number;
        }
    }
}
