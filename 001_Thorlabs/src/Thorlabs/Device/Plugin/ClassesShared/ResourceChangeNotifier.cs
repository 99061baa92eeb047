using System;
using System.Windows;

namespace Thorlabs.Device.Plugin.ClassesShared
{
    /// <summary>
    /// An invisible element whose Value is set with a DynamicResource reference; it raises
    /// ResourceChanged with the new value whenever that resource changes, e.g. on a theme switch.
    /// </summary>
    public class ResourceChangeNotifier : FrameworkElement
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(object), typeof(ResourceChangeNotifier),
                new PropertyMetadata(null, (d, e) => ((ResourceChangeNotifier)d).OnValueChanged(e.NewValue)));

        public event EventHandler<ResourceChangeEventArgs> ResourceChanged;

        public object Value
        {
            get { return GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        // A resource that is not found gives null, which is not reported.
        private void OnValueChanged(object newValue)
        {
            if (newValue != null)
                ResourceChanged?.Invoke(this, new ResourceChangeEventArgs(newValue));
        }
    }
}
