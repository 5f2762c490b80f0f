/*
 * Turns each color change event it handles into a call to a bindable command, handing that command
 * a separately bindable parameter instead of the new color.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace RalveZo.Morphis.UI.LayoutGen
{
    public partial class ModuleTypeCustomizationControl : UserControl
    {
        /// <summary>
        /// Registered without metadata, so the command stays null until a binding or setter
        /// supplies one, and color changes are silently dropped until then.
        /// </summary>
        public static readonly DependencyProperty ColorChangedCommandProperty =
            DependencyProperty.Register("ColorChangedCommand", typeof(ICommand), typeof(ModuleTypeCustomizationControl));
        
        public static readonly DependencyProperty ColorChangedCommandParameterProperty =
            DependencyProperty.Register("ColorChangedCommandParameter", typeof(object), typeof(ModuleTypeCustomizationControl));

        public ICommand ColorChangedCommand
        {
            get => (ICommand)GetValue(ColorChangedCommandProperty);
            set => SetValue(ColorChangedCommandProperty, value);
        }

        public object ColorChangedCommandParameter
        {
            get => GetValue(ColorChangedCommandParameterProperty);
            set => SetValue(ColorChangedCommandParameterProperty, value);
        }

        public ModuleTypeCustomizationControl()
        {
            InitializeComponent();
        }

        private void ColorPicker_OnColorChanged(object sender, RoutedPropertyChangedEventArgs<Color> e)
        {
            // The new color in e is not forwarded, and CanExecute is never consulted before
            // Execute.
            ColorChangedCommand?.Execute(ColorChangedCommandParameter);
        }
    }
}
