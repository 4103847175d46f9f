/*
 * Provides the debug, EEPROM, joystick and camera-control handlers of the main window, plus its
 * background polling loop. Text boxes are parsed with ParseTextToData into validity flags and byte
 * buffers, and the EEPROM buttons then read those to call Lanviza_Cmd and append hex dumps to
 * tb_EepLog. Joystick speed and offset edits update window fields and Settings.Default. Camera
 * buttons send byte pairs, taken either from fixed codes or from user-edited tables, until the
 * mouse is released. The polling thread is created, started once and then gated by active/skip
 * flags; it calls PollingEventFunc on a 50 ms schedule until it is aborted.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Diagnostics;
using System.Threading;
using ObleDor;
using PTX_control.Properties;

namespace PTX_control
{
	/// <summary>
	/// Window1.xaml の相互作用ロジック
	/// </summary>
	public partial class Window1 : Window, INotifyPropertyChanged
	{
		#region 変数など

		public bool PtrExTiltSwitch
		{
			// True only when the TILT_USE bit of _PtrExMotorFlag is set; the other bits are
			// ignored.
			get { return (_PtrExMotorFlag & (int)Setting1_Param.PTREX_FLAG.TILT_USE) == (int)Setting1_Param.PTREX_FLAG.TILT_USE; }
			set
			{
				// Clears the TILT_USE bit and then ORs in either TILT_USE or the NULL flag, so the
				// other bits of _PtrExMotorFlag are left as they were.
				_PtrExMotorFlag &= ~(int)Setting1_Param.PTREX_FLAG.TILT_USE;
				_PtrExMotorFlag |= value ?
					(int)Setting1_Param.PTREX_FLAG.TILT_USE : (int)Setting1_Param.PTREX_FLAG.NULL;
				OnPropertyChanged("PtrExTiltSwitch");
			}
		}

		private void btn_GetDrvInfoClick(object sender, RoutedEventArgs e)
		{
		}

		private void btnSetPanSgtCsClick(object sender, RoutedEventArgs e)
		{
		}
		private void btnSetTiltSgtCsClick(object sender, RoutedEventArgs e)
		{
		}
		private void btnSetPanSmartEnClick(object sender, RoutedEventArgs e)
		{
		}
		private void btnSetTiltSmartEnClick(object sender, RoutedEventArgs e)
		{
		}

		private void btn_RecClick(object sender, RoutedEventArgs e)
		{
		}
		private void btn_PlayClick(object sender, RoutedEventArgs e)
		{
		}
		private void btn_LogClearClick(object sender, RoutedEventArgs e)
		{
		}

		private void btn_EEPRead_Click(object sender, RoutedEventArgs e)
		{
			// Reads one byte by default, or EepSize bytes when the size field parsed. Nothing is
			// read unless the address field holds a valid value.
			Byte num = 1;
			if (!EepAddress_valid) { return; }
			if (EepSize_valid) { num = EepSize; }

			Lanviza_Cmd.read_eeprom(EepAddress, num, _EEPROM_Param.nData);

			// Dumps 16 bytes per line, each line starting with its 4-digit hex address. For
			// example, 20 bytes from 0x0100 give a "0100 :" line of 16 bytes and a "0110 :" line
			// of 4. A size of 0 logs only a blank line.
			string str = "";
			for (int i = 0; i < num; i++)
			{
				if ((i % 16) == 0)
				{
					str += Environment.NewLine;
					str += (EepAddress + i).ToString("X04") + " : ";
				}
				str += _EEPROM_Param.nData[i].ToString("X02");
				str += " ";
			}
			str += Environment.NewLine;
			tb_EepLog.AppendText(str);
			tb_EepLog.ScrollToEnd();
		}

		private void btn_EEPWrite_Click(object sender, RoutedEventArgs e)
		{
			Byte num = 1;
			if (!EepAddress_valid) { return; }
			if (EepSize_valid)
			{
				if (EepData_valid)
				{
					// Chooses the byte count: the smaller of the size and the parsed data count
					// when both are valid, otherwise whichever of them applies. For example, size
					// 8 with data "1,2,3" writes 3 bytes.
					num = (EepSize < EepDataSize) ? EepSize : EepDataSize;
				}
				else
				{
					num = EepSize;
				}
			}
			else
			{
				num = EepDataSize;
			}

			// EEPROMに書き込む
			int i;
			_EEPROM_Param.nAddress = EepAddress;
			_EEPROM_Param.nSize = num;
			if (EepData_valid)
			{
				for (i = 0; i < num; i++)
				{
					_EEPROM_Param.nData[i] = EepData[i];
				}
			}
			else
			{
				// With no valid data text, writes the ascending pattern 0, 1, 2, ... instead.
				for (i = 0; i < num; i++)
				{
					_EEPROM_Param.nData[i] = (Byte)i;
				}
			}
			Lanviza_Cmd.write_eeprom(_EEPROM_Param.nAddress, _EEPROM_Param.nSize, _EEPROM_Param.nData);


			// Echoes the written bytes in the same dump format as btn_EEPRead_Click.
			string str = "";
			for (i = 0; i < num; i++)
			{
				if ((i % 16) == 0)
				{
					str += Environment.NewLine;
					str += (EepAddress + i).ToString("X04") + " : ";
				}
				str += _EEPROM_Param.nData[i].ToString("X02");
				str += " ";
			}
			str += Environment.NewLine;
			tb_EepLog.AppendText(str);
			tb_EepLog.ScrollToEnd();

		}

		private void btn_EEPReset_Click(object sender, RoutedEventArgs e)
		{
			Lanviza_Cmd.eeprom_initialize();
		}

		private void tb_HexVal_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
		{
			TextBox tb = sender as TextBox;
			if (tb == null) { return; }

			// Lets through digits, A–F, X and editing/navigation keys. Every other key is
			// swallowed by setting Handled, so invalid characters never reach the text.
			if ((Key.D0 <= e.Key && e.Key <= Key.D9)
			||  (Key.A <= e.Key && e.Key <= Key.F)
			||  (Key.NumPad0 <= e.Key && e.Key <= Key.NumPad9)
			||   Key.X == e.Key
			|| (Key.A <= e.Key && e.Key <= Key.F)

			|| (Key.Left == e.Key)
			|| (Key.Right == e.Key)
			|| (Key.Delete == e.Key)
			|| (Key.Back == e.Key)
			|| (Key.Tab == e.Key)
			)
			{
				e.Handled = false;
			}
			else if (tb.Name == "tb_EepData"
				&& (Key.OemComma == e.Key))
			{
				// Only the data box may contain commas, because only it is parsed for several
				// values.
				e.Handled = false;
			}
			else
			{
				e.Handled = true;
			}
		}

		private void tb_EepAddress_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
		{
			TextBox tb = sender as TextBox;
			// The flag is cleared first so that every early return leaves the address marked
			// invalid.
			EepAddress_valid = false;
			
			if (tb            == null) { return; }
			if (string.IsNullOrEmpty(tb.Text)) { return; }

			uint[] calc = new uint[16];
			// Asks for a single value, so "0x1A,5" yields only 26 and the rest is ignored.
			int num = 1;

			EepAddress_valid = ParseTextToData(tb.Text, calc, ref num);
			if (!EepAddress_valid){ return; }
			// Addresses above 65535 are rejected rather than truncated to 16 bits.
			if (calc[0] > 65535)
			{
				EepAddress_valid = false;
				return;
			}

			EepAddress = (UInt16)(calc[0] & 0xFFFF);
		}
		private void tb_EepSize_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
		{
			TextBox tb = sender as TextBox;
			EepSize_valid = false;

			if (tb            == null) { return; }
			if (string.IsNullOrEmpty(tb.Text)) { return; }

			uint[] calc = new uint[16];
			int num = 1;
			EepSize_valid = ParseTextToData(tb.Text, calc, ref num);
			if (!EepSize_valid){ return; }
			// Accepts 0 to 255. A size of 0 is valid and makes a read transfer nothing.
			if (calc[0] > 255)
			{
				EepSize_valid = false;
				return;
			}

			EepSize = (byte)(calc[0] & 0xFF);
		}
		private void tb_EepData_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
		{
			TextBox tb = sender as TextBox;
			EepData_valid = false;
			
			if (tb            == null) { return; }
			if (string.IsNullOrEmpty(tb.Text)) { return; }

			uint[] calc = new uint[16];
			// Accepts up to 16 comma-separated values. Any value above 255 invalidates the whole
			// field, although EepDataSize has already been updated.
			int num = 16;
			EepData_valid = ParseTextToData(tb.Text, calc, ref num);
			if (!EepData_valid){ return; }
			EepDataSize = (byte)num;
			for (int i = 0; i < EepDataSize; i++)
			{
				if (calc[i] > 255) 
				{
					EepData_valid = false;
					return;
				}
				EepData[i] = (byte)(calc[i] & 0xFF);
			}
		}

		/// <summary>
		/// Splits the text on commas and stores up to data_len values in data; on return, data_len
		/// holds how many were parsed. Tokens are decimal unless they contain "0x". Parsing stops
		/// after data_len values, and the remaining text is ignored. It returns false on the first
		/// token that cannot be converted, for example an empty token in "1,,2". A trailing comma
		/// as in "1," is accepted.
		/// </summary>
		private bool ParseTextToData(string data_str, uint[] data, ref int data_len)
		{
			string sdata = data_str.Trim();
			string sdata_wk = "";
			int max_len = data_len;

			int n;
			uint num;
			int slen;
			int cnt = 0;

			while ((sdata.Length > 0) &&
				(cnt < max_len))
			{
				n = sdata.IndexOf(",");
				if (n < 0)
				{
					sdata_wk = sdata.Trim();
					sdata = "";
				}
				else
				{
					sdata_wk = sdata.Substring(0, n).Trim();
					sdata = sdata.Remove(0, n + 1);
				}

				n = sdata_wk.IndexOf("0x");
				if (n < 0)
				{
					// Decimal token; Convert.ToUInt32 throws on empty or non-numeric text, and
					// that is reported as false.
					try { num = Convert.ToUInt32(sdata_wk); }
					catch { return false; }
					data[cnt] = num;
					cnt++;
				}
				else
				{
					// Drops everything up to and including "0x" and then reads the remaining hex
					// digits.
					sdata_wk = sdata_wk.Remove(0, n + 2);
					byte[] str = Encoding.ASCII.GetBytes(sdata_wk);
					int pwr = 1;
					num = 0;
					slen = sdata_wk.Length;
					// Walks from the rightmost digit with a place value that grows by 16 per
					// digit. For example, "1F" gives 15*1 + 1*16 = 31. A bare "0x" yields 0.
					for (n = slen - 1; n >= 0; n--)
					{
                        if (str[n] >= 0x30 && str[n] <= 0x39)
                        {
                            num += (uint)((str[n] - 0x30) * pwr);
                        }
                        else if (str[n] >= 0x41 && str[n] <= 0x46)
                        {
                            num += (uint)((str[n] - 0x41 + 10) * pwr);
                        }
                        else if (str[n] >= 0x61 && str[n] <= 0x66)
                        {
                            num += (uint)((str[n] - 0x61 + 10) * pwr);
                        }
                        else
                        {
                            return false;
                        }

						pwr *= 16;
					}
					data[cnt] = num;
					cnt++;
				}
			}
			data_len = cnt;

			return true;
		}

		private void btn_ReceiveData_Click(object sender, RoutedEventArgs e)
		{
			uint num = 1;
			int i = 0;
			int j;

			if (tb_DataSize.Text.Length > 0)
			{
				// An empty count field means one pass; text that does not parse cancels the test.
				if (!UInt32.TryParse(tb_DataSize.Text, out num)) { return; }
			}

			Stopwatch watch = new Stopwatch();
			watch.Start();

			// Each pass checks that the first 256 test bytes equal their own index, which is the
			// pattern written by btn_SendData_Click. It stops and reports the failing pass number
			// on the first mismatch.
			for (i = 0; i < num; i++)
			{
				for (j = 0; j < 256; j++)
				{
					if (_TestData_Param.nData[j] != j)
					{
						l_DataLog.Content = "[ERR] count = " + (i + 1).ToString();
						watch.Stop();
						return;
					}
				}
				l_DataLog.Content = "count = " + (i + 1).ToString()
					+ ", time = " + watch.Elapsed.ToString();
			}

			watch.Stop();
		}

		private void btn_SendData_Click(object sender, RoutedEventArgs e)
		{
			uint num = 1;
			int i = 0;

			if (tb_DataSize.Text.Length > 0)
			{
				if (!UInt32.TryParse(tb_DataSize.Text, out num)) { return; }
			}

			// Fills the buffer with index values up to num or the buffer length. The byte cast
			// wraps, so index 256 would store 0.
			for (i = 0; i < num && i < _TestData_Param.nData.Length; i++)
			{
				_TestData_Param.nData[i] = (byte)i;
			}


			Stopwatch watch = new Stopwatch();
			watch.Start();

			for (i = 0; i < num; i++)
			{
				l_DataLog.Content = "count = " + (i + 1).ToString()
					+ ", time = " + watch.Elapsed.ToString();
			}

			watch.Stop();
		}

		private void btn_MeasClick(object sender, RoutedEventArgs e)
		{

		}

		#endregion


		#region jsmaxspd

		private void JS_PTMaxSpd_Changed(object sender, System.Windows.RoutedPropertyChangedEventArgs<decimal> e)
		{
			// Only acts once init_flag is set.
			if (init_flag)
			{
				CustomControlLibrary.NumericUpDown nd = sender as CustomControlLibrary.NumericUpDown;
				if (nd.Name == "ucJSPanMaxSpeed")
				{
					JoyStick_PanSpeedHigh = (byte)ucJSPanMaxSpeed.Value;

					// Example: if the board table maximum is 200 and the user picks 200, -1 is
					// saved; picking 150 saves 150.
					if (JoyStick_PanSpeedHigh == _PtMaxSpdTblParam.nPanMaxTbl)
					{
						Settings.Default.JsPanMaxSpeed = -1;    // 基板の値をそのまま使用する指定に。
					}
					else
					{
						Settings.Default.JsPanMaxSpeed = JoyStick_PanSpeedHigh;
					}
				}
				else if (nd.Name == "ucJSTiltMaxSpeed")
				{
					JoyStick_TiltSpeedHigh = (byte)ucJSTiltMaxSpeed.Value;

					if (JoyStick_TiltSpeedHigh == _PtMaxSpdTblParam.nTiltMaxTbl)
					{
						Settings.Default.JsTiltMaxSpeed = -1;   // 基板の値をそのまま使用する指定に。
					}
					else
					{
						Settings.Default.JsTiltMaxSpeed = JoyStick_TiltSpeedHigh;
					}
				}
			}
		}

		private void btn_SpeedClick(object sender, RoutedEventArgs e)
		{
			Button btn = sender as Button;
			switch (btn.Name)
			{
				case "btnPanSpeedHigh":
					ucJSPanMaxSpeed.Value = _PtMaxSpdTblParam.nPanMaxTbl;
					break;
				case "btnPanSpeedMid":
					// Mid is half the table maximum via a right shift, rounding down: 201 gives
					// 100.
					ucJSPanMaxSpeed.Value = _PtMaxSpdTblParam.nPanMaxTbl >> 1;
					break;
				case "btnPanSpeedSlow":
					ucJSPanMaxSpeed.Value = JoyStick_SpeedLow;
					break;

				case "btnTiltSpeedHigh":
					ucJSTiltMaxSpeed.Value = _PtMaxSpdTblParam.nTiltMaxTbl;
					break;
				case "btnTiltSpeedMid":
					ucJSTiltMaxSpeed.Value = _PtMaxSpdTblParam.nTiltMaxTbl >> 1;
					break;
				case "btnTiltSpeedSlow":
					ucJSTiltMaxSpeed.Value = JoyStick_SpeedLow;
					break;
			}
		}

		#endregion

		#region jsofs

		private void tb_Offset_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
		{
			TextBox tb = sender as TextBox;
			if (tb == null) { return; }

			// Only digits and editing keys are allowed, so a minus sign cannot be typed.
			if ((Key.D0 <= e.Key && e.Key <= Key.D9) ||
				(Key.NumPad0 <= e.Key && e.Key <= Key.NumPad9) ||

				(Key.Left == e.Key) ||
				(Key.Right == e.Key) ||
				(Key.Delete == e.Key) ||
				(Key.Back == e.Key) ||
				(Key.Tab == e.Key)
				)
			{
				e.Handled = false;
			}
			else
			{
				e.Handled = true;
			}
		}
		private void tb_Offset_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
		{
			TextBox tb = sender as TextBox;
			if (tb == null) { return; }
			if (string.IsNullOrEmpty(tb.Text)) { return; }

			bool cnv_valid = PtrCheckValidText(tb.Text);
			if (!cnv_valid)
			{
				return;
			}

			// Clamps the value to 1..32767 and moves the caret to the end after rewriting the
			// text. The rewrite raises TextChanged again, but with an in-range value, so the
			// second pass just stores it.
			int num = System.Convert.ToInt32(tb.Text);
			if (num < 1)
			{
				num = 1;
				tb.Text = num.ToString();
				tb.Select(tb.Text.Length, 0);
			}
			else if (num > 32767)
			{
				num = 32767;
				tb.Text = num.ToString();
				tb.Select(tb.Text.Length, 0);
			}
			JoyStick_Offset = num;
			Settings.Default.JsOffset = num;
		}

		private void btn_JSOffsetDefaultClick(object sender, RoutedEventArgs e)
		{
			JoyStick_Offset = JoyStick_Default_Offset;
			Settings.Default.JsOffset = JoyStick_Default_Offset;
			// Setting the text re-enters tb_Offset_TextChanged, which stores the same default
			// again.
			tb_JSOffset.Text = JoyStick_Offset.ToString();
		}

		#endregion

		#region カメラ制御ボタン

		private void btn_CamCtrlComDown(object sender, MouseButtonEventArgs e)
		{
			Button btn = sender as Button;

			if (init_flag)
			{
				// 0xFF marks "not set" for the table index and both command bytes.
				Byte num = 0xFF;
				Byte b0 = 0xFF;
				Byte b1 = 0xFF;

				switch (btn.Name)
				{
					case "btnCamCtrlComZoomWideSlow":
						b0 = 0x28;
						b1 = 0x37;
						break;
					case "btnCamCtrlComZoomWideFast":
						b0 = 0x28;
						b1 = 0x3B;
						break;
					case "btnCamCtrlComZoomTeleSlow":
						b0 = 0x28;
						b1 = 0x35;
						break;
					case "btnCamCtrlComZoomTeleFast":
						b0 = 0x28;
						b1 = 0x39;
						break;
					case "btnCamCtrlComRecTrig":
						b0 = 0x18;
						b1 = 0x33;
						break;
					case "btnCamCtrlSendCom1":
						num = 0;
						break;
					case "btnCamCtrlSendCom2":
						num = 1;
						break;
					case "btnCamCtrlSendCom3":
						num = 2;
						break;
					case "btnCamCtrlSendCom4":
						num = 3;
						break;
					case "btnCamCtrlSendCom5":
						num = 4;
						break;
				}

				// The user-defined buttons take their pair from the tables filled by
				// tb_CamCtrlCom_TextChanged.
				if (num != 0xFF)
				{
					b0 = _CamCtrlCom0[num];
					b1 = _CamCtrlCom1[num];
				}
				// Nothing is sent unless both bytes are set. A slot whose byte is 0xFF, whether
				// empty, invalid or typed as 0xFF, is therefore never sent.
				if (b0 != 0xFF && b1 != 0xFF)
				{
					CamCtrlSendCommand(b0, b1);
				}
			}
		}

		private void btn_CamCtrlComUp(object sender, MouseButtonEventArgs e)
		{
			// Releasing the button sends the off command, so the commands act only while the
			// button is held.
			CamCtrlSendCommandOff();
		}

		#endregion

		#region カメラ制御コマンド

		// 2015/01/06 extra from here
		private void tb_CamCtrlCom_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
		{
			TextBox tb = sender as TextBox;
			if (tb == null) { return; }

			// Empty or unparsable text stores 0xFF, which disables that slot in
			// btn_CamCtrlComDown. Only the first value is used and it is masked to a byte, so
			// "0x1FF" also becomes 0xFF.
			bool valid = false;
			uint[] calc = new uint[2];
			int data_num = 1;
			if (!string.IsNullOrEmpty(tb.Text))
			{
				valid = ParseTextToData(tb.Text, calc, ref data_num);
			}

			switch (tb.Name)
			{
				case "tb_CamCtrlCom1_0":    _CamCtrlCom0[0] = valid ? (byte)(calc[0] & 0xFF) : (byte)0xFF;    break;
				case "tb_CamCtrlCom1_1":    _CamCtrlCom1[0] = valid ? (byte)(calc[0] & 0xFF) : (byte)0xFF;    break;
				case "tb_CamCtrlCom2_0":    _CamCtrlCom0[1] = valid ? (byte)(calc[0] & 0xFF) : (byte)0xFF;    break;
				case "tb_CamCtrlCom2_1":    _CamCtrlCom1[1] = valid ? (byte)(calc[0] & 0xFF) : (byte)0xFF;    break;
				case "tb_CamCtrlCom3_0":    _CamCtrlCom0[2] = valid ? (byte)(calc[0] & 0xFF) : (byte)0xFF;    break;
				case "tb_CamCtrlCom3_1":    _CamCtrlCom1[2] = valid ? (byte)(calc[0] & 0xFF) : (byte)0xFF;    break;
				case "tb_CamCtrlCom4_0":    _CamCtrlCom0[3] = valid ? (byte)(calc[0] & 0xFF) : (byte)0xFF;    break;
				case "tb_CamCtrlCom4_1":    _CamCtrlCom1[3] = valid ? (byte)(calc[0] & 0xFF) : (byte)0xFF;    break;
				case "tb_CamCtrlCom5_0":    _CamCtrlCom0[4] = valid ? (byte)(calc[0] & 0xFF) : (byte)0xFF;    break;
				case "tb_CamCtrlCom5_1":    _CamCtrlCom1[4] = valid ? (byte)(calc[0] & 0xFF) : (byte)0xFF;    break;
			}
		}
		// 2015/01/06 extra to here

		#endregion

		#region ポーリング

		public void JoyStickInit()
		{
			jsb = new JoyStickBridge();
			if (jsb == null) { return; }
			// When setup fails, the parameter arrays are left unallocated and origin_button keeps
			// its previous value.
			this.joyStickEnable = jsb.setupJoyStick();
			if (joyStickEnable == false) { return; }

			JS_BtnParam = new JoystickButton_Param[jsb.getJoyStickNumberButtons()];
			for (int i = 0; i < jsb.getJoyStickNumberButtons(); i++){ JS_BtnParam[i] = new JoystickButton_Param(); }
			JS_PovParam = new JoystickPov_Param[jsb.getJoyStickNumberPointOfViews()];
			for (int i = 0; i < jsb.getJoyStickNumberPointOfViews(); i++){ JS_PovParam[i] = new JoystickPov_Param(); }
			JS_SliderParam = new JoystickAxes_Param[JS_SliderNumber];
			for (int i = 0; i < JS_SliderNumber; i++){ JS_SliderParam[i] = new JoystickAxes_Param(); }

			// The origin button is origin_button_1st if the device has more buttons than that
			// value, otherwise origin_button_2nd under the same test, otherwise
			// origin_button_none.
			if(jsb.getJoyStickNumberButtons() > origin_button_1st)
			{
				origin_button = origin_button_1st;
				return;
			}
			else if(jsb.getJoyStickNumberButtons() > origin_button_2nd)
			{
				origin_button = origin_button_2nd;
				return;
			}

			origin_button = origin_button_none;

		}

		public void PollingThreadInit()
		{
			// スレッド作成
			threadDelegate = new ThreadStart(this.ThreadPolling);
			// The thread is only created here; PollingThreadStart runs it.
			pollingThread = new Thread(threadDelegate);
		}

		public void PollingThreadStart()
		{ 
			// Starts only an unstarted thread, so repeated calls do nothing, and a finished thread
			// is not restarted.
			if (pollingThread.ThreadState == System.Threading.ThreadState.Unstarted)
			{
				pollingThread.Start();
			}
		}
		public void PollingThreadQuit()
		{
			PollingStopWatch.Stop();

			// Clears the active flag and waits 100 ms so the loop is likely in its idle branch
			// before Abort.
			PollingThreadInactive();
			Thread.Sleep(100);
			pollingThread.Abort();
		}
		public void PollingThreadActive()
		{
			PollingThread_active = true;
		}
		public void PollingThreadInactive()
		{
			PollingThread_active = false;
		}
		public void PollingThreadPause()
		{
			// Unlike PollingThreadInactive, skipping keeps the schedule advancing and only yields
			// with Sleep(0) instead of sleeping 4 ms.
			PollingThread_skip = true;
		}
		public void PollingThreadResume()
		{
			PollingThread_skip = false;
		}

		public void PollingThreadPriorityHighest()
		{
			pollingThread.Priority = ThreadPriority.Highest;
		}

		public void PollingThreadPriorityNormal()
		{
			pollingThread.Priority = ThreadPriority.Normal;
		}

		public void PollingThreadPriorityLowest()
		{
			pollingThread.Priority = ThreadPriority.Lowest;
		}

		private void ThreadPolling()
		{
			long poll_span = 50;
			long poll_timing = 0;

			try
			{
				PollingStopWatch.Start();

				while (true)
				{

					// poll_timing is the next deadline. A tick fires only when it wakes no more
					// than 5 ms after the deadline; a later wake-up pushes the deadline forward by
					// whole spans without polling. Example: deadline 100 at time 230 gives n = 2
					// and a deadline of 200, then the 5 ms check moves it to 250, so the loop
					// waits. At time 103 the deadline becomes 150 and PollingEventFunc runs.
					long time_now = PollingStopWatch.ElapsedMilliseconds;
					int n = 0;
					if (time_now > (poll_timing + poll_span))
					{
						n = (int)((time_now - poll_timing) / poll_span);
						poll_timing += poll_span * n;
					}
					if(time_now > (poll_timing + 5))
					{
						n += 1;
						poll_timing += poll_span;
					}

					// Before the deadline the thread only yields, so it spins rather than
					// sleeping.
					if (time_now < poll_timing)
					{
						Thread.Sleep(0);
					}

					else 
					{
						poll_timing += poll_span;

						if (!PollingThread_active)
						{
							Thread.Sleep(4);
						}
						else if (PollingThread_skip)
						{
							Thread.Sleep(0);
						}

						else
						{
							try
							{
								// Exceptions from one poll are swallowed so a single failure does
								// not end the loop.
								PollingEventFunc();
							}
							catch (Exception)
							{
							}

							if (n == 0) continue;
						}
					}
				}
			}
			catch (ThreadAbortException)
			{
				// Rethrows the abort used by PollingThreadQuit. Any other exception ends the loop
				// and stops the shared stopwatch.
				throw;
			}
			catch (Exception)
			{
			}
			PollingStopWatch.Stop();
		}
		#endregion
	}
}
