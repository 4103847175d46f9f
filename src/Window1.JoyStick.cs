/*
 * Reads a joystick through jsb and, on each call, records which axes, buttons, point-of-view hats
 * and sliders changed since the last read, refreshing the JoyStick_* display strings only for the
 * changed values. The X and Y axes become pan and tilt speeds, with their top speed scaled down by
 * slider 0. The resulting modes and speeds are sent to the pan-tilt device through Lanviza_Cmd
 * only when they differ from the last sent state; otherwise the device status is only read back.
 * Device replies are merged into _PtCurrentParam, and only the properties that actually changed
 * are notified. Camera commands pause the polling thread for the length of their exchange, and a
 * key filter limits number text boxes to digits and editing keys.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.ComponentModel;
using ObleDor;
using Microsoft.DirectX;
using Microsoft.DirectX.DirectInput;
using System.Management;
namespace PTX_control
{
    /// <summary>
    /// Window1.xaml の相互作用ロジック
    /// </summary>
    public partial class Window1 : Window, INotifyPropertyChanged
    {
        #region event handling
        // JoyStickの状態を読み取る
        private void PollingEventFunc()
        {
            // With the joystick disabled no input is read; the device status is still refreshed,
            // but only once init_flag is set.
            if (joyStickEnable == false)
            {
                if (init_flag == true)
                {
                    PtUpdateStatus();
                }
                return;
            }
            bool send_cmd = false;
            JoyStickBridge.JoystickStateEx joystate;
            // The whole read, compute and send sequence runs under AccessLock, so the JS_* state
            // and the command sent to the device stay consistent within one poll.
            lock (AccessLock)
            {
                try
                {
                    joystate = jsb.getJoyStickInfo();
                    // Each axis keeps its last position and a changed flag for this poll; the
                    // label shows decimal and four-digit hex, e.g. 32768 becomes "32768 (8000)".
                    JS_Xparam.changed = (JS_Xparam.position == joystate.X) ? false : true;
                    if (JS_Xparam.changed) {
                        JS_Xparam.position = joystate.X;
                        JoyStick_X = JS_Xparam.position.ToString() + " ("
                            + JS_Xparam.position.ToString("X04") + ")";
                    }
                    JS_Yparam.changed = (JS_Yparam.position == joystate.Y) ? false : true;
                    if (JS_Yparam.changed)
                    {
                        JS_Yparam.position = joystate.Y;
                        JoyStick_Y = JS_Yparam.position.ToString() + " ("
                            + JS_Yparam.position.ToString("X04") + ")";
                    }
                    JS_Zparam.changed = (JS_Zparam.position == joystate.Z) ? false : true;
                    if (JS_Zparam.changed)
                    {
                        JS_Zparam.position = joystate.Z;
                        JoyStick_Z = JS_Zparam.position.ToString() + " ("
                            + JS_Zparam.position.ToString("X04") + ")";
                    }
                    JS_RZparam.changed = (JS_RZparam.position == joystate.Rz) ? false : true;
                    if (JS_RZparam.changed)
                    {
                        JS_RZparam.position = joystate.Rz;
                        JoyStick_RZ = JS_RZparam.position.ToString() + " ("
                            + JS_RZparam.position.ToString("X04") + ")";
                    }
                    bool btn_changed = false;
                    bool any_btn_pushed = false;
                    int j = 0;
                    // A button counts as pushed when its byte is nonzero, and changed marks a
                    // press or release edge since the last poll; the label uses a 1-based button
                    // number. The loop stops at the device's reported button count.
                    foreach (byte button in jsb.getJoyStickButtonsInfo())
                    {
                        bool pushed_0 = JS_BtnParam[j].pushed;
                        JS_BtnParam[j].pushed = (button > 0) ? true : false;
                        JS_BtnParam[j].changed = (pushed_0 == JS_BtnParam[j].pushed) ? false : true;
                        if (JS_BtnParam[j].changed)
                        {
                            if (JS_BtnParam[j].pushed)
                            {
                                JoyStick_BTN = (j + 1).ToString() + " ON(" + button.ToString() + ")";
                            }
                            else
                            {
                                JoyStick_BTN = (j + 1).ToString() + " OFF";
                            }
                        }
                        any_btn_pushed = (any_btn_pushed || JS_BtnParam[j].pushed);
                        btn_changed = (btn_changed ||JS_BtnParam[j].changed);

                        j += 1;
                        if (j >= jsb.getJoyStickNumberButtons())
                        {
                            break;
                        }
                    }
                    // A release edge that leaves no button held starts a 500 ms timer. If no
                    // button is pressed before it runs out, a later poll clears the button label
                    // and resets the tick to -1.
                    if ((btn_changed && (any_btn_pushed == false)))
                    {
                        btn_no_change_start_tick = Environment.TickCount;
                    }
                    else if (btn_no_change_start_tick != -1
                            && (any_btn_pushed == false)
                            && ((Environment.TickCount - btn_no_change_start_tick) > 500))
                    {
                        btn_no_change_start_tick = -1;
                        JoyStick_BTN = "";
                    }
                    // Hats are read only when the device reports at least one; the label shows the
                    // hat value followed by its 0-based index.
                    if (jsb.getJoyStickNumberPointOfViews() > 0)
                    {
                        j = 0;
                        foreach (int pov in jsb.getJoyStickPointOfViewInfo())
                        {
                            JS_PovParam[j].changed = (JS_PovParam[j].pov == pov) ? false : true;
                            if (JS_PovParam[j].changed)
                            {
                                JS_PovParam[j].pov = pov;
                                JoyStick_CRSKEY = pov.ToString() + " (" + j.ToString() + ")";
                            }

                            j += 1;
                            if (j >= jsb.getJoyStickNumberPointOfViews())
                            {
                                break;
                            }
                        }
                    }
                    j = 0;
                    // At most JS_SliderNumber sliders are tracked. Slider 0 also feeds the speed
                    // limits computed below.
                    foreach (int slider in jsb.getJoyStickSliderInfo())
                    {
                        JS_SliderParam[j].changed = (JS_SliderParam[j].position == slider) ? false : true;
                        JS_SliderParam[j].position = slider;
                        if (JS_SliderParam[j].changed) {
                            JoyStick_SLIDER = slider.ToString() + " ("
                                + slider.ToString("X04") + ")";
                        }
                        j += 1;
                        if (j >= JS_SliderNumber)
                        {
                            break;
                        }
                    }
                    // Slider 0 scales the top table speed down from full to nearly zero. With
                    // nPanMaxTbl 100, slider 0 gives 100, slider 32768 gives 100 - 50 = 50, and
                    // slider 65535 gives 100 - 6553500/65536 = 100 - 99 = 1.
                    int PanMaxTbl = _PtMaxSpdTblParam.nPanMaxTbl - (JS_SliderParam[0].position * _PtMaxSpdTblParam.nPanMaxTbl) / 65536;
                    int TiltMaxTbl = _PtMaxSpdTblParam.nTiltMaxTbl - (JS_SliderParam[0].position * _PtMaxSpdTblParam.nTiltMaxTbl) / 65536;
                    if (JS_SliderParam[0].changed)
                    {
                        JoyStick_SLIDERcal = PanMaxTbl.ToString() + ", " + TiltMaxTbl.ToString();
                    }
                    send_cmd = false;
                    int speed = 0;
                    bool forward = true;
                    // Pan is recomputed only when X or slider 0 moved. The slider-scaled limit is
                    // capped by the user's JoyStick_PanSpeedHigh before the position is mapped to
                    // a speed.
                    if (JS_Xparam.changed || JS_SliderParam[0].changed)
                    {
                        int pan_speed_high_cal = PanMaxTbl;
                        if (pan_speed_high_cal > Convert.ToInt32(JoyStick_PanSpeedHigh))
                        {
                            pan_speed_high_cal = Convert.ToInt32(JoyStick_PanSpeedHigh);
                        }
                        Conv_JoyStickPosToPTSpeed(pan_speed_high_cal, JoyStick_SpeedLow, JoyStick_Offset, JS_Xparam.position, ref speed, ref forward);
                        // The shown sign is "-" for positions at or below 32767 and "+" above; a
                        // zero speed has no sign.
                        JoyStick_Xcal = ((speed != 0) ? ((forward) ? "-" : "+") : "") + speed.ToString();
                        // A centred stick sends a command only on the transition into STOP, so
                        // holding the stick centred does not resend stop every poll.
                        if (speed == 0)
                        {
                            if (JoyStick_PanMode != STOP)    // 停止
                            {
                                send_cmd = true;
                                JoyStick_PanMode = STOP;
                                JoyStick_PanSpeed = 0;
                            }
                        }
                        else if ((JoyStick_PanMode != ((forward) ? LEFT : RIGHT))
                            || (JoyStick_PanSpeed != speed))
                        {
                            send_cmd = true;
                            // JsPanDirNormal decides whether the low half of the X range drives
                            // LEFT or RIGHT.
                            if (Properties.Settings.Default.JsPanDirNormal)
                            {
                                JoyStick_PanMode = (forward) ? LEFT : RIGHT;
                            }
                            else
                            {
                                JoyStick_PanMode = (forward) ? RIGHT : LEFT;
                            }
                            JoyStick_PanSpeed = speed;
                        }
                    }
                    // Tilt follows the same steps as pan, using Y, the tilt limits and UP/DOWN,
                    // with JsTiltDirNormal choosing the direction mapping.
                    if (JS_Yparam.changed || JS_SliderParam[0].changed)
                    {
                        int tilt_speed_high_cal = TiltMaxTbl;
                        if (tilt_speed_high_cal > Convert.ToInt32(JoyStick_TiltSpeedHigh))
                        {
                            tilt_speed_high_cal = Convert.ToInt32(JoyStick_TiltSpeedHigh);
                        }
                        Conv_JoyStickPosToPTSpeed(tilt_speed_high_cal, JoyStick_SpeedLow, JoyStick_Offset, JS_Yparam.position, ref speed, ref forward);
                        JoyStick_Ycal = ((speed != 0) ? ((forward) ? "-" : "+") : "") + speed.ToString();
                        if (speed == 0)
                        {
                            if (JoyStick_TiltMode != STOP)    // 停止
                            {
                                send_cmd = true;
                                JoyStick_TiltMode = STOP;
                                JoyStick_TiltSpeed = 0;
                            }
                        }
                        else if ((JoyStick_TiltMode != ((forward) ? UP : DOWN))
                            || (JoyStick_TiltSpeed != speed))
                        {
                            send_cmd = true;
                            if (Properties.Settings.Default.JsTiltDirNormal)
                            {
                                JoyStick_TiltMode = (forward) ? UP : DOWN;
                            }
                            else
                            {
                                JoyStick_TiltMode = (forward) ? DOWN : UP;
                            }
                            JoyStick_TiltSpeed = speed;
                        }
                    }
                    // The RZ axis is only converted for display with the global speed limits; it
                    // never changes a mode or triggers a command.
                    if (JS_RZparam.changed)
                    {
                        Conv_JoyStickPosToPTSpeed(JoyStick_SpeedHigh, JoyStick_SpeedLow, JoyStick_Offset, JS_RZparam.position, ref speed, ref forward);
                        JoyStick_RZcal = ((forward) ? "+" : "-") + speed.ToString();
                    }
                    // Holding the origin button (a 0-based index into JS_BtnParam) forces both
                    // axes to stop. The first poll of a hold sends the stop and starts a timer.
                    // Once the hold passes 1000 ms, HOME is sent once for both axes and the tick
                    // is reset to -1, so it is not resent. Releasing the button clears the wait
                    // state and turns a pending HOME back into STOP locally, without sending.
                    if (origin_button != origin_button_none)
                    {
                        if (JS_BtnParam[origin_button].pushed)
                        {
                            JoyStick_PanMode = STOP;
                            JoyStick_TiltMode = STOP;
                            JoyStick_PanSpeed = 0;
                            JoyStick_TiltSpeed = 0;
                            if (origin_req_wait_flag == false)
                            {
                                send_cmd = true;
                                origin_req_wait_flag = true;
                                origin_req_start_tick = Environment.TickCount;
                            }
                            if ((origin_req_start_tick != -1)
                                && ((Environment.TickCount - origin_req_start_tick) > 1000))
                            {
                                JoyStick_PanMode = HOME;
                                JoyStick_TiltMode = HOME;
                                send_cmd = true;
                                origin_req_start_tick = -1;
                            }
                        }
                        else if (origin_req_wait_flag)
                        {
                            origin_req_wait_flag = false;
                            origin_req_start_tick = -1;
                            if ((JoyStick_PanMode == HOME) || (JoyStick_TiltMode == HOME))
                            {
                                JoyStick_PanMode = STOP;
                                JoyStick_TiltMode = STOP;
                            }
                        }
                    }
                    // Without a connection the calculations above still update the display, but
                    // nothing is sent. With one, each poll makes exactly one device exchange: a
                    // move when something changed, otherwise a status read.
                    if (_IsConnect)
                    {
                        if (send_cmd == true)
                        {
                            PtTriggerMove(JoyStick_PanMode, JoyStick_TiltMode, JoyStick_PanSpeed, JoyStick_TiltSpeed);
                        }
                        else
                        {
                            PtUpdateStatus();
                        }
                    }
                }
                catch (Microsoft.DirectX.DirectInput.InputLostException)
                {
                    JoyStick_PanMode = STOP;
                    JoyStick_PanSpeed = 0;
                    JoyStick_TiltMode = STOP;
                    JoyStick_TiltSpeed = 0;
                    PtTriggerMove(JoyStick_PanMode, JoyStick_TiltMode, JoyStick_PanSpeed, JoyStick_TiltSpeed);
                    joyStickEnable = false;
                    OnPropertyChanged("JoyStick_Status");
                    UpdateJoyStickInfo();
                    System.Windows.Forms.MessageBox.Show(
                    "Joy Stickが取り外されました。\r\nJoy Stickを接続したのち、このアプリケーションを起動しなおしてください。"
                    , "ERROR : Joy Stick切断");
                    return;
                }
                catch (Exception)
                {
                }
            }
        }
        /// <summary>
        /// Maps a 0..65535 axis value centred on 32768 to a speed. Values within ±offset of the
        /// centre give 0. Outside that band the speed grows linearly toward high_speed at the ends,
        /// and a nonzero result is clamped to [low_speed, high_speed]. forward is true for
        /// positions up to 32767.
        /// </summary>
        private void Conv_JoyStickPosToPTSpeed(int high_speed, int low_speed, int offset, int position, ref int speed, ref bool forward)
        {
            forward = (position <= 32767) ? true : false;
            int min_position = 32768 - offset;
            int max_position = 32768 + offset;
            if (((position >= min_position)) && ((position <= max_position)))
            {
                speed = 0;
            }
            else if (position < min_position)
            {
                if (position == 0)
                {
                    speed = high_speed;
                }
                else
                {
                    // Example with high 30, low 1 and offset 1000: min_position is 31768, and
                    // position 15884 gives (15884 * 29) / 31768 + 1 = 14 + 1 = 15. The +1 keeps a
                    // position just outside the dead band from rounding down to 0.
                    speed = (((min_position - position) * (high_speed - low_speed)) / min_position) + 1;
                }
            }
            else if (position > max_position)
            {
                // The exact ends 0 and 65535 skip the formula and return high_speed directly.
                if (position == 65535)
                {
                    speed = high_speed;
                }
                else
                {
                    // The divisor 65535 - max_position makes the upper half reach the full range
                    // at 65535, mirroring the lower half.
                    speed = (((position - max_position) * (high_speed - low_speed)) / (65535 - max_position)) + 1;
                }
            }
            if (speed == 0)
            {
                return;
            }
            // Clamping applies only to nonzero speeds, so the dead band still returns 0 even when
            // low_speed is above 0.
            if (speed > high_speed)
            {
                speed = high_speed;
            }
            else if (speed < low_speed)
            {
                speed = low_speed;
            }
            return;
        }

        /// <summary>
        /// Sends one pan-tilt trigger and reads back status, positions and speeds in the same
        /// exchange, then updates the displayed values.
        /// </summary>
        public void PtTriggerMove(int pan_mode, int tilt_mode, int pan_speed, int tilt_speed)
        {
            bool bResult;
            byte trigpara1;
            byte panspeed;
            byte tiltspeed;
            // The trigger byte ORs HANDLE_TRIG_VALID with the pan mode's low two bits shifted to
            // bits 4-5 and the tilt mode's low two bits in bits 0-1. For example, pan 1 and tilt 2
            // add 0x10 | 0x02.
            trigpara1 = (byte)(HANDLE_TRIG_VALID | ((pan_mode & 0x03) << 4) | (tilt_mode & 0x03));
            PtCurrent_Param pt_status_temp = new PtCurrent_Param();
            panspeed = (byte)pan_speed;
            tiltspeed = (byte)tilt_speed;
            // Targets other than PTLAN50 take the speed counted from the top of the table, so
            // speed 1 is sent as the table maximum and the maximum is sent as 1.
            if (target_type != TargetType.PTLAN50)  // 中身ハードで反転
            {
                panspeed = (byte)(_PtMaxSpdTblParam.nPanMaxTbl - pan_speed + 1);
                tiltspeed = (byte)(_PtMaxSpdTblParam.nTiltMaxTbl - tilt_speed + 1);
            }
            bResult = ObleDor.Lanviza_Cmd.set_pt_trig_and_get_status(trigpara1, panspeed, tiltspeed, ref pt_status_temp.nStatus, ref pt_status_temp.nPanPos, ref pt_status_temp.nTiltPos);
            if (bResult == false)
            {
                disp_info("set PT Trig. and Get Status : Failed ("
                    + ObleDor.Lanviza_Cmd.get_com_result_msg() + ")", Brushes.Blue);
                // On failure, reconnection is queued on the dispatcher with the failure code
                // instead of running inside the caller, which holds AccessLock when called from
                // the poll.
                Dispatcher.BeginInvoke(reconnectionDelegate, ObleDor.Lanviza_Cmd.get_com_result());
            }
            else
            {
                // A changed status replaces the whole struct, including positions. The position
                // checks that follow then see equal values and raise no extra notifications in
                // that case.
                if (_PtCurrentParam.nStatus != pt_status_temp.nStatus)
                {
                    _PtCurrentParam = pt_status_temp;
                    UpdatePtCurrentParam();
                }
                if (_PtCurrentParam.nPanPos != pt_status_temp.nPanPos)
                {
                    _PtCurrentParam.nPanPos = pt_status_temp.nPanPos;
                    OnPropertyChanged("PanPosStr");
                }
                if (_PtCurrentParam.nTiltPos != pt_status_temp.nTiltPos)
                {
                    _PtCurrentParam.nTiltPos = pt_status_temp.nTiltPos;
                    OnPropertyChanged("TiltPosStr");
                }
            }
            // The recorded speeds are the requested, uninverted values, and they are updated even
            // when the send failed.
            if (pan_spd_val != pan_speed)
            {
                pan_spd_val = pan_speed;
                OnPropertyChanged("PanSpeedStr");
            }
            if (tilt_spd_val != tilt_speed)
            {
                tilt_spd_val = tilt_speed;
                OnPropertyChanged("TiltSpeedStr");
            }
            return;

        }

        /// <summary>
        /// Reads status and positions without sending a move, applying the same change-only
        /// notifications as PtTriggerMove. A failed read is ignored and keeps the previous values.
        /// </summary>
        public void PtUpdateStatus()
        {
            bool bResult;
            PtCurrent_Param pt_status_temp = new PtCurrent_Param();
            bResult = ObleDor.Lanviza_Cmd.get_pt_status(ref pt_status_temp.nStatus, ref pt_status_temp.nPanPos, ref pt_status_temp.nTiltPos);
            if (bResult)
            {
                if (_PtCurrentParam.nStatus != pt_status_temp.nStatus)
                {
                    _PtCurrentParam = pt_status_temp;
                    UpdatePtCurrentParam();
                }
                if (_PtCurrentParam.nPanPos != pt_status_temp.nPanPos)
                {
                    _PtCurrentParam.nPanPos = pt_status_temp.nPanPos;
                    OnPropertyChanged("PanPosStr");
                }
                if (_PtCurrentParam.nTiltPos != pt_status_temp.nTiltPos)
                {
                    _PtCurrentParam.nTiltPos = pt_status_temp.nTiltPos;
                    OnPropertyChanged("TiltPosStr");
                }
            }
        }
        #endregion

        private void cb_AutoRepeat_Clicked(object sender, RoutedEventArgs e)
        {

        }

        private void tb_AutoRepIntr_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        // num box on preview key down
        private void tb_Number_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Only TextBox senders are filtered; other senders pass through untouched.
            TextBox tb = sender as TextBox;
            if (tb == null)
            {
                return;
            }
            // Only top-row and keypad digits, Left, Right, Delete, Backspace and Tab reach the
            // box. Marking any other key handled in the preview stage stops it before the TextBox
            // gets it. Modifier state is not checked.
            if ((((Key.D0 <= e.Key) && (e.Key <= Key.D9))
                || ((Key.NumPad0 <= e.Key) && (e.Key <= Key.NumPad9))
                || (Key.Left == e.Key) || (Key.Right == e.Key)
                || (Key.Delete == e.Key) || (Key.Back == e.Key) || (Key.Tab == e.Key)))
            {
                e.Handled = false;
                return;
            }
            e.Handled = true;
            return;
        }

        public void CamCtrlSendCommand(byte com0, byte com1)
        {
            bool bResult;
            // Polling is paused so this camera command does not interleave with a poll's pan-tilt
            // exchange. It is resumed after the send, whether or not the send succeeded.
            PollingThreadPause();

            bResult = Lanviza_Cmd.set_cam_com(com0, com1);
            if (bResult == false)
            {
                disp_info("setting CamCtrl Command : Failed (" + Lanviza_Cmd.get_com_result_msg() + ")",
                    Brushes.Blue);
                // Unlike PtTriggerMove, reconnection here is requested directly, not queued on the
                // dispatcher.
                Reconnect_request(Lanviza_Cmd.get_com_result());
            }
            PollingThreadResume();
            return;
        }

        public void CamCtrlSendCommandOff()
        {
            bool bResult;
            // Pauses and resumes polling around the send, and handles failure the same way as
            // CamCtrlSendCommand.
            PollingThreadPause();
            bResult = Lanviza_Cmd.set_cam_com_off();
            if (bResult == false)
            {
                disp_info("setting CamCtrl Command Off: Failed (" + Lanviza_Cmd.get_com_result_msg() + ")",
                    Brushes.Blue);
                Reconnect_request(Lanviza_Cmd.get_com_result());
            }
            PollingThreadResume();
            return;
        }
    }
}
