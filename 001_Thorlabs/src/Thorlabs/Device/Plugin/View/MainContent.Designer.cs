namespace Thorlabs.Device.Plugin.View {

    /// <summary>
    /// Interaction logic for MainContent.xaml
    /// </summary>
    public class MainContent : global::System.Windows.Controls.UserControl, global::System.ComponentModel.INotifyPropertyChanged, global::System.Windows.Markup.IComponentConnector {

        private bool _isDarkTheme = false;

        private double _behaviorDuration;

        public event global::System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propName) {
            global::System.ComponentModel.PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null) {
                handler(this, new global::System.ComponentModel.PropertyChangedEventArgs(propName));
            }
        }

        internal MainContent MyUserControl;

        internal global::System.Windows.Controls.ScrollViewer _scrollViewer_UserSettings;

        internal Thorlabs.Device.Plugin.ClassesShared.ButtonHeaderGroupBox _deviceProfileGroupBox;

        internal global::System.Windows.Controls.Expander _userSettingExpander;

        internal global::System.Windows.Controls.ListBox _mode;

        internal global::System.Windows.Controls.Border _statusListBorder;

        internal global::System.Windows.Controls.ListView _statusList;

        internal global::System.Windows.Controls.Primitives.Popup _statusListPopup;

        internal global::System.Windows.Controls.TextBox _focus_point;

        private bool _contentLoaded;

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
            Thorlabs.Device.Plugin.ViewModel.MainContentViewModel viewModel = this.DataContext as Thorlabs.Device.Plugin.ViewModel.MainContentViewModel;
            if (null != viewModel) {
                viewModel.IsDarkTheme = _isDarkTheme;
            }

        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            global::System.Uri resourceLocater = new global::System.Uri("/Thorlabs.SC30.Plugin;component/view/maincontent.xaml", global::System.UriKind.Relative);

#line 1 "..\..\view\MainContent.xaml"
            global::System.Windows.Application.LoadComponent(this, resourceLocater);

#line default
#line hidden
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        internal global::System.Delegate _CreateDelegate(global::System.Type delegateType, string handler) {
            return global::System.Delegate.CreateDelegate(delegateType, this, handler);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        void global::System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
                this.MyUserControl = ((MainContent)(target));
                return;
            case 2:
                this._scrollViewer_UserSettings = ((global::System.Windows.Controls.ScrollViewer)(target));
                return;
            case 3:
                this._deviceProfileGroupBox = ((Thorlabs.Device.Plugin.ClassesShared.ButtonHeaderGroupBox)(target));
                return;
            case 4:
                this._userSettingExpander = ((global::System.Windows.Controls.Expander)(target));
                return;
            case 5:
                this._mode = ((global::System.Windows.Controls.ListBox)(target));
                return;
            case 6:
                this._statusListBorder = ((global::System.Windows.Controls.Border)(target));
                return;
            case 7:
                this._statusList = ((global::System.Windows.Controls.ListView)(target));
                return;
            case 8:
                this._statusListPopup = ((global::System.Windows.Controls.Primitives.Popup)(target));
                return;
            case 9:
                ((global::System.Windows.Controls.StackPanel)(target)).PreviewMouseLeftButtonDown += new global::System.Windows.Input.MouseButtonEventHandler(this.UserControl_PreviewMouseLeftButtonDown);
                return;
            case 10:
                this._focus_point = ((global::System.Windows.Controls.TextBox)(target));
                return;
            }
            this._contentLoaded = true;
        }
    }
}
