/*
 * Builds the display strings and flags that the main window's WPF bindings read, from device
 * parameter structures: movement range, user home position, live pan/tilt status, camera control
 * and board info. When PosValuePulse is false, motor pulses are shown as angles. The joystick
 * section limits stored settings to the device's ranges and raises change notifications for
 * computed joystick properties. The click and text handlers send pan/tilt settings through
 * Lanviza_Cmd. Each one pauses polling, reports failures via disp_info and Reconnect_request,
 * reads the device back into the shared structures, refreshes the view and resumes polling. Most
 * getters here have no setter, so bindings refresh only when a change notification names them.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

using System.Threading;
using System.ComponentModel;

using ObleDor;

namespace PTX_control
{
    /// <summary>
    /// Window1.xaml の相互作用ロジック
    /// </summary>
    public partial class Window1 : Window, INotifyPropertyChanged
    {
        // Pan_Tilt Range Positon
        public string PanPosRangeStatus
        {
            // Returns an empty string when nPanMode is neither 0 nor 1. In angle mode each limit
            // becomes pulses × nPanStepAngle ÷ nPanGearRatio ÷ 1000, computed in float because the
            // position is cast first. For example, 2000 pulses with step angle 1800 and gear ratio
            // 36 give 2000 × 1800 / 36 / 1000 = 100.00.
            get
            {
                string str = "";

                if (_PtMovRangeParam.nPanMode == 0)
                {
                    str += "not registed.";
                }
                else if (1 == _PtMovRangeParam.nPanMode)
                {
                    if (PosValuePulse == true)
                    {
                        // Pulse mode prints the raw stored limits with no conversion or
                        // formatting.
                        str += "registed. (L: " + _PtMovRangeParam.nPanLeftPos.ToString() + ", R: " + _PtMovRangeParam.nPanRightPos.ToString() + ")";
                    }
                    else
                    {
                        float tmp_pan_left = (float)_PtMovRangeParam.nPanLeftPos * _PtMotorParam.nPanStepAngle / _PtMotorParam.nPanGearRatio / 1000.0f;
                        float tmp_pan_right = (float)_PtMovRangeParam.nPanRightPos * _PtMotorParam.nPanStepAngle / _PtMotorParam.nPanGearRatio / 1000.0f;

                        str += "registed. (L: " + tmp_pan_left.ToString("F2") + ", R: " + tmp_pan_right.ToString("F2") + ")";
                    }
                }
                return str;
            }
        }

        public string TiltPosRangeStatus
        {
            // Same layout as the pan status, using the tilt mode, the down and up limits, and the
            // tilt step angle and gear ratio. A mode other than 0 or 1 also yields an empty string
            // here.
            get
            {
                string str = "";

                if (_PtMovRangeParam.nTiltMode == 0)
                {
                    str += "not registed.";
                }
                else if (1 == _PtMovRangeParam.nTiltMode)
                {
                    if (PosValuePulse == true)
                    {
                        str += "registed. (D: " + _PtMovRangeParam.nTiltDownPos.ToString() + ", U: " + _PtMovRangeParam.nTiltUpPos.ToString() + ")";
                    }
                    else
                    {
                        float tmp_tilt_down = (float)_PtMovRangeParam.nTiltDownPos * _PtMotorParam.nTiltStepAngle / _PtMotorParam.nTiltGearRatio / 1000.0f;
                        float tmp_tilt_up = (float)_PtMovRangeParam.nTiltUpPos * _PtMotorParam.nTiltStepAngle / _PtMotorParam.nTiltGearRatio / 1000.0f;

                        str += "registed. (D: " + tmp_tilt_down.ToString("F2") + ", U: " + tmp_tilt_up.ToString("F2") + ")";
                    }
                }
                return str;
            }
        }

        public string PtUserHPStatus
        {
            get
            {
                // A mode other than 0 or 1 is reported as "unknown." rather than left empty as in
                // the range status strings.
                if (0 == _PtUserHPParam.nMode)
                    return "not registed.";
                else if (1 == _PtUserHPParam.nMode)
                    return "registed.";
                else
                    return "unknown.";
            }
        }

        public string PtUserHPPanPosStr
        {
            get
            {
                // Only mode 0 hides the value. An unrecognised mode still shows the stored pan
                // position.
                if (0 == _PtUserHPParam.nMode)
                    return "-";

                if (PosValuePulse == true)
                    return (_PtUserHPParam.nPanPos.ToString());

                // Same pulse-to-angle conversion as the range status, printed with two decimals.
                float tmp_val = (float)_PtUserHPParam.nPanPos * _PtMotorParam.nPanStepAngle / _PtMotorParam.nPanGearRatio / 1000.0f;

                return (tmp_val.ToString("F2"));
            }
        }

        public string PtUserHPTiltPosStr
        {
            get
            {
                // Mirrors the pan getter with the tilt position, step angle and gear ratio.
                if (0 == _PtUserHPParam.nMode)
                    return "-";

                if (PosValuePulse == true)
                    return (_PtUserHPParam.nTiltPos.ToString());

                float tmp_val = (float)_PtUserHPParam.nTiltPos * _PtMotorParam.nTiltStepAngle / _PtMotorParam.nTiltGearRatio / 1000.0f;

                return (tmp_val.ToString("F2"));
            }
        }

        // JoyStick Part!

        public void UpdateJoyStick()
        {
            // A stored value of zero or less, or one above the device's pan maximum table entry,
            // falls back to nPanMaxTbl. This means the byte cast only ever sees values from 1 up
            // to that maximum. With a table maximum of 24, a stored 30 gives 24, a stored 0 gives
            // 24, and a stored 10 stays 10.
            if (PTX_control.Properties.Settings.Default.JsPanMaxSpeed < 1 || PTX_control.Properties.Settings.Default.JsPanMaxSpeed > _PtMaxSpdTblParam.nPanMaxTbl)
                JoyStick_PanSpeedHigh = _PtMaxSpdTblParam.nPanMaxTbl;
            else
                JoyStick_PanSpeedHigh = (byte)PTX_control.Properties.Settings.Default.JsPanMaxSpeed;

            // Same bounds rule for tilt, against nTiltMaxTbl.
            if (PTX_control.Properties.Settings.Default.JsTiltMaxSpeed < 1 || PTX_control.Properties.Settings.Default.JsTiltMaxSpeed > _PtMaxSpdTblParam.nTiltMaxTbl)
                JoyStick_TiltSpeedHigh = _PtMaxSpdTblParam.nTiltMaxTbl;
            else
                JoyStick_TiltSpeedHigh = (byte)PTX_control.Properties.Settings.Default.JsTiltMaxSpeed;

            // Writes straight to WPF controls, so this method has to run on the UI thread.
            ucJSPanMaxSpeed.Value = JoyStick_PanSpeedHigh;
            ucJSTiltMaxSpeed.Value = JoyStick_TiltSpeedHigh;

            // An offset outside 1..32767, the positive range of a 16-bit signed value, is replaced
            // by JoyStick_Default_Offset before it is shown.
            JoyStick_Offset = PTX_control.Properties.Settings.Default.JsOffset;
            if (JoyStick_Offset < 1 || JoyStick_Offset > 32767)
                JoyStick_Offset = JoyStick_Default_Offset;

            tb_JSOffset.Text = JoyStick_Offset.ToString();
        }

        public void UpdateJoyStickInfo()
        {
            // The joystick info properties are computed from joyStickEnable and jsb and have no
            // setters. Calling this is what makes bound controls re-read them after the joystick
            // state changes.
            OnPropertyChanged("JoyStick_Exist");
            OnPropertyChanged("JoyStick_Name");
            OnPropertyChanged("JoyStick_Type");
            OnPropertyChanged("JoyStick_NumberAxes");
            OnPropertyChanged("JoyStick_NumberButtons");
            OnPropertyChanged("JoyStick_NumberPOV");
            OnPropertyChanged("JSInfoEnable");
        }

        public string JoyStick_Exist
        {
            get
            {
                if (joyStickEnable == true)
                    return "connected";
                else
                    return "none";
            }
        }
        
        public string JoyStick_Name
        {
            get
            {
                // When joyStickEnable is false, jsb is not queried at all and every detail string
                // is empty.
                if (joyStickEnable == true)
                    return jsb.getJoyStickName();
                else
                    return "";
            }
        }

        public string JoyStick_Type
        {
            get
            {
                if (joyStickEnable == true)
                    return jsb.getJoyStickType();
                else
                    return "";
            }
        }

        public string JoyStick_NumberAxes
        {
            get
            {
                if (joyStickEnable == true)
                    return jsb.getJoyStickNumberAxes().ToString();
                else
                    return "";
            }
        }

        public string JoyStick_NumberButtons
        {
            get
            {
                if (joyStickEnable == true)
                    return jsb.getJoyStickNumberButtons().ToString();
                else
                    return "";
            }
        }

        public string JoyStick_NumberPOV
        {
            get
            {
                if (joyStickEnable == true)
                    return jsb.getJoyStickNumberPointOfViews().ToString();
                else
                    return "";
            }
        }

        public string JoyStick_X
        {
            // This and the following axis, button and calibration properties each store the text
            // and raise a notification under their own name, so bound labels refresh on every
            // assignment.
            get { return _JoyStick_X; }
            set { _JoyStick_X = value; OnPropertyChanged("JoyStick_X"); }
        }

        public string JoyStick_Y
        {
            get { return _JoyStick_Y; }
            set { _JoyStick_Y = value; OnPropertyChanged("JoyStick_Y"); }
        }

        public string JoyStick_Z
        {
            get { return _JoyStick_Z; }
            set { _JoyStick_Z = value; OnPropertyChanged("JoyStick_Z"); }
        }

        public string JoyStick_RZ
        {
            get { return _JoyStick_RZ; }
            set { _JoyStick_RZ = value; OnPropertyChanged("JoyStick_RZ"); }
        }

        public string JoyStick_BTN
        {
            get { return _JoyStick_BTN; }
            set { _JoyStick_BTN = value; OnPropertyChanged("JoyStick_BTN"); }
        }

        public string JoyStick_CRSKEY
        {
            get { return _JoyStick_CRSKEY; }
            set { _JoyStick_CRSKEY = value; OnPropertyChanged("JoyStick_CRSKEY"); }
        }

        public string JoyStick_SLIDER
        {
            get { return  _JoyStick_SLIDER; }
            set { _JoyStick_SLIDER = value; OnPropertyChanged("JoyStick_SLIDER"); }
        }

        public string JoyStick_Xcal
        {
            get { return _JoyStick_Xcal; }
            set { _JoyStick_Xcal = value; OnPropertyChanged("JoyStick_Xcal"); }
        }

        public string JoyStick_Ycal
        {
            get { return _JoyStick_Ycal; }
            set { _JoyStick_Ycal = value; OnPropertyChanged("JoyStick_Ycal"); }
        }

        public string JoyStick_Zcal
        {
            get { return _JoyStick_Zcal; }
            set { _JoyStick_Zcal = value; OnPropertyChanged("JoyStick_Zcal"); }
        }

        public string JoyStick_RZcal
        {
            get { return _JoyStick_RZcal; }
            set { _JoyStick_RZcal = value; OnPropertyChanged("JoyStick_RZcal"); }
        }

        public string JoyStick_SLIDERcal
        {
            get { return _JoyStick_SLIDERcal; }
            set { _JoyStick_SLIDERcal = value; OnPropertyChanged("JoyStick_SLIDERcal"); }
        }

        public bool JSInfoEnable
        {
            get
            {
                // Mirrors joyStickEnable so controls can bind their enabled state to it.
                if (joyStickEnable == true)
                    return true;
                else
                    return false;
            }
        }

        public int JoyStickDir_Pan
        {
            get
            {
                // Maps the pan direction setting to 0 for normal and 1 for reversed.
                if (PTX_control.Properties.Settings.Default.JsPanDirNormal)
                    return 0;
                else
                    return 1;
            }

            set
            {
                // Only 0 stores normal; 1 and any other value store reversed. The Left and Right
                // label properties are notified so their text swaps at once.
                PTX_control.Properties.Settings.Default.JsPanDirNormal = (value == 0) ? true : false;
                OnPropertyChanged("JoyStickDir_Left");
                OnPropertyChanged("JoyStickDir_Right");
            }
        }

        public int JoyStickDir_Tilt
        {
            get
            {
                if (PTX_control.Properties.Settings.Default.JsTiltDirNormal)
                    return 0;
                else
                    return 1;
            }

            set
            {
                // Same rule for tilt, notifying the Up and Down labels.
                PTX_control.Properties.Settings.Default.JsTiltDirNormal = (value == 0) ? true : false;
                OnPropertyChanged("JoyStickDir_Up");
                OnPropertyChanged("JoyStickDir_Down");
            }
        }

        public string JoyStickDir_Up
        {
            get
            {
                // With the tilt direction reversed, the Up and Down labels exchange their texts;
                // the pan labels below behave the same way.
                if (PTX_control.Properties.Settings.Default.JsTiltDirNormal)
                    return "Tilt Up";
                else
                    return "Tilt Down";
            }
        }

        public string JoyStickDir_Down
        {
            get
            {
                if (PTX_control.Properties.Settings.Default.JsTiltDirNormal)
                    return "Tilt Down";
                else
                    return "Tilt Up";
            }
        }

        public string JoyStickDir_Left
        {
            get
            {
                if (PTX_control.Properties.Settings.Default.JsPanDirNormal)
                    return "Pan Left";
                else
                    return "Pan Right";
            }
        }

        public string JoyStickDir_Right
        {
            get
            {
                if (PTX_control.Properties.Settings.Default.JsPanDirNormal)
                    return "Pan Right";
                else
                    return "Pan Left";
            }
        }
        // End of JoyStick!

        // Control Board Info

        public string Model_Name
        {
            // Joins the three name parts with a hyphen after the first part only; for example
            // "AB", "12" and "C" give "AB-12C".
            get { return (ModelName0 + "-" + ModelName1 + ModelName2); }
        }

        public string ModelName0
        {
            get { return _ModelNameParam.nName0; }
        }

        public string ModelName1
        {
            get { return _ModelNameParam.nName1; }
        }

        public string ModelName2
        {
            get { return _ModelNameParam.nName2; }
        }

        public string Board_Serial
        {
            // Decodes the serial byte array as ASCII as-is. Bytes above 127 become '?' and zero
            // bytes remain in the string as NUL characters.
            get { return Encoding.ASCII.GetString(_CCU_Info_Param.nSerial_No); }
        }

        public string Firm_Build_Date
        {
            // Build date and build time are decoded separately and joined with " / ".
            get { return (Encoding.ASCII.GetString(_CCU_Info_Param.nBuild_Date) + " / " + Encoding.ASCII.GetString(_CCU_Info_Param.nBuild_Time)); }
        }

        public string PTX_Status
        {
            get
            {
                if (this._IsConnect == true)
                {
                    // With AvViaLAN false and AvCOMPort 3, the status reads "PTX :
                    // connected(COM3)".
                    string strConnection = (PTX_control.Properties.Settings.Default.AvViaLAN) ? "LAN" : string.Format("COM{0}", PTX_control.Properties.Settings.Default.AvCOMPort);
                    return "PTX : connected(" + strConnection + ")";
                }
                else
                    return "PTX : disconnected";
            }
        }

        public string JoyStick_Status
        {
            get
            {
                if (joyStickEnable == true)
                    return "JoyStick : connected";
                else
                    return "JoyStick : none";
            }
        }

        // End of Control Board Info

        // OSD Info

        public void disp_info(string info, Brush fcolor)
        {
            // A null brush keeps the previous color, so callers can replace only the text.
            if (fcolor != null)
            {
                this.Status_Color = fcolor;
                OnPropertyChanged("Status_Color");
            }

            // The text is always replaced and always notified, even when it is unchanged.
            this.Status_Text = info;
            OnPropertyChanged("Status_Text");
        }

        //-----------------------------------------------
        public Brush Status_Color
        {
            // Neither setter here raises a notification. disp_info raises one after assigning, so
            // direct assignments alone do not update bound controls.
            get { return _Status_Color; }
            set { _Status_Color = value; }
        }

        public string Status_Text
        {
            get { return _Status_Text; }
            set { _Status_Text = value; }
        }

        // End of Status Text

        public string PanStatusStr
        {
            get
            {
                // Pan state sits in bits 4–5 of nStatus: 0 initializing, 1 stop, 2 moving, 3
                // limit. For nStatus 0x24, (0x24 & 0x30) >> 4 = 2, so pan reads "Moving".
                switch ((_PtCurrentParam.nStatus & 0x30) >> 4)
                {
                    case 0: return ("Initializing");
                    case 1: return ("Stop");
                    case 2: return ("Moving");
                    case 3: return ("Limit");
                    default: return ("-");
                }
            }
        }

        public string PanPosStr
        {
            get
            {
                // _flag is true while the pan axis is still initializing. The position then shows
                // as "-" in both pulse and angle mode.
                bool _flag = (((_PtCurrentParam.nStatus & 0x30) >> 4) == 0) ? true : false;

                if (PosValuePulse == true)
                {
                    if (_flag == false)
                        return _PtCurrentParam.nPanPos.ToString();
                    else
                        return "-";
                }

                // Same pulse-to-angle formula as the range and home position strings.
                float pan_pos = (float)_PtCurrentParam.nPanPos * _PtMotorParam.nPanStepAngle / _PtMotorParam.nPanGearRatio / 1000.0f;

                if (_flag == false)
                    return pan_pos.ToString("F2");
                else
                    return "-";
            }
        }

        public string TiltStatusStr
        {
            get
            {
                // Tilt state uses bits 2–3 with the same four meanings. For nStatus 0x24, (0x24 &
                // 0x0c) >> 2 = 1, so tilt reads "Stop" while pan is moving.
                switch ((_PtCurrentParam.nStatus & 0x0c) >> 2)
                {
                    case 0: return ("Initializing");
                    case 1: return ("Stop");
                    case 2: return ("Moving");
                    case 3: return ("Limit");
                    default: return ("-");
                }
            }
        }

        public string TiltPosStr
        {
            get
            {
                // _flag is true while the tilt axis is initializing, which hides the tilt
                // position.
                bool _flag = (((_PtCurrentParam.nStatus & 0x0c) >> 2) == 0) ? true : false;

                if (PosValuePulse == true)
                {
                    if (_flag == false)
                        return _PtCurrentParam.nTiltPos.ToString();
                    else
                        return "-";
                }

                float tilt_pos = (float)_PtCurrentParam.nTiltPos * _PtMotorParam.nTiltStepAngle / _PtMotorParam.nTiltGearRatio / 1000.0f;

                if (_flag == false)
                    return tilt_pos.ToString("F2");
                else
                    return "-";
            }
        }

        public string PanSpeedStr
        {
            get
            {
                // Speed reads "0" when stopped and pan_spd_val while moving. It reads "-" while
                // initializing or at a limit, so the value never shows in those states.
                switch ((_PtCurrentParam.nStatus & 0x30) >> 4)
                {
                    case 1: return ("0");
                    case 2: return (pan_spd_val.ToString());
                    default: return ("-");
                }
            }
        }

        public string TiltSpeedStr
        {
            get
            {
                // Same mapping for tilt, using bits 2–3 and tilt_spd_val.
                switch ((_PtCurrentParam.nStatus & 0x0c) >> 2)
                {
                    case 1: return ("0");
                    case 2: return (tilt_spd_val.ToString());
                    default: return ("-");
                }
            }
        }

        // Stall Gaurd Parts
        public Brush PanSGStatus_Color
        {
            get
            {
                return new SolidColorBrush(Colors.White);
            }
        }

        public Brush TiltSGStatus_Color
        {
            get
            {
                return new SolidColorBrush(Colors.White);
            }
        }

        public double PanStallGuard_Value
        {
            get { return 0.0; }
            set { }
        }

        public string PanStallGuard_text
        {
            get { return "-"; }
        }

        public double TiltStallGuard_Value
        {
            get { return 0.0; }
            set { }
        }

        public string TiltStallGuard_text
        {
            get { return "-"; }
        }

        public double PanCoolStep_Value
        {
            get { return 0.0; }
            set { }
        }

        public string PanCoolStep_text
        {
            get { return "-"; }
        }

        public double TiltCoolStep_Value
        {
            get { return 0.0; }
            set { }
        }

        public string TiltCoolStep_text
        {
            get { return "-"; }
        }
        // End of Stall Gaurd Part

        // CAM Control
        public string CamCtrl_Connect
        {
            get
            {
                // nConnect values other than 0 and 1 show "-".
                if (_CamCtrlParam.nConnect == 0)
                    return "not connected";
                else if (_CamCtrlParam.nConnect == 1)
                    return "connected";
                else
                    return "-";
            }
        }

        public string CamCtrl_Status
        {
            get
            {
                // The status byte is printed as two uppercase hex digits; for example 10 becomes
                // "0A".
                if (_CamCtrlParam.nConnect == 1)
                    return _CamCtrlParam.nStatus.ToString("X02");
                else
                    return "-";
            }
        }

        public string CamCtrl_Com
        {
            get
            {
                // Command bytes show only when connected and nComExist is 1, as two hex pairs
                // separated by a space, such as "0A 1F".
                if (_CamCtrlParam.nConnect == 1 && _CamCtrlParam.nComExist == 1)
                    return _CamCtrlParam.nCom0.ToString("X02") + " " + _CamCtrlParam.nCom1.ToString("X02");
                else
                    return "-";
            }
        }

        // End of CAM Control

        public bool TabItemEnable
        {
            get { return true; }
        }

        public bool TabItemEnableEx
        {
            get
            {
                // Before initialization this returns true. Afterwards tabs are disabled while
                // either joystick axis mode is anything other than STOP.
                if (init_flag == true)
                {
                    if (JoyStick_PanMode != STOP || JoyStick_TiltMode != STOP)
                        return false;
                }

                return true;
            }
        }

        private void btn_FactoryReset_Click(object sender, RoutedEventArgs e)
        {
            // Clicks are ignored until init_flag is set, including during the reconnect this
            // handler starts.
            if (!init_flag)
                return;

            // The sender must be a Button. btn_FactoryReset2 asks the dialog for a reset without
            // flash; every other button name passes true.
            Button _pBtn = sender as Button;
            bool _with_flash = true;

            if (_pBtn.Name == "btn_FactoryReset2")
                _with_flash = false;

            // 일단 현재 진행되는 것을 중지
            PollingThreadInactive();

            // 창 띄우고, 결과 확인, 
            FactoryReset _dlg = new FactoryReset(_with_flash);
            // Setting Owner ties the modal dialog to this window.
            _dlg.Owner = this;

            // Open the dialog box modally
            bool? _result = _dlg.ShowDialog(); // It holds until the result returns

            // A null result, from a dialog closed without an answer, takes the else branch like
            // false and reactivates polling.
            if (_result == true)
            {
                // Clearing init_flag first makes this and the other guarded handlers return early
                // until the flag is set again after reconnecting.
                init_flag = false;

                Disconnect();

                // The one-second sleep blocks the UI thread between the disconnect and the
                // reconnect.
                Thread.Sleep(1000);

                ConnectAndRetrieveParams(true);
            }
            else
                PollingThreadActive();
        }

        //// Button Speed Slider at the Motor Part
        ////
        private void btn_BtnSetClick(object sender, RoutedEventArgs e)
        {
            // Clicks are ignored until init_flag is set.
            if (!init_flag)
                return;

            bool ret_b = false;
            Button _pBtn = sender as Button;

            // Polling is paused before any command, and every branch, including an unmatched
            // button name, reaches the PollingThreadResume at the end.
            PollingThreadPause();

            switch (_pBtn.Name)
            {
                case "btn_PanBtnSet":
                    // The Set buttons send the current speed value and do not read it back
                    // afterwards.
                    ret_b = Lanviza_Cmd.set_pt_speed_button((byte)cmd_code.PT_SPEED_BUTTON_PAN_SET, _PanButtonSpeed);
                    if (ret_b == false)
                    {
                        disp_info("setting PT Speed Button : Failed (" + Lanviza_Cmd.get_com_result_msg() + ")", Brushes.Blue);

                        // On failure the message shows the communication result text, and the
                        // result code is handed to Reconnect_request.
                        Reconnect_request(Lanviza_Cmd.get_com_result());
                    }
                    break;
                case "btn_PanBtnReset":
                    ret_b = Lanviza_Cmd.set_pt_speed_button((byte)cmd_code.PT_SPEED_BUTTON_PAN_RESET, _PanButtonSpeed);
                    if (ret_b == false)
                    {
                        disp_info("setting PT Speed Button : Failed (" + Lanviza_Cmd.get_com_result_msg() + ")", Brushes.Blue);

                        Reconnect_request(Lanviza_Cmd.get_com_result());
                    }
                    else
                    {
                        // After a successful reset the values are read back using the SET code,
                        // and UpdatePtSpeedButton refreshes the display. A failed read only shows
                        // a message and makes no reconnect request.
                        ret_b = Lanviza_Cmd.get_pt_speed_button((byte)cmd_code.PT_SPEED_BUTTON_PAN_SET, _PanButtonSpeed);
                        if (ret_b == false)
                        {
                            disp_info("Reading PT Speed Button : Failed", Brushes.Blue);
                        }
                        else
                        {
                            UpdatePtSpeedButton();
                        }
                    }
                    break;

                case "btn_TiltBtnSet":
                    // Tilt Set mirrors pan Set with _TiltButtonSpeed and no read-back.
                    ret_b = Lanviza_Cmd.set_pt_speed_button((byte)cmd_code.PT_SPEED_BUTTON_TILT_SET, _TiltButtonSpeed);
                    if (ret_b == false)
                    {
                        disp_info("setting PT Speed Button : Failed (" + Lanviza_Cmd.get_com_result_msg() + ")", Brushes.Blue);

                        Reconnect_request(Lanviza_Cmd.get_com_result());
                    }
                    break;
                case "btn_TiltBtnReset":
                    ret_b = Lanviza_Cmd.set_pt_speed_button((byte)cmd_code.PT_SPEED_BUTTON_TILT_RESET, _TiltButtonSpeed);
                    if (ret_b == false)
                    {
                        disp_info("setting PT Speed Button : Failed (" + Lanviza_Cmd.get_com_result_msg() + ")", Brushes.Blue);

                        Reconnect_request(Lanviza_Cmd.get_com_result());
                    }
                    else
                    {
                        // Tilt reset reads back with the tilt SET code, like the pan reset.
                        ret_b = Lanviza_Cmd.get_pt_speed_button((byte)cmd_code.PT_SPEED_BUTTON_TILT_SET, _TiltButtonSpeed);
                        if (ret_b == false)
                        {
                            disp_info("Reading PT Speed Button : Failed", Brushes.Blue);
                        }
                        else
                        {
                            UpdatePtSpeedButton();
                        }
                    }
                    break;
                default:
                    break;
            }

            PollingThreadResume();
        }

        //// Pan / Tilt Moving Range at the Motor Part
        private void btn_RangeSetClick(object sender, RoutedEventArgs e)
        {
            if (!init_flag)
                return;

            Button _pBtn = sender as Button;
            // Both axes start as NOT_CHANGED with zero positions. The single command therefore
            // alters only the axis of the clicked button, and a reset sends zeros for that axis.
            byte pan_mode = (byte)cmd_code.PT_MOVE_RANGE_NOT_CHANGED;
            byte tilt_mode = (byte)cmd_code.PT_MOVE_RANGE_NOT_CHANGED;
            short pan_right = 0;
            short pan_left = 0;
            short tilt_up = 0;
            short tilt_down = 0;

            switch (_pBtn.Name)
            {
                case "btn_PanRangeSet":
                    pan_mode = (byte)cmd_code.PT_MOVE_RANGE_ENABLE;
                    // The edited limits are narrowed to short with a plain cast, which keeps only
                    // the low 16 bits.
                    pan_right = (short)PanRightVal;
                    pan_left = (short)PanLeftVal;
                    break;
                case "btn_PanRangeReset":
                    pan_mode = (byte)cmd_code.PT_MOVE_RANGE_DISABLE;
                    break;
                case "btn_TiltRangeSet":
                    tilt_mode = (byte)cmd_code.PT_MOVE_RANGE_ENABLE;
                    tilt_up = (short)TiltUpVal;
                    tilt_down = (short)TiltDownVal;
                    break;
                case "btn_TiltRangeReset":
                    tilt_mode = (byte)cmd_code.PT_MOVE_RANGE_DISABLE;
                    break;
                default:
                    break;
            }

            PollingThreadPause();

            bool ret_b = Lanviza_Cmd.set_pt_move_range(pan_mode, tilt_mode, pan_right, pan_left, tilt_up, tilt_down);
            if (ret_b == false)
            {
                disp_info("setting PT Move Range : Failed (" + Lanviza_Cmd.get_com_result_msg() + ")", Brushes.Blue);

                Reconnect_request(Lanviza_Cmd.get_com_result());
            }

            // The read-back runs whether or not the write succeeded, refreshing _PtMovRangeParam
            // from the device.
            ret_b = Lanviza_Cmd.get_pt_move_range(
                ref _PtMovRangeParam.nPanMode,
                ref _PtMovRangeParam.nTiltMode,
                ref _PtMovRangeParam.nPanRightPos,
                ref _PtMovRangeParam.nPanLeftPos,
                ref _PtMovRangeParam.nTiltUpPos,
                ref _PtMovRangeParam.nTiltDownPos
                );

            if (ret_b == false)
            {
                disp_info("Reading PT Move Range : Failed (" + Lanviza_Cmd.get_com_result_msg() + ")", Brushes.Blue);

                Reconnect_request(Lanviza_Cmd.get_com_result());
            }

            // Only the changed axis has its edit fields reloaded from the device, so unsaved edits
            // on the other axis are kept.
            if (pan_mode != (byte)cmd_code.PT_MOVE_RANGE_NOT_CHANGED)
            {
                this._PanRightPos = _PtMovRangeParam.nPanRightPos;
                this._PanLeftPos = _PtMovRangeParam.nPanLeftPos;
            }

            if (tilt_mode != (byte)cmd_code.PT_MOVE_RANGE_NOT_CHANGED)
            {
                this._TiltUpPos = _PtMovRangeParam.nTiltUpPos;
                this._TiltDownPos = _PtMovRangeParam.nTiltDownPos;
            }

            // Refreshes the range view from the fields just updated, before polling resumes.
            UpdatePtPosRangeParam();

            PollingThreadResume();
        }

        //// Pan Range Position Parameter

        private void update_PanPosRange(object sender)
        {
            // Called on Enter and on focus loss. Empty text, or text rejected by
            // PtrCheckValidText, leaves the limits untouched.
            TextBox _tb = sender as TextBox;

            if (_tb == null)    return;

            if (String.IsNullOrEmpty(_tb.Text))
                return;

            bool ret_b = PtrCheckValidText(_tb.Text);
            if (ret_b == false)   return;

            int tmp_val = 0;
            if (PosValuePulse == true)
            {
                // Pulse mode parses the text directly as an integer.
                tmp_val = Convert.ToInt32(_tb.Text);
            }
            else
            {
                double tmp_angle_double = Convert.ToDouble(_tb.Text);

                // Angle mode inverts the display formula: pulses = angle × gear ratio × 1000 ÷
                // step angle, truncated toward zero by the int cast. For example, 100.0 with gear
                // ratio 36 and step angle 1800 gives 2000.
                tmp_val = (int)(tmp_angle_double * _PtMotorParam.nPanGearRatio * 1000 / _PtMotorParam.nPanStepAngle);
            }

            if (_tb.Name == "tb_PanRangeLeft")
            {
                int x_left_pan = tmp_val;

                // The left limit is clamped to [PanPosRangeMin, PanRightVal], so left never passes
                // right. With right at 500, typing 700 stores 500.
                if (x_left_pan < PanPosRangeMin)
                    x_left_pan = PanPosRangeMin;
                else if (x_left_pan > PanRightVal)
                    x_left_pan = PanRightVal;

                PanLeftVal = x_left_pan;
            }
            else if (_tb.Name == "tb_PanRangeRight")
            {
                int x_right_pan = tmp_val;

                // The right limit is clamped to [PanLeftVal, PanPosRangeMax], so right never falls
                // below left.
                if (x_right_pan > PanPosRangeMax)
                    x_right_pan = PanPosRangeMax;
                else if (x_right_pan < PanLeftVal)
                    x_right_pan = PanLeftVal;

                PanRightVal = x_right_pan;
            }

        }

        private void tb_PanPosRange_KeyDown(object sender, KeyEventArgs e)
        {
            // Only Return commits; other keys let typing continue until Return or focus loss.
            if (e.Key != Key.Return)
                return;

            update_PanPosRange(sender);
        }

        private void tb_PanPosRange_LostFocus(object sender, RoutedEventArgs e)
        {
            update_PanPosRange(sender);
        }

        private void sl_PanRange_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            var slider = sender as Slider;

            if (slider == null) return;

            // Re-clamps the stored PanLeftVal, not e.NewValue, against the same bounds as the text
            // path.
            if (slider.Name == "sl_PanRangeLeft")
            {
                int x_left = PanLeftVal;

                if (x_left < PanPosRangeMin)
                    x_left = PanPosRangeMin;
                else if (x_left > PanRightVal)
                    x_left = PanRightVal;

                PanLeftVal = x_left;

            }
            else if (slider.Name == "sl_PanRangeRight")
            {
                // Right slider applies the right-limit bounds to PanRightVal.
                int x_right = PanRightVal;

                if (x_right > PanPosRangeMax)
                    x_right = PanPosRangeMax;
                else if (x_right < PanLeftVal)
                    x_right = PanLeftVal;

                PanRightVal = x_right;
            }
        }

        //// Tilt Range Position Parameter

        private void update_TiltPosRange(object sender)
        {
            TextBox _tb = sender as TextBox;

            if (_tb == null)    return;

            if (String.IsNullOrEmpty(_tb.Text))
                return;

            // Same validity checks as the pan path before any conversion.
            bool ret_b = PtrCheckValidText(_tb.Text);
            if (ret_b == false)   return;

            int tmp_val = 0;
            if (PosValuePulse == true)
            {
                tmp_val = Convert.ToInt32(_tb.Text);
            }
            else
            {
                double tmp_angle_double = Convert.ToDouble(_tb.Text);

                // Same inverse conversion as pan, using the tilt gear ratio and step angle.
                tmp_val = (int)(tmp_angle_double * _PtMotorParam.nTiltGearRatio * 1000 / _PtMotorParam.nTiltStepAngle);
            }

            if (_tb.Name == "tb_TiltRangeDown")
            {
                int x_down_tilt = tmp_val;

                // The down limit is kept within [TiltPosRangeMin, TiltUpVal], so down never passes
                // up.
                if (x_down_tilt < TiltPosRangeMin)
                    x_down_tilt = TiltPosRangeMin;
                else if (x_down_tilt > TiltUpVal)
                    x_down_tilt = TiltUpVal;

                TiltDownVal = x_down_tilt;
            }
            else if (_tb.Name == "tb_TiltRangeUp")
            {
                int x_up_tilt = tmp_val;

                // The up limit is kept within [TiltDownVal, TiltPosRangeMax].
                if (x_up_tilt > TiltPosRangeMax)
                    x_up_tilt = TiltPosRangeMax;
                else if (x_up_tilt < TiltDownVal)
                    x_up_tilt = TiltDownVal;

                TiltUpVal = x_up_tilt;
            }
        }

        private void tb_TiltPosRange_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return)
                return;

            update_TiltPosRange(sender);
        }

        private void tb_TiltPosRange_LostFocus(object sender, RoutedEventArgs e)
        {
            update_TiltPosRange(sender);
        }

        private void sl_TiltRange_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            var slider = sender as Slider;

            if (slider == null) return;

            // Re-clamps the stored tilt values with the same bounds as the text path, ignoring
            // e.NewValue.
            if (slider.Name == "sl_TiltRangeDown")
            {
                int x_down = TiltDownVal;

                if (x_down < TiltPosRangeMin)
                    x_down = TiltPosRangeMin;
                else if (x_down > TiltUpVal)
                    x_down = TiltUpVal;

                TiltDownVal = x_down;

            }
            else if (slider.Name == "sl_TiltRangeUp")
            {
                int x_up = TiltUpVal;

                if (x_up > TiltPosRangeMax)
                    x_up = TiltPosRangeMax;
                else if (x_up < TiltDownVal)
                    x_up = TiltDownVal;

                TiltUpVal = x_up;
            }
        }

        //// End of Range Position Param.

        //// USER HOME POSITION

        private void btn_UserHPClick(object sender, RoutedEventArgs e)
        {
            if (!init_flag)
                return;

            Button _pBtn = sender as Button;
            bool ret_b = false;

            // Defaults to registering the current position with zero coordinates. A Set with the
            // input radio unchecked therefore sends CURR_POS.
            byte hp_mode = (byte)cmd_code.PT_USER_HP_CURR_POS;
            short user_x = 0;
            short user_y = 0;

            PollingThreadPause();

            switch (_pBtn.Name)
            {
                case "btn_UserHPSet":
                    // IsChecked is a nullable bool; only true selects the typed coordinates.
                    if (rb_UserHPInput.IsChecked == true)
                    {
                        // Invalid typed values break out before any command is sent. The read-back
                        // below still runs and refreshes the display.
                        if ((PanUserPos_valid == false) || (TiltUserPos_valid == false))
                            break;

                        hp_mode = (byte)cmd_code.PT_USER_HP_SPEC_POS;

                        if (PosValuePulse == true)
                        {
                            user_x = PanUserPos;
                            user_y = TiltUserPos;
                        }
                        else
                        {
                            // Uses a factor of 10 and truncates through the short cast. For
                            // example, PanUserPos 1000 with gear ratio 36 and step angle 1800
                            // gives 1000 × 36 × 10 / 1800 = 200. This matches the range
                            // conversion, which uses 1000, when the stored value is the angle
                            // times 100.
                            user_x = (short)(PanUserPos * _PtMotorParam.nPanGearRatio * 10 / _PtMotorParam.nPanStepAngle);
                            user_y = (short)(TiltUserPos * _PtMotorParam.nTiltGearRatio * 10 / _PtMotorParam.nTiltStepAngle);
                        }

                    }
                    // else : CURR_POS;

                    ret_b = Lanviza_Cmd.set_pt_user_hp(hp_mode, user_x, user_y);
                    if (ret_b == false)
                    {
                        disp_info("setting PT User HP : Failed (" + Lanviza_Cmd.get_com_result_msg() + ")", Brushes.Blue);

                        Reconnect_request(Lanviza_Cmd.get_com_result());
                    }
                    break;
                case "btn_UserHPDelete":
                    // Delete sends the mode with both coordinates still at zero.
                    hp_mode = (byte)cmd_code.PT_USER_HP_DELETE;

                    ret_b = Lanviza_Cmd.set_pt_user_hp(hp_mode, user_x, user_y);
                    if (ret_b == false)
                    {
                        disp_info("setting PT User HP : Failed (" + Lanviza_Cmd.get_com_result_msg() + ")", Brushes.Blue);

                        Reconnect_request(Lanviza_Cmd.get_com_result());
                    }
                    break;
                default:
                    break;
            }

            // The read-back runs on every path, including the invalid-input break, a failed write
            // and an unmatched button name.
            ret_b = Lanviza_Cmd.get_pt_user_hp(
                ref this._PtUserHPParam.nMode,
                ref this._PtUserHPParam.nPanPos,
                ref this._PtUserHPParam.nTiltPos
            );

            if (ret_b == false)
            {
                disp_info("Reading PT User Home Pos. Info. : Failed", Brushes.Blue);

                Reconnect_request(Lanviza_Cmd.get_com_result());
            }

            // Refreshes the home position view from _PtUserHPParam before polling resumes.
            UpdatePtUserHPParam();

            PollingThreadResume();
        }

        //// End of User Home Position!!!
    }
}
