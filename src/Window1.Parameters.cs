/*
 * Connects to a pan-tilt controller, reads its settings into shared parameter structures and
 * exposes them to the window as bindable properties. ConnectAndRetrieveParams runs the whole
 * sequence through Lanviza_Cmd: it calls Connection, reads the model name and derives target_type
 * from it, then reads the version and sets the command mode from target_type. After that it runs
 * the remaining reads, adapts the visible controls, and finally calls either UpdateAllParameters
 * or Disconnect. The properties read and write the same structures (_netWorkParam, _PtMntParam,
 * _PtMotorParam and the position fields), and the Update* methods raise OnPropertyChanged for
 * groups of them so bindings refresh after a bulk change. Pulse counts are shown as angles
 * computed as pulses × step angle / gear ratio / 1000.
 */
using System;
using System.ComponentModel;
using System.IO.Ports;
using System.Net.Sockets;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

// For Async thread
using System.Runtime.CompilerServices;

using ObleDor;
using System.Windows.Interop ;

namespace PTX_control
{
    /// <summary>
    /// Window1.xaml の相互作用ロジック
    /// </summary>
    public partial class Window1 : Window, INotifyPropertyChanged 
    {
        /// <summary>
        /// to Firmware version Official as string
        /// </summary>
        public string Firm_Ver_Official
        {
            // "D1" and "D02" pad the two major parts to at least one and two digits; for example,
            // major1 3 and major2 5 give "3.05".
            get { return _versionParam.nFirmMajor1.ToString("D1") + "." + _versionParam.nFirmMajor2.ToString("D02"); }
        }

        /// <summary>
        /// to Firmware version Internal ver. as string
        /// </summary>
        public string Firm_Ver_Internal
        {
            // Pads to three digits, so a minor value of 7 gives "007".
            get { return _versionParam.nFirmMinor.ToString("D03"); }
        }

