/*
 * Wraps a Managed DirectX DirectInput game controller. setupJoyStick picks an attached device and
 * acquires it; after that getJoyStickInfo polls it, stores the raw state in current_state and
 * returns the axis values copied into a JoystickStateEx. The button, point-of-view and slider
 * getters read current_state, so they reflect the latest getJoyStickInfo call. The count getters
 * read the device's capabilities instead.
 */
using Microsoft.DirectX.DirectInput;
using System.Windows; // UIスレッド操作

namespace PTX_control
{
    class JoyStickBridge
    {
        /// <summary>
        /// Holds all 24 integer axis values of a JoystickState as settable properties; buttons,
        /// POVs and sliders are not copied here and are read through separate getters.
        /// </summary>
        public struct JoystickStateEx
        {
            public int ARx { get; set; }
            public int ARy { get; set; }
            public int ARz { get; set; }
            public int AX { get; set; }
            public int AY { get; set; }
            public int AZ { get; set; }
            public int FRx { get; set; }
            public int FRy { get; set; }
            public int FRz { get; set; }
            public int FX { get; set; }
            public int FY { get; set; }
            public int FZ { get; set; }
            public int Rx { get; set; }
            public int Ry { get; set; }
            public int Rz { get; set; }
            public int VRx { get; set; }
            public int VRy { get; set; }
            public int VRz { get; set; }
            public int VX { get; set; }
            public int VY { get; set; }
            public int VZ { get; set; }
            public int X { get; set; }
            public int Y { get; set; }
            public int Z { get; set; }

            /// <summary>
            /// Copies each of the 24 values one by one from the library state, overwriting every
            /// property of the struct.
            /// </summary>
            public void setData(JoystickState data)
            {
                this.ARx = data.ARx;
                this.ARy = data.ARy;
                this.ARz = data.ARz;
                this.AX = data.AX;
                this.AY = data.AY;
                this.AZ = data.AZ;
                this.FRx = data.FRx;
                this.FRy = data.FRy;
                this.FRz = data.FRz;
                this.FX = data.FX;
                this.FY = data.FY;
                this.FZ = data.FZ;
                this.Rx = data.Rx;
                this.Ry = data.Ry;
                this.Rz = data.Rz;
                this.VRx = data.VRx;
                this.VRy = data.VRy;
                this.VRz = data.VRz;
                this.VX = data.VX;
                this.VY = data.VY;
                this.VZ = data.VZ;
                this.X = data.X;
                this.Y = data.Y;
                this.Z = data.Z;
            }
        }

        /// <summary>
        /// Null until setupJoyStick selects a device; every getter that touches it needs a
        /// successful setup first.
        /// </summary>
        public Device joystick;
        public string joystick_name;
        public DeviceType joystick_type;
        /// <summary>
        /// Written only by getJoyStickInfo and read by the button, POV and slider getters.
        /// </summary>
        public JoystickState current_state;

        /// <summary>
        /// 接続済みのJoyStickを認識して初期化
        /// </summary>
        /// <returns>認識の成否</returns>
        public bool setupJoyStick()
        {
            //接続されているジョイスティックの一覧を取得
            DeviceList deviceList = Manager.GetDevices(DeviceClass.GameControl, EnumDevicesFlags.AttachedOnly);

            //ジョイスティックが見つからなかった
            if (deviceList == null)
            {
                return false;
            }

            //ジョイスティックのインスタンスを取得
            if (deviceList != null)
            {
                // Devices are tried in enumeration order, each one disposing and replacing the
                // previous one. The first Joystick or Gamepad ends the loop; if none matches, the
                // last enumerated game-control device stays selected.
                foreach (DeviceInstance devInst in deviceList)
                {
                    if (joystick != null)
                    {
                        joystick.Dispose();
                    }
                    joystick = new Device(devInst.InstanceGuid);
                    joystick_name = devInst.InstanceName;
                    joystick_type = devInst.DeviceType;

                    // Joystick ジョイスティック
                    // Gamepad ゲーム パッド
                    if (joystick_type == DeviceType.Joystick || joystick_type == DeviceType.Gamepad)
                    {
                        break;
                    }

                }
            }
            // With no attached devices the loop never runs and joystick keeps any earlier value,
            // so this fails only if no device was ever set up. DirectInput needs the data format
            // set before Acquire, hence the order below.
            if (joystick == null)
            {
                return false;
            }

            //デバイスのデータフォーマットを設定
            joystick.SetDataFormat(DeviceDataFormat.Joystick);

            //ジョイスティックのデバイス操作による入力を可能にする
            joystick.Acquire();

            return true;
        }

        /// <summary>
        /// JoyStickの情報取得
        /// </summary>
        /// <returns>ジョイスティック情報</returns>
        public JoystickStateEx getJoyStickInfo()
        {
            JoystickStateEx info = new JoystickStateEx();

            //ジョイスティックの状態を取得
            joystick.Poll();

            // Saved in current_state so that the button, POV and slider getters read this same
            // snapshot until the next call.
            current_state = joystick.CurrentJoystickState;
            info.setData(current_state);

            return info;
        }

        /// <summary>
        /// JoyStickの製品名
        /// </summary>
        /// <returns>製品名</returns>
        public string getJoyStickName()
        {
            return joystick_name;
        }

        /// <summary>
        /// JoyStickの種類
        /// </summary>
        /// <returns>種類</returns>
        public string getJoyStickType()
        {
            return joystick_type.ToString();
        }

        /// <summary>
        /// JoyStickのAxis本数
        /// </summary>
        /// <returns>Axis本数</returns>
        public int getJoyStickNumberAxes()
        {
            // Capability counts come from the device rather than from current_state, so they are
            // available as soon as setupJoyStick succeeds.
            return joystick.Caps.NumberAxes;
        }

        /// <summary>
        /// JoyStickのボタンの押下状況
        /// </summary>
        /// <returns>ボタンの押下状況</returns>
        public byte[] getJoyStickButtonsInfo()
        {
            // Button states as of the last getJoyStickInfo call, not a fresh poll.
            return current_state.GetButtons();
        }

        /// <summary>
        /// JoyStickのボタン数
        /// </summary>
        /// <returns>ボタン数</returns>
        public int getJoyStickNumberButtons()
        {
            return joystick.Caps.NumberButtons;
        }

        /// <summary>
        /// JoyStickのPOV（ハットスイッチ）数
        /// </summary>
        /// <returns>POV（ハットスイッチ）数</returns>
        public int getJoyStickNumberPointOfViews()
        {
            return joystick.Caps.NumberPointOfViews;
        }

        /// <summary>
        /// JoyStickのPOV（ハットスイッチ）の情報
        /// </summary>
        /// <returns>POV（ハットスイッチ）の情報</returns>
        public int[] getJoyStickPointOfViewInfo()
        {
            // Like the buttons, the POV and slider arrays come from the last polled snapshot.
            return current_state.GetPointOfView();
        }

        /// <summary>
        /// JoyStickのスライダの情報
        /// </summary>
        /// <returns>スライダの情報</returns>
        public int[] getJoyStickSliderInfo()
        {
            return current_state.GetSlider();
        }

    }
}
