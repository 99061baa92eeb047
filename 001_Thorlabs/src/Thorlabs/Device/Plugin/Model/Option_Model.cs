/*
 * Pairs a page's display name with the WPF element shown for it.
 */
using System.Windows;

namespace Thorlabs.Device.Plugin.Model
{
    public class Option_Model
    {
        public Option_Model() { }
        /// <summary>
        /// 页面显示名称
        /// </summary>
        public string DisplayName { get; set; }

        public FrameworkElement View { get; set; }
    }
}
