/*
 * Presents one fault model to a view: it exposes the model's info text and builds an icon from the
 * model's IconPath. Both values are computed on each read, so replacing Model notifies only Model,
 * not FaultIcon or FaultInfo.
 */
using Prism.Mvvm;

using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using Thorlabs.Device.Plugin.Model;

namespace Thorlabs.Device.Plugin.ViewModel
{
    public class SystemFault_ViewModel : BindableBase
    {
        public SystemFault_ViewModel(SystemFault_Model model)
        {
            Model = model;
        }

        private SystemFault_Model _model;
        public SystemFault_Model Model
        {
            get { return _model; }
            set
            {
                if (_model == value) { return; }
                SetProperty(ref _model, value);
            }
        }

        #region OTHER PROPERTIES:

        public ImageSource FaultIcon
        {
            get
            {
                // A null or empty IconPath falls back to the bundled error image; any other path
                // may be relative or absolute.
                if (string.IsNullOrEmpty(Model.IconPath))
                    return new BitmapImage(new Uri("../Resources/Images/error.png", UriKind.Relative));
                else
                    return new BitmapImage(new Uri(Model.IconPath, UriKind.RelativeOrAbsolute));
            }
        }

        public string FaultInfo
        {
            get { return Model.Info; }
        }
        #endregion //OTHER PROPERTIES
    }
}
