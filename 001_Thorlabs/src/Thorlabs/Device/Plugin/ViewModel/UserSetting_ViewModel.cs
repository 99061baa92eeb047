/*
 * Wraps a user setting model for display. Deletability is decided once in the constructor from the
 * model's IsAllocated flag. MoreActionsCommand opens the context menu attached to the image passed
 * as its parameter, placed against that image.
 */
using Prism.Commands;
using Prism.Mvvm;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using Thorlabs.Device.Plugin.Model;

namespace Thorlabs.Device.Plugin.ViewModel
{
    public class UserSetting_ViewModel : BindableBase
    {
        #region Class Data:

        private bool _isDeletable;

        private SolidColorBrush _cb_Foreground;

        #endregion // Class Data:

        public UserSetting_ViewModel(UserSetting_Model model)
        {
            Model = model;
            // Model must be set before this call because check_deletable reads Model.IsAllocated.
            // A null model throws here, and later changes to IsAllocated are not reflected.
            IsDeletable = check_deletable();
        }

        private UserSetting_Model _model;
        public UserSetting_Model Model
        {
            get { return _model; }
            set
            {
                if (_model == value) { return; }
                SetProperty(ref _model, value);
            }
        }

        public bool IsDeletable
        {
            get { return _isDeletable; }
            set
            {
                if (_isDeletable == value) { return; }
                SetProperty(ref _isDeletable, value);
            }
        }

        public SolidColorBrush CB_Foreground
        {
            get { return _cb_Foreground; }
            set
            {
                if (_cb_Foreground == value) { return; }
                SetProperty(ref _cb_Foreground, value);
            }
        }

        #region PrivateHelpers:

        /// <summary>
        /// Returns true only when the model is allocated; otherwise it returns false.
        /// </summary>
        private bool check_deletable()
        {
            bool flag = true;
            if (!Model.IsAllocated) { flag = false; }
            return flag;
        }

        #endregion //PrivateHelpers


        #region Properties:

        private ICommand _moreActionsCommand;
        public ICommand MoreActionsCommand
        {
            get
            {
                // The command is created on first access and then cached, so bindings always
                // receive the same instance.
                return _moreActionsCommand ?? (_moreActionsCommand = new DelegateCommand<object>((param) => { more_actions(param); }));
            }
        }

        #endregion // Properties

        #region Private Member Functions:


        /// <summary>
        /// The parameter must be an Image that has a ContextMenu. Otherwise the as-cast gives null
        /// and the next dereference throws. The placement target is set before IsOpen so the menu
        /// is positioned relative to the image.
        /// </summary>
        private void more_actions(object parameter)
        {
            // Get the image element
            Image image = parameter as Image;
            // Get the context menu
            ContextMenu cm = image.ContextMenu;
            // Set Placement Target and open
            cm.PlacementTarget = image;
            cm.IsOpen = true;
        }
        #endregion //private member
    }
}
