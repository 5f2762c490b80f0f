// Stand-in for MaterialDesignThemes.Wpf: plain DialogHost, DrawerHost and Card controls for the window's XAML.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://materialdesigninxaml.net/winfx/xaml/themes", "MaterialDesignThemes.Wpf")]

namespace MaterialDesignThemes.Wpf
{
    /// <summary>
    /// Shows its content, and over it the dialog content while open. OpenDialogCommand opens the
    /// dialog with the command parameter as content; CloseDialogCommand closes it.
    /// </summary>
    public class DialogHost : ContentControl
    {
        public static readonly RoutedCommand OpenDialogCommand = new RoutedCommand(nameof(OpenDialogCommand), typeof(DialogHost));
        public static readonly RoutedCommand CloseDialogCommand = new RoutedCommand(nameof(CloseDialogCommand), typeof(DialogHost));

        public static readonly DependencyProperty IsOpenProperty =
            DependencyProperty.Register(nameof(IsOpen), typeof(bool), typeof(DialogHost));
        public static readonly DependencyProperty DialogContentProperty =
            DependencyProperty.Register(nameof(DialogContent), typeof(object), typeof(DialogHost));

        public bool IsOpen
        {
            get => (bool)GetValue(IsOpenProperty);
            set => SetValue(IsOpenProperty, value);
        }

        public object DialogContent
        {
            get => GetValue(DialogContentProperty);
            set => SetValue(DialogContentProperty, value);
        }

        public DialogHost()
        {
            CommandBindings.Add(new CommandBinding(OpenDialogCommand, (s, e) =>
            {
                DialogContent = e.Parameter;
                // Opening raises no DialogOpened event here, unlike the library's DialogHost.
                IsOpen = true;
            }));
            // The close command ignores its parameter and raises no closing event here, while in
            // MaterialDesignThemes the parameter reaches DialogClosing handlers as the dialog's
            // result.
            CommandBindings.Add(new CommandBinding(CloseDialogCommand, (s, e) => IsOpen = false));
            Template = OverlayTemplate.Create(typeof(DialogHost), nameof(DialogContent), nameof(IsOpen), VerticalAlignment.Center);
        }
    }

    /// <summary>
    /// Shows its content, and at its bottom the drawer content while the bottom drawer is open.
    /// </summary>
    public class DrawerHost : ContentControl
    {
        public static readonly DependencyProperty IsBottomDrawerOpenProperty =
            DependencyProperty.Register(nameof(IsBottomDrawerOpen), typeof(bool), typeof(DrawerHost));
        public static readonly DependencyProperty BottomDrawerContentProperty =
            DependencyProperty.Register(nameof(BottomDrawerContent), typeof(object), typeof(DrawerHost));

        public bool IsBottomDrawerOpen
        {
            get => (bool)GetValue(IsBottomDrawerOpenProperty);
            set => SetValue(IsBottomDrawerOpenProperty, value);
        }

        public object BottomDrawerContent
        {
            get => GetValue(BottomDrawerContentProperty);
            set => SetValue(BottomDrawerContentProperty, value);
        }

        public DrawerHost()
        {
            Template = OverlayTemplate.Create(typeof(DrawerHost), nameof(BottomDrawerContent), nameof(IsBottomDrawerOpen), VerticalAlignment.Bottom);
        }
    }

    /// <summary>
    /// Its content on a white, rounded panel.
    /// </summary>
    public class Card : ContentControl
    {
        public Card()
        {
            var border = new FrameworkElementFactory(typeof(Border));
            // The background is fixed white here, while the library's Card takes its colour from
            // the theme and draws a shadow for its elevation.
            border.SetValue(Border.BackgroundProperty, Brushes.White);
            border.SetValue(Border.CornerRadiusProperty, new CornerRadius(2));
            border.SetValue(Border.PaddingProperty, new Thickness(8));
            border.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));
            Template = new ControlTemplate(typeof(Card)) { VisualTree = border };
        }
    }

    internal static class OverlayTemplate
    {
        /// <summary>
        /// The host's content with, over it, the overlay content shown while the open flag is set.
        /// </summary>
        public static ControlTemplate Create(System.Type owner, string overlayContent, string isOpen, VerticalAlignment alignment)
        {
            var overlay = new FrameworkElementFactory(typeof(ContentPresenter));
            overlay.SetValue(FrameworkElement.VerticalAlignmentProperty, alignment);
            overlay.SetValue(FrameworkElement.HorizontalAlignmentProperty, alignment == VerticalAlignment.Bottom ? HorizontalAlignment.Stretch : HorizontalAlignment.Center);
            overlay.SetBinding(ContentPresenter.ContentProperty, new Binding(overlayContent) { RelativeSource = RelativeSource.TemplatedParent });

            var shade = new FrameworkElementFactory(typeof(Border));
            shade.SetValue(Border.BackgroundProperty, new SolidColorBrush(Color.FromArgb(96, 0, 0, 0)));
            shade.SetBinding(UIElement.VisibilityProperty, new Binding(isOpen)
            {
                RelativeSource = RelativeSource.TemplatedParent,
                Converter = new BooleanToVisibilityConverter()
            });
            shade.AppendChild(overlay);

            var grid = new FrameworkElementFactory(typeof(Grid));
            grid.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));
            grid.AppendChild(shade);
            return new ControlTemplate(owner) { VisualTree = grid };
        }
    }
}
