/*
 * Event handlers and helpers for a WPF window that drives a pan/tilt head through Lanviza_Cmd.
 * Each handler reads which control raised the event, builds the command bytes from window state
 * such as PanSpeed, TiltSpeed and the motor parameter structs, and sends the command. Every device
 * command is wrapped in PollingThreadPause and PollingThreadResume. A failed command is reported
 * through disp_info and Reconnect_request. Byte encodings differ by target_type: PTLAN50 receives
 * speeds as they are, while other targets receive a 4-bit inverted speed. Position inputs are held
 * either as pulses or as hundredths of an angle unit, chosen by PosValuePulse, and switching the
 * unit converts the stored values and refreshes every position display.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using ObleDor;

namespace PTX_control
{
    /// <summary>
    /// Window1.xaml の相互作用ロジック
    /// </summary>
    public partial class Window1 : Window, INotifyPropertyChanged
    {

         #region MoveButtonDown
         /// <summary>
         /// Starts motion while a direction button is held: the button name selects a pan mode and
         /// a tilt mode, which are packed with the speeds into a trigger command. btn_MoveButtonUp
         /// sends the matching stop on release. Names that match no motion case, including
         /// btn_pt_move_uhp, leave both modes at 0 and still send a trigger.
         /// </summary>
         private void btn_MoveButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

            Button btn = sender as Button;

            // Before init_flag is set the press is ignored, so no command reaches the device.
            if (init_flag)
            {
                byte byPanMode = 0;
                byte byTiltMode = 0;

                switch (btn.Name)
                {
                    case "btn_pt_move_tl":      //左上
                        byPanMode = LEFT;
                        byTiltMode = UP;
                        break;
                    case "btn_pt_move_l":       //左
                        byPanMode = LEFT;
                        byTiltMode = STOP;
                        break;
                    case "btn_pt_move_bl":      //左下
                        byPanMode = LEFT;
                        byTiltMode = DOWN;
                        break;
                    case "btn_pt_move_b":       //下
                        byPanMode = STOP;
                        byTiltMode = DOWN;
                        break;
                    case "btn_pt_move_br":      //右下
                        byPanMode = RIGHT;
                        byTiltMode = DOWN;
                        break;
                    case "btn_pt_move_r":       //右
                        byPanMode = RIGHT;
                        byTiltMode = STOP;
                        break;
                    case "btn_pt_move_tr":      //右上
                        byPanMode = RIGHT;
                        byTiltMode = UP;
                        break;
                    case "btn_pt_move_t":       //上
                        byPanMode = STOP;
                        byTiltMode = UP;
                        break;
                    case "btn_pt_move_c":
                        byPanMode = HOME;
                        byTiltMode = HOME;
                        break;
                    case "btn_pt_move_uhp":
                        break;
                    default:
                        break;
                }

                //--------------
                // スレッド処理を停止
                PollingThreadPause();

                // A failed send is reported, but polling resumes either way, so the pause is never
                // left open.
                bool _rc = false;

                if (target_type != TargetType.PTLAN50)
                {
                    // Speed is inverted into 4 bits and moved to bits 4–7. For example, PanSpeed 4
                    // gives 16-4=12=0x0C, then 0xC0. Speed 1 gives 0xF0. Speeds 16 and 0 both give
                    // 0x00.
                    int byPanSpd = ((int)(16 - PanSpeed) & 0x0f) << 4;
                    int byTiltSpd = ((int)(16 - TiltSpeed) & 0x0f) << 4;

                    _PtTrigParam.nPan = (byte)(PAN_TILT_TRIG_VALID | byPanMode | byPanSpd);
                    _PtTrigParam.nTilt = (byte)(PAN_TILT_TRIG_VALID | byTiltMode | byTiltSpd);
                    // Only the press path clears the roll byte; the release path leaves nRoll as
                    // it is.
                    _PtTrigParam.nRoll = 0;

                    //--------------
                    // トリガ情報コマンド送信
                    _rc = Lanviza_Cmd.set_pt_trig(_PtTrigParam.nPan, _PtTrigParam.nTilt);
                }
                else
                {
                    // PTLAN50 packs both axes into one byte: the pan mode's low two bits go to
                    // bits 4–5 and the tilt mode's low two bits go to bits 0–1. For example, pan
                    // mode 2 and tilt mode 1 give 0x21 before the valid flag is OR'd in. Speeds
                    // are passed unchanged as separate bytes.
                    byte byPtTrig = (byte)(HANDLE_TRIG_VALID | ((byPanMode&0x03)<<4) | (byTiltMode&0x03));
                    byte byPanSpd = (byte)PanSpeed;
                    byte byTiltSpd = (byte)TiltSpeed;

                    //--------------
                    // トリガ情報コマンド送信
                    _rc = Lanviza_Cmd.set_ptx_trig(byPtTrig, byPanSpd, byTiltSpd);
                }


                // 設定コマンド送信エラーメッセージ表示（ビデオカメラとの通信接続確認メッセージ）
                if (!_rc)
                {
                    disp_info("setting PT Trigger : Failed (" + Lanviza_Cmd.get_com_result_msg() + ")", Brushes.Blue);
                    // The communication result code is handed to Reconnect_request, which decides
                    // what follows a failure.
                    Reconnect_request(Lanviza_Cmd.get_com_result());
                }
                //--------------
                // スレッド処理を再開
                PollingThreadResume();
            }
        }
        #endregion


        #region MoveButtonUp
        /// <summary>
        /// Ends a held move by sending STOP for both axes with the current speeds, using the same
        /// two encodings as the press handler.
        /// </summary>
        private void btn_MoveButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

            Button btn = sender as Button;

            // Releasing the centre or user-home buttons, or their "2" variants, only resets the
            // stored modes and sends nothing. The HOME trigger sent on press is therefore not
            // followed by a stop. This check runs even before initialisation.
            if ((btn.Name == "btn_pt_move_c")
                || (btn.Name == "btn_pt_move_c2")
            || (btn.Name == "btn_pt_move_uhp")
            || (btn.Name == "btn_pt_move_uhp2")
                )
            {
                    PanMode = STOP;
                    TiltMode = STOP;
                    return;
            }

            if (init_flag)
            {
                //--------------
                // スレッド処理を停止
                PollingThreadPause();

                // PanMode and TiltMode are set before the bytes are built because the encoding
                // below reads these fields, not local values.
                PanMode = STOP;
                TiltMode = STOP;

                bool _rc = false;

                if (target_type != TargetType.PTLAN50)
                {
                    int byPanSpd = ((int)(16 - PanSpeed) & 0x0f) << 4;
                    int byTiltSpd = ((int)(16 - TiltSpeed) & 0x0f) << 4;

                    _PtTrigParam.nPan = (byte)(PAN_TILT_TRIG_VALID | PanMode | byPanSpd);
                    _PtTrigParam.nTilt = (byte)(PAN_TILT_TRIG_VALID | TiltMode | byTiltSpd);

                    //--------------
                    // トリガ情報コマンド送信
                    _rc = Lanviza_Cmd.set_pt_trig(_PtTrigParam.nPan, _PtTrigParam.nTilt);
                }
                else
                {
                    byte byPtTrig = (byte)(HANDLE_TRIG_VALID | ((PanMode&0x03) << 4) | (TiltMode&0x03));
                    byte byPanSpd = (byte)PanSpeed;
                    byte byTiltSpd = (byte)TiltSpeed;

                    //--------------
                    // トリガ情報コマンド送信
                    _rc = Lanviza_Cmd.set_ptx_trig(byPtTrig, byPanSpd, byTiltSpd);
                }

                // 設定コマンド送信エラーメッセージ表示（ビデオカメラとの通信接続確認メッセージ）
                if (!_rc)
                {
                    disp_info("setting PT Trigger : Failed (" + Lanviza_Cmd.get_com_result_msg() + ")", Brushes.Blue);
                    Reconnect_request(Lanviza_Cmd.get_com_result());
                }

                //--------------
                // スレッド処理を再開
                PollingThreadResume();
            }

        }
        #endregion

        #region MoveOriginClick
        /// <summary>
        /// Moves both axes to the origin. Non-PTLAN50 targets get this through the trigger command,
        /// while PTLAN50 has its own origin command.
        /// </summary>
        private void btn_MoveOriginClick(object sender, System.Windows.RoutedEventArgs e)
        {
            int byPanMode;
            int byTiltMode;

            if (!init_flag)
                return;

            //--------------
            // スレッド処理を停止
            PollingThreadPause();
            bool _rc;

            if (target_type != TargetType.PTLAN50)
            {
                // The value 7 is sent as the trigger byte for each axis as it stands, with no
                // valid flag or speed bits OR'd in.
                byPanMode = 7;
                byTiltMode = 7;

                //--------------
                // PTトリガ制御（Pan/Tilt共）
                _rc = Lanviza_Cmd.set_pt_trig((byte)byPanMode, (byte)byTiltMode);
                if (!_rc)
                {
                    disp_info("setting PT Trigger : Failed (" + Lanviza_Cmd.get_com_result_msg() + ")", Brushes.Blue);
                    Reconnect_request(Lanviza_Cmd.get_com_result());
                }
            }
            else
            {
                //--------------
                // PTX位置制御（Pan/Tilt共）
                _rc = Lanviza_Cmd.set_ptx_move_origin();
                if (!_rc)
                {
                    disp_info("moving Origin Pos.: Failed (" + Lanviza_Cmd.get_com_result_msg() + ")", Brushes.Blue);
                    Reconnect_request(Lanviza_Cmd.get_com_result());
                }
            }

            //--------------
            // スレッド処理を再開
            PollingThreadResume();

        }
        #endregion

        #region MoveUserHPClick
        /// <summary>
        /// Moves to the user home position. Only PTLAN50 targets act on this; for any other target
        /// the click is ignored.
        /// </summary>
        private void btn_MoveUserHPClick(object sender, System.Windows.RoutedEventArgs e)
        {

            if (!init_flag)
                return;

            if (target_type != TargetType.PTLAN50)
                return;

            //--------------
            // スレッド処理を停止
            PollingThreadPause();

            // PanSpeed is the only speed passed, and TiltSpeed is not sent with this command.
            bool _rc = Lanviza_Cmd.move_pt_user_hp((byte)PanSpeed);
            if (!_rc)
            {
                disp_info("moving User Home Pos.: Failed (" + Lanviza_Cmd.get_com_result_msg() + ")", Brushes.Blue);
                Reconnect_request(Lanviza_Cmd.get_com_result());
            }

            //--------------
            // スレッド処理を再開
            PollingThreadResume();

        }
        #endregion

        #region SetSpeedClick
        /// <summary>
        /// Sends PanSpeed and TiltSpeed as the standing speed setting. The encoding matches the
        /// trigger speed but is not shifted, so speed 4 becomes 0x0C here instead of 0xC0.
        /// </summary>
        private void btn_SetSpeedClick(object sender, System.Windows.RoutedEventArgs e)
        {

            if (init_flag)
            {
                // A zero speed is refused because, under the inverted encoding, 0 would produce
                // the same nibble as 16.
                if ((PanSpeed == 0) || (TiltSpeed == 0))
                    return;

                if (target_type != TargetType.PTLAN50)
                {
                    // The bytes are computed before polling is paused, since they touch only the
                    // local parameter struct.
                    _PtSpeedParam.nPanSpeed = (byte)((int)(16 - PanSpeed) & 0x0f);
                    _PtSpeedParam.nTiltSpeed = (byte)((int)(16 - TiltSpeed) & 0x0f);
                }
                else
                {
                    _PtSpeedParam.nPanSpeed = (byte)PanSpeed;
                    _PtSpeedParam.nTiltSpeed = (byte)TiltSpeed;
                }

                //--------------
                // スレッド処理を停止
                PollingThreadPause();

                bool _rc = Lanviza_Cmd.set_pt_speed(_PtSpeedParam.nPanSpeed, _PtSpeedParam.nTiltSpeed);

                // 設定コマンド送信エラーメッセージ表示（ビデオカメラとの通信接続確認メッセージ）
                if (!_rc)
                {
                    disp_info("setting PT Speed : Failed (" + Lanviza_Cmd.get_com_result_msg() + ")", Brushes.Blue);
                    Reconnect_request(Lanviza_Cmd.get_com_result());
                }

                //--------------
                // スレッド処理を再開
                PollingThreadResume();

            }
        }
        #endregion

        #region TallYClicked
        /// <summary>
        /// Sends the tally on/off state chosen by the radio button. A name other than the two known
        /// ones keeps the previous _PtTallyOn and sends it again.
        /// </summary>
        private void rb_Tally_Clicked(object sender, System.Windows.RoutedEventArgs e)
        {

            RadioButton rb = sender as RadioButton;

            if (init_flag)
            {
                switch (rb.Name)
                {
                case "rb_TallyOn":  _PtTallyOn = true;  break;
                case "rb_TallyOff": _PtTallyOn = false; break;
                default:            break;
                }

                //--------------
                // スレッド処理を停止
                PollingThreadPause();

                bool _rc = Lanviza_Cmd.set_pt_tally(_PtTallyOn);

                //--------------
                // 設定コマンド送信エラーメッセージ表示（ビデオカメラとの通信接続確認メッセージ）
                if (!_rc)
                {
                    disp_info("setting Tally : Failed (" + Lanviza_Cmd.get_com_result_msg() + ")", Brushes.Blue);
                    Reconnect_request(Lanviza_Cmd.get_com_result());
                }

                //--------------
                // スレッド処理を再開
                PollingThreadResume();
            }
        }
        #endregion

        #region PresetClick
        /// <summary>
        /// Preset buttons map by name to a preset number 1–8 and an action: func 1 moves to the
        /// preset, and func 2 stores the current position into it and then reads it back for
        /// display.
        /// </summary>
        private void btn_PresetClick(object sender, System.Windows.RoutedEventArgs e)
        {

            Button btn = sender as Button;

            // A preset of -1 marks a name that matched nothing, and the preset >= 0 check below
            // skips it.
            int preset = -1;
            int func = 0;

            if (!init_flag)
                return;

            if (btn != null)
            {

                switch (btn.Name)
                {
                    case "btnPresetPanMove01":
                        preset = 1;
                        func = 1;
                        break;
                    case "btnPresetPanSave01":
                        preset = 1;
                        func = 2;
                        break;
                    case "btnPresetPanMove02":
                        preset = 2;
                        func = 1;
                        break;
                    case "btnPresetPanSave02":
                        preset = 2;
                        func = 2;
                        break;
                    case "btnPresetPanMove03":
                        preset = 3;
                        func = 1;
                        break;
                    case "btnPresetPanSave03":
                        preset = 3;
                        func = 2;
                        break;
                    case "btnPresetPanMove04":
                        preset = 4;
                        func = 1;
                        break;
                    case "btnPresetPanSave04":
                        preset = 4;
                        func = 2;
                        break;
                    case "btnPresetPanMove05":
                        preset = 5;
                        func = 1;
                        break;
                    case "btnPresetPanSave05":
                        preset = 5;
                        func = 2;
                        break;
                    case "btnPresetPanMove06":
                        preset = 6;
                        func = 1;
                        break;
                    case "btnPresetPanSave06":
                        preset = 6;
                        func = 2;
                        break;
                    case "btnPresetPanMove07":
                        preset = 7;
                        func = 1;
                        break;
                    case "btnPresetPanSave07":
                        preset = 7;
                        func = 2;
                        break;
                    case "btnPresetPanMove08":
                        preset = 8;
                        func = 1;
                        break;
                    case "btnPresetPanSave08":
                        preset = 8;
                        func = 2;
                        break;
                    default:
                        preset = -1;
                        func = 0;
                        break;
                }

                if (preset >= 0)
                {
                    if (func == 1)
                    {
                        PollingThreadPause();
                        byte speed;
                        if (target_type != TargetType.PTLAN50)
                        {
                            // PresetMoveSpeed uses the same 4-bit inversion as the other speeds on
                            // non-PTLAN50 targets; for example, 4 becomes 12.
                            speed = (byte)((int)(16 - PresetMoveSpeed) & 0x0f);

                        }
                        else
                        {
                            speed = (byte)PresetMoveSpeed;
                        }
                        //--------------
                        // PTプリセット制御
                        bool _rc = Lanviza_Cmd.set_pt_move_preset((byte)preset, speed);
                        if (!_rc)
                        {
                            disp_info("move Preset Pos. : Failed (" + Lanviza_Cmd.get_com_result_msg() + ")", Brushes.Blue);
                            Reconnect_request(Lanviza_Cmd.get_com_result());
                        }
                        // Moving to a preset does not refresh the preset labels; only saving does.
                        PollingThreadResume();
                    }
                    else if (func == 2)
                    {
                        //--------------
                        // スレッド処理を停止
                        PollingThreadPause();

                        //--------------
                        // PTプリセット制御
                        bool _rc = Lanviza_Cmd.set_pt_preset_pos((byte)preset);
                        if (!_rc)
                        {
                            disp_info("save Preset Pos. : Failed (" + Lanviza_Cmd.get_com_result_msg() + ")", Brushes.Blue);
                            Reconnect_request(Lanviza_Cmd.get_com_result());
                        }

                        func = 0;

                        // Polling must be resumed before UpdatePresetInfo runs, because that
                        // method pauses and resumes polling on its own.
                        PollingThreadResume();
                        // 1.05 追加
                        // コマンド処理後すぐにコマンド読み取りを行うとプリセット値の
                        // 一時的な変更が反映されない為、コマンド処理に合わせて少し待つ
                        Thread.Sleep(100);
                        // 1.05 ↑


                        UpdatePresetInfo(preset);

                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Reads stored preset num from the device and writes its pan and tilt position, formatted
        /// in the current display unit, into that preset's pair of labels. It does nothing before
        /// init_flag is set.
        /// </summary>
        private void UpdatePresetInfo(int num)
        {
            string pan_pos = "";
            string tilt_pos = "";

            // These start at 0. If the read fails, the labels still show whatever values they hold
            // after the call.
            Int16 pre_pan = 0;  // 20160205_2 Pan位置　プリセット　値格納  ( 符号付整数 )
            Int16 pre_tilt = 0;  // 20160205_2 Tilt位置　プリセット　値格納  ( 符号付整数 )

            if (!init_flag)
                return;

            //--------------
            // スレッド処理を停止
            PollingThreadPause();

            // The preset number is narrowed to a byte for the command.
            bool _rc = Lanviza_Cmd.get_pt_preset_pos((byte)num, ref pre_pan, ref pre_tilt);

            if (!_rc)
            {
                disp_info("reading Preset Pos. : Failed (" + Lanviza_Cmd.get_com_result_msg() + ")", Brushes.Blue);
                Reconnect_request(Lanviza_Cmd.get_com_result());
            }

            //--------------
            // スレッド処理を再開
            PollingThreadResume();

            if (PosValuePulse)
            {
                pan_pos = pre_pan.ToString();
                tilt_pos = pre_tilt.ToString();
            }
            else
            {
                // Pulses are converted to an angle as pulses × step angle ÷ gear ratio ÷ 1000 and
                // shown with two decimals. For example, 1000 pulses with step 9 and gear 5 give
                // 1000×9/5/1000 = 1.80. This matches the hundredths used elsewhere, which divide
                // by 10 instead.
                float pan_com_pos = (float)pre_pan * _PtMotorParam.nPanStepAngle / _PtMotorParam.nPanGearRatio / 1000;
                float tilt_com_pos = (float)pre_tilt * _PtMotorParam.nTiltStepAngle / _PtMotorParam.nTiltGearRatio / 1000;
                pan_pos = pan_com_pos.ToString("F2");
                tilt_pos = tilt_com_pos.ToString("F2");
            }

            // A num outside 1–8 changes no label, although the device is still queried.
            switch (num)
            {
                case 1:
                    lPresetPanPos01.Content = pan_pos;
                    lPresetTiltPos01.Content = tilt_pos;
                    break;
                case 2:
                    lPresetPanPos02.Content = pan_pos;
                    lPresetTiltPos02.Content = tilt_pos;
                    break;
                case 3:
                    lPresetPanPos03.Content = pan_pos;
                    lPresetTiltPos03.Content = tilt_pos;
                    break;
                case 4:
                    lPresetPanPos04.Content = pan_pos;
                    lPresetTiltPos04.Content = tilt_pos;
                    break;
                case 5:
                    lPresetPanPos05.Content = pan_pos;
                    lPresetTiltPos05.Content = tilt_pos;
                    break;
                case 6:
                    lPresetPanPos06.Content = pan_pos;
                    lPresetTiltPos06.Content = tilt_pos;
                    break;
                case 7:
                    lPresetPanPos07.Content = pan_pos;
                    lPresetTiltPos07.Content = tilt_pos;
                    break;
                case 8:
                    lPresetPanPos08.Content = pan_pos;
                    lPresetTiltPos08.Content = tilt_pos;
                    break;
            }


        }

        #region PosValueUpdate
        /// <summary>
        /// Converts the stored move-target positions in place after the display unit changes;
        /// PosValuePulse already holds the new unit when this runs. A text box that is empty is
        /// left alone.
        /// </summary>
        private void UpdateMovePos()
        {
            if (!String.IsNullOrEmpty(tb_PanPos.Text))
            {
                if (PosValuePulse)
                {
                    // Hundredths of an angle are converted to pulses using integer arithmetic: 180
                    // with gear 5 and step 9 gives 180×5×10/9 = 1000. Any remainder is truncated.
                    PanPos = (Int16)(PanPos * _PtMotorParam.nPanGearRatio * 10 / _PtMotorParam.nPanStepAngle);
                    tb_PanPos.Text = PanPos.ToString();
                }
                else
                {
                    // Pulses are converted to hundredths, and ±0.9 is added before the truncating
                    // cast. This rounds away from zero unless the fraction is below 0.1: 1000
                    // pulses give 180.0+0.9 → 180, while 1001 give 180.18+0.9 → 181.
                    if (PanPos >= 0)
                        PanPos = (Int16)((float)(PanPos * ((float)_PtMotorParam.nPanStepAngle)) / (float)(_PtMotorParam.nPanGearRatio) / 10 + 0.9);
                    else
                        PanPos = (Int16)((float)(PanPos * ((float)_PtMotorParam.nPanStepAngle)) / (float)(_PtMotorParam.nPanGearRatio) / 10 - 0.9);
                    // The stored hundredths are shown as a two-decimal value, so 180 appears as
                    // "1.80".
                    tb_PanPos.Text = ((float)PanPos / 100).ToString("F2");
                }
                // The caret is placed at the end of the rewritten text so typing continues after
                // it.
                tb_PanPos.Select(tb_PanPos.Text.Length, 0);
            }
            if (!String.IsNullOrEmpty(tb_TiltPos.Text))
            {
                if (PosValuePulse)
                {
                    TiltPos = (Int16)(TiltPos * _PtMotorParam.nTiltGearRatio * 10 / _PtMotorParam.nTiltStepAngle);
                    tb_TiltPos.Text = TiltPos.ToString();
                }
                else
                {
                    if (TiltPos >= 0)
                        TiltPos = (Int16)((float)(TiltPos * ((float)_PtMotorParam.nTiltStepAngle)) / (float)(_PtMotorParam.nTiltGearRatio) / 10 + 0.9);
                    else
                        TiltPos = (Int16)((float)(TiltPos * ((float)_PtMotorParam.nTiltStepAngle)) / (float)(_PtMotorParam.nTiltGearRatio) / 10 - 0.9);
                    tb_TiltPos.Text = ((float)TiltPos / 100).ToString("F2");
                }
                tb_TiltPos.Select(tb_TiltPos.Text.Length, 0);
            }
        }
        /// <summary>
        /// Same in-place unit conversion as UpdateMovePos, applied to the user home position fields
        /// and their text boxes.
        /// </summary>
        private void UpdateUserHomePos()
        {
            if (!String.IsNullOrEmpty(tb_PanUserPos.Text))
            {
                if (PosValuePulse)
                {
                    PanUserPos = (Int16)(PanUserPos * _PtMotorParam.nPanGearRatio * 10 / _PtMotorParam.nPanStepAngle);
                    tb_PanUserPos.Text = PanUserPos.ToString();
                }
                else
                {
                    if (PanUserPos >= 0)
                        PanUserPos = (Int16)((float)(PanUserPos * ((float)_PtMotorParam.nPanStepAngle)) / (float)(_PtMotorParam.nPanGearRatio) / 10 + 0.9);
                    else
                        PanUserPos = (Int16)((float)(PanUserPos * ((float)_PtMotorParam.nPanStepAngle)) / (float)(_PtMotorParam.nPanGearRatio) / 10 - 0.9);
                    tb_PanUserPos.Text = ((float)PanUserPos / 100).ToString("F2");
                }
                tb_PanUserPos.Select(tb_PanUserPos.Text.Length, 0);
            }
            if (!String.IsNullOrEmpty(tb_TiltUserPos.Text))
            {
                if (PosValuePulse)
                {
                    TiltUserPos = (Int16)(TiltUserPos * _PtMotorParam.nTiltGearRatio * 10 / _PtMotorParam.nTiltStepAngle);
                    tb_TiltUserPos.Text = TiltUserPos.ToString();
                }
                else
                {
                    if (TiltUserPos >= 0)
                        TiltUserPos = (Int16)((float)(TiltUserPos * ((float)_PtMotorParam.nTiltStepAngle)) / (float)(_PtMotorParam.nTiltGearRatio) / 10 + 0.9);
                    else
                        TiltUserPos = (Int16)((float)(TiltUserPos * ((float)_PtMotorParam.nTiltStepAngle)) / (float)(_PtMotorParam.nTiltGearRatio) / 10 - 0.9);
                    tb_TiltUserPos.Text = ((float)TiltUserPos / 100).ToString("F2");
                }
                tb_TiltUserPos.Select(tb_TiltUserPos.Text.Length, 0);
            }
        }
        #endregion

        #region PosDisplayClick
        // 表示単位ラジオボタン処理
        private void rb_PosDisp_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The three Angle and three Pulse radio buttons are kept in step, so whichever one is
            // clicked checks its two partners.
            RadioButton rb = sender as RadioButton;
            bool new_flag = false;

            //--------------
            // ラジオボタンは3つ付けたので表示単位を示すラジオボタンを全て連動させる
            switch (rb.Name)
            {
                case "rb_PosAngle":
                    new_flag = false;
                    rb_PosAngle2.IsChecked = true;
                    rb_PosAngle3.IsChecked = true;
                    break;
                case "rb_PosAngle2":
                    new_flag = false;
                    rb_PosAngle.IsChecked = true;
                    rb_PosAngle3.IsChecked = true;
                    break;
                case "rb_PosAngle3":
                    new_flag = false;
                    rb_PosAngle.IsChecked = true;
                    rb_PosAngle2.IsChecked = true;
                    break;
                case "rb_PosPulse":
                    new_flag = true;
                    rb_PosPulse2.IsChecked = true;
                    rb_PosPulse3.IsChecked = true;
                    break;
                case "rb_PosPulse2":
                    new_flag = true;
                    rb_PosPulse.IsChecked = true;
                    rb_PosPulse3.IsChecked = true;
                    break;
                case "rb_PosPulse3":
                    new_flag = true;
                    rb_PosPulse.IsChecked = true;
                    rb_PosPulse2.IsChecked = true;
                    break;
            }
            // Work is done only when the unit actually changes, so clicking the unit already
            // chosen has no effect. Stored inputs are converted first. The eight preset labels are
            // then re-read from the device, each read with its own polling pause, and the other
            // displays are refreshed.
            if (PosValuePulse != new_flag)
            {
                PosValuePulse = new_flag;
                UpdateMovePos();
                UpdateUserHomePos();
                for (int i = 1; i <= 8; i++)
                {
                    UpdatePresetInfo(i);
                }


                UpdatePtCurrentParam();
                UpdatePtPosRangeParam();
                UpdatePtPosRangeFixedParam();
                UpdatePtUserHPParam();

            }


        }

        #endregion

        #region PositionMoveClick
        /// <summary>
        /// Sends a move to an absolute pan and/or tilt position. An axis is included only if its
        /// checkbox is ticked and its text last passed validation; that axis's valid bit is then
        /// set in byPtMode.
        /// </summary>
        private void btn_PosMove_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            byte byPtMode, speed;

            if (!init_flag)
                return;

            Int16 pan_pos = 0;
            Int16 tilt_pos = 0;

            String panText = null;
            String tiltText = null;

            byPtMode = 0;

            if (cb_PanPos.IsChecked == true)
            {
                if (PanPos_valid)
                {
                    byPtMode |= POS_MOVE_PAN_VALID;
                    panText = tb_PanPos.Text;
                    if (String.IsNullOrEmpty(panText))
                    {
                        // An empty box is shown as "0", but the value sent comes from the stored
                        // PanPos field, not from the text.
                        tb_PanPos.Text = "0";
                    }
                    if (PosValuePulse)
                        pan_pos = PanPos;
                    else
                        pan_pos = (Int16)(PanPos * _PtMotorParam.nPanGearRatio * 10 / _PtMotorParam.nPanStepAngle);
                }
            }

            if (cb_TiltPos.IsChecked == true)
            {
                if (TiltPos_valid)
                {
                    byPtMode |= POS_MOVE_TILT_VALID;
                    tiltText = tb_TiltPos.Text;
                    if (String.IsNullOrEmpty(tiltText))
                    {
                        tb_TiltPos.Text = "0";
                    }
                    if (PosValuePulse)
                        tilt_pos = TiltPos;
                    else
                        tilt_pos = (Int16)(TiltPos * _PtMotorParam.nTiltGearRatio * 10 / _PtMotorParam.nTiltStepAngle);
                }
            }


            //--------------
            // スレッド処理を停止
            PollingThreadPause();
            bool _rc;

            if (target_type != TargetType.PTLAN50)
            {
                // The speed is encoded the same way as the preset speed: inverted into 4 bits,
                // except on PTLAN50.
                speed = (byte)((int)(16 - PosMoveSpeed) & 0x0f);
            }
            else
            {
                speed = (byte)PosMoveSpeed;
            }

            //--------------
            // PTポジション制御
            _rc = Lanviza_Cmd.set_pt_move_pos(byPtMode, speed, pan_pos, tilt_pos);

            if (!_rc)
            {
                disp_info("move Position : Failed (" + Lanviza_Cmd.get_com_result_msg() + ")", Brushes.Blue);
                Reconnect_request(Lanviza_Cmd.get_com_result());
            }

            //--------------
            // スレッド処理を再開
            PollingThreadResume();

        }
        #endregion

        #region 各テキストパラメータ入力時の入力値チェック
        /* チェック内容 */
        /* 入力値が数値変換可能かどうか */

        private bool PtrCheckValidText(string text)
        {
            // Checks that the text parses as an Int32 in pulse mode or as a double in angle mode.
            // Parsing uses the current culture, and no range check happens here.
            try
            {
                if (PosValuePulse)
                    Convert.ToInt32(text);
                else
                    Convert.ToDouble(text);
            }
            catch (StackOverflowException)	// catchできない例外
            {
                throw;
            }
            catch (OutOfMemoryException)	// catchできない例外
            {
                throw;
            }
            catch (ThreadAbortException)	// catchできない例外
            {
                throw;
            }
            catch
            {
                // Any other failure, such as a format or overflow error, makes the text invalid.
                // For example, "-" alone, or "1.5" in pulse mode, returns false.
                return false;
            }

            return true;
        }
        #endregion

        #region 位置入力値チェック
        // パン方向
        private int CheckPanPosValue(int pos, bool pulse_val)
        {

            // The motor's mechanical limits apply unless the movement-range mode is 1, in which
            // case the configured range replaces them. The returned value is clamped into the
            // chosen bounds.
            int limit_left = _PtMotorParam.nPanLeftLimit;
            int limit_right = _PtMotorParam.nPanRightLimit;
            if (_PtMovRangeParam.nPanMode == 1)
            {
                limit_left = _PtMovRangeParam.nPanLeftPos;
                limit_right = _PtMovRangeParam.nPanRightPos;
            }
            if (pulse_val)
            {
                if (pos < limit_left)
                    pos = limit_left;
                else if (pos > limit_right)
                    pos = limit_right;
            }
            else
            {
                // In angle mode the pulse limits are converted to hundredths with integer
                // division, which truncates toward zero. For example, -5001 with step 9 and gear 5
                // gives -45009/5 = -9001, then -900, so pos is compared in hundredths.
                int limit_left_ = limit_left * _PtMotorParam.nPanStepAngle / _PtMotorParam.nPanGearRatio / 10;
                int limit_right_ = limit_right * _PtMotorParam.nPanStepAngle / _PtMotorParam.nPanGearRatio / 10;
                if (pos < limit_left_)
                    pos = limit_left_;
                else if (pos > limit_right_)
                    pos = limit_right_;

            }
            return pos;
        }

        // チルト方向
        private int CheckTiltPosValue(int pos, bool pulse_val)
        {
            // For tilt, the up limit is the upper bound and the down limit is the lower bound, the
            // reverse naming of the pan pair.
            int limit_top = _PtMotorParam.nTiltUpLimit;
            int limit_bottom = _PtMotorParam.nTiltDownLimit;
            if (_PtMovRangeParam.nTiltMode == 1)
            {
                limit_top = _PtMovRangeParam.nTiltUpPos;
                limit_bottom = _PtMovRangeParam.nTiltDownPos;
            }
            if (pulse_val)
            {
                if (pos > limit_top)
                    pos = limit_top;
                else if (pos < limit_bottom)
                    pos = limit_bottom;
            }
            else
            {
                int limit_top_ = limit_top * _PtMotorParam.nTiltStepAngle / _PtMotorParam.nTiltGearRatio / 10;
                int limit_bottom_ = limit_bottom * _PtMotorParam.nTiltStepAngle / _PtMotorParam.nTiltGearRatio / 10;
                if (pos > limit_top_)
                    pos = limit_top_;
                else if (pos < limit_bottom_)
                    pos = limit_bottom_;
            }
            return pos;
        }
        #endregion

        #region 各テキストパラメータ入力時のイベントハンドラ
        // テキストパラメータ入力時のイベントハンドラ
        private void tb_Pos_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Validates and clamps typed position text, then stores the value in the field that
            // matches the box name.
            TextBox tb = sender as TextBox;

            if (tb == null)
                return;

            // Empty text returns early, so the box's valid flag and stored value keep their last
            // values.
            if (String.IsNullOrEmpty(tb.Text))
                return;

            // The valid flag is updated before the value is parsed; btn_PosMove_Click relies on
            // this flag to decide whether an axis is included.
            bool _rc = PtrCheckValidText(tb.Text);

            switch (tb.Name)
            {
                case "tb_PanPos":
                    PanPos_valid = _rc;
                    break;
                case "tb_TiltPos":
                    TiltPos_valid = _rc;
                    break;
                case "tb_PanUserPos":
                    PanUserPos_valid = _rc;
                    break;
                case "tb_TiltUserPos":
                    TiltUserPos_valid = _rc;
                    break;
                default:
                    break;
            }

            if (!_rc) return;

            Int32 param = 0;

            if (PosValuePulse)
                param = Convert.ToInt32(tb.Text);
            else
            {
                double valDouble = Convert.ToDouble(tb.Text);
                // Angle text is stored as hundredths and truncated, not rounded: "1.239" becomes
                // 123.
                param = (int)(valDouble * 100);
            }


            switch (tb.Name)
            {
                case "tb_PanPos":
                    // The clamped value is cast to Int16. If clamping changed it, the text is
                    // rewritten, which raises TextChanged again and runs this handler on the
                    // clamped text.
                    PanPos = (Int16)CheckPanPosValue(param, PosValuePulse);
                    if (PanPos != param)
                    {
                        if (PosValuePulse)
                            tb.Text = PanPos.ToString();
                        else
                            tb.Text = ((float)PanPos / 100).ToString("F2");
                        tb.Select(tb.Text.Length, 0);
                    }
                    // Making the Move button the default lets the Enter key trigger it after a
                    // move target has been edited.
                    btn_PosMove.IsDefault = true;
                    break;
                case "tb_TiltPos":
                    TiltPos = (Int16)CheckTiltPosValue(param, PosValuePulse);
                    if (TiltPos != param)
                    {
                        if (PosValuePulse)
                            tb.Text = TiltPos.ToString();
                        else
                            tb.Text = ((float)TiltPos / 100).ToString("F2");
                        tb.Select(tb.Text.Length, 0);
                    }
                    btn_PosMove.IsDefault = true;
                    break;
                case "tb_PanUserPos":
                    PanUserPos = (Int16)CheckPanPosValue(param, PosValuePulse);
                    if (PanUserPos != param)
                    {
                        if (PosValuePulse)
                            tb.Text = PanUserPos.ToString();
                        else
                            tb.Text = ((float)PanUserPos / 100).ToString("F2");
                        tb.Select(tb.Text.Length, 0);
                    }
                    break;
                case "tb_TiltUserPos":
                    TiltUserPos = (Int16)CheckTiltPosValue(param, PosValuePulse);
                    if (TiltUserPos != param)
                    {
                        if (PosValuePulse)
                            tb.Text = TiltUserPos.ToString();
                        else
                            tb.Text = ((float)TiltUserPos / 100).ToString("F2");
                        tb.Select(tb.Text.Length, 0);
                    }
                    break;
                default:
                    break;
            }

        }
        #endregion

        #region 各テキストパラメータ入力時に入力されたキーの制限
        /// <summary>
        /// Filters keys before they reach a position box. Digits, editing keys, Tab and Return pass
        /// through; the decimal point passes only in angle mode; every other key is blocked by
        /// setting Handled.
        /// </summary>
        private void tb_Pos_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            TextBox tb = sender as TextBox;

            if (tb == null)
                return;

            System.Windows.Input.Key key = e.Key;

            if ((key >= (Key.D0)) && (key <= (Key.D9)) ||
                (key >= (Key.NumPad0)) && (key <= (Key.NumPad9)) ||
                (key == Key.Subtract) ||
                (key == Key.OemMinus) ||
                (key == Key.Left) || (key == Key.Right) ||
                (key == Key.Delete) || (key == Key.Back) ||
                (key == Key.Tab) || (key == Key.Return))
            {
                e.Handled = false; // 入力された文字を有効にしている

                // A minus sign is accepted only with the caret at position 0, so it can only lead
                // the number.
                if (((key == Key.Subtract) || (key == Key.OemMinus)) && (tb.SelectionStart != 0))
                {
                    e.Handled = true; // 入力された文字を無効している
                    return;

                }
            }
            else
            {
                if (PosValuePulse == false)
                {
                    if ((key == Key.OemPeriod) || (key == Key.Decimal))
                    {
                        string curtext = tb.Text.Trim();
                        int count = 0;
                        // The loop counts the '.' characters in the trimmed text. Only a count of
                        // zero matters, allowing one decimal point at most.
                        while (curtext.Length > 0)
                        {
                            int index = curtext.IndexOf(".");
                            if (index < 0)
                                break;

                            count++;
                            curtext = curtext.Remove(0, index + 1);

                        }
                        if (count == 0)
                        {
                            e.Handled = false; // 入力された文字を有効にしている
                            return;
                        }
                    }
                }
                // A period in pulse mode, a second period, or any key not listed ends up here and
                // is discarded.
                e.Handled = true;
            }
        }

        #endregion

        #region MountCilcked
        /// <summary>
        /// Records ceiling mounting (1) or another mount (0) from the clicked radio button, then
        /// sends the mount setting to the device.
        /// </summary>
        private void rb_Mount_Clicked(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!init_flag)
                return;

            RadioButton rb = sender as RadioButton;
            if (rb.Name == "rb_MountCeil")
                MountMode = 1;
            else
                MountMode = 0;

            //--------------
            // メカニカル設置状態設定コマンド送信
            PollingThreadPause();
            // The command sends the low three bits of _PtMntParam.nMode, not MountMode directly.
            bool _rc = Lanviza_Cmd.set_pt_mount((byte)(_PtMntParam.nMode & 0x07));
            if (!_rc)
            {
                disp_info("setting PT Mount : Failed (" + Lanviza_Cmd.get_com_result_msg() + ")", Brushes.Blue);
                Reconnect_request(Lanviza_Cmd.get_com_result());
            }
            PollingThreadResume();

        }
        #endregion

        #region DirectinClicked
        /// <summary>
        /// Sends the same mount byte again when the direction selection changes. The selection
        /// itself is not read here.
        /// </summary>
        private void cb_Direction_Changed(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (!init_flag)
                return;

            //--------------
            // メカニカル設置状態設定コマンド送信
            PollingThreadPause();
            bool _rc = Lanviza_Cmd.set_pt_mount((byte)(_PtMntParam.nMode & 0x07));
            if (!_rc)
            {
                disp_info("setting PT Mount : Failed (" + Lanviza_Cmd.get_com_result_msg() + ")", Brushes.Blue);
                Reconnect_request(Lanviza_Cmd.get_com_result());
            }
            PollingThreadResume();
        }
        #endregion

        #region Ctrl_MoveSmtpos
        /// <summary>
        /// Sets the control mode byte to 0x10 when cb_CtrlSmtpos is checked and to 0 otherwise,
        /// then sends it.
        /// </summary>
        private void cb_CtrlMode_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (init_flag)
            {
                _PtCtrlModeParam.nCtrlMode = (cb_CtrlSmtpos.IsChecked == true) ? (byte)(0x10) : (byte)(0x00);
                //--------------
                // スレッド処理を停止
                PollingThreadPause();
                bool _rc = Lanviza_Cmd.set_pt_ctrl(_PtCtrlModeParam.nCtrlMode);

                if (!_rc)
                {
                    disp_info("setting PT Ctrl Mode : Failed (" + Lanviza_Cmd.get_com_result_msg() + ")", Brushes.Blue);
                    Reconnect_request(Lanviza_Cmd.get_com_result());
                }
                //--------------
                // スレッド処理を再開
                PollingThreadResume();
            }
        }
        #endregion

        /// <summary>
        /// Returns a red brush when bit 0x40 of the current status byte is set and light green when
        /// it is not. A new brush is created on every read.
        /// </summary>
        public Brush elpsTallyColor
        {
            get
            {
                if ((_PtCurrentParam.nStatus & 0x40) == 0x40)
                    return new SolidColorBrush(Colors.Red);
                else
                    return new SolidColorBrush(Colors.LightGreen);
            }
        }

        /// <summary>
        /// Exposes bit 0 of _PtrExMotorFlag as a bool. The setter clears that bit and then sets it
        /// from the value, leaving the other bits untouched, and always raises PropertyChanged.
        /// </summary>
        public bool PtrExPanSwitch
        {
            set { _PtrExMotorFlag &= ~(0x01); _PtrExMotorFlag |= (value == true) ? 0x01 : 0x00; OnPropertyChanged("PtrExPanSwitch"); }
            get { return ((_PtrExMotorFlag & 0x01) == 0x01); }
        }


    } // class Window1 


} // namespace PTX_control
