using Prism.Commands;
using Prism.Mvvm;

namespace Thorlabs.Device.Plugin.ViewModel
{
    // This viewmodel is a little unusual in that it's 
    // an element in an observable collection, so we have 
    // to implement the notifyPropertyChanged stuff.
    public class DiscreteValue_ViewModel : BindableBase
    {
        private string _discreteValue;

        /// <summary>
        /// Holds one selectable value as text for display in a list.
        /// </summary>
        public string DiscreteValue
        {
            get { return _discreteValue; }
            set
            {
                // Change notification is raised only when the text actually differs.
                if (_discreteValue == value) { return; }
                SetProperty(ref _discreteValue, value);
            }
        }





        // ctor
        public DiscreteValue_ViewModel()
        { }
    }
}
