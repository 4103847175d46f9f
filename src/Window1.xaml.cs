/*
 * Main window of a pan/tilt control tool that opens a link to the target over LAN or a serial port
 * and keeps connection state in _IsConnect and init_flag. The constructor hides the extra tabs,
 * sets up a polling thread and joystick support, and the Loaded handler may connect automatically.
 * Connection opens the port and then probes the firmware version. Disconnect and Reconnect update
 * the port, the tab control and the title together. Reconnect_request maps a failed communication
 * result to one of those two paths. UpdateAllParameters sets init_flag and raises binding
 * notifications once the target type is known.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;

namespace PTX_control
{
    /// <summary>
    /// Interaction logic for Window1.xaml
    /// </summary>
    public partial class Window1 : Window, INotifyPropertyChanged
    {
        private const byte PtMotorPan = 0x00;
        private const byte PtMotorTilt = 0x01;

        private const byte PtModeReset = 0x00;
        private const byte PtModeSet = 0x10;
        private const byte PAN_TILT_TRIG_VALID = 0x04;
        private const byte PtTrigSpeedMask = 0x0F;
        private const byte PanTrigValidFlag = 0x40;
        private const byte TiltTrigValidFlag = 0x04;
        /// <summary>
        /// Combines the pan flag 0x40 and the tilt flag 0x04 into 0x44, so one mask covers both
        /// axes.
        /// </summary>
        private const byte HANDLE_TRIG_VALID = PanTrigValidFlag | TiltTrigValidFlag;
        private const byte POS_MOVE_PAN_VALID = 0x01;
        private const byte POS_MOVE_TILT_VALID = 0x02;
        private const byte STOP = 0x00;
        /// <summary>
        /// Direction codes are per axis: LEFT and UP are both 1, and RIGHT and DOWN are both 2, so
        /// the meaning depends on which motor the code is sent with.
        /// </summary>
        private const byte LEFT = 0x01;
        private const byte RIGHT = 0x02;
        private const byte UP = 0x01;
        private const byte DOWN = 0x02;
        private const byte HOME = 0x03;
        private const byte JoyStick_SpeedHigh = 15;
        private const byte JoyStick_SpeedLow = 1;
        private const int JoyStick_Default_Offset = 4096;
        private const byte PtTrigPanValidFlag = 0x40;
        private const byte PtTrigTiltValidFlag = 0x04;

        /// <summary>
        /// Set to true only in UpdateAllParameters; cleared by Disconnect and by a failed
        /// Reconnect.
        /// </summary>
        private bool init_flag = false;
        private string AppVersion = "Ver.0.8.00";
        private TargetType target_type;
        private VersionParam _versionParam = new VersionParam();
        private NetWorkParam _netWorkParam = new NetWorkParam();
        /// <summary>
        /// Connection opens the port only while this is false, so it must be cleared before a fresh
        /// open is wanted.
        /// </summary>
        private bool _IsConnect = false;
        /// <summary>
        /// Holds the title with the version already appended, so status suffixes are added to this
        /// base and never pile up on each other.
        /// </summary>
        private string _Title;
        public bool _ComLan_Connect = false;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the event only when a handler is attached; the string must match a bound property
        /// name such as "PTX_Status".
        /// </summary>
        private void OnPropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        private PtTrig_Param _PtTrigParam = new PtTrig_Param();
        private bool _PtTallyOn;
        private PtMount_Param _PtMntParam = new PtMount_Param();
        private PtSpeed_Param _PtSpeedParam = new PtSpeed_Param();
        private decimal _PanSpeed = 15;
        private decimal _TiltSpeed = 15;
        private decimal _PtMaxSpeed = 15;
        private decimal _PosMoveSpeed = 15;
        private decimal _PresetMoveSpeed = 15;
        private byte[] _PanButtonSpeed = new byte[4];
        private byte[] _TiltButtonSpeed = new byte[4];
        private PtCtrlMode_Param _PtCtrlModeParam = new PtCtrlMode_Param();
        private PtMotor_Param _PtMotorParam = new PtMotor_Param();
        private PtMaxSpdTbl_Param _PtMaxSpdTblParam = new PtMaxSpdTbl_Param();
        private PtCurrent_Param _PtCurrentParam = new PtCurrent_Param();
        private PtMovingRange_Param _PtMovRangeParam = new PtMovingRange_Param();
        private int _PanPosRangeMax = 100;
        private int _PanPosRangeMin = -100;
        private int _PanLeftPos = -100;
        private int _PanRightPos = 100;
        private int _TiltPosRangeMax = 100;
        private int _TiltPosRangeMin = -100;
        private int _TiltUpPos = 100;
        private int _TiltDownPos = -100;
        private PtUserHP_Param _PtUserHPParam = new PtUserHP_Param();

        public int pan_spd_val;
        public int tilt_spd_val;
        private short PanUserPos = 0;
        private bool PanUserPos_valid = false;
        private short TiltUserPos = 0;
        private bool TiltUserPos_valid = false;
        private int PanMode = 0;
        private int TiltMode = 0;
        public bool PosValuePulse;
        private short PanPos = 0;
        private bool PanPos_valid = false;
        private short TiltPos = 0;
        private bool TiltPos_valid = false;

        private int _PtrExMotorFlag = 0;
        private bool EepAddress_valid;
        private UInt16 EepAddress;
        private bool EepSize_valid;
        private byte EepSize;
        private bool EepData_valid;
        private byte EepDataSize;
        private EEPROM_Param _EEPROM_Param = new EEPROM_Param();
        private byte[] EepData = new byte[16];

        private Window1.ReconnectionDelegate reconnectionDelegate;

        private string _JoyStick_X = "";
        private string _JoyStick_Y = "";
        private string _JoyStick_Z = "";
        private string _JoyStick_RZ = "";
        private string _JoyStick_BTN = "";
        private string _JoyStick_CRSKEY = "";
        private string _JoyStick_SLIDER = "";
        private string _JoyStick_Xcal = "";
        private string _JoyStick_Ycal = "";
        private string _JoyStick_Zcal = "";
        private string _JoyStick_RZcal = "";
        private string _JoyStick_SLIDERcal = "";
        private TestData_Param _TestData_Param = new TestData_Param();
        private JoyStickBridge jsb;
        private JoystickButton_Param[] JS_BtnParam = null;
        private JoystickPov_Param[] JS_PovParam = null;
        private JoystickAxes_Param[] JS_SliderParam = null;

        private System.Threading.ThreadStart threadDelegate;
        private Thread pollingThread;
        public bool PollingThread_active = false;
        public bool PollingThread_skip = false;

        private int JoyStick_PanMode;
        private int JoyStick_TiltMode;
        private int JoyStick_PanSpeed;
        private int JoyStick_TiltSpeed;
        private bool joyStickEnable = false;
        private ModelName_Param _ModelNameParam = new ModelName_Param();
        private CCU_Info_Param _CCU_Info_Param = new CCU_Info_Param();
        private System.Windows.Media.Brush _Status_Color = System.Windows.Media.Brushes.Blue;
        private string _Status_Text = "";

        private bool tabPT_active = false;
        private TabItem prevTabItem;
        private CamCtrl_Param _CamCtrlParam = new CamCtrl_Param();
        private byte[] _CamCtrlCom0 = new byte[5] {255,255,255,255,255};
        private byte[] _CamCtrlCom1 = new byte[5] {255,255,255,255,255};
        private JoystickAxes_Param JS_Xparam = new JoystickAxes_Param();
        private JoystickAxes_Param JS_Yparam = new JoystickAxes_Param();
        private JoystickAxes_Param JS_Zparam = new JoystickAxes_Param();
        private JoystickAxes_Param JS_RZparam = new JoystickAxes_Param();
        private System.Diagnostics.Stopwatch PollingStopWatch = new System.Diagnostics.Stopwatch();
        /// <summary>
        /// The per-axis joystick top speed starts at JoyStick_SpeedHigh (15), and the matching low
        /// bound is JoyStick_SpeedLow (1).
        /// </summary>
        private byte JoyStick_PanSpeedHigh = JoyStick_SpeedHigh;
        private byte JoyStick_TiltSpeedHigh = JoyStick_SpeedHigh;

        private const int JS_SliderNumber = 2;
        private int JoyStick_Offset = JoyStick_Default_Offset;

        private int origin_req_start_tick = -1;
        private bool origin_req_wait_flag;
        private int origin_button = origin_button_none;
        private int btn_no_change_start_tick = -1;

        /// <summary>
        /// Window setup runs InitializeComponent first, because the named controls used below exist
        /// only after it.
        /// </summary>
        public Window1() {
            this.InitializeComponent();

            // dataContextにSelfを渡し、バインドされたメンバーを呼び出します。
            this.myGrid.DataContext = this;

            this.Title += this.AppVersion;
            // Captured after the version is appended, so a later disconnect shows the base title
            // followed by "Ver.0.8.00   [ disconnected ]".
            _Title = Title;

            // Tabs stay disabled until a connection is made; prevTabItem starts as the pan/tilt
            // tab selected here.
            tabCtrl.IsEnabled = false;
            tabCtrl.SelectedItem = tabPT;
            prevTabItem = (TabItem)tabCtrl.SelectedItem;
            MenuNetWork.Visibility = System.Windows.Visibility.Collapsed;

            lb_BuildDataTitle.Visibility = System.Windows.Visibility.Hidden;
            lb_BuildData.Visibility = System.Windows.Visibility.Hidden;
            gb_SetSpeed.Visibility = System.Windows.Visibility.Hidden;
            btn_pt_move_hold.Visibility = System.Windows.Visibility.Collapsed;
            btn_pt_move_stop.Visibility = System.Windows.Visibility.Collapsed;
            tabDebug.Visibility = System.Windows.Visibility.Hidden;
            tabPTRex.Visibility = System.Windows.Visibility.Hidden;
            tabPtPlayer.Visibility = System.Windows.Visibility.Hidden;
            tabCamCtrl.Visibility = System.Windows.Visibility.Hidden;
            // If JoyStickInit throws, the window closes and returns early, so reconnectionDelegate
            // is never assigned and PollingThreadStart is never called.
            PollingThreadInit();
            try
            {
                JoyStickInit();
            }
            catch (Exception) {
                System.Windows.MessageBox.Show("予期せぬエラーが発生しました" + System.Environment.NewLine +
                                    "DirectX 9をインストールしてください", "エラー発生");
                Close();
                return;
            }
            reconnectionDelegate = new ReconnectionDelegate(Reconnect_request);
            PollingThreadStart();
        }

        /// <summary>
        /// Runs at finalization: it closes the communication port and saves the user settings.
        /// </summary>
        ~Window1() {
            ObleDor.Lanviza_Com.Close();
            PTX_control.Properties.Settings.Default.Save();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (PTX_control.Properties.Settings.Default.AvAutoConnect)
            {
                // Auto-connect happens only when the AvAutoConnect setting is on.
                ConnectAndRetrieveParams(false);
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            PollingThreadQuit();
        }

        /// <summary>
        /// Acts only when connected: it calls PollingThreadPause, waits 100 ms, then closes the
        /// port. It returns the result of Close, or true when there was no connection.
        /// </summary>
        public bool Disconnect() {
            if (_IsConnect) {
                PollingThreadPause();

                System.Threading.Thread.Sleep(100);
                bool result = ObleDor.Lanviza_Com.Close();
                _IsConnect = false;
                init_flag = false;

                // UI updates are skipped until the grid has loaded, so a call made before Loaded
                // only changes the flags and the title.
                if (myGrid.IsLoaded) {
                    if (tabCtrl != null) {
                        int idx = tabCtrl.SelectedIndex;
                        tabCtrl.IsEnabled = false;
                        // Setting the index to -1 and back reselects the same tab, which raises
                        // selection change again while the control is disabled.
                        tabCtrl.SelectedIndex = -1;
                        tabCtrl.SelectedIndex = idx;
                    }
                    if (MenuNetWork != null) {
                        MenuNetWork.Visibility = System.Windows.Visibility.Collapsed;
                    }
                }

                Title = _Title + "   [ disconnected ]";
                OnPropertyChanged("PTX_Status");
                return result;
            }
            return true;
        }

        /// <summary>
        /// Closes the port and clears _IsConnect first, because Connection reuses an open link when
        /// the flag is still true. On failure it shows a red message, disables the tabs, calls
        /// PollingThreadInactive and marks the title disconnected. On success it only clears the
        /// status text and does not re-enable the tabs.
        /// </summary>
        public bool Reconnect() {
            ObleDor.Lanviza_Com.Close();
            _IsConnect = false;
            Connection();
            if (!_IsConnect) {
                disp_info("Can not reconnect to target.", System.Windows.Media.Brushes.Red);
                init_flag = false;
                if (myGrid.IsLoaded) {
                    if (tabCtrl != null) {
                        tabCtrl.IsEnabled = false;
                    }
                    if (MenuNetWork != null) {
                        MenuNetWork.Visibility = System.Windows.Visibility.Collapsed;
                    }
                }
                PollingThreadInactive();
                Title = _Title + "   [ disconnected ]";
                OnPropertyChanged("PTX_Status");
            }
            else {
                disp_info("", System.Windows.Media.Brushes.Blue);
            }
            return _IsConnect;
        }

        /// <summary>
        /// A TIMEOUT or SYSTEM result drops the link. An NG result tries a reconnect. Any other
        /// result is ignored.
        /// </summary>
        private void Reconnect_request(ObleDor.Eval comResult) {
            if (comResult == ObleDor.Eval.TIMEOUT ||
                comResult == ObleDor.Eval.SYSTEM) {
                    Disconnect();
            }else if (comResult == ObleDor.Eval.NG) {
                Reconnect();
            }
            return;
        }

        /// <summary>
        /// Returns before setting init_flag unless the target is MEC5000 or PTLAN50. Otherwise it
        /// notifies the bound status properties and refreshes the pan/tilt parameters and presets 1
        /// to 8. It then updates the joystick.
        /// </summary>
        public void UpdateAllParameters() {
            if (target_type != TargetType.MEC5000 && target_type != TargetType.PTLAN50) {
                return;
            }
            init_flag = true;
            OnPropertyChanged("Model_Name");
            OnPropertyChanged("Firm_Ver_Official");
            OnPropertyChanged("Firm_Ver_Internal");
            OnPropertyChanged("Board_Serial");
            OnPropertyChanged("Firm_Build_Date");
            OnPropertyChanged("PTX_Status");
            OnPropertyChanged("JoyStick_Status");
            OnPropertyChanged("JSInfoEnable");

            UpdatePtParam();

            for (int ch = 1; ch <= 8; ch++) {
                UpdatePresetInfo(ch);
            }
            UpdateJoyStick();

            // Polling is switched on only when a tab is selected and
            // tabCtrl_GetPollingThreadActive returns true. tabPT_active then records whether that
            // tab is the pan/tilt tab.
            if (tabCtrl.SelectedItem == null) return;
            if (tabCtrl_GetPollingThreadActive())
            {
                PollingThreadActive();
                tabPT_active = tabCtrl.SelectedItem.Equals(tabPT);
            }
        }

        /// <summary>
        /// Returns true only if a port is open and a version query succeeds; on version failure it
        /// disconnects.
        /// </summary>
        public bool Connection() {

            if (!_IsConnect) {
                if (PTX_control.Properties.Settings.Default.AvViaLAN) {
                    // LAN tries port 53250 first and falls back to 32770 when that open fails.
                    _IsConnect = ObleDor.Lanviza_Com.Open(ObleDor.ComDev.CONN_LAN, PTX_control.Properties.Settings.Default.AvLAN, 53250);
                    if (!_IsConnect) {
                        _IsConnect = ObleDor.Lanviza_Com.Open(ObleDor.ComDev.CONN_LAN, PTX_control.Properties.Settings.Default.AvLAN, 32770);
                    }
                }
                else {
                    // Serial uses the configured port number as a COM name, e.g. AvCOMPort 3 opens
                    // "COM3" at 38400 baud.
                    _IsConnect = ObleDor.Lanviza_Com.Open(ObleDor.ComDev.CONN_RS232C, String.Format("COM{0}", PTX_control.Properties.Settings.Default.AvCOMPort), 38400);
                }
            }

            if (!_IsConnect) {
                return false;
            }

            // retry starts at 5 and drops by one per failed get_version. The third failure brings
            // it to 2 and switches the command mode to MEC for later attempts. The sixth failure
            // brings it to -1, so up to six queries are made before Disconnect closes the port and
            // false is returned.
            int retry = 5;
            while (true) {
                string majorVersion = "", minorVersion = "";

                if (ObleDor.Lanviza_Cmd.get_version(ref majorVersion, ref minorVersion))
                {
                    break;
                }

                retry--;
                if(retry == 2){
                    ObleDor.Lanviza_Cmd.SetCommandMode(ObleDor.Lanviza_Cmd.CmdMode.COM_MODE_MEC);
                }

                if (retry < 0) {
                    Disconnect();
                    return false;
                }
            }

            // Reached only after a successful version query, so this is true here.
            return _IsConnect;
        }
    }
}
