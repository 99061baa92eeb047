/*
 * A list-entry viewmodel for one stored profile, holding its name, index, text brush and three
 * state flags that a view binds to. Setting the name marks the entry allocated unless it reads
 * "(Empty)". Changes to the name, the allocated flag or the active flag each recompute whether the
 * entry may be deleted. Every setter returns early on an unchanged value, so no change
 * notification is raised then. A command opens the context menu of the image that invokes it.
 */
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Thorlabs.Device.Plugin.ViewModel
{
    // This viewmodel is a little unusual in that it's 
    // an element in an observable collection, so we have 
    // to implement the notifyPropertyChanged stuff.
    public class DeviceProfile_ViewModel : BindableBase
    {
        private string _profile_name; // shutter profile name
        private byte _profileIndex; // shutter profile index
        private bool _isAllocated; // true if set to non-empty
        private bool _isActive; // true if corresponds to current interface state
        private bool _isDeletable; // true if not empty and not current state
        private SolidColorBrush _cb_Foreground;

        // ctor
        public DeviceProfile_ViewModel()
        {
            // The field already defaults to false, so this hits the setter's early return and
            // raises no notification.
            IsActive = false;
        }

        #region public properties

        public string Profile_Name
        {
            get { return _profile_name; }
            set
            {
                if (_profile_name == value) { return; }
                SetProperty(ref _profile_name, value);

                // set allocated
                this.IsAllocated = !_profile_name.Equals("(Empty)");
                // Example: a name of "(Empty)" clears IsAllocated, and with it IsDeletable,
                // whatever IsActive is.
                this.IsDeletable = check_deletable();
            }
        }
        public byte ProfileIndex
        {
            get { return _profileIndex; }
            set
            {
                if (_profileIndex == value) { return; }
                SetProperty(ref _profileIndex, value);
            }
        }
        public bool IsAllocated
        {
            get { return _isAllocated; }
            set
            {
                if (_isAllocated == value) { return; }
                SetProperty(ref _isAllocated, value);
                this.IsDeletable = check_deletable();
            }
        }
        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                if (_isActive == value) { return; }
                SetProperty(ref _isActive, value);
                this.IsDeletable = check_deletable();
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

        private bool check_deletable()
        {
            bool result = true;

            // Deletable only when allocated and not active: active and allocated gives false,
            // inactive and allocated gives true, inactive and "(Empty)" gives false.
            if (IsActive || !IsAllocated) { result = false; }

            return result;
        }
        #endregion

        #region Relay Commands
        public ICommand MoreActionsCommand
        {
            // Built on first read and cached, so every binding gets the same command instance.
            get { return _moreActionsCommand ?? (_moreActionsCommand = new DelegateCommand<object>(param => more_actions(param))); }
        }

        #endregion

        #region Command methods
        private void more_actions(object parameter)
        {
            // Delegate execution.
            Image img = parameter as Image;
            ContextMenu cm = img.ContextMenu;

            // Setting the target before opening places the menu against the clicked image rather
            // than at a default position.
            cm.PlacementTarget = img;
            cm.IsOpen = true;

        }


        #endregion


        #region private and protected fields
        private ICommand _moreActionsCommand;

        #endregion 


    }
}
