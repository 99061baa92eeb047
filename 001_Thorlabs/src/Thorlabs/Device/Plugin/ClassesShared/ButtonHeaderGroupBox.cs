/*
 * A GroupBox whose constructor builds its HeaderTemplate in code. The template is a horizontal
 * StackPanel with a ContentPresenter that shows the Header, followed by a Button. The button's
 * content and command are bound to the ButtonContent and ButtonCommand dependency properties of
 * the group box that encloses it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace Thorlabs.Device.Plugin.ClassesShared
{
    /// <summary>
    /// A GroupBox whose header carries a button beside the header text.
    /// </summary>
    public class ButtonHeaderGroupBox : GroupBox
    {
        /// <summary>
        /// Registered without metadata, so the default is null and the button stays empty with no
        /// command until this is set.
        /// </summary>
        public static readonly DependencyProperty ButtonContentProperty =
            DependencyProperty.Register("ButtonContent", typeof(object), typeof(ButtonHeaderGroupBox));

        public static readonly DependencyProperty ButtonCommandProperty =
            DependencyProperty.Register("ButtonCommand", typeof(ICommand), typeof(ButtonHeaderGroupBox));

        public ButtonHeaderGroupBox()
        {
            // The header is the header text followed by the button, both bound to this group box.
            var owner = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(ButtonHeaderGroupBox), 1);
            var panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            var text = new FrameworkElementFactory(typeof(ContentPresenter));
            // A Binding with no path takes the template's data context, which for a HeaderTemplate
            // is the Header value itself.
            text.SetBinding(ContentPresenter.ContentProperty, new Binding());
            text.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
            var button = new FrameworkElementFactory(typeof(Button));
            // Inside the template the data context is the header and not the group box. The button
            // therefore finds the nearest ButtonHeaderGroupBox up the visual tree through the
            // FindAncestor source.
            button.SetBinding(ContentControl.ContentProperty, new Binding("ButtonContent") { RelativeSource = owner });
            button.SetBinding(Button.CommandProperty, new Binding("ButtonCommand") { RelativeSource = owner });
            button.SetValue(FrameworkElement.MarginProperty, new Thickness(8, 0, 0, 0));
            panel.AppendChild(text);
            panel.AppendChild(button);
            // A HeaderTemplate set on an instance in XAML is applied after this constructor runs,
            // so it replaces this template and removes the button.
            HeaderTemplate = new DataTemplate { VisualTree = panel };
        }

        public object ButtonContent
        {
            get { return GetValue(ButtonContentProperty); }
            set { SetValue(ButtonContentProperty, value); }
        }

        public ICommand ButtonCommand
        {
            get { return (ICommand)GetValue(ButtonCommandProperty); }
            set { SetValue(ButtonCommandProperty, value); }
        }
    }
}