        #region Connection functions
        /// <summary>
        /// Returns _IsConnect as it stands after the sequence, not ReturnFlag; a failed required
        /// read leads to Disconnect, and the result then reflects whatever state Disconnect leaves
        /// behind.
        /// </summary>
        public bool ConnectAndRetrieveParams(bool ReReadParam)
        {
            disp_info("connecting to target.", System.Windows.Media.Brushes.Blue);


            // Connection is expected to set _IsConnect, which is the only thing checked before any
            // command is sent.
            Connection();

            if (_IsConnect == false)
            {
                System.Windows.MessageBox.Show("Can not connect to selected target!!");
                disp_info("cannot connect to target.", System.Windows.Media.Brushes.Red);
                return false;
            }

            bool ReturnFlag = true;

            if (_IsConnect == true)
            {
                // While init_flag is false, tabCtrl_SelectionChanged ignores tab changes, so
                // polling is not started or stopped during the reads below.
                init_flag = false;

                // The network menu is shown only when the AvViaLAN setting is false.
                if (Properties.Settings.Default.AvViaLAN == false)
                {
                    MenuNetWork.Visibility = System.Windows.Visibility.Visible;
                }

                // Clears the status line so that only messages from this connection attempt remain
                // visible.
                disp_info("", System.Windows.Media.Brushes.Blue);

                // Get Model Name
                bool result = Lanviza_Cmd.get_model(ref _ModelNameParam.nName0, ref _ModelNameParam.nName1, ref _ModelNameParam.nName2);
                // A failed read only marks ReturnFlag and continues, so every failing read gets
                // its own message; the disconnect happens once near the end.
                if (result == false)
                {
                    disp_info("Reading Model data : Failed", System.Windows.Media.Brushes.Blue);
                    ReturnFlag = false;
                }

                // target_type is chosen by prefix matches (IndexOf == 0) on the first two name
                // parts. For example, "MEC" with "5000…" gives MEC5000, "PTX" with "1234…" also
                // gives MEC5000, and "PT" with "LAN50…" or "LAN51…" gives PTLAN50.
                target_type = TargetType.Unknown;

                if (ModelName0.IndexOf("MEC", 0) == 0)
                {
                    if (ModelName1.IndexOf("5000", 0) == 0)
                    {
                        target_type = TargetType.MEC5000;
                    }
                }
                else if (ModelName0.IndexOf("PTX")==0)
                {
                    if(ModelName1.IndexOf("1234",0)==0)
                    {
                        target_type = TargetType.MEC5000;
                    }
                }
                else if (ModelName0.IndexOf("PT", 0) == 0)
                {
                    if ((ModelName1.IndexOf("LAN50", 0) == 0)||(ModelName1.IndexOf("LAN51", 0) == 0))
                    {
                        target_type = TargetType.PTLAN50;
                    }
                }

                // An unrecognised model stops the sequence at this point: the target is
                // disconnected and no further reads are made.
                if (target_type == TargetType.Unknown)
                {
                    System.Windows.MessageBox.Show("Can not connect to unknown target [ " + Model_Name + " ]!!","Error",System.Windows.MessageBoxButton.OK,System.Windows.MessageBoxImage.Hand);
                    Disconnect();
                    return false;
                }

                // Get Version
                result = Lanviza_Cmd.get_version(ref _versionParam.nFirmMajor1, ref _versionParam.nFirmMajor2, ref _versionParam.nFirmMinor);
                    // The version is read before SetCommandMode, so it uses whatever command mode
                    // was already active.
                    if(result == false)
                {
                    disp_info("Reading Version data : Failed", System.Windows.Media.Brushes.Blue);
                    ReturnFlag = false;
                }

                // PTLAN50 uses the PT pulse command mode, and every other recognised type uses the
                // MEC mode; all reads below are sent after this switch.
                switch(target_type)
                {
                    case TargetType.PTLAN50:
                        Lanviza_Cmd.SetCommandMode(Lanviza_Cmd.CmdMode.COM_MODE_PT_PULSE);
                        break;
                    default:
                        Lanviza_Cmd.SetCommandMode(Lanviza_Cmd.CmdMode.COM_MODE_MEC);
                        break;
                }
                // Get NetWork 
                result = Lanviza_Cmd.get_NetSetup(_netWorkParam.nIP, _netWorkParam.nSubnet, _netWorkParam.nGateway, _netWorkParam.nMac, ref _netWorkParam.nPort);
                // The IP, subnet, gateway and MAC arrays are passed as buffers for the call to
                // fill; the port is passed by ref.
                if (result == false)
                {
                    disp_info("Reading Network data : Failed", System.Windows.Media.Brushes.Blue);
                    ReturnFlag = false;
                }

                // Get PT Stage
                result = Lanviza_Cmd.get_pt_mount(ref _PtMntParam.nMode);
                if (result == false)
                {
                    disp_info("Reading PT Mount mode : Failed", System.Windows.Media.Brushes.Blue);
                    ReturnFlag = false;
                }

                // Get PT Status
                result = Lanviza_Cmd.get_pt_status(ref _PtCurrentParam.nStatus, ref _PtCurrentParam.nPanPos, ref _PtCurrentParam.nTiltPos);
                if (result == false)
                {
                    disp_info("Reading PT Current status : Failed", System.Windows.Media.Brushes.Blue);
                    ReturnFlag = false;
                }

                // Get PT Speed
                result = Lanviza_Cmd.get_pt_speed(ref _PtSpeedParam.nPanSpeed, ref _PtSpeedParam.nTiltSpeed);
                if (result == false)
                {
                    disp_info("Reading PT Speed Info : Failed", System.Windows.Media.Brushes.Blue);
                    ReturnFlag = false;
                }

                // Get PT Control Mode
                result = Lanviza_Cmd.get_pt_ctrl(ref _PtCtrlModeParam.nCtrlMode);
                if (result == false)
                {
                    disp_info("Reading PT Control mode : Failed", System.Windows.Media.Brushes.Blue);
                    ReturnFlag = false;
                }

                // Get PT Motor param
                result = Lanviza_Cmd.get_pt_motor(ref _PtMotorParam.nPanStepAngle, ref _PtMotorParam.nPanGearRatio, ref _PtMotorParam.nPanRightLimit, ref _PtMotorParam.nPanLeftLimit,
                    ref _PtMotorParam.nTiltStepAngle, ref _PtMotorParam.nTiltGearRatio, ref _PtMotorParam.nTiltUpLimit, ref _PtMotorParam.nTiltDownLimit);
                if (result == false)
                {
                    disp_info("Reading PT Motor info : Failed",System.Windows.Media.Brushes.Blue);
                    ReturnFlag = false;
                }

                // Get max speed table value
                result = Lanviza_Cmd.get_pt_max_table(ref _PtMaxSpdTblParam.nPanMaxTbl, ref _PtMaxSpdTblParam.nTiltMaxTbl);
                // This read is not fatal: on failure both tables fall back to 15 and ReturnFlag is
                // left unchanged.
                if (result == false)
                {
                    disp_info("Reading PT Max Speed Table info : Failed",System.Windows.Media.Brushes.Blue);
                    _PtMaxSpdTblParam.nPanMaxTbl = 15;
                    _PtMaxSpdTblParam.nTiltMaxTbl = 15;
                }
                // The joystick sliders' upper bound follows the table value, so a table of 15 lets
                // the slider reach 15.
                ucJSPanMaxSpeed.Maximum = _PtMaxSpdTblParam.nPanMaxTbl;
                ucJSTiltMaxSpeed.Maximum = _PtMaxSpdTblParam.nTiltMaxTbl;

                // For example, with a table value of 15 the label reads "15:High - 1:Slow".
                lblJSPanSpeed.Content = _PtMaxSpdTblParam.nPanMaxTbl.ToString() + ":High - 1:Slow" ;
                lblJSTiltSpeed.Content = _PtMaxSpdTblParam.nTiltMaxTbl.ToString() + ":High - 1:Slow";


                result = Lanviza_Cmd.get_SerialNumber(_CCU_Info_Param.nSerial_No );
                if (result == false)
                {
                    disp_info("Reading serial number : Failed", System.Windows.Media.Brushes.Blue);
                    ReturnFlag = false;
                }


                // Move range, button speeds and user home position are read only for PTLAN50;
                // other types keep whatever those structures already hold.
                if (target_type == TargetType.PTLAN50)
                {
                    result = Lanviza_Cmd.get_pt_move_range(ref _PtMovRangeParam.nPanMode, ref _PtMovRangeParam.nTiltMode,
                         ref _PtMovRangeParam.nPanRightPos, ref _PtMovRangeParam.nPanLeftPos, ref _PtMovRangeParam.nTiltUpPos, ref _PtMovRangeParam.nTiltDownPos);

                    // On failure, both modes are set to 0 and the move range falls back to the
                    // full motor limits read above, so get_pt_motor has to run before this.
                    if (result == false)
                    {
                            disp_info("Reading PT Move Range : Failed", System.Windows.Media.Brushes.Blue);
                        _PtMovRangeParam.nPanMode = 0;
                        _PtMovRangeParam.nTiltMode = 0;
                        _PtMovRangeParam.nPanRightPos = _PtMotorParam.nPanRightLimit;
                        _PtMovRangeParam.nPanLeftPos = _PtMotorParam.nPanLeftLimit;
                        _PtMovRangeParam.nTiltUpPos = _PtMotorParam.nTiltUpLimit;
                        _PtMovRangeParam.nTiltDownPos = _PtMotorParam.nTiltDownLimit;
                    }

                // The _PanButtonSpeed array is the buffer that PanButton1Speed to PanButton4Speed
                // read; a failure here is reported but does not set ReturnFlag.
                result = Lanviza_Cmd.get_pt_speed_button((byte)cmd_code.PT_SPEED_BUTTON_PAN_SET, _PanButtonSpeed);

                if (result == false)
                {
                        disp_info("Reading PT Speed Button : Failed", System.Windows.Media.Brushes.Blue);
                }

                // Same as the pan read, but into _TiltButtonSpeed for the tilt button properties.
                result = Lanviza_Cmd.get_pt_speed_button((byte)cmd_code.PT_SPEED_BUTTON_TILT_SET, _TiltButtonSpeed);

                if (result == false)
                {
                        disp_info("Reading PT Speed Button : Failed", System.Windows.Media.Brushes.Blue);
                }

                // A failure is reported only; ReturnFlag stays as it was.
                result = Lanviza_Cmd.get_pt_user_hp(ref _PtUserHPParam.nMode, ref _PtUserHPParam.nPanPos, ref _PtUserHPParam.nTiltPos);

                if (result == false)
                {
                        disp_info("Reading PT User Home Pos. Info. : Failed", System.Windows.Media.Brushes.Blue);
                }




                }
                


                // Set even when a read failed, so the title shows the model name before a possible
                // Disconnect below.
                Title = _Title + "   [ Connect to " + Model_Name + " ]";
                // For every type other than PTLAN50, the PTLAN50-only groups are collapsed and
                // gb_Reset is placed in grid row 1.
                switch(target_type)
                {
                    case TargetType.PTLAN50:
                        break;
                    default:
                        btn_pt_move_uhp.Visibility = System.Windows.Visibility.Collapsed;
                        btn_pt_move_uhp2.Visibility = System.Windows.Visibility.Collapsed;
                        gb_Direction.Visibility = System.Windows.Visibility.Collapsed;
                        gb_Stage.Visibility = System.Windows.Visibility.Collapsed;
                        gb_SpdBtn.Visibility = System.Windows.Visibility.Collapsed;
                        gb_PosRange.Visibility = System.Windows.Visibility.Collapsed;
                        gb_UsrtHP.Visibility = System.Windows.Visibility.Collapsed;
                        gb_position3.Visibility = System.Windows.Visibility.Collapsed;

                        System.Windows.Controls.Grid.SetRow(gb_Reset, 1);
                        break;
                }


                // The tab control is enabled before the ReturnFlag check, so it is enabled on both
                // the success path and the partial-failure path.
                tabCtrl.IsEnabled = true;

                // Any failure among the required reads disconnects; only a complete read pushes
                // values to the UI through UpdateAllParameters.
                if (ReturnFlag == false)
                {
                    Disconnect();
                }
                else
                {
                    UpdateAllParameters();
                }


            }
            return _IsConnect;
        }
        #endregion

