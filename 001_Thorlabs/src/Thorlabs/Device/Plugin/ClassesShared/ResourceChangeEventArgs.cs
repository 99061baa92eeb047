using System;

namespace Thorlabs.Device.Plugin.ClassesShared
{
    /// <summary>
    /// Carries the new value of a resource that changed, such as a theme brush.
    /// </summary>
    public class ResourceChangeEventArgs : EventArgs
    {
        public ResourceChangeEventArgs(object newValue)
        {
            NewValue = newValue;
        }

        public object NewValue { get; }
    }
}
