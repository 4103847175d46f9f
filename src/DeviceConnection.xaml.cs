/*
 * Shows the saved link settings (LAN or RS-232C, COM port, LAN address, auto-connect), writes them
 * back to Settings.Default on Connect, and tells the owning Window1 whether to connect or
 * disconnect through its _ComLan_Connect flag, closing with a true DialogResult either way.
 */
using System.Windows;
using PTX_control.Properties;

namespace PTX_control
{
    /// <summary>
    /// DeviceConnection.xaml の相互作用ロジック
    /// </summary>
    public partial class DeviceConnection : Window
    {
        #region member variable

        Window1 _parent;
        #endregion

        #region ウィンドウイベント

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public DeviceConnection()
        {
            InitializeComponent();

            rb_LAN.IsChecked = Settings.Default.AvViaLAN;
            rb_RS232C.IsChecked = !Settings.Default.AvViaLAN;
            ud_COMPort.Value = Settings.Default.AvCOMPort;
            tb_LAN.Text = Settings.Default.AvLAN;
            cb_AutoConnect.IsChecked = Settings.Default.AvAutoConnect;
        }

        /// <summary>
        /// ロード
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Both button handlers dereference _parent, so the dialog needs a Window1 as its Owner
            // before it loads.
            _parent = Window.GetWindow(Owner) as Window1;
        }

        /// <summary>
        /// Connect Button.
        /// </summary>
        private void btn_Connect_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool, so only a definite true counts as checked; null is
            // stored as false.
            Settings.Default.AvViaLAN = (rb_LAN.IsChecked == true);
            Settings.Default.AvCOMPort = (int)ud_COMPort.Value;
            Settings.Default.AvLAN = tb_LAN.Text.Trim();
            Settings.Default.AvAutoConnect = (cb_AutoConnect.IsChecked == true);

            _parent._ComLan_Connect = true;
            this.DialogResult = true;
        }

        /// <summary>
        /// Disconnect Button.
        /// </summary>
        private void btn_Disconnect_Click(object sender, RoutedEventArgs e)
        {
            _parent._ComLan_Connect = false;
            this.DialogResult = true;
        }

        #endregion
    }
}