        #region NetWork IP and Mac addr.

        /// <summary>
        /// The setter casts int to byte, which truncates in the default unchecked context: 256 is
        /// stored as 0 and 300 as 44. Values are sent to the device only by setNetWork.
        /// </summary>
        public int IP1
        {
            get { return _netWorkParam.nIP[0]; }
            set {
                _netWorkParam.nIP[0] = (byte)value;
                OnPropertyChanged("IP1");
            }
        }

        public int IP2
        {
            get { return _netWorkParam.nIP[1]; }
            set
            {
                _netWorkParam.nIP[1] = (byte)value;
                OnPropertyChanged("IP2");
            }
        }

        public int IP3
        {
            get { return _netWorkParam.nIP[2]; }
            set
            {
                _netWorkParam.nIP[2] = (byte)value;
                OnPropertyChanged("IP3");
            }
        }

        public int IP4
        {
            get { return _netWorkParam.nIP[3]; }
            set
            {
                _netWorkParam.nIP[3] = (byte)value;
                OnPropertyChanged("IP4");
            }
        }

        /// <summary>
        /// Same byte truncation as the IP properties applies to each subnet octet.
        /// </summary>
        public int Subnet1
        {
            get { return _netWorkParam.nSubnet[0]; }
            set
            {
                _netWorkParam.nSubnet[0] = (byte)value;
                OnPropertyChanged("Subnet1");
            }
        }

        public int Subnet2
        {
            get { return _netWorkParam.nSubnet[1]; }
            set
            {
                _netWorkParam.nSubnet[1] = (byte)value;
                OnPropertyChanged("Subnet2");
            }
        }

        public int Subnet3
        {
            get { return _netWorkParam.nSubnet[2]; }
            set
            {
                _netWorkParam.nSubnet[2] = (byte)value;
                OnPropertyChanged("Subnet3");
            }
        }

        public int Subnet4
        {
            get { return _netWorkParam.nSubnet[3]; }
            set
            {
                _netWorkParam.nSubnet[3] = (byte)value;
                OnPropertyChanged("Subnet4");
            }
        }

