// Stand-in for the platform's shared client controls (Lantedor.Shared.Client): a number box with up and down buttons.
// Compile-only: WPF does not run here.
using System.Windows;
using System.Windows.Controls;

namespace Lantedor.Shared.Client.Controls
{
    /// <summary>
    /// A whole number kept between Minimum and Maximum.
    /// </summary>
    public class NumericUpDown : Control
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(nameof(Value), typeof(int),
            typeof(NumericUpDown), new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, null, CoerceValue));

        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(nameof(Minimum), typeof(int),
            typeof(NumericUpDown), new PropertyMetadata(0));

        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(nameof(Maximum), typeof(int),
            typeof(NumericUpDown), new PropertyMetadata(int.MaxValue));

        public int Value
        {
            get => (int)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public int Minimum
        {
            get => (int)GetValue(MinimumProperty);
            set => SetValue(MinimumProperty, value);
        }

        public int Maximum
        {
            get => (int)GetValue(MaximumProperty);
            set => SetValue(MaximumProperty, value);
        }

        private static object CoerceValue(DependencyObject d, object value)
        {
            var control = (NumericUpDown)d;
            var number = (int)value;
            return number < control.Minimum ? control.Minimum : number > control.Maximum ? control.Maximum : number;
        }
    }
}
