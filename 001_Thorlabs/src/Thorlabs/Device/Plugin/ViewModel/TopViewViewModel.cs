/*
 * A bindable view model with no state or behaviour of its own.
 */
using Prism.Mvvm;


namespace Thorlabs.Device.Plugin.ViewModel
{
    public class TopViewViewModel : BindableBase
    {
        public TopViewViewModel()
        {
        }

    }
}