        /// <summary>
        /// Same byte truncation applies to each gateway octet.
        /// </summary>
        public int Gateway1
        {
            get { return _netWorkParam.nGateway[0]; }
            set
            {
                _netWorkParam.nGateway[0] = (byte)value;
                OnPropertyChanged("Gateway1");
            }
        }

        public int Gateway2
        {
            get { return _netWorkParam.nGateway[1]; }
            set
            {
                _netWorkParam.nGateway[1] = (byte)value;
                OnPropertyChanged("Gateway2");
            }
        }

        public int Gateway3
        {
            get { return _netWorkParam.nGateway[2]; }
            set
            {
                _netWorkParam.nGateway[2] = (byte)value;
                OnPropertyChanged("Gateway3");
            }
        }


        public int Gateway4
        {
            get { return _netWorkParam.nGateway[3]; }
            set
            {
                _netWorkParam.nGateway[3] = (byte)value;
                OnPropertyChanged("Gateway4");
            }
        }


        /// <summary>
        /// "X2" gives two uppercase hex digits, so a byte of 10 shows as "0A"; the MAC properties
        /// have no setter, and setNetWork does not send the MAC.
        /// </summary>
        public String Mac1
        {
            get { return String.Format("{0:X2}", _netWorkParam.nMac[0]); }
        }

        public String Mac2
        {
            get { return String.Format("{0:X2}", _netWorkParam.nMac[1]); }
        }

        public String Mac3
        {
            get { return String.Format("{0:X2}", _netWorkParam.nMac[2]); }
        }

        public String Mac4
        {
            get { return String.Format("{0:X2}", _netWorkParam.nMac[3]); }
        }

        public String Mac5
        {
            get { return String.Format("{0:X2}", _netWorkParam.nMac[4]); }
        }

        public String Mac6
        {
            get { return String.Format("{0:X2}", _netWorkParam.nMac[5]); }
        }

        /// <summary>
        /// Read-only; setNetWork does not send the port.
        /// </summary>
        public int Port
        {
            get { return _netWorkParam.nPort; }
        }
        
        /// <summary>
        /// Polling is paused before the set command and resumed afterwards on both success and
        /// failure. Only IP, subnet and gateway come from the structure that the IP/Subnet/Gateway
        /// properties edit.
        /// </summary>
        public void setNetWork()
        {
            PollingThreadPause();
            bool result = Lanviza_Cmd.set_NetSetup(_netWorkParam.nIP, _netWorkParam.nSubnet, _netWorkParam.nGateway);
            if (result == false)
            {
                // The message appends the last command result text from Lanviza_Cmd to the failure
                // notice.
                disp_info("setting Network : Failed (" + Lanviza_Cmd.get_com_result_msg() + ")", System.Windows.Media.Brushes.Blue);
            }
            PollingThreadResume();
        }
        #endregion

