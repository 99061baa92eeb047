/*
 * Code-behind for a WPF user control that creates a MainContentViewModel as its data context and
 * passes UI state to it. The constructor gives the view model the status-list popup and the
 * current theme flag. OnResourceChanged later works out the theme flag again from a resource value
 * and pushes it to the view model. Input handlers commit text-box edits on Enter, collapse the
 * settings expander on clicks outside it, and set the animation duration the first time the
 * pointer enters the sync switch.
 */
namespace Thorlabs.Device.Plugin.View {

    /// <summary>
    /// Interaction logic for MainContent.xaml
    /// </summary>
    public partial class MainContent : global::System.Windows.Controls.UserControl, global::System.ComponentModel.INotifyPropertyChanged {

        private bool _isDarkTheme = false;

        private double _behaviorDuration;

        public event global::System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propName) {
            // Copying the handler to a local first means a subscriber removed between the null
            // check and the call cannot cause a null invocation.
            global::System.ComponentModel.PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null) {
                handler(this, new global::System.ComponentModel.PropertyChangedEventArgs(propName));
            }
        }

        /// <summary>
        /// MainContent
        /// </summary>
        public MainContent() {
            try {
                this.InitializeComponent();
            }
            catch (global::System.Exception) {
            }
            
            Thorlabs.Device.Plugin.ViewModel.MainContentViewModel viewModel = new Thorlabs.Device.Plugin.ViewModel.MainContentViewModel();
            this.DataContext = viewModel;//绑定ViewModel

            //Command param will StatusListPopup
            viewModel.StatusListPopup = _statusListPopup;

            // The flag is still false at this point; OnResourceChanged sets the real value once a
            // resource change arrives.
            viewModel.IsDarkTheme = _isDarkTheme;
        }


        #region DefalutSeetting 界面动态展示参数 Animation parameter

        public double BehaviorDuration {
            get { return _behaviorDuration; }
            set {
                _behaviorDuration = value;
                this.OnPropertyChanged("BehaviorDuration");
            }
        }

        #endregion

        private void TextBox_KeyDown(object sender, global::System.Windows.Input.KeyEventArgs e) {
            // Pressing Enter pushes the text to the bound source straight away instead of waiting
            // for the binding's usual trigger. A text box with no Text binding returns a null
            // expression and is skipped.
            if (e.Key == global::System.Windows.Input.Key.Return) {
                global::System.Windows.Controls.TextBox txt = (global::System.Windows.Controls.TextBox)sender;
                global::System.Windows.Data.BindingExpression be = global::System.Windows.Data.BindingOperations.GetBindingExpression(txt, global::System.Windows.Controls.TextBox.TextProperty);
                if (be != null) {
                    be.UpdateSource();
                }
            }
        }

        private void UserControl_PreviewMouseLeftButtonDown(object sender, global::System.Windows.Input.MouseButtonEventArgs e) {
            this.updateSettings();
            // If the click's original source is not a Visual, such as a content element inside
            // text, the expander is left as it is.
            global::System.Windows.Media.Visual visual = e.OriginalSource as global::System.Windows.Media.Visual;
            if (null != visual) {
                if (!visual.IsDescendantOf(_userSettingExpander)) {
                    _userSettingExpander.IsExpanded = false;
                }
            }
        }

        /// <summary>
        /// Update Setting after value changed
        /// </summary>
        public void updateSettings() {


        }

        private void _sync_switch_MouseEnter(object sender, global::System.Windows.Input.MouseEventArgs e) {
            // Only an entry made while the duration is zero sets it to 0.2; later entries keep the
            // current value.
            if (_behaviorDuration == 0.0f) {
                this.BehaviorDuration = 0.2;
            }
        }

        private void TextBlock_IsMouseDirectlyOverChanged(object sender, global::System.Windows.DependencyPropertyChangedEventArgs e) {
        }

        private void OnResourceChanged(object sender, Device.Plugin.ClassesShared.ResourceChangeEventArgs e) {
            if (e.NewValue.ToString() == "#40FFFFFF") {//dark color
                _isDarkTheme = true;
            }
            else {
                _isDarkTheme = false;
            }
            // If the data context has been replaced by something other than this view model, only
            // the local flag changes.
            Thorlabs.Device.Plugin.ViewModel.MainContentViewModel viewModel = this.DataContext as Thorlabs.Device.Plugin.ViewModel.MainContentViewModel;
            if (null != viewModel) {
                viewModel.IsDarkTheme = _isDarkTheme;
            }

        }
    }
}