        #region PanTilt and Stage setting
        /// <summary>
        /// Returns true for the five listed tabs and false for any other. SelectedItem must not be
        /// null, because Equals is called on it.
        /// </summary>
        public bool tabCtrl_GetPollingThreadActive()
        {
            if (tabCtrl.SelectedItem.Equals( tabPT )  || tabCtrl.SelectedItem.Equals(tabJoyStick) ||
                tabCtrl.SelectedItem.Equals(tabSetting) || tabCtrl.SelectedItem.Equals(tabInfo) || 
                 tabCtrl.SelectedItem.Equals(tabCamCtrl))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Copies the device values read at connect time into the controls and bound properties.
        /// This must run after ConnectAndRetrieveParams has filled the structures.
        /// </summary>
        public void UpdatePtParam()
        {

            if( MountMode == 1) rb_MountCeil.IsChecked = true;
            else rb_MountNormal.IsChecked = true;

            // Bit 0x40 of the PT status byte is the tally state; for example, a status of 0x41
            // checks rb_TallyOn.
            if ((_PtCurrentParam.nStatus & 0x40) != 0)
            {
                rb_TallyOn.IsChecked = true;
                _PtTallyOn = true;
            }
            else
            {
                rb_TallyOff.IsChecked = true;
                _PtTallyOn = false;
            }


            // PTLAN50 shows the raw speed values. Other types show 16 minus the device value, so a
            // device speed of 1 shows as 15 and 15 shows as 1. PtMaxSpeed is updated only in the
            // PTLAN50 branch.
            switch(target_type)
            {
                case TargetType.PTLAN50:
                    PtMaxSpeed = _PtMaxSpdTblParam.nPanMaxTbl;
                    // The speed property setters do not raise notifications themselves, so each
                    // assignment is followed by an explicit OnPropertyChanged.
                    OnPropertyChanged("PtMaxSpeed");

                    TiltSpeed = _PtSpeedParam.nTiltSpeed;
                    PanSpeed = _PtSpeedParam.nPanSpeed;

                    OnPropertyChanged("PanSpeed");
                    OnPropertyChanged("TiltSpeed");

                    PosMoveSpeed = _PtSpeedParam.nPanSpeed;
                    OnPropertyChanged("PosMoveSpeed");

                    PresetMoveSpeed = _PtSpeedParam.nPanSpeed;
                    OnPropertyChanged("PresetMoveSpeed");

                    break;
                default:
                    TiltSpeed = 16-_PtSpeedParam.nTiltSpeed;
                    PanSpeed = 16-_PtSpeedParam.nPanSpeed;

                    OnPropertyChanged("PanSpeed");
                    OnPropertyChanged("TiltSpeed");

                    PosMoveSpeed = 16 - _PtSpeedParam.nPanSpeed;
                    OnPropertyChanged("PosMoveSpeed");

                    PresetMoveSpeed = 16 - _PtSpeedParam.nPanSpeed;
                    OnPropertyChanged("PresetMoveSpeed");

                    // The trigger values are zeroed only for types other than PTLAN50.
                    _PtTrigParam.nPan = 0;
                    _PtTrigParam.nTilt = 0;
                    _PtTrigParam.nRoll = 0;
                    break;
            }
            // The checkbox is checked exactly when bit 0x10 of the control mode is set.
            cb_CtrlSmtpos.IsChecked = ((_PtCtrlModeParam.nCtrlMode & 0x10) == 0x10);
            UpdatePtMountParam();
            UpdatePtSpeedButton();
            // Setting these properties raises their own notifications, including the ...Str texts.
            PanPosRangeMax = _PtMotorParam.nPanRightLimit;
            PanPosRangeMin = _PtMotorParam.nPanLeftLimit;
            TiltPosRangeMax = _PtMotorParam.nTiltUpLimit;
            TiltPosRangeMin = _PtMotorParam.nTiltDownLimit;

            // The backing fields are written directly, which skips the left/right and up/down
            // clamping in the ...Val setters; their notifications are raised later by
            // UpdatePtPosRangeParam.
            _PanRightPos = _PtMovRangeParam.nPanRightPos;
            _PanLeftPos = _PtMovRangeParam.nPanLeftPos;
            _TiltUpPos = _PtMovRangeParam.nTiltUpPos;
            _TiltDownPos = _PtMovRangeParam.nTiltDownPos;

            // PosValuePulse is set to false just before it is tested, so the angle radio buttons
            // are the ones that end up checked here.
            PosValuePulse = false;
            if (PosValuePulse == true)
            {
                rb_PosPulse.IsChecked = true;
                rb_PosPulse2.IsChecked = true;
                rb_PosPulse3.IsChecked = true;
            }
            else
            {
                rb_PosAngle.IsChecked = true;
                rb_PosAngle2.IsChecked = true;
                rb_PosAngle3.IsChecked = true;
            }

            // Range texts depend on PosValuePulse and the motor parameters, so these refreshes
            // come after both are set.
            UpdatePtPosRangeParam();
            UpdatePtPosRangeFixedParam();

            UpdatePtUserHPParam();
            UpdatePtCurrentParam();
        }

        /// <summary>
        /// Raises change notifications by name for the current-status bindings. The names are plain
        /// strings and have to match the bound property names exactly.
        /// </summary>
        public void UpdatePtCurrentParam()
        {
            OnPropertyChanged("PanStatusStr");
            OnPropertyChanged("PanPosStr");
            OnPropertyChanged("TiltStatusStr");
            OnPropertyChanged("TiltPosStr");
            OnPropertyChanged("PanSpeedStr");
            OnPropertyChanged("TiltSpeedStr");

            OnPropertyChanged("elpsTallyColor");

            OnPropertyChanged("TabItemEnable");
            OnPropertyChanged("TabItemEnableEx");
        }

        /// <summary>
        /// Refreshes the values that are decoded from _PtMntParam.nMode bits.
        /// </summary>
        public void UpdatePtMountParam()
        {
            OnPropertyChanged("PanDirection");
            OnPropertyChanged("TiltDirection");
            OnPropertyChanged("PtStageModeStr");
        }

        /// <summary>
        /// Refreshes all eight button-speed properties after their arrays have been filled in bulk.
        /// </summary>
        public void UpdatePtSpeedButton()
        {
            OnPropertyChanged("PanButton1Speed");
            OnPropertyChanged("PanButton2Speed");
            OnPropertyChanged("PanButton3Speed");
            OnPropertyChanged("PanButton4Speed");
            OnPropertyChanged("TiltButton1Speed");
            OnPropertyChanged("TiltButton2Speed");
            OnPropertyChanged("TiltButton3Speed");
            OnPropertyChanged("TiltButton4Speed");
        }

        /// <summary>
        /// Refreshes the value, text and angle forms of all four move-range ends, plus the range
        /// status texts.
        /// </summary>
        public void UpdatePtPosRangeParam()
        {
            OnPropertyChanged("PanLeftVal");
            OnPropertyChanged("PanLeftText");
            OnPropertyChanged("PanLeftAngleText");
            OnPropertyChanged("PanRightVal");
            OnPropertyChanged("PanRightText");
            OnPropertyChanged("PanRightAngleText");
            OnPropertyChanged("TiltUpVal");
            OnPropertyChanged("TiltUpText");
            OnPropertyChanged("TiltUpAngleText");
            OnPropertyChanged("TiltDownVal");
            OnPropertyChanged("TiltDownText");
            OnPropertyChanged("TiltDownAngleText");
            OnPropertyChanged("PanPosRangeStatus");
            OnPropertyChanged("TiltPosRangeStatus");

        }

        /// <summary>
        /// Refreshes the motor-limit texts, which change when PosValuePulse or the motor parameters
        /// change.
        /// </summary>
        public void UpdatePtPosRangeFixedParam()
        {
            OnPropertyChanged("PanPosRangeMaxStr");
            OnPropertyChanged("PanPosRangeMinStr");
            OnPropertyChanged("TiltPosRangeMaxStr");
            OnPropertyChanged("TiltPosRangeMinStr");
        }

        /// <summary>
        /// Refreshes the user home position status and position texts.
        /// </summary>
        public void UpdatePtUserHPParam()
        {
            OnPropertyChanged("PtUserHPStatus");
            OnPropertyChanged("PtUserHPPanPosStr");
            OnPropertyChanged("PtUserHPTiltPosStr");


        }

        /// <summary>
        /// The setter raises no notification; callers raise OnPropertyChanged after assigning.
        /// </summary>
        public decimal PanSpeed
        {
            get { return _PanSpeed; }
            set { _PanSpeed = value; }
        }

        public decimal TiltSpeed
        {
            get { return _TiltSpeed; }
            set { _TiltSpeed = value; }
        }

        public decimal PtMaxSpeed
        {
            get { return _PtMaxSpeed; }
            set { _PtMaxSpeed = value; }
        }

        /// <summary>
        /// The lower bound is always 1, matching the "1:Slow" end of the speed labels.
        /// </summary>
        public decimal PtMinSpeed
        {
            get { return 1; }
        }

        public decimal PosMoveSpeed
        {
            get { return _PosMoveSpeed; }
            set { _PosMoveSpeed = value; }
        }

        public decimal PresetMoveSpeed
        {
            get { return _PresetMoveSpeed; }
            set { _PresetMoveSpeed = value; }
        }

        /// <summary>
        /// Maps bit 0 of the mount byte to 0 or 1. The setter clears the bit and sets it only for a
        /// value of exactly 1, so 2 or -1 store 0. Other bits are kept: nMode 0x13 set to 0 becomes
        /// 0x12.
        /// </summary>
        public int MountMode
        {
            get {
                if ((_PtMntParam.nMode & 0x01) != 0x01)
                {
                    return 0;
                }
                else {
                    return 1;
                }
            }
            set {
                _PtMntParam.nMode &= 0xFE;

                if (value == 1)
                {
                    _PtMntParam.nMode |= 0x01;
                }
            }
        }

        /// <summary>
        /// Bit 1 (mask 0xFD when clearing), with the same 0/1 rule as MountMode.
        /// </summary>
        public int PanDirection
        {
            get {
                if ((_PtMntParam.nMode & 0x02) != 0x02)
                {
                    return 0;
                }
                else
                {
                    return 1;
                }
            }
            set {
                _PtMntParam.nMode &= 0xFD;
                if (value == 1)
                {
                    _PtMntParam.nMode |= 0x02;
                }
            }
        }

        /// <summary>
        /// Bit 2 (mask 0xFB when clearing), with the same 0/1 rule as MountMode.
        /// </summary>
        public int TiltDirection
        {
            get
            {
                if ((_PtMntParam.nMode & 0x04) != 0x04)
                {
                    return 0;
                }
                else
                {
                    return 1;
                }
            }
            set
            {
                _PtMntParam.nMode &= 0xFB;
                if (value == 1)
                {
                    _PtMntParam.nMode |= 0x04;
                }
            }

        }

        /// <summary>
        /// Bit 0x10 of the mount byte selects "Lower"; when it is clear the text is "Upper".
        /// </summary>
        public String PtStageModeStr
        {
            get
            {
                if ((_PtMntParam.nMode & 0x10) == 0x00)
                {
                    return "Upper";
                }
                return "Lower";
            }
        }

        /// <summary>
        /// Indexes 0 to 3 of _PanButtonSpeed back PanButton1Speed to PanButton4Speed.
        /// </summary>
        public byte PanButton1Speed
        {
            get { return _PanButtonSpeed[0]; }
            set
            {
                _PanButtonSpeed[0] = value;
                OnPropertyChanged("PanButton1Speed");
            }
        }

        public byte PanButton2Speed
        {
            get { return _PanButtonSpeed[1]; }
            set
            {
                _PanButtonSpeed[1] = value;
                OnPropertyChanged("PanButton2Speed");
            }
        }


        public byte PanButton3Speed
        {
            get { return _PanButtonSpeed[2]; }
            set
            {
                _PanButtonSpeed[2] = value;
                OnPropertyChanged("PanButton3Speed");
            }
        }

        public byte PanButton4Speed
        {
            get { return _PanButtonSpeed[3]; }
            set
            {
                _PanButtonSpeed[3] = value;
                OnPropertyChanged("PanButton4Speed");
            }
        }

        /// <summary>
        /// Indexes 0 to 3 of _TiltButtonSpeed back TiltButton1Speed to TiltButton4Speed.
        /// </summary>
        public byte TiltButton1Speed
        {
            get { return _TiltButtonSpeed[0]; }
            set
            {
                _TiltButtonSpeed[0] = value;
                OnPropertyChanged("TiltButton1Speed");
            }
        }

        public byte TiltButton2Speed
        {
            get { return _TiltButtonSpeed[1]; }
            set
            {
                _TiltButtonSpeed[1] = value;
                OnPropertyChanged("TiltButton2Speed");
            }
        }


        public byte TiltButton3Speed
        {
            get { return _TiltButtonSpeed[2]; }
            set
            {
                _TiltButtonSpeed[2] = value;
                OnPropertyChanged("TiltButton3Speed");
            }
        }

        public byte TiltButton4Speed
        {
            get { return _TiltButtonSpeed[3]; }
            set
            {
                _TiltButtonSpeed[3] = value;
                OnPropertyChanged("TiltButton4Speed");
            }
        }

        /// <summary>
        /// Also notifies the Str form, because that text is derived from this value.
        /// </summary>
        public int PanPosRangeMax
        {
            get { return _PanPosRangeMax; }
            set 
            { 
                _PanPosRangeMax = value;
                OnPropertyChanged("PanPosRangeMax");
                OnPropertyChanged("PanPosRangeMaxStr");
            }
        }

        /// <summary>
        /// The cast to float makes the whole expression floating point. For example, 1000 pulses
        /// with a step angle of 1800 and a gear ratio of 100 give 1000 × 1800 / 100 / 1000 =
        /// "18.00". A gear ratio of 0 yields Infinity or NaN text rather than an exception.
        /// </summary>
        public String PanPosRangeMaxStr
        {
            get
            {
                if (PosValuePulse == true)
                {
                    return _PanPosRangeMax.ToString();
                }
                else
                {
                    return ((float)_PanPosRangeMax * _PtMotorParam.nPanStepAngle / _PtMotorParam.nPanGearRatio/1000).ToString("F2");
                }
            }
        }

        public int PanPosRangeMin
        {
            get { return _PanPosRangeMin; }
            set 
            { 
                _PanPosRangeMin = value;
                OnPropertyChanged("PanPosRangeMin");
                OnPropertyChanged("PanPosRangeMinStr");
            }
        }

        public String PanPosRangeMinStr
        {
            get
            {
                if (PosValuePulse == true)
                {
                    return _PanPosRangeMin.ToString();
                }
                else
                {
                    return ((float)_PanPosRangeMin * _PtMotorParam.nPanStepAngle / _PtMotorParam.nPanGearRatio / 1000).ToString("F2");
                }
            }
        }

        /// <summary>
        /// Keeps left ≤ right: with right at 500, setting 700 stores 500. There is no check against
        /// PanPosRangeMin.
        /// </summary>
        public int PanLeftVal
        {
            get { return _PanLeftPos; }
            set
            {
                if (_PanRightPos< value)
                {
                    _PanLeftPos = _PanRightPos;
                }
                else
                {
                    _PanLeftPos = value;
                }

                OnPropertyChanged("PanLeftVal");
                OnPropertyChanged("PanLeftText");
                OnPropertyChanged("PanLeftAngleText");
            }
        }

        /// <summary>
        /// Keeps right ≥ left. An accepted value is cast to short, so values outside −32768 to
        /// 32767 are truncated to 16 bits.
        /// </summary>
        public int PanRightVal
        {
            get { return _PanRightPos; }
            set
            {
                if (_PanLeftPos > value)
                {
                    _PanRightPos = _PanLeftPos;
                }
                else
                {
                    _PanRightPos = (short)value;
                }
                OnPropertyChanged("PanRightVal");
                OnPropertyChanged("PanRightText");
                OnPropertyChanged("PanRightAngleText");
            }
        }

        /// <summary>
        /// Shows pulses or angle depending on PosValuePulse. The setter discards assignments, so
        /// the position changes only through PanLeftVal.
        /// </summary>
        public String PanLeftText
        {
            get {
                if (PosValuePulse == true)
                {
                    return _PanLeftPos.ToString();
                }
                else
                {
                    return ((float)_PanLeftPos * _PtMotorParam.nPanStepAngle / _PtMotorParam.nPanGearRatio / 1000).ToString("F2");
                }
            }
            set
            {
            }
        }

        public String PanRightText
        {
            get
            {
                if (PosValuePulse == true)
                {
                    return _PanRightPos.ToString();
                }
                else
                {
                    return ((float)_PanRightPos * _PtMotorParam.nPanStepAngle / _PtMotorParam.nPanGearRatio / 1000).ToString("F2");
                }

            }
            set
            {
            }
        }

        /// <summary>
        /// Always an angle, whatever PosValuePulse is, using the same formula as the pulse-to-angle
        /// texts.
        /// </summary>
        public String PanLeftAngleText
        {
            get
            {
                {
                    return ((float)_PanLeftPos * _PtMotorParam.nPanStepAngle / _PtMotorParam.nPanGearRatio / 1000).ToString("F2");
                }
            }
        }

        public String PanRightAngleText
        {
            get
            {
                {
                    return ((float)_PanRightPos * _PtMotorParam.nPanStepAngle / _PtMotorParam.nPanGearRatio / 1000).ToString("F2");
                }
            }
        }

        /// <summary>
        /// Also notifies the Str form, because that text is derived from this value.
        /// </summary>
        public int TiltPosRangeMax
        {
            get { return _TiltPosRangeMax; }
            set 
            { 
                _TiltPosRangeMax = value;
                OnPropertyChanged("TiltPosRangeMax");
                OnPropertyChanged("TiltPosRangeMaxStr");

            }
        }

        /// <summary>
        /// Uses the tilt step angle and gear ratio in the same pulse-to-angle formula as the pan
        /// texts.
        /// </summary>
        public String TiltPosRangeMaxStr
        {
            get
            {
                if (PosValuePulse == true)
                {
                    return _TiltPosRangeMax.ToString();
                }
                else
                {
                    return ((float)_TiltPosRangeMax * _PtMotorParam.nTiltStepAngle / _PtMotorParam.nTiltGearRatio / 1000).ToString("F2");
                }
            }
        }

        public int TiltPosRangeMin
        {
            get { return _TiltPosRangeMin; }
            set 
            { 
                _TiltPosRangeMin = value;
                OnPropertyChanged("TiltPosRangeMin");
                OnPropertyChanged("TiltPosRangeMinStr");
            }
        }

        public String TiltPosRangeMinStr
        {
            get
            {
                if (PosValuePulse == true)
                {
                    return _TiltPosRangeMin.ToString();
                }
                else
                {
                    return ((float)_TiltPosRangeMin * _PtMotorParam.nTiltStepAngle / _PtMotorParam.nTiltGearRatio / 1000).ToString("F2");
                }

            }
        }

        /// <summary>
        /// Keeps down ≤ up: with up at 200, setting 300 stores 200.
        /// </summary>
        public int TiltDownVal
        {
            get { return _TiltDownPos; }
            set
            {
                if (_TiltUpPos < value)
                {
                    _TiltDownPos = _TiltUpPos;
                }
                else
                {
                    _TiltDownPos = value;
                }
                OnPropertyChanged("TiltDownVal");
                OnPropertyChanged("TiltDownText");
                OnPropertyChanged("TiltDownAngleText");
            }
        }

        /// <summary>
        /// Keeps up ≥ down: with down at −100, setting −150 stores −100.
        /// </summary>
        public int TiltUpVal
        {
            get { return _TiltUpPos; }
            set
            {
                if (_TiltDownPos > value)
                {
                    _TiltUpPos = _TiltDownPos;
                }
                else
                {
                    _TiltUpPos = value;
                }

                OnPropertyChanged("TiltUpVal");
                OnPropertyChanged("TiltUpText");
                OnPropertyChanged("TiltUpAngleText");
            }
        }

        /// <summary>
        /// The setter discards assignments; the value changes only through TiltDownVal.
        /// </summary>
        public String TiltDownText
        {
            get { 
                if (PosValuePulse == true)
                {
                    return _TiltDownPos.ToString();
                }
                else
                {
                    return ((float)_TiltDownPos * _PtMotorParam.nTiltStepAngle / _PtMotorParam.nTiltGearRatio / 1000).ToString("F2");
                }

            }
            set
            {
            }
        }

        /// <summary>
        /// The setter discards assignments; the value changes only through TiltUpVal.
        /// </summary>
        public String TiltUpText
        {
            get 
            {
                if (PosValuePulse == true)
                {
                    return _TiltUpPos.ToString();
                }
                else
                {
                    return ((float)_TiltUpPos * _PtMotorParam.nTiltStepAngle / _PtMotorParam.nTiltGearRatio / 1000).ToString("F2");
                }

            }
            set
            {
            }
        }



        /// <summary>
        /// Always an angle, whatever PosValuePulse is.
        /// </summary>
        public String TiltDownAngleText
        {
            get
            {
                {
                    return ((float)_TiltDownPos * _PtMotorParam.nTiltStepAngle / _PtMotorParam.nTiltGearRatio / 1000).ToString("F2");
                }
            }
        }

        public String TiltUpAngleText
        {
            get
            {
                {
                    return ((float)_TiltUpPos * _PtMotorParam.nTiltStepAngle / _PtMotorParam.nTiltGearRatio / 1000).ToString("F2");
                }
            }
        }



        #endregion


        /// <summary>
        /// Tab Item selection change event
        /// </summary>
        private void tabCtrl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedItem is null while the tab control has no selection; returning here keeps
            // the Equals calls below from running on null.
            if (tabCtrl.SelectedItem == null) return;

            // Tab changes are ignored until init_flag is true.
            if (init_flag == true)
             {
            // SelectionChanged is a routed event that also bubbles up from selectors inside tabs,
            // so only a real change of tab, tracked in prevTabItem, toggles polling.
            if (prevTabItem != (TabItem)tabCtrl.SelectedItem)
            {
                if (tabCtrl_GetPollingThreadActive() == true)
                {
                    PollingThreadActive();
                    // tabPT_active is updated only on this branch; switching to an inactive tab
                    // leaves its previous value in place.
                    tabPT_active = tabCtrl.SelectedItem.Equals (tabPT);

                }
                else
                {
                    PollingThreadInactive();
                }

                // The cast throws if the selected item is not a TabItem.
                prevTabItem = (TabItem)tabCtrl.SelectedItem;
            }
             }

        }

        /// <summary>
        /// Connection menu item event
        /// </summary>
        private void MenuItemComLan_Click(object sender, RoutedEventArgs e)
        {
            DeviceConnection connectionDlg = new DeviceConnection();
            connectionDlg.Owner = this;

            Nullable<bool> result = connectionDlg.ShowDialog();

            // Closing the dialog any way other than OK does nothing. On OK the current connection
            // is always dropped first, and a reconnect follows only when _ComLan_Connect is set.
            if (result == true)
            {
                if (_ComLan_Connect)
                {
                    Disconnect();
                    ConnectAndRetrieveParams(false);
                }
                else
                {
                    Disconnect();
                }
            }
        }
        /// <summary>
        /// NetWork tab ShowDialog event
        /// </summary>
        private void MenuItemNetWork_Click(object sender, RoutedEventArgs e)
        {
            // Opens the network dialog modally with this window as owner; its result is ignored.
            NetWork netWork = new NetWork();
            netWork.Owner = this;

            netWork.ShowDialog();
        }
        /// <summary>
        /// Quit menu item event
        /// </summary>
        private void MenuItemQuit_Click(object sender, RoutedEventArgs e)
        {
            // Closes the main window, which raises its Closing and Closed events.
            Close();
        }




    }
}
