/*
 * Turns each operation on a pan-tilt mechanism, its EEPROM, its network settings and a camera
 * command link into one typed static call over an inherited send/receive channel. Each public
 * method packs its arguments into a byte array, high byte first for 16-bit values, and picks a Cmd
 * code. For many operations that code depends on the shared cmdMode set through SetCommandMode.
 * Write-style requests go through SetCommand and requests with a reply go through GetCommand. Both
 * take one lock, call SendCmd, RecvAcknowledge and, for GetCommand, RecvResponse in that order,
 * and store the last outcome in comResult and comResultMsg. Each public bool method returns true
 * only when that exchange is OK and the acknowledge byte is 0x20.
 */
using System;
using System.Text;

namespace ObleDor
{
    /// <summary>
    /// Advasとの通信方法
    /// </summary>
    class Lanviza_Cmd : Lanviza_Com
    {
        /// <summary>
        /// コマンドを使用している時ロックをかける
        /// </summary>
        private static readonly object AccessLock = new object();

        /// <summary>
        /// 結果保存
        /// </summary>
        private static Eval comResult = Eval.OK;
        /// <summary>
        /// The text form of comResult. It is "Success" (SetCommand) or "ACK" (GetCommand) when the
        /// acknowledge is 0x20, a converted acknowledge string for any other acknowledge, or a
        /// "Send: ", "Resp: " or "Recv: " prefix naming the phase that failed. It holds an empty
        /// string until the first exchange.
        /// </summary>
        private static String comResultMsg = "";

        /// <summary>
        /// Return whatever the most recent exchange stored, from any caller. Methods that return
        /// false before sending, such as the COM_MODE_MEC refusals, leave both values from the
        /// previous call in place.
        /// </summary>
        public static Eval get_com_result() { return comResult; }
        public static String get_com_result_msg() { return comResultMsg; }

        /// <summary>
        /// コマンドコード
        /// </summary>
        public enum Cmd : int
        {
            /// <summary>
            /// Device-level codes that are not switched by cmdMode. reboot sends the first with no
            /// payload, set_NetSetup sends the second with 12 bytes, and factory_reset sends the
            /// third with one mode byte.
            /// </summary>
            COM_SET_REBOOT = 0,
            COM_SET_NETWORK = 0x002,
            COM_SET_FACTRESET = 0x00F,

            /// <summary>
            /// These are sent by get_version, get_NetSetup and get_model when cmdMode is
            /// COM_MODE_MEC, COM_MODE_PT_DEMO or an unhandled value.
            /// </summary>
            COM_GET_VERSION = 0x030,
            COM_GET_NETWORK = 0x032,
            COM_GET_MODEL_NAME = 0x03B,

            /// <summary>
            /// These are the replacements those getters choose in COM_MODE_PT_PULSE and
            /// COM_MODE_PT_ANGLE. get_SerialNumber uses COM_GET_PT_SERIAL in those two modes and
            /// COM_GET_MAC_UNIQUE otherwise.
            /// </summary>
            COM_GET_PT_VERSION = 0x8001,
            COM_GET_PT_NETWORK = 0x8002,
            COM_GET_PT_MODEL_NAME = 0x8005,
            COM_GET_PT_SERIAL = 0x8006,

            /// <summary>
            /// EEPROM and unique-ID codes, used the same way in every mode. read_mac_unique always
            /// sends COM_GET_MAC_UNIQUE, whatever cmdMode holds.
            /// </summary>
            COM_SET_EEPROM_BUF = 0x2021,
            COM_SET_EEPROM = 0x2022,
            COM_SET_EEPROM_CLR = 0x202f,
            COM_GET_EEPROM = 0x2020,
            COM_GET_MAC_UNIQUE = 0x2060,

            /// <summary>
            /// PTR codes are the starting value of cmd in most pan-tilt methods, so they go out in
            /// COM_MODE_MEC and for any mode value a switch does not handle. set_pt_trig sends
            /// COM_SET_PTR_TRIG in every mode.
            /// </summary>
            COM_SET_PTR_MOUNT = 0x8401,
            COM_GET_PTR_MOUNT = 0x8481,
            COM_SET_PTR_TRIG = 0x8420,
            COM_GET_PTR_STATUS = 0x84c1,
            COM_SET_PTR_PRESET = 0x8430,
            COM_SET_PTR_RECALL = 0x8431,
            COM_GET_PTR_PRESET = 0x84c2,
            COM_SET_PTR_POSMOVE = 0x8432,
            COM_GET_PTR_MOTOR = 0x84c3,
            COM_SET_PTR_SPEED = 0x8434,
            COM_GET_PTR_SPEED = 0x84c4,
            COM_SET_PTR_CTRLMODE = 0x8435,
            COM_GET_PTR_CTRLMODE = 0x84c5,
            COM_SET_PTR_TALLY = 0x8440,
            COM_PT_TRIG_STATUS = 0x84a0,
            COM_PT_GET_MAXTBL = 0x84a1,

            /// <summary>
            /// Driver-tuning codes. The drv_info, sgt_cs, smarten and cs_table methods send them
            /// directly, without consulting cmdMode.
            /// </summary>
            COM_GET_PTR_DRVINFO = 0x84d0,
            COM_SET_PTR_SGTCS = 0x8451,
            COM_GET_PTR_SGTCS = 0x84d1,
            COM_SET_PTR_SMARTEN = 0x8452,
            COM_GET_PTR_SMARTEN = 0x84d2,
            COM_SET_PTR_CSTABLE = 0x8453,
            COM_GET_PTR_CSTABLE = 0x84d3,

            /// <summary>
            /// PTX codes are chosen in COM_MODE_PT_DEMO. In methods that refuse COM_MODE_MEC, the
            /// PTX code is also the starting value, so an unhandled mode value sends it as well.
            /// </summary>
            COM_SET_PTX_MOUNT = 0x8501,
            COM_GET_PTX_MOUNT = 0x8581,
            COM_GET_PTX_MAXSPEED = 0x8582,
            COM_GET_PTX_MOTOR = 0x8583,
            COM_SET_PTX_SPEED = 0x8504,
            COM_GET_PTX_SPEED = 0x8584,
            COM_SET_PTX_CTRLMODE = 0x8505,
            COM_GET_PTX_CTRLMODE = 0x8585,
            COM_SET_PTX_POSRANGE = 0x8506,
            COM_GET_PTX_POSRANGE = 0x8586,
            COM_SET_PTX_SPDBUTTON = 0x8507,
            COM_GET_PTX_SPDBUTTON = 0x8587,

            /// <summary>
            /// These are the PTX motion, home-position, preset and tally codes. set_ptx_trig,
            /// set_ptx_move_origin, set_pt_user_hp, get_pt_user_hp, move_pt_user_hp and
            /// get_pt_tally start from them.
            /// </summary>
            COM_SET_PTX_TRIG_MOVE = 0x8520,
            COM_GET_PTX_STATUS = 0x85a0,
            COM_SET_PTX_TRIG_STATUS = 0x8521,
            COM_SET_PTX_ORIGIN_MOVE = 0x8522,
            COM_SET_PTX_POS_MOVE = 0x8523,
            COM_SET_PTX_USERHP = 0x8524,
            COM_GET_PTX_USERHP = 0x85a4,
            COM_SET_PTX_USERHP_MOVE = 0x8525,
            COM_SET_PTX_PRESET = 0x8526,
            COM_GET_PTX_PRESET = 0x85a6,
            COM_SET_PTX_PRESET_MOVE = 0x8527,
            COM_SET_PTX_TALLY = 0x8528,
            COM_GET_PTX_TALLY = 0x85a8,

            /// <summary>
            /// PT codes are chosen in COM_MODE_PT_PULSE and COM_MODE_PT_ANGLE. Where an _ANG twin
            /// exists and a method switches on it, the _ANG code is sent only in COM_MODE_PT_ANGLE.
            /// </summary>
            COM_SET_PT_MOUNT = 0x0501,
            COM_GET_PT_MOUNT = 0x8501,
            COM_GET_PT_MAXSPEED = 0x8502,
            COM_GET_PT_MOTOR = 0x8503,
            COM_GET_PT_MOTOR_ANG = 0x9503,
            COM_SET_PT_SPEED = 0x0504,
            COM_GET_PT_SPEED = 0x8504,
            COM_SET_PT_CTRLMODE = 0x0505,
            COM_GET_PT_CTRLMODE = 0x8505,
            COM_SET_PT_POSRANGE = 0x0506,
            COM_SET_PT_POSRANGE_ANG = 0x1506,
            COM_GET_PT_POSRANGE = 0x8506,
            COM_GET_PT_POSRANGE_ANG = 0x9506,
            COM_SET_PT_SPDBUTTON = 0x0507,
            COM_GET_PT_SPDBUTTON = 0x8507,

            /// <summary>
            /// In COM_MODE_PT_ANGLE, get_pt_status, set_pt_move_pos, set_pt_user_hp and
            /// get_pt_user_hp pick the _ANG forms in this group. set_pt_trig_and_get_status sends
            /// COM_SET_PT_TRIG_STATUS in both PULSE and ANGLE.
            /// </summary>
            COM_SET_PT_TRIG_MOVE = 0x0520,
            COM_GET_PT_STATUS = 0x8520,
            COM_GET_PT_STATUS_ANG = 0x9520,
            COM_SET_PT_TRIG_STATUS = 0x0521,
            COM_SET_PT_TRIG_STATUS_ANG = 0x1521,
            COM_SET_PT_ORIGIN_MOVE = 0x0522,
            COM_SET_PT_POS_MOVE = 0x0523,
            COM_SET_PT_POS_MOVE_ANG = 0x1523,
            COM_SET_PT_USERHP = 0x0524,
            COM_SET_PT_USERHP_ANG = 0x1524,
            COM_GET_PT_USERHP = 0x8524,
            COM_GET_PT_USERHP_ANG = 0x9524,
            COM_SET_PT_USERHP_MOVE = 0x0525,
            COM_SET_PT_PRESET = 0x0526,
            COM_GET_PT_PRESET = 0x8526,
            COM_GET_PT_PRESET_ANG = 0x9526,
            COM_SET_PT_PRESET_MOVE = 0x0527,
            COM_SET_PT_TALLY = 0x0528,
            COM_GET_PT_TALLY = 0x8528,

            COM_GET_SICAM_CCU_INFO = 0xc093,

            /// <summary>
            /// Camera command-link codes. set_cam_com, set_cam_com_off, get_cam_com,
            /// get_cam_connect and get_cam_status send them in every mode.
            /// </summary>
            COM_SET_LANC_COMMAND = 0x0620,
            COM_SET_LANC_COMMAND_OFF = 0x0621,
            COM_GET_LANC_CAM_CONNECT = 0x8601,
            COM_GET_LANC_CAM_STATUS = 0x8602,
            COM_GET_LANC_COMMAND = 0x8620,
        }

        /// <summary>
        /// Selects the command family that the pan-tilt methods send. MEC uses PTR codes and, in
        /// set_pt_mount, set_pt_move_pos, set_pt_move_preset and get_pt_status, a different payload
        /// or reply layout. PT_DEMO uses PTX codes. PT_PULSE and PT_ANGLE use PT codes.
        /// </summary>
        public enum CmdMode
        {
            COM_MODE_MEC = 0,   //メカのみ
            COM_MODE_PT_DEMO = 1,   //DEMOメカ
            COM_MODE_PT_PULSE = 2,  //パルス出力
            COM_MODE_PT_ANGLE = 3   //角度出力
        }
        /// <summary>
        /// Shared by all callers, with COM_MODE_PT_PULSE as the default. Each method reads it once
        /// at its start, before taking AccessLock, so a change made by SetCommandMode applies from
        /// the next method call on.
        /// </summary>
        static CmdMode cmdMode = CmdMode.COM_MODE_PT_PULSE;

        /// <summary>
        /// Stores the mode only when it is one of the four named members. Any other integer cast to
        /// CmdMode, for example (CmdMode)9, falls through the switch and the current mode stays
        /// unchanged.
        /// </summary>
        public static void SetCommandMode(CmdMode cmd_mode)
        {
            switch (cmd_mode)
            {
                case CmdMode.COM_MODE_MEC:
                case CmdMode.COM_MODE_PT_DEMO:
                case CmdMode.COM_MODE_PT_PULSE:
                case CmdMode.COM_MODE_PT_ANGLE:
                    cmdMode = cmd_mode;
                    break;
            }
        }

        /// <summary>
        /// コマンド送受信
        /// </summary>
        /// <param name="advs_cmd"></param>
        /// <param name="sBuf"></param>
        /// <param name="sBuflen"></param>
        private static Eval SetCommand( Cmd advs_cmd, byte[] sBuf, uint sBuflen, ref byte ack )
        {
            // Performs a request that expects only an acknowledge byte and no payload. It returns
            // Eval.OK even when the acknowledge is not 0x20, so callers must check ack as well as
            // the result.
            try
            {
                // The send and the acknowledge read happen under one lock, so another thread's
                // request cannot slip between them and consume this call's acknowledge. comResult
                // and comResultMsg are also written inside the lock.
                lock ( AccessLock )
                {
                    comResult = SendCmd( ( uint )advs_cmd, sBuf, sBuflen );

                    if ( comResult == Eval.OK )
                    {
                        // The acknowledge is read only after a successful send. If the send fails,
                        // ack keeps the caller's starting value, which is 0 in every caller here,
                        // so the caller's 0x20 test fails as well.
                        comResult = RecvAcknowledge( ref ack );
                        if ( comResult == Eval.OK )
                        {
                            // 0x20 is the one acknowledge value that every caller accepts as
                            // success. Any other value is turned into text by ConvertToAckString,
                            // but comResult stays OK.
                            if ( ack == 0x20 ) comResultMsg = "Success";
                            else comResultMsg = ConvertToAckString( ack );
                        }
                        else
                        {
                            // The "Resp: " prefix marks a failure while waiting for the
                            // acknowledge, after the send itself succeeded.
                            comResultMsg = "Resp: " + ConvertToSendStatus( comResult );
                        }
                    }
                    else
                    {
                        // The "Send: " prefix marks a failure in SendCmd. Nothing is read from the
                        // channel in that case.
                        comResultMsg = "Send: " + ConvertToSendStatus( comResult );
                    }
                }
            }
            catch ( Exception e )
            {
                // Any exception from the inherited calls lands here, after the lock statement has
                // already released AccessLock. It is written to the console and becomes
                // Eval.EXCEPTION with a fixed message, so callers get a result code instead of an
                // exception.
                Console.WriteLine( "Unexpected exception : {0}", e.ToString() );

                comResult = Eval.EXCEPTION;
                comResultMsg = "connection error";
                return Eval.EXCEPTION;
            }

            return comResult;
        }

        /// <summary>
        /// コマンド送受信
        /// </summary>
        /// <param name="advs_cmd"></param>
        /// <param name="sBuf"></param>
        /// <param name="sBuflen"></param>
        private static Eval GetCommand( Cmd advs_cmd, byte[] sBuf, uint sBuflen, ref byte ack, byte[] rBuf, ref uint rBuflen )
        {
            // Performs the same send and acknowledge steps as SetCommand, then reads a reply
            // payload into the caller's rBuf. The lock covers all three phases, so a reply always
            // belongs to this call's request.
            try
            {
                lock ( AccessLock )
                {
                    comResult = SendCmd( ( uint )advs_cmd, sBuf, sBuflen );

                    if ( comResult == Eval.OK )
                    {
                        comResult = RecvAcknowledge( ref ack );
                        if ( comResult == Eval.OK )
                        {
                            // rBuflen is replaced with the full size of rBuf before the read, so
                            // any length a caller put into it has no effect. rBuf's size bounds
                            // what RecvResponse may fill. The value is passed by ref so
                            // RecvResponse can change it.
                            rBuflen = ( uint )rBuf.Length;
                            // The payload is read after an OK acknowledge phase whatever the
                            // acknowledge value is. Callers decode rBuf only when ack is 0x20.
                            comResult = RecvResponse( rBuf, ref rBuflen );
                            if ( comResult == Eval.OK )
                            {
                                // Here the success text is "ACK", where SetCommand uses "Success".
                                // A non-0x20 acknowledge still leaves comResult as OK after a good
                                // payload read.
                                if ( ack == 0x20 ) comResultMsg = "ACK";
                                else comResultMsg = ConvertToAckString(ack);
                            }
                            else
                            {
                                // The "Recv: " prefix marks a failure in the payload phase, after
                                // both the send and the acknowledge succeeded.
                                comResultMsg = "Recv: " + ConvertToSendStatus(comResult);
                            }
                        }
                        else
                        {
                            comResultMsg = "Resp: " + ConvertToSendStatus(comResult);
                        }
                    }
                    else
                    {
                        comResultMsg = "Send: " + ConvertToSendStatus(comResult);
                    }
                }
            }
            catch ( Exception e )
            {
                // Handled the same way as in SetCommand: logged, then turned into Eval.EXCEPTION
                // with "connection error", outside the released lock.
                Console.WriteLine( "Unexpected exception : {0}", e.ToString() );

                comResult = Eval.EXCEPTION;
                comResultMsg = "connection error";
                return Eval.EXCEPTION;
            }

            return comResult;
        }

        /// <summary>
        /// EEPROMを工場出荷状態にする(GB_ADVS_PTの場合不可)
        /// </summary>
        /// <returns>true:成功</returns>
        public static bool eeprom_initialize()
        {
            // Sends COM_SET_EEPROM_CLR with no payload in every mode. Success needs an OK exchange
            // and acknowledge 0x20.
            Eval sendResult = new Eval();

            byte ack = 0;

            /* 送信開始 */
            sendResult = SetCommand( Cmd.COM_SET_EEPROM_CLR, null, 0, ref ack );

            if ( sendResult != Eval.OK || ack != 0x20 )
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 任意データをEEPROM(Read cacheしてバッファ確保)へ保存
        /// </summary>
        /// <param name="eep_addr">EEPROM書込先番地</param>
        /// <param name="data">書込データ</param>
        /// <returns>true:成功</returns>
        public static bool write_eeprom_buf( uint eep_addr, byte length, byte[] data )
        {
            Eval sendResult = new Eval();
            byte ack = 0;

            /* EEPROM情報片 + メック用 */
            byte[] sendStream = new byte[length + 3];

            // The frame is a 16-bit address with the high byte first, then a length byte, then the
            // data. For example, address 0x0123 with data AB CD gives 01 23 02 AB CD. Address bits
            // above 16 are dropped, so 0x10123 sends the same bytes as 0x0123.
            sendStream[0] = ( byte )( (eep_addr >> 8) & 0xff );
            sendStream[1] = (byte)(eep_addr & 0xff);
            sendStream[2] = length;

            // Exactly length bytes are copied from data. If data is shorter, an
            // IndexOutOfRangeException is thrown here, before SetCommand is reached, so its catch
            // does not apply. A length of 0 sends only the 3-byte header.
            for ( int i = 0; i < length; i++ )
            {
                sendStream[i + 3] = data[i];
            }

            /* 送信開始 */
            sendResult = SetCommand( Cmd.COM_SET_EEPROM_BUF, sendStream, ( uint )sendStream.Length, ref ack );

            if ( sendResult != Eval.OK || ack != 0x20 )
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 任意データをEEPROMへ直接書き込む
        /// </summary>
        /// <param name="eep_addr">EEPROM書込先番地</param>
        /// <param name="data">書込データ</param>
        /// <returns>true:成功</returns>
        public static bool write_eeprom( uint eep_addr, byte length, byte[] data )
        {
            // Builds the same address/length/data frame as write_eeprom_buf, byte for byte. Only
            // the command code differs: this one sends COM_SET_EEPROM.
            Eval sendResult = new Eval();
            byte ack = 0;

            /* EEPROM情報片 + メック用 */
            byte[] sendStream = new byte[length + 3];

            // The address goes out high byte first and is truncated to 16 bits. length is a byte,
            // so at most 255 data bytes fit in one frame.
            sendStream[0] = (byte)((eep_addr >> 8) & 0xff);
            sendStream[1] = (byte)(eep_addr & 0xff);
            sendStream[2] = length;

            // data must hold at least length bytes, or the copy throws before anything is sent.
            for ( int i = 0; i < length; i++ )
            {
                sendStream[i + 3] = data[i];
            }

            /* 送信開始 */
            sendResult = SetCommand(Cmd.COM_SET_EEPROM, sendStream, (uint)sendStream.Length, ref ack );

            if ( sendResult != Eval.OK || ack != 0x20 )
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// EEPROMから任意データを読みこむ
        /// </summary>
        /// <param name="eep_addr">EEPROM読込先番地</param>
        /// <param name="data">書込データ</param>
        /// <returns>true:成功</returns>
        public static bool read_eeprom( uint eep_addr, byte length, byte[] rBuf )
        {
            // Sends only the 3-byte address/length header. The reply bytes land directly in the
            // caller's rBuf from offset 0, with no decoding here.
            Eval sendResult = new Eval();
            byte ack = 0;

            /* EEPROM情報片 + メック用 */
            byte[] sendStream = new byte[3];

            sendStream[0] = (byte)((eep_addr >> 8) & 0xff);
            sendStream[1] = (byte)(eep_addr & 0xff);
            // length tells the device how many bytes to return. GetCommand still bounds the read
            // by rBuf.Length, whatever length says.
            sendStream[2] = length;

            // This count is replaced inside GetCommand and is not passed back, so the caller
            // learns no received length from this method.
            uint rBuflen = 0;
            sendResult = GetCommand( Cmd.COM_GET_EEPROM, sendStream, ( uint )sendStream.Length, ref ack, rBuf, ref rBuflen );

            if ( sendResult != Eval.OK || ack != 0x20 )
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// GB_ADVS_PTをリブートさせる
        /// </summary>
        /// <returns>true:成功</returns>
        public static bool reboot()
        {
            // Sends COM_SET_REBOOT with no payload in every mode. The result reflects only the
            // acknowledge, so nothing here waits for the device to come back.
            Eval sendResult = Eval.NG;
            byte ack = 0;

            sendResult = SetCommand( Cmd.COM_SET_REBOOT, null, 0, ref ack );

            if ( sendResult != Eval.OK || ack != 0x20 )
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// GB_ADVS_PTを工場出荷状態にする
        /// </summary>
        /// <param name="mode">0x00:通信設定保持で工場出荷 , 0x01:通信設定を含め工場出荷</param>
        public static bool factory_reset( byte mode )
        {
            Eval sendResult = Eval.NG;
            /* 送信開始 */
            byte ack = 0;

            // The mode byte is sent exactly as given, with no range check; the accepted values are
            // listed in the parameter comment.
            byte[] sendStream = new byte[1];
            sendStream[0] = mode;

            // COM_SET_FACTRESET is used in every mode.
            sendResult = SetCommand( Cmd.COM_SET_FACTRESET, sendStream, ( uint )sendStream.Length, ref ack );

            if ( sendResult != Eval.OK || ack != 0x20 )
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// GB_ADVS_PTのファームウェアバージョンを取得
        /// </summary>
        /// <param name="Firm_major_ver"></param>
        /// <param name="Firm_minor_ver"></param>
        /// <returns>true:成功</returns>
        public static bool get_version( ref byte Firm_major_ver1, ref byte Firm_major_ver2, ref ushort Firm_minor_ver )
        {
            // Decodes the first 4 bytes of the reply into numbers. The string overload below reads
            // the same bytes as hex text.
            Eval sendResult;
            byte ack = 0;
            // A 16-byte buffer. GetCommand passes its full length to RecvResponse, whatever value
            // rBuflen starts with.
            uint rBuflen = 16;
            byte[] rBuf = new byte[rBuflen];

            Cmd cmd = Cmd.COM_GET_VERSION;
            // COM_MODE_PT_PULSE and COM_MODE_PT_ANGLE ask with COM_GET_PT_VERSION. COM_MODE_MEC,
            // COM_MODE_PT_DEMO and unhandled values keep COM_GET_VERSION.
            switch (cmdMode)
            {
                case CmdMode.COM_MODE_PT_PULSE:
                case CmdMode.COM_MODE_PT_ANGLE:
                    cmd = Cmd.COM_GET_PT_VERSION;
                    break;
                case CmdMode.COM_MODE_MEC:
                case CmdMode.COM_MODE_PT_DEMO:
                default:
                    break;
            }

            sendResult = GetCommand(cmd, null, 0, ref ack, rBuf, ref rBuflen );

            if ( sendResult == Eval.OK && 0x20 == ack )
            {
                // rBuf[0] is taken as it is, while rBuf[1..3] are read as two decimal digits per
                // byte. For example, rBuf[1]=0x12 gives 1*10+2=12. rBuf[2]=0x03 and rBuf[3]=0x45
                // give 0*1000+3*100+4*10+5=345.
                Firm_major_ver1 = rBuf[0];
                Firm_major_ver2 = ( byte )( ( rBuf[1] / 16 ) * 10 + ( rBuf[1] % 16 ) );
                Firm_minor_ver = ( ushort )( ( rBuf[2] / 16 ) * 1000 + ( rBuf[2] % 16 ) * 100 + ( rBuf[3] / 16 ) * 10 + ( rBuf[3] % 16 ) );
            }
            else
            {
                // On failure all three outputs are zeroed, unlike most getters here, which leave
                // their outputs untouched.
                Firm_major_ver1 = 0;
                Firm_major_ver2 = 0;
                Firm_minor_ver = 0;
            }

            if ( sendResult != Eval.OK || ack != 0x20 )
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// Reads the same 4 bytes as the numeric overload but prints them in hex. For example,
        /// reply 01 12 03 45 gives major "1.12" and minor "345". X1 prints at least one digit and
        /// X2 pads to two, so rBuf[0]=0x0A shows as "A".
        /// </summary>
        public static bool get_version( ref String Firm_major_version, ref String Firm_minor_version )
        {
            Eval sendResult;
            byte ack = 0;
            uint rBuflen = 16;
            byte[] rBuf = new byte[rBuflen];

            Cmd cmd = Cmd.COM_GET_VERSION;
            switch (cmdMode)
            {
                case CmdMode.COM_MODE_PT_PULSE:
                case CmdMode.COM_MODE_PT_ANGLE:
                    cmd = Cmd.COM_GET_PT_VERSION;
                    rBuflen = 4;
                    break;
                case CmdMode.COM_MODE_MEC:
                case CmdMode.COM_MODE_PT_DEMO:
                default:
                    break;
            }

            sendResult = GetCommand(cmd, null, 0, ref ack, rBuf, ref rBuflen );

            if ( sendResult == Eval.OK && 0x20 == ack )
            {
                Firm_major_version = rBuf[0].ToString("X1") + "." + rBuf[1].ToString("X2");
                Firm_minor_version = rBuf[2].ToString("X1") + rBuf[3].ToString("X2");
            }
            else
            {
                // On failure the outputs are fixed placeholders instead of values, so callers can
                // display them directly.
                Firm_major_version = "????";
                Firm_minor_version = "???";
            }

            if ( sendResult != Eval.OK || ack != 0x20 )
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 機種名を取得する
        /// </summary>
        /// <param name="Cat_A">機種名A(GB_ADVS_PT)</param>
        /// <param name="Cat_B">機種名B(CL-A00)</param>
        /// <param name="Cat_C">シリアル番号</param>
        /// <returns>true:成功</returns>
        public static bool get_model( ref String Cat_A, ref String Cat_B, ref String Cat_C )
        {
            // Reads three fixed 8-byte text fields from one reply. The mode switch only changes
            // which command is sent.
            Eval sendResult;
            byte ack = 0;
            // 24 bytes, three fields of 8. GetCommand reads up to this buffer size.
            uint rBuflen = 24;
            byte[] rBuf = new byte[rBuflen];

            Cmd cmd = Cmd.COM_GET_MODEL_NAME;
            switch (cmdMode)
            {
                case CmdMode.COM_MODE_PT_PULSE:
                case CmdMode.COM_MODE_PT_ANGLE:
                    cmd = Cmd.COM_GET_PT_MODEL_NAME;
                    break;
                case CmdMode.COM_MODE_MEC:
                case CmdMode.COM_MODE_PT_DEMO:
                default:
                    break;
            }

            sendResult = GetCommand(cmd, null, 0, ref ack, rBuf, ref rBuflen );

            if ( sendResult == Eval.OK && 0x20 == ack )
            {
                // Each field is decoded as UTF-8 from offsets 0, 8 and 16. Trailing NUL characters
                // are then trimmed, so "ABC" followed by five zero bytes becomes "ABC". A field
                // that fills all 8 bytes is kept whole.
                Cat_A = Encoding.UTF8.GetString( rBuf, 0, 8 );
                Cat_B = Encoding.UTF8.GetString( rBuf, 0 + 8, 8 );
                Cat_C = Encoding.UTF8.GetString( rBuf, 0 + 16, 8 );

                Cat_A = Cat_A.TrimEnd( '\0' );
                Cat_B = Cat_B.TrimEnd( '\0' );
                Cat_C = Cat_C.TrimEnd( '\0' );
            }
            else
            {
                // On failure the outputs become "????" placeholders, so they are always assigned.
                Cat_A = "????";
                Cat_B = "????";
                Cat_C = "????";
            }

            if ( sendResult != Eval.OK || ack != 0x20 )
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// ネットワーク設定をする
        /// </summary>
        /// <param name="ipadr">IPアドレス</param>
        /// <param name="sub">サブネット</param>
        /// <param name="gateway">ゲートウェイ</param>
        /// <returns>true:成功</returns>
        public static bool set_NetSetup( byte[] ipadr, byte[] sub, byte[] gateway )
        {
            Eval sendResult;
            byte ack = 0;

            // A 12-byte payload: the IP address at 0-3, the subnet at 4-7 and the gateway at 8-11,
            // each copied in the given byte order. Each array needs at least 4 elements; any extra
            // elements are ignored.
            byte[] sendStream = new byte[12];
            for ( int i = 0; i < 4; i++ )
            {
                sendStream[i + 0] = ipadr[i];
            }
            for ( int i = 0; i < 4; i++ )
            {
                sendStream[i + 4] = sub[i];
            }
            for ( int i = 0; i < 4; i++ )
            {
                sendStream[i + 8] = gateway[i];
            }

            // COM_SET_NETWORK is sent in every mode, though get_NetSetup switches its command by
            // mode.
            sendResult = SetCommand( Cmd.COM_SET_NETWORK, sendStream, ( uint )sendStream.Length, ref ack );

            if ( sendResult != Eval.OK || ack != 0x20 )
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// ネットワーク設定を取得する
        /// </summary>
        /// <param name="ipadr">IPアドレス</param>
        /// <param name="sub">サブネット</param>
        /// <param name="gateway">ゲートウェイ</param>
        /// <param name="macadr">MACアドレス</param>
        /// <param name="port">Port番号</param>
        /// <returns>true:成功</returns>
        public static bool get_NetSetup( byte[] ipadr, byte[] sub, byte[] gateway, byte[] macadr, ref ushort port )
        {
            Eval sendResult;
            byte ack = 0;
            // A 20-byte reply: IP at 0-3, subnet at 4-7, gateway at 8-11, MAC at 12-17 and port at
            // 18-19.
            uint rBuflen = 20;
            byte[] rBuf = new byte[rBuflen];

            Cmd cmd = Cmd.COM_GET_NETWORK;
            switch (cmdMode)
            {
                case CmdMode.COM_MODE_PT_PULSE:
                case CmdMode.COM_MODE_PT_ANGLE:
                    cmd = Cmd.COM_GET_PT_NETWORK;
                    break;
                case CmdMode.COM_MODE_MEC:
                case CmdMode.COM_MODE_PT_DEMO:
                default:
                    break;
            }

            sendResult = GetCommand(cmd, null, 0, ref ack, rBuf, ref rBuflen );

            if ( sendResult == Eval.OK && 0x20 == ack )
            {
                // Copies into the caller's arrays, which need at least 4, 4, 4 and 6 elements.
                // Nothing is written to the arrays or to port when the exchange fails.
                for ( int i = 0; i < 4; i++ )
                {
                    ipadr[i] = rBuf[i + 0];
                }
                for ( int i = 0; i < 4; i++ )
                {
                    sub[i] = rBuf[i + 4];
                }
                for ( int i = 0; i < 4; i++ )
                {
                    gateway[i] = rBuf[i + 8];
                }
                for ( int i = 0; i < 6; i++ )
                {
                    macadr[i] = rBuf[i + 12];
                }

                // The port is read high byte first. For example, rBuf[18]=0x1F and rBuf[19]=0x90
                // give 0x1F90, which is 8080.
                port = ( ushort )( rBuf[18] << 8 | rBuf[19] );
            }

            if ( sendResult != Eval.OK || ack != 0x20 )
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// シリアル番号を取得する
        /// </summary>
        /// <param name="rSerialBuf">シリアル番号(MACアドレス ユニーク部)受信バッファ</param>
        public static bool get_SerialNumber( byte[] rSerialBuf )
        {
            Eval sendResult;
            byte ack = 0;
            // A 15-byte buffer in every mode. Only the first 9 bytes are copied out, whichever
            // command is sent.
            uint rBuflen = 15;
            byte[] rBuf = new byte[rBuflen];

            Cmd cmd = Cmd.COM_GET_MAC_UNIQUE;
            switch (cmdMode)
            {
                case CmdMode.COM_MODE_PT_PULSE:
                case CmdMode.COM_MODE_PT_ANGLE:
                    cmd = Cmd.COM_GET_PT_SERIAL;
                    rBuflen = 9;
                    break;
                case CmdMode.COM_MODE_MEC:
                case CmdMode.COM_MODE_PT_DEMO:
                default:
                    break;
            }

            sendResult = GetCommand(cmd, null, 0, ref ack, rBuf, ref rBuflen );

            // rSerialBuf may be null, in which case only the exchange result is reported.
            // Otherwise it needs at least 9 bytes, or Buffer.BlockCopy throws an ArgumentException
            // that is not caught here.
            if ( sendResult == Eval.OK && 0x20 == ack )
            {
                //シリアル番号(MACアドレス ユニーク部)受信バッファがnull参照で無ければコピーする
                if ( rSerialBuf != null ) Buffer.BlockCopy( rBuf, 0, rSerialBuf, 0, 9 );
            }

            if ( sendResult != Eval.OK || ack != 0x20 )
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Always sends COM_GET_MAC_UNIQUE, ignoring cmdMode. It splits the 15-byte reply into
        /// bytes 0-8 for rSerialBuf and bytes 9-14 for rMacBuf. Either buffer may be null to skip
        /// it.
        /// </summary>
        public static bool read_mac_unique( byte[] rSerialBuf, byte[] rMacBuf )
        {
            Eval sendResult;
            byte ack = 0;

            uint rBuflen = 15;
            byte[] rBuf = new byte[rBuflen];

            sendResult = GetCommand( Cmd.COM_GET_MAC_UNIQUE, null, 0, ref ack, rBuf, ref rBuflen );

            if ( sendResult == Eval.OK && 0x20 == ack )
            {
                //シリアル番号(MACアドレス ユニーク部)受信バッファがnull参照で無ければコピーする
                if ( rSerialBuf != null )
                {
                    Buffer.BlockCopy( rBuf, 0, rSerialBuf, 0, 9 );
                }

                //MACアドレス受信バッファがnull参照で無ければコピーする
                if ( rMacBuf != null )
                {
                    // Copies 6 bytes starting at reply offset 9, so rMacBuf needs at least 6
                    // elements or BlockCopy throws.
                    Buffer.BlockCopy( rBuf, 9, rMacBuf, 0, 6 );
                }
            }

            if ( sendResult != Eval.OK || ack != 0x20 )
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 設置方式(ハンギング/プレートオン/壁付け)を設定する
        /// </summary>
        /// <param name="mount">0x00:設置なし(立ち上げ,モータ原点探索) , 0x01:ハンギング , 0x02:プレートオン , 0x03:壁付け , 0x04:スチレンボード ,
        /// 				0x05:Hブラケット立衛生 , 0x06:Hブラケット左設置 , 0x07:Hブラケット右設置 , 0x08:Hブラケット下設置</param>
        /// <returns>true:成功</returns>
        public static bool set_pt_mount( byte mount )
        {
            Eval sendResult = Eval.NG;
            byte ack = 0;

            // One byte, whose value depends on the mode below.
            byte[] sendStream = new byte[1];
            Cmd cmd = Cmd.COM_SET_PTR_MOUNT;

            switch (cmdMode)
            {
                case CmdMode.COM_MODE_MEC:
                    // MEC keeps only bit 0 of the mount value. For example, 0x02 is sent as 0x00
                    // and 0x03 as 0x01. Other handled modes send the byte unchanged.
                    sendStream[0] = (byte)(mount & 0x01);
                    break;
                case CmdMode.COM_MODE_PT_DEMO:
                    sendStream[0] = mount;
                    cmd = Cmd.COM_SET_PTX_MOUNT;
                    break;
                case CmdMode.COM_MODE_PT_PULSE:
                case CmdMode.COM_MODE_PT_ANGLE:
                    sendStream[0] = mount;
                    cmd = Cmd.COM_SET_PT_MOUNT;
                    break;
                // For an unhandled mode value, cmd stays COM_SET_PTR_MOUNT and sendStream[0] keeps
                // its initial 0, so the mount argument is not sent.
                default:
                    break;
            }

            sendResult = SetCommand(cmd, sendStream, (uint)sendStream.Length, ref ack );

            if ( sendResult != Eval.OK || ack != 0x20 )
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 設置方式(ハンギング/プレートオン/壁付け)を取得する
        /// </summary>
        public static bool get_pt_mount( ref byte mount )
        {
            Eval sendResult = Eval.NG;
            byte ack = 0;
            uint rBuflen = 1;
            byte[] rBuf = new byte[rBuflen];
            Cmd cmd = Cmd.COM_GET_PTR_MOUNT;

            // MEC and unhandled values keep the PTR code; DEMO uses PTX, and PULSE and ANGLE use
            // PT.
            switch (cmdMode)
            {
                case CmdMode.COM_MODE_PT_DEMO:
                    cmd = Cmd.COM_GET_PTX_MOUNT;
                    break;
                case CmdMode.COM_MODE_PT_PULSE:
                case CmdMode.COM_MODE_PT_ANGLE:
                    cmd = Cmd.COM_GET_PT_MOUNT;
                    break;
                case CmdMode.COM_MODE_MEC:
                default:
                    break;
            }

            sendResult = GetCommand(cmd, null, 0, ref ack, rBuf, ref rBuflen );

            if ( sendResult == Eval.OK && ack == 0x20 )
            {
                // mount is written only on success. On failure the caller's value is left as it
                // was.
                mount = rBuf[0];
            }

            if ( sendResult != Eval.OK || ack != 0x20 )
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 定点移動(トリガ方式)情報を書きこむ
        /// </summary>
        /// <param name="pan_ctrl">パン制御(0x01:正転方向 , 0x02:逆転方向)</param>
        /// <param name="tilt_ctrl">チルト制御(0x01:正転方向 , 0x02:逆転方向)</param>
        /// <returns>true:成功</returns>
        public static bool set_pt_trig( byte pan_ctrl, byte tilt_ctrl )
        {
            Eval sendResult;
            byte ack = 0;

            // Pan and tilt control bytes followed by a zero pad byte. COM_SET_PTR_TRIG is used in
            // every mode.
            byte[] sendStream = new byte[3];
            sendStream[0] = pan_ctrl;
            sendStream[1] = tilt_ctrl;
            sendStream[2] = 0x00;

            sendResult = SetCommand( Cmd.COM_SET_PTR_TRIG, sendStream, ( uint )sendStream.Length, ref ack );

            if ( sendResult != Eval.OK || ack != 0x20 )
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 位置をセットすると同時に移動を開始
        /// </summary>
        /// <param name="mode">0x00:設置位置状態  0x01:指定位置移動  0x02:上限リミットへ移動  0x03:下限リミットへ移動</param>
        /// <param name="speed">0~1000までの速度指定</param>
        /// <param name="pan_pos">パン位置指定</param>
        /// <param name="tilt_pos">チルト位置指定</param>
        /// <returns>true:成功</returns>
        public static bool set_pt_move_pos( byte mode, byte speed, short pan_pos, short tilt_pos )
        {
            Eval sendResult = Eval.NG;
            byte ack = 0;

            // Seven bytes match the MEC frame. Other modes reuse the same buffer and send only the
            // first 6 by lowering length.
            byte[] sendStream = new byte[7];
            uint length = ( uint )sendStream.Length;
            if ( cmdMode == CmdMode.COM_MODE_MEC )
            {
                // MEC packs mode into bits 0-1 and the low 4 bits of speed into bits 4-7. For
                // example, mode 1 with speed 5 gives 0x51. A speed above 15 loses its upper bits,
                // so speed 20 (0x14) sends 4. The positions follow high byte first, then two zero
                // pad bytes.
                sendStream[0] = (byte)((mode & 0x03) | ((speed & 0x0F) << 4));
                // A negative short goes out in two's complement, so pan -2 sends FF FE.
                sendStream[1] = (byte)((pan_pos >> 8) & 0xff);
                sendStream[2] = (byte)(pan_pos & 0xff);
                sendStream[3] = (byte)((tilt_pos >> 8) & 0xff);
                sendStream[4] = (byte)(tilt_pos & 0xff);
                sendStream[5] = 0x00;
                sendStream[6] = 0x00;

                sendResult = SetCommand( Cmd.COM_SET_PTR_POSMOVE, sendStream, length, ref ack );
            }
            else
            {
                Cmd cmd = Cmd.COM_SET_PTX_POS_MOVE;
                length = 6;
                // Non-MEC frames send mode and speed as whole bytes, then pan and tilt high byte
                // first. For example, pan 300 gives 01 2C.
                sendStream[0] = mode;
                sendStream[1] = speed;
                sendStream[2] = (byte)((pan_pos >> 8) & 0xff);
                sendStream[3] = (byte)(pan_pos & 0xff);
                sendStream[4] = (byte)((tilt_pos >> 8) & 0xff);
                sendStream[5] = (byte)(tilt_pos & 0xff);
                // cmd starts as COM_SET_PTX_POS_MOVE, so an unhandled mode value also sends the
                // PTX code.
                if ( cmdMode == CmdMode.COM_MODE_PT_DEMO ) cmd = Cmd.COM_SET_PTX_POS_MOVE;
                else if(cmdMode == CmdMode.COM_MODE_PT_PULSE) cmd = Cmd.COM_SET_PT_POS_MOVE;
                else if ( cmdMode == CmdMode.COM_MODE_PT_ANGLE ) cmd = Cmd.COM_SET_PT_POS_MOVE_ANG;
                sendResult = SetCommand( cmd, sendStream, length, ref ack );
            }

            if ( sendResult != Eval.OK || ack != 0x20 )
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// ステータススタータスを取得する
        /// </summary>
        /// <param name="status">0x00:設置位置状態  0x01:移動中  0x02:上限リミット位置  0x03:下限リミット位置</param>
        /// <returns>true:成功</returns>
        public static bool get_pt_status( ref byte status, ref short pan_pos, ref short tilt_pos )
        {
            Eval sendResult = Eval.NG;
            byte ack = 0;
            // 8 bytes covers the MEC reply. GetCommand uses this size in both branches, so the
            // smaller count set later is not what bounds the read.
            uint rBuflen = 8;
            byte[] rBuf = new byte[rBuflen];

            if(cmdMode == CmdMode.COM_MODE_MEC)
            {
                sendResult = GetCommand(Cmd.COM_GET_PTR_STATUS, null, 0, ref ack, rBuf, ref rBuflen );

                if ( sendResult == Eval.OK && ack == 0x20 )
                {
                    // The MEC reply skips rBuf[1]: status at 0, pan at 2-3, tilt at 4-5, each high
                    // byte first.
                    status = rBuf[0];
                    pan_pos = ( short )( ( rBuf[2] << 8 ) | rBuf[3] );
                    tilt_pos = ( short )( ( rBuf[4] << 8 ) | rBuf[5] );
                }
            }
            else
            {
                Cmd cmd = Cmd.COM_GET_PTX_STATUS;
                rBuflen = 5;
                if (cmdMode == CmdMode.COM_MODE_PT_DEMO) cmd = Cmd.COM_GET_PTX_STATUS;
                else if (cmdMode == CmdMode.COM_MODE_PT_PULSE) cmd = Cmd.COM_GET_PT_STATUS;
                else if (cmdMode == CmdMode.COM_MODE_PT_ANGLE) cmd = Cmd.COM_GET_PT_STATUS_ANG;
                sendResult = GetCommand(cmd, null, 0, ref ack, rBuf, ref rBuflen);

                if (sendResult == Eval.OK && ack == 0x20)
                {
                    // The non-MEC reply is packed: status at 0, pan at 1-2, tilt at 3-4. The short
                    // cast keeps the sign, so bytes FF 9C give -100.
                    status = rBuf[0];
                    pan_pos = (short)((rBuf[1] << 8) | rBuf[2]);
                    tilt_pos = (short)((rBuf[3] << 8) | rBuf[4]);
                }
            }

            if ( sendResult != Eval.OK || ack != 0x20 )
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// プリセット位置情報を保存する
        /// </summary>
        /// <param name="area">プリセット位置指定 0x00:None  0x01~0x0F:プリセット位置1~15</param>
        public static bool set_pt_preset_pos( byte area )
        {
            Eval sendResult = Eval.NG;
            byte ack = 0;

            // Only the area byte is sent, with no range check. The device stores the preset under
            // that number.
            byte[] sendStream = new byte[1];
            Cmd cmd = Cmd.COM_SET_PTR_PRESET;
            sendStream[0] = area;

            // MEC and unhandled values keep the PTR code; DEMO uses PTX, and PULSE and ANGLE share
            // one PT code.
            switch (cmdMode)
            {
                case CmdMode.COM_MODE_PT_DEMO:
                    cmd = Cmd.COM_SET_PTX_PRESET;
                    break;
                case CmdMode.COM_MODE_PT_PULSE:
                case CmdMode.COM_MODE_PT_ANGLE:
                    cmd = Cmd.COM_SET_PT_PRESET;
                    break;
                case CmdMode.COM_MODE_MEC:
                default:
                    break;
            }

            sendResult = SetCommand( cmd, sendStream, ( uint )sendStream.Length, ref ack );
            if ( sendResult != Eval.OK || ack != 0x20 )
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// プリセット位置情報へ移動する
        /// </summary>
        /// <param name="area">プリセット位置指定 0x00~0x0F:プリセット位置0~15</param>
        /// <param name="speed">プリセット位置へ移動する場合の速度指定 (0-15):1~10%</param>
        public static bool set_pt_move_preset( byte area, byte speed )
        {
            Eval sendResult = Eval.NG;
            byte ack = 0;

            if ( cmdMode == CmdMode.COM_MODE_MEC )
            {
                byte[] sendStream = new byte[1];
                // MEC packs both values into one byte: the low 4 bits of speed go high and the low
                // 4 bits of area go low. For example, area 3 with speed 10 gives 0xA3. Values
                // above 15 lose their upper bits.
                sendStream[0] = (byte)((speed << 4) & 0xF0 | (area & 0x0f));

                // In MEC the move is sent as COM_SET_PTR_RECALL, not a PTX or PT preset-move code.
                sendResult = SetCommand( Cmd.COM_SET_PTR_RECALL, sendStream, ( uint )sendStream.Length, ref ack );
            }
            else
            {
                Cmd cmd = Cmd.COM_SET_PTX_PRESET_MOVE;
                byte[] sendStream = new byte[2];
                // Other modes send area and speed as two whole bytes, with no packing or masking.
                sendStream[0] = area;
                sendStream[1] = speed;

                // The starting PTX code also covers unhandled mode values. PULSE and ANGLE share
                // COM_SET_PT_PRESET_MOVE.
                if (cmdMode == CmdMode.COM_MODE_PT_DEMO) cmd = Cmd.COM_SET_PTX_PRESET_MOVE;
                else if (cmdMode == CmdMode.COM_MODE_PT_PULSE || cmdMode == CmdMode.COM_MODE_PT_ANGLE) cmd = Cmd.COM_SET_PT_PRESET_MOVE;

                sendResult = SetCommand( cmd, sendStream, ( uint )sendStream.Length, ref ack );
            }
            if ( sendResult != Eval.OK || ack != 0x20 )
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// プリセット位置情報を取得する
        /// </summary>
        /// <param name="area">プリセット位置指定 0x00~0x0F:プリセット位置0~15</param>
        /// <param name="pan_pos">取得したプリセットパン位置</param>
        /// <param name="tilt_pos">取得したプリセットチルト位置</param>
        public static bool get_pt_preset_pos( byte area, ref short pan_pos, ref short tilt_pos )
        {
            Eval sendResult = Eval.NG;
            byte ack = 0;

            byte[] sendStream = new byte[1];
            // The buffer has 10 bytes, but only the first 4 are decoded.
            uint rBuflen = 10;
            byte[] rBuf = new byte[rBuflen];
            Cmd cmd = Cmd.COM_GET_PTR_PRESET;

            sendStream[0] = area;

            // Only PT_ANGLE has a separate _ANG request here. PULSE uses COM_GET_PT_PRESET, and
            // MEC and unhandled values keep the PTR code.
            switch (cmdMode)
            {
                case CmdMode.COM_MODE_PT_DEMO:
                    cmd = Cmd.COM_GET_PTX_PRESET;
                    break;
                case CmdMode.COM_MODE_PT_PULSE:
                    cmd = Cmd.COM_GET_PT_PRESET;
                    break;
                case CmdMode.COM_MODE_PT_ANGLE:
                    cmd = Cmd.COM_GET_PT_PRESET_ANG;
                    break;
                case CmdMode.COM_MODE_MEC:
                default:
                    break;
            }

            // The preset number is sent as a one-byte request in every mode.
            sendResult = GetCommand( cmd, sendStream, ( uint )sendStream.Length, ref ack, rBuf, ref rBuflen );

            if ( sendResult == Eval.OK && ack == 0x20 )
            {
                // Pan is read at 0-1 and tilt at 2-3, both high byte first and signed. For
                // example, 00 64 gives 100.
                pan_pos = ( short )( ( rBuf[0] << 8 ) | rBuf[1] );
                tilt_pos = ( short )( ( rBuf[2] << 8 ) | rBuf[3] );
            }

            if ( sendResult != Eval.OK || ack != 0x20 )
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// モータ情報を取得する
        /// </summary>
        /// <param name="pan_step_angle">パンステップ角取得</param>
        /// <param name="pan_gear_ratio">パンギヤ比取得</param>
        /// <param name="pan_right_limit">パン右方向限界角取得</param>
        /// <param name="pan_left_limit">パン左方向限界角取得</param>
        /// <param name="tilt_step_angle">チルトステップ角取得</param>
        /// <param name="tilt_gear_ratio">チルトギヤ比取得</param>
        /// <param name="tilt_up_limit">チルト上方向限界角取得</param>
        /// <param name="tilt_down_limit">チルト下方向限界角取得</param>
        public static bool get_pt_motor( ref ushort pan_step_angle,
            ref ushort pan_gear_ratio,
            ref short pan_right_limit,
            ref short pan_left_limit,
            ref ushort tilt_step_angle,
            ref ushort tilt_gear_ratio,
            ref short tilt_up_limit,
            ref short tilt_down_limit )
        {
            Eval sendResult = Eval.NG;
            byte ack = 0;
            // The buffer has 24 bytes; the first 16 hold eight 16-bit values, high byte first.
            uint rBuflen = 24;
            byte[] rBuf = new byte[rBuflen];
            Cmd cmd = Cmd.COM_GET_PTR_MOTOR;

            // PULSE and ANGLE have separate requests here, so the reply values may differ in unit
            // between the two modes. MEC and unhandled values keep the PTR code.
            switch (cmdMode)
            {
                case CmdMode.COM_MODE_PT_DEMO:
                    cmd = Cmd.COM_GET_PTX_MOTOR;
                    break;
                case CmdMode.COM_MODE_PT_PULSE:
                    cmd = Cmd.COM_GET_PT_MOTOR;
                    break;
                case CmdMode.COM_MODE_PT_ANGLE:
                    cmd = Cmd.COM_GET_PT_MOTOR_ANG;
                    break;
                case CmdMode.COM_MODE_MEC:
                default:
                    break;
            }

            sendResult = GetCommand(cmd, null, 0, ref ack, rBuf, ref rBuflen );

            if ( sendResult == Eval.OK && ack == 0x20 )
            {
                // Step angles and gear ratios are read as unsigned and limits as signed. For
                // example, 01 F4 gives 500, and limit bytes FF 38 give -200.
                pan_step_angle = ( ushort )( rBuf[0] << 8 | rBuf[1] );
                pan_gear_ratio = ( ushort )( rBuf[2] << 8 | rBuf[3] );
                pan_right_limit = ( short )( rBuf[4] << 8 | rBuf[5] );
                pan_left_limit = ( short )( rBuf[6] << 8 | rBuf[7] );

                tilt_step_angle = ( ushort )( rBuf[8] << 8 | rBuf[9] );
                tilt_gear_ratio = ( ushort )( rBuf[10] << 8 | rBuf[11] );
                tilt_up_limit = ( short )( rBuf[12] << 8 | rBuf[13] );
                tilt_down_limit = ( short )( rBuf[14] << 8 | rBuf[15] );
            }

            if ( sendResult != Eval.OK || ack != 0x20 )
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// PT移動速度を指定する
        /// </summary>
        /// <param name="pan_speed">パン移動速度設定値 %</param>
        /// <param name="tilt_speed">チルト移動速度設定値 %</param>
        public static bool set_pt_speed( byte pan_speed, byte tilt_speed )
        {
            Eval sendResult = Eval.NG;
            byte ack = 0;

            // Pan speed, tilt speed, then a zero pad byte. Values are sent as given, with no range
            // check.
            byte[] sendStream = new byte[3];
            uint length = ( uint )sendStream.Length;
            Cmd cmd = Cmd.COM_SET_PTR_SPEED;

            sendStream[0] = pan_speed;
            sendStream[1] = tilt_speed;
            sendStream[2] = 0x00;

            // The same payload goes out under each family's code: PTR for MEC and unhandled
            // values, PTX for DEMO, PT for PULSE and ANGLE.
            switch (cmdMode)
            {
                case CmdMode.COM_MODE_PT_DEMO:
                    cmd = Cmd.COM_SET_PTX_SPEED;
                    break;
                case CmdMode.COM_MODE_PT_PULSE:
                case CmdMode.COM_MODE_PT_ANGLE:
                    cmd = Cmd.COM_SET_PT_SPEED;
                    break;
                case CmdMode.COM_MODE_MEC:
                default:
                    break;
            }

            sendResult = SetCommand( cmd, sendStream, length, ref ack );

            if ( sendResult != Eval.OK || ack != 0x20 )
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// PT移動速度を取得する
        /// </summary>
        /// <param name="pan_speed">パン移動速度設定取得値 %</param>
        /// <param name="tilt_speed">チルト移動速度設定取得値 %</param>
        public static bool get_pt_speed( ref byte pan_speed, ref byte tilt_speed )
        {
            Eval sendResult = Eval.NG;
            byte ack = 0;
            // Three reply bytes; only the first two are decoded.
            uint rBuflen = 3;
            byte[] rBuf = new byte[rBuflen];
            Cmd cmd = Cmd.COM_GET_PTR_SPEED;

            switch (cmdMode)
            {
                case CmdMode.COM_MODE_PT_DEMO:
                    cmd = Cmd.COM_GET_PTX_SPEED;
                    break;
                case CmdMode.COM_MODE_PT_PULSE:
                case CmdMode.COM_MODE_PT_ANGLE:
                    cmd = Cmd.COM_GET_PT_SPEED;
                    break;
                case CmdMode.COM_MODE_MEC:
                default:
                    break;
            }

            // No request payload. The reply is pan speed then tilt speed, one byte each.
            sendResult = GetCommand( cmd, null, 0, ref ack, rBuf, ref rBuflen );

            if ( sendResult == Eval.OK && ack == 0x20 )
            {
                pan_speed = rBuf[0];
                tilt_speed = rBuf[1];
            }

            if ( sendResult != Eval.OK || ack != 0x20 )
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// PTの制御モードを設定する
        /// </summary>
        /// <param name="ctrl_mode">0x00:速度モード , 0x01:距離モード , 0x02:距離加速同時モード</param>
        public static bool set_pt_ctrl( byte ctrl_mode )
        {
            Eval sendResult = Eval.NG;
            byte ack = 0;

            byte[] sendStream = new byte[1];
            Cmd cmd = Cmd.COM_SET_PTR_CTRLMODE;

            // A single byte sent as given. Its meaning is listed in the parameter comment.
            sendStream[0] = ctrl_mode;

            // PTR for MEC and unhandled values, PTX for DEMO, PT for PULSE and ANGLE.
            switch (cmdMode)
            {
                case CmdMode.COM_MODE_PT_DEMO:
                    cmd = Cmd.COM_SET_PTX_CTRLMODE;
                    break;
                case CmdMode.COM_MODE_PT_PULSE:
                case CmdMode.COM_MODE_PT_ANGLE:
                    cmd = Cmd.COM_SET_PT_CTRLMODE;
                    break;
                case CmdMode.COM_MODE_MEC:
                default:
                    break;
            }

            sendResult = SetCommand( cmd, sendStream, ( uint )sendStream.Length, ref ack );

            if ( sendResult != Eval.OK || ack != 0x20 )
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// PTの制御モードを取得する
        /// </summary>
        /// <param name="ctrl_mode">0x00:速度モード , 0x01:距離モード , 0x02:距離加速同時モード</param>
        public static bool get_pt_ctrl( ref byte ctrl_mode )
        {
            Eval sendResult = Eval.NG;
            byte ack = 0;
            uint rBuflen = 1;
            byte[] rBuf = new byte[rBuflen];
            Cmd cmd = Cmd.COM_GET_PTR_CTRLMODE;

            // Uses the same code mapping as set_pt_ctrl, so a value read back comes from the same
            // family it was written to.
            switch (cmdMode)
            {
                case CmdMode.COM_MODE_PT_DEMO:
                    cmd = Cmd.COM_GET_PTX_CTRLMODE;
                    break;
                case CmdMode.COM_MODE_PT_PULSE:
                case CmdMode.COM_MODE_PT_ANGLE:
                    cmd = Cmd.COM_GET_PT_CTRLMODE;
                    break;
                case CmdMode.COM_MODE_MEC:
                default:
                    break;
            }

            sendResult = GetCommand( cmd, null, 0, ref ack, rBuf, ref rBuflen );

            if ( sendResult == Eval.OK && ack == 0x20 )
            {
                ctrl_mode = rBuf[0];
            }

            if ( sendResult != Eval.OK || ack != 0x20 )
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// タリーを設定する
        /// </summary>
        /// <param name="tally_on">true:タリー点灯 , false:タリー消灯</param>
        public static bool set_pt_tally( bool tally_on )
        {
            Eval sendResult = Eval.NG;
            byte ack = 0;

            byte[] sendStream = new byte[1];
            Cmd cmd = Cmd.COM_SET_PTR_TALLY;

            // The boolean is sent as 0x01 or 0x00.
            sendStream[0] = ( tally_on ) ? (byte)0x01 : (byte)0x00;

            // MEC, unlike the getter, sends the PTR tally code here instead of returning false.
            switch (cmdMode)
            {
                case CmdMode.COM_MODE_PT_DEMO:
                    cmd = Cmd.COM_SET_PTX_TALLY;
                    break;
                case CmdMode.COM_MODE_PT_PULSE:
                case CmdMode.COM_MODE_PT_ANGLE:
                    cmd = Cmd.COM_SET_PT_TALLY;
                    break;
                case CmdMode.COM_MODE_MEC:
                default:
                    break;
            }
            
            sendResult = SetCommand( cmd, sendStream, ( uint )sendStream.Length, ref ack );

            if ( sendResult != Eval.OK || ack != 0x20 )
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// タリーを取得する
        /// </summary>
        /// <param name="tally_on">true:タリー点灯 , false:タリー消灯</param>
        public static bool get_pt_tally( ref bool tally_on )
        {
            Eval sendResult = Eval.NG;
            byte ack = 0;
            uint rBuflen = 1;
            byte[] rBuf = new byte[rBuflen];
            // Starts from the PTX code, which covers PT_DEMO and unhandled modes.
            Cmd cmd = Cmd.COM_GET_PTX_TALLY;

            switch (cmdMode)
            {
                // MEC returns false before any exchange, so comResult and comResultMsg keep the
                // previous call's values.
                case CmdMode.COM_MODE_MEC:
                    return false;
                case CmdMode.COM_MODE_PT_PULSE:
                case CmdMode.COM_MODE_PT_ANGLE:
                    cmd = Cmd.COM_GET_PT_TALLY;
                    break;
                default:
                    break;
            }

            sendResult = GetCommand( cmd, null, 0, ref ack, rBuf, ref rBuflen );

            if ( sendResult == Eval.OK && ack == 0x20 )
            {
                // Only exactly 0x01 reads as on. Any other byte, for example 0x02, gives false.
                tally_on = ( rBuf[0] == 0x01 ) ? true : false;
            }

            if ( sendResult != Eval.OK || ack != 0x20 )
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 定点移動(トリガ方式)でPTを動作させる and ステータスを返す
        /// </summary>
        /// <param name="mode">0:ステータス確認のみ  0x01:正転方向  0x02:逆転方向  0x03:停止</param>
        public static bool set_pt_trig_and_get_status( byte mode, byte pan_speed, byte tilt_speed, ref byte status, ref short pan_pos, ref short tilt_pos )
        {
            Eval sendResult = Eval.NG;
            byte ack = 0;

            // The payload length starts at 0, so mode 0 sends no payload and works as a pure
            // status query. The buffer is still passed but not sent.
            uint sendStreamLen = 0;
            byte[] sendStream = new byte[3];
            uint rBuflen = 5;
            byte[] rBuf = new byte[rBuflen];
            Cmd cmd = Cmd.COM_PT_TRIG_STATUS;

            // Any non-zero mode sends all three bytes: mode, pan speed and tilt speed.
            if (mode != 0x00)
            {
                sendStreamLen = ( uint )sendStream.Length;
                sendStream[0] = mode;
                sendStream[1] = pan_speed;
                sendStream[2] = tilt_speed;
            }

            // MEC and unhandled values keep COM_PT_TRIG_STATUS; DEMO uses PTX, and PULSE and ANGLE
            // share the PT code.
            switch (cmdMode)
            {
                case CmdMode.COM_MODE_PT_DEMO:
                    cmd = Cmd.COM_SET_PTX_TRIG_STATUS;
                    break;
                case CmdMode.COM_MODE_PT_PULSE:
                case CmdMode.COM_MODE_PT_ANGLE:
                    cmd = Cmd.COM_SET_PT_TRIG_STATUS;
                    break;
                case CmdMode.COM_MODE_MEC:
                default:
                    break;
            }

            sendResult = GetCommand( cmd, sendStream, sendStreamLen, ref ack, rBuf, ref rBuflen );

            if ( sendResult == Eval.OK && ack == 0x20 )
            {
                // The reply layout matches the non-MEC branch of get_pt_status: status, then pan
                // and tilt as signed values, high byte first.
                status = rBuf[0];
                pan_pos = ( short )( ( rBuf[1] << 8 ) | rBuf[2] );
                tilt_pos = ( short )( ( rBuf[3] << 8 ) | rBuf[4] );
            }

            if ( sendResult != Eval.OK || ack != 0x20 )
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 定点移動(トリガ方式)でPTを動作させる
        /// </summary>
        /// <param name="mode">0:ステータス確認のみ  0x01:正転方向  0x02:逆転方向  0x03:停止</param>
        /// <param name="pan_speed">パン速度 Lanviza_Cmd_DefineのMOVE_SPEED_I~Vで指定</param>
        /// <param name="tilt_speed">チルト速度 Lanviza_Cmd_DefineのMOVE_SPEED_I~Vで指定</param>
        public static bool set_ptx_trig( byte mode, byte pan_speed, byte tilt_speed )
        {
            Eval sendResult = Eval.NG;
            byte ack = 0;

            byte[] sendStream = new byte[3];
            Cmd cmd = Cmd.COM_SET_PTX_TRIG_MOVE;

            // All three bytes are always sent, including for mode 0.
            sendStream[0] = mode;
            sendStream[1] = pan_speed;
            sendStream[2] = tilt_speed;

            // MEC is refused before sending. PT_DEMO and unhandled values keep
            // COM_SET_PTX_TRIG_MOVE.
            switch (cmdMode)
            {
                case CmdMode.COM_MODE_MEC:
                    return false;
                case CmdMode.COM_MODE_PT_PULSE:
                case CmdMode.COM_MODE_PT_ANGLE:
                    cmd = Cmd.COM_SET_PT_TRIG_MOVE;
                    break;
                case CmdMode.COM_MODE_PT_DEMO:
                default:
                    break;
            }

            sendResult = SetCommand( cmd, sendStream, ( uint )sendStream.Length, ref ack );

            if ( sendResult != Eval.OK || ack != 0x20 )
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// PTの最高速テーブルを取得する
        /// </summary>
        /// <param name="pan_max_table">取得したパン最高速テーブル値  0x10~0xFF</param>
        /// <param name="tilt_max_table">取得したチルト最高速テーブル値  0x10~0xFF</param>
        public static bool get_pt_max_table( ref byte pan_max_table, ref byte tilt_max_table )
        {
            Eval sendResult = Eval.NG;
            byte ack = 0;
            uint rBuflen = 2;
            byte[] rBuf = new byte[rBuflen];

            // In MEC, COM_PT_GET_MAXTBL returns separate pan and tilt bytes.
            if (cmdMode == CmdMode.COM_MODE_MEC)
            {
                sendResult = GetCommand(Cmd.COM_PT_GET_MAXTBL, null, 0, ref ack, rBuf, ref rBuflen );

                if ( sendResult == Eval.OK && ack == 0x20 )
                {
                    pan_max_table = rBuf[0];
                    tilt_max_table = rBuf[1];
                }
            }
            else
            {
                // Other modes ask a max-speed command: PTX for DEMO and unhandled values, PT for
                // PULSE and ANGLE.
                Cmd cmd = Cmd.COM_GET_PTX_MAXSPEED;
                switch (cmdMode)
                {
                    case CmdMode.COM_MODE_PT_PULSE:
                    case CmdMode.COM_MODE_PT_ANGLE:
                        cmd = Cmd.COM_GET_PT_MAXSPEED;
                        break;
                    case CmdMode.COM_MODE_PT_DEMO:
                    default:
                        break;
                }

                rBuflen = 1;
                sendResult = GetCommand( cmd, null, 0, ref ack, rBuf, ref rBuflen );

                if ( sendResult == Eval.OK && ack == 0x20 )
                {
                    // That reply is one byte, copied into both outputs, so pan and tilt always
                    // read the same value in these modes.
                    pan_max_table = rBuf[0];
                    tilt_max_table = rBuf[0];
                }
            }

            if ( sendResult != Eval.OK || ack != 0x20 )
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// PT(TMC2130ドライバ)情報を取得する
        /// </summary>
        /// <param name="motor_flag">ドライバ指定 0x01~03:内容取得のドライバ指定</param>
        /// <param name="pan_sg">パン:Stall Guard Level取得値</param>
        /// <param name="pan_cs">パン:CS Level取得値</param>
        /// <param name="tilt_sg">チルト:Stall Guard Level取得値</param>
        /// <param name="tilt_cs">チルト:CS Level取得値</param>
        public static bool get_pt_drv_info( byte motor_flag,
            ref ushort pan_sg,
            ref byte pan_cs,
            ref ushort tilt_sg,
            ref byte tilt_cs )
        {
            Eval sendResult;
            byte ack = 0;
            byte[] sendStream = new byte[1];
            uint rBuflen = 9;
            byte[] rBuf = new byte[rBuflen];

            // motor_flag is sent as a one-byte request in every mode.
            sendStream[0] = motor_flag;

            sendResult = GetCommand(Cmd.COM_GET_PTR_DRVINFO, sendStream, ( uint )sendStream.Length, ref ack, rBuf, ref rBuflen );

            if ( sendResult == Eval.OK && ack == 0x20 )
            {
                // The reply holds pan SG at 0-1 (high byte first), pan CS at 2, tilt SG at 3-4 and
                // tilt CS at 5. Bytes 6-8 are not decoded.
                pan_sg = ( ushort )( rBuf[0] << 8 | rBuf[1] );
                pan_cs = rBuf[2];
                tilt_sg = ( ushort )( rBuf[3] << 8 | rBuf[4] );
                tilt_cs = rBuf[5];
            }

            if ( sendResult != Eval.OK || ack != 0x20 )
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// PT(TMC2130ドライバ)タイプ指定情報を書きこむ
        /// </summary>
        /// <param name="motor_flag">ドライバ指定 0x01~03:設定内容反映時のドライバ指定</param>
        /// <param name="pan_sgt">パン Stall Guard Level</param>
        /// <param name="pan_cs">パン CS Level</param>
        /// <param name="tilt_sgt">チルト Stall Guard Level</param>
        /// <param name="tilt_cs">チルト CS Level</param>
        public static bool set_pt_sgt_cs( byte motor_flag, Char pan_sgt,
            byte pan_cs,
            Char tilt_sgt,
            byte tilt_cs )
        {
            Eval sendResult;
            byte ack = 0;
            byte[] sendStream = new byte[7];

            sendStream[0] = motor_flag;
            // Casting the char to byte keeps only its low 8 bits, so (char)0x1FF sends 0xFF. The
            // frame is padded to 7 bytes with two zeros.
            sendStream[1] = ( byte )pan_sgt;
            sendStream[2] = pan_cs;
            sendStream[3] = ( byte )tilt_sgt;
            sendStream[4] = tilt_cs;
            sendStream[5] = 0;
            sendStream[6] = 0;

            // Sent with COM_SET_PTR_SGTCS in every mode.
            sendResult = SetCommand( Cmd.COM_SET_PTR_SGTCS, sendStream,( uint )sendStream.Length, ref ack );

            if ( sendResult != Eval.OK || ack != 0x20 )
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// PT(TMC2130ドライバ)タイプ指定情報を取得する
        /// </summary>
        /// <param name="pan_sgt">パン Stall Guard Level</param>
        /// <param name="pan_cs">パン CS Level</param>
        /// <param name="tilt_sgt">チルト Stall Guard Level</param>
        /// <param name="tilt_cs">チルト CS Level</param>
        public static bool get_pt_sgt_cs( ref Char pan_sgt,
            ref byte pan_cs,
            ref Char tilt_sgt,
            ref byte tilt_cs )
        {
            Eval sendResult;
            byte ack = 0;
            uint rBuflen = 7;
            byte[] rBuf = new byte[rBuflen];

            sendResult = GetCommand( Cmd.COM_GET_PTR_SGTCS, null, 0, ref ack, rBuf, ref rBuflen );

            if ( sendResult == Eval.OK && ack == 0x20 )
            {
                // The reply is read from offsets 1-4, skipping rBuf[0]. Each byte widens to a char
                // unchanged, so 0xF0 yields (char)240 and never a negative value.
                pan_sgt = (char)rBuf[1];
                pan_cs = rBuf[2];
                tilt_sgt = (char)rBuf[3];
                tilt_cs = rBuf[4];
            }

            if ( sendResult != Eval.OK || ack != 0x20 )
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// PT(TMC2130ドライバ)SmartENの設定を書きこむ
        /// </summary>
        /// <param name="motor_flag">ドライバ指定 0x01~03:設定内容反映時のドライバ指定</param>
        /// <param name="pan_smarten">パン SmartEN</param>
        /// <param name="tilt_smarten">チルト SmartEN</param>
        public static bool set_pt_smarten( byte motor_flag, ushort pan_smarten, ushort tilt_smarten )
        {
            Eval sendResult;
            byte ack = 0;
            byte[] sendStream = new byte[7];

            sendStream[0] = motor_flag;
            // Both values are sent high byte first. For example, 0x0102 goes out as 01 02,
            // followed by two zero pad bytes.
            sendStream[1] = (byte)((pan_smarten >> 8) & 0xff);
            sendStream[2] = (byte)(pan_smarten & 0xff);
            sendStream[3] = (byte)((tilt_smarten >> 8) & 0xff);
            sendStream[4] = (byte)(tilt_smarten & 0xff);
            sendStream[5] = 0;
            sendStream[6] = 0;

            sendResult = SetCommand( Cmd.COM_SET_PTR_SMARTEN, sendStream, ( uint )sendStream.Length, ref ack );

            if ( sendResult != Eval.OK || ack != 0x20 )
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// PT(TMC2130ドライバ)SmartENの設定を取得する
        /// </summary>
        /// <param name="pan_smarten">パン SmartEN</param>
        /// <param name="tilt_smarten">チルト SmartEN</param>
        public static bool get_pt_smarten( ref ushort pan_smarten, ref ushort tilt_smarten )
        {
            Eval sendResult;
            byte ack = 0;
            uint rBuflen = 7;
            byte[] rBuf = new byte[rBuflen];

            sendResult = GetCommand( Cmd.COM_GET_PTR_SMARTEN, null, 0, ref ack, rBuf, ref rBuflen );

            if ( sendResult == Eval.OK && ack == 0x20 )
            {
                // As with get_pt_sgt_cs, the values start at offset 1. Pan is at 1-2 and tilt at
                // 3-4, high byte first.
                pan_smarten =  ( ushort )( rBuf[1] << 8 | rBuf[2] ) ;
                tilt_smarten = ( ushort )( rBuf[3] << 8 | rBuf[4] );
            }

            if ( sendResult != Eval.OK || ack != 0x20 )
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// PT(TMC2130ドライバ)CSの設定を書きこむ
        /// </summary>
        /// <param name="motor_flag">ドライバ指定 0x01~03:設定内容反映時のドライバ指定</param>
        /// <param name="pan_cs">パン CS</param>
        /// <param name="tilt_cs">チルト CS</param>
        public static bool set_pt_cs_table( byte motor_flag, byte[] pan_cs, byte[] tilt_cs )
        {
            Eval sendResult;
            byte ack = 0;
            // A 10-byte frame: the flag, three pan CS bytes, then three tilt CS bytes. Bytes 7-9
            // stay zero from array creation. Both arrays need at least 3 elements.
            byte[] sendStream = new byte[10];

            sendStream[0] = motor_flag;
            sendStream[1] = pan_cs[0];
            sendStream[2] = pan_cs[1];
            sendStream[3] = pan_cs[2];
            sendStream[4] = tilt_cs[0];
            sendStream[5] = tilt_cs[1];
            sendStream[6] = tilt_cs[2];

            sendResult = SetCommand( Cmd.COM_SET_PTR_CSTABLE, sendStream, ( uint )sendStream.Length, ref ack );

            if ( sendResult != Eval.OK || ack != 0x20 )
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// PT(TMC2130ドライバ)CSの設定を取得する
        /// </summary>
        /// <param name="motor_flag">ドライバ指定</param>
        /// <param name="pan_cs">パン CS</param>
        /// <param name="tilt_cs">チルト CS</param>
        public static bool get_pt_cs_table( ref byte motor_flag, byte[] pan_cs, byte[] tilt_cs )
        {
            Eval sendResult;
            byte ack = 0;
            uint rBuflen = 10;
            byte[] rBuf = new byte[rBuflen];

            sendResult = GetCommand( Cmd.COM_GET_PTR_CSTABLE, null, 0, ref ack, rBuf, ref rBuflen );

            if ( sendResult == Eval.OK && ack == 0x20 )
            {
                 // rBuf[0] comes back as motor_flag, then three pan and three tilt CS bytes. The
                 // caller's arrays need at least 3 elements; bytes 7-9 are not read.
                 motor_flag = rBuf[0];
                pan_cs[0] = rBuf[1];
                pan_cs[1] = rBuf[2]; 
                pan_cs[2] = rBuf[3];
                tilt_cs[0] = rBuf[4];
                tilt_cs[1] = rBuf[5]; 
                tilt_cs[2] = rBuf[6];
            }

            if ( sendResult != Eval.OK || ack != 0x20 )
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// PTの可動域(TLTX用)を送信する
        /// </summary>
        /// <param name="pan_mode">パン 0x00:可動範囲指定無し 0x01:可動範囲指定あり</param>
        /// <param name="tilt_mode">チルト 0x00:可動範囲指定無し 0x01:可動範囲指定あり</param>
        /// <param name="pan_right_pos">パン 右限界 (TLTX√2***CCW方向***)を指定できる</param>
        /// <param name="pan_left_pos">パン 左限界 (TLTX√2***CW方向***)を指定できる</param>
        /// <param name="tilt_up_pos">チルト 上限界 (TLTX√2***上方方向***)を指定できる</param>
        /// <param name="tilt_down_pos">チルト 下限界(TLTX√2***下方***)を指定できる</param>
        public static bool set_pt_move_range( byte pan_mode, byte tilt_mode, short pan_right_pos, short pan_left_pos, short tilt_up_pos, short tilt_down_pos )
        {
            Eval sendResult = Eval.NG;
            byte ack = 0;

            byte[] sendStream = new byte[9];
            uint length = ( uint )sendStream.Length;
            Cmd cmd = Cmd.COM_SET_PTX_POSRANGE;

            // MEC returns false before sending. DEMO and unhandled values keep the PTX code; PULSE
            // and ANGLE use COM_SET_PT_POSRANGE.
            switch (cmdMode)
            {
                case CmdMode.COM_MODE_MEC:
                    return false;
                case CmdMode.COM_MODE_PT_PULSE:
                case CmdMode.COM_MODE_PT_ANGLE:
                    cmd = Cmd.COM_SET_PT_POSRANGE;
                    break;
                default:
                    break;
            }

            // Because of this clear, limit fields whose mode flag is not 0x01 go out as zero.
            Array.Clear( sendStream, 0, ( int )length );

            // pan_mode goes in the low nibble and tilt_mode in the high nibble. For example, pan 1
            // with tilt 1 gives 0x11, and pan 1 with tilt 0 gives 0x01. Each is cut to 4 bits.
            sendStream[0] = ( byte )( ( pan_mode & 0x0f ) | ( tilt_mode << 4 & 0xf0 ) );
            // Limits are copied only when their mode is exactly 0x01. Any other value, for example
            // 0x02, is still packed into byte 0, but its two limits stay zero.
            if ( pan_mode == 0x01 )
            {
                sendStream[1] = (byte)((pan_right_pos >> 8) & 0xff);
                sendStream[2] = (byte)(pan_right_pos & 0xff);
                sendStream[3] = (byte)((pan_left_pos >> 8) & 0xff);
                sendStream[4] = (byte)(pan_left_pos & 0xff);
            }
            if ( tilt_mode == 0x01 )
            {
                sendStream[5] = (byte)((tilt_up_pos >> 8) & 0xff);
                sendStream[6] = (byte)(tilt_up_pos & 0xff);
                sendStream[7] = (byte)((tilt_down_pos >> 8) & 0xff);
                sendStream[8] = (byte)(tilt_down_pos & 0xff);
            }

            sendResult = SetCommand( cmd, sendStream, length, ref ack );

            if ( sendResult != Eval.OK || ack != 0x20 )
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// PTの可動域(TLTX用)を受信する
        /// </summary>
        /// <param name="pan_mode">パン 0x00:可動範囲指定無し 0x01:可動範囲指定あり</param>
        /// <param name="tilt_mode">チルト 0x00:可動範囲指定無し 0x01:可動範囲指定あり</param>
        /// <param name="pan_right_pos">パン 右限界 (TLTX√2***CCW方向***)を指定できる</param>
        /// <param name="pan_left_pos">パン 左限界 (TLTX√2***CW方向***)を指定できる</param>
        /// <param name="tilt_up_pos">チルト 上限界 (TLTX√2***上方方向***)を指定できる</param>
        /// <param name="tilt_down_pos">チルト 下限界(TLTX√2***下方***)を指定できる</param>
        public static bool get_pt_move_range( ref byte pan_mode, ref byte tilt_mode, ref short pan_right_pos, ref short pan_left_pos, ref short tilt_up_pos, ref short tilt_down_pos )
        {
            Eval sendResult = Eval.NG;
            byte ack = 0;
            uint rBuflen = 9;
            byte[] rBuf = new byte[rBuflen];
            Cmd cmd = Cmd.COM_GET_PTX_POSRANGE;

            // Uses the same mapping as the setter: MEC refused, PTX for DEMO and unhandled values,
            // PT for PULSE and ANGLE.
            switch (cmdMode)
            {
                case CmdMode.COM_MODE_MEC:
                    return false;
                case CmdMode.COM_MODE_PT_PULSE:
                case CmdMode.COM_MODE_PT_ANGLE:
                    cmd = Cmd.COM_GET_PT_POSRANGE;
                    break;
                default:
                    break;
            }

            sendResult = GetCommand( cmd, null, 0, ref ack, rBuf, ref rBuflen );

            if ( sendResult == Eval.OK && ack == 0x20 )
            {

                // Splits the mode byte back into nibbles, so 0x10 gives pan 0 and tilt 1. All four
                // limits are decoded as signed values, whatever the mode flags say.
                pan_mode = ( byte )( rBuf[0] & 0x0f );
                tilt_mode = ( byte )( ( rBuf[0] >> 4 ) & 0x0f );
                pan_right_pos = ( short )( rBuf[1] << 8 | rBuf[2] );
                pan_left_pos = ( short )( rBuf[3] <<  8 | rBuf[4] );
                tilt_up_pos = ( short )( rBuf[5] << 8 | rBuf[6] );
                tilt_down_pos = ( short )( rBuf[7] << 8 | rBuf[8] );
            }

            if ( sendResult != Eval.OK || ack != 0x20 )
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 速度ボタンを送信する
        /// </summary>
        /// <param name="motor">0x1:パン 0x2: チルト</param>
        /// <param name="speed">SPD_I / SPD_II / SPD_III / SPD_IV / SPD_V / SLOW_I / SLOW_II / SLOW_III / SLOW_IV / SLOW_V</param>
        public static bool set_pt_speed_button( byte motor, byte[] speed )
        {
            Eval sendResult = Eval.NG;
            byte ack = 0;

            byte[] sendStream = new byte[4];
            uint length = ( uint )sendStream.Length;
            Cmd cmd = Cmd.COM_SET_PTX_SPDBUTTON;

            // MEC returns false before sending. PULSE and ANGLE use COM_SET_PT_SPDBUTTON; other
            // modes keep the PTX code.
            switch (cmdMode)
            {
                case CmdMode.COM_MODE_MEC:
                    return false;
                case CmdMode.COM_MODE_PT_PULSE:
                case CmdMode.COM_MODE_PT_ANGLE:
                    cmd = Cmd.COM_SET_PT_SPDBUTTON;
                    break;
                default:
                    break;
            }

            Array.Clear( sendStream, 0, ( int )length );

            sendStream[0] = motor;
            // Three speed bytes follow the motor byte, so speed needs at least 3 elements. Any
            // extra elements are ignored.
            for ( int i = 0; i < 3; i++ )
            {
                sendStream[i + 1] = speed[i];
            }

            sendResult = SetCommand( cmd, sendStream, length, ref ack );

            if ( sendResult != Eval.OK || ack != 0x20 )
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 速度ボタンを受信する
        /// </summary>
        /// <param name="motor">0x1:パン 0x2: チルト</param>
        /// <param name="speed">SPD_I / SPD_II / SPD_III / SPD_IV / SPD_V / SLOW_I / SLOW_II / SLOW_III / SLOW_IV / SLOW_V</param>
        public static bool get_pt_speed_button( byte motor, byte[] speed )
        {
            Eval sendResult = Eval.NG;
            byte ack = 0;
            byte[] sendStream = new byte[1];
            uint rBuflen = 9;
            byte[] rBuf = new byte[rBuflen];
            Cmd cmd = Cmd.COM_GET_PTX_SPDBUTTON;

            switch (cmdMode)
            {
                case CmdMode.COM_MODE_MEC:
                    return false;
                case CmdMode.COM_MODE_PT_PULSE:
                case CmdMode.COM_MODE_PT_ANGLE:
                    cmd = Cmd.COM_GET_PT_SPDBUTTON;
                    break;
                default:
                    break;
            }

            // The motor selector is the only request byte.
            sendStream[0] = motor;
            sendResult = GetCommand( cmd, sendStream, ( uint )sendStream.Length, ref ack, rBuf, ref rBuflen );

            if ( sendResult == Eval.OK && ack == 0x20 )
            {
                // Copies the first 3 of the 9 reply bytes into speed, which needs at least 3
                // elements.
                for ( int i = 0; i < 3; i++ ) speed[i] = rBuf[i];
            }

            if ( sendResult != Eval.OK || ack != 0x20 )
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 原点位置へ移動する
        /// </summary>
        public static bool set_ptx_move_origin()
        {
            Eval sendResult = Eval.NG;
            byte ack = 0;
            Cmd cmd = Cmd.COM_SET_PTX_ORIGIN_MOVE;

            // MEC is refused before sending. The request has no payload, and the code follows the
            // usual PTX/PT mapping.
            switch (cmdMode)
            {
                case CmdMode.COM_MODE_MEC:
                    return false;
                case CmdMode.COM_MODE_PT_PULSE:
                case CmdMode.COM_MODE_PT_ANGLE:
                    cmd = Cmd.COM_SET_PT_ORIGIN_MOVE;
                    break;
                default:
                    break;
            }

            sendResult = SetCommand( cmd, null, 0, ref ack );

            if ( sendResult != Eval.OK || ack != 0x20 )
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// ユーザーホームポジションを設定・読込み・移動する
        /// </summary>
        /// <param name="mode">0:読込み 1:設置 2:設置読込み 0xFF:移動</param>
        /// <param name="pan_pos">パン位置を指定</param>
        /// <param name="tilt_pos">チルト位置を指定</param>
        public static bool set_pt_user_hp( byte mode, short pan_pos, short tilt_pos )
        {
            Eval sendResult = Eval.NG;
            byte ack = 0;

            byte[] sendStream = new byte[5];
            uint length = ( uint )sendStream.Length;
            Cmd cmd = Cmd.COM_SET_PTX_USERHP;

            switch (cmdMode)
            {
                case CmdMode.COM_MODE_MEC:
                    return false;
                case CmdMode.COM_MODE_PT_PULSE:
                    // PULSE and ANGLE have separate codes here, so a home position stored in one
                    // mode is sent under a different command than in the other.
                    cmd = Cmd.COM_SET_PT_USERHP;
                    break;
                case CmdMode.COM_MODE_PT_ANGLE:
                    cmd = Cmd.COM_SET_PT_USERHP_ANG;
                    break;
                default:
                    break;
            }

            Array.Clear( sendStream, 0, ( int )length );
            sendStream[0] = mode;

            // Only mode 0x02 sends pan and tilt, high byte first. Any other mode cuts length to 1,
            // so only the mode byte goes out; for example, mode 0xFF sends just FF.
            if ( mode == 0x02 )
            {
                sendStream[1] = (byte)((pan_pos >> 8) & 0xff);
                sendStream[2] = (byte)(pan_pos & 0xff);
                sendStream[3] = (byte)((tilt_pos >> 8) & 0xff);
                sendStream[4] = (byte)(tilt_pos & 0xff);
            }
            else
            {
                length = 1;
            }

            sendResult = SetCommand( cmd, sendStream, length, ref ack );

            if ( sendResult != Eval.OK || ack != 0x20 )
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// ユーザーホームポジションを取得する
        /// </summary>
        public static bool get_pt_user_hp( ref byte mode, ref short pan_pos, ref short tilt_pos )
        {
            Eval sendResult = Eval.NG;
            byte ack = 0;
            uint rBuflen = 5;
            byte[] rBuf = new byte[rBuflen];
            Cmd cmd = Cmd.COM_GET_PTX_USERHP;

            switch (cmdMode)
            {
                case CmdMode.COM_MODE_MEC:
                    return false;
                case CmdMode.COM_MODE_PT_PULSE:
                    cmd = Cmd.COM_GET_PT_USERHP;
                    break;
                case CmdMode.COM_MODE_PT_ANGLE:
                    cmd = Cmd.COM_GET_PT_USERHP_ANG;
                    break;
                default:
                    break;
            }

            sendResult = GetCommand( cmd, null, 0, ref ack, rBuf, ref rBuflen );

            if ( sendResult == Eval.OK && ack == 0x20 )
            {
                // The mode is masked to its low nibble, so a reply byte of 0x12 reads back as 2.
                // Pan and tilt are signed and high byte first.
                mode = ( byte )( rBuf[0] & 0x0f );
                pan_pos = ( short )( rBuf[1] << 8 | rBuf[2] );
                tilt_pos = ( short )( rBuf[3] << 8 | rBuf[4] );
            }

            if ( sendResult != Eval.OK || ack != 0x20 )
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// ユーザーホームポジションへ移動する
        /// </summary>
        /// <param name="speed">移動速度 (0xFF:速度指定なし)</param>
        public static bool move_pt_user_hp( byte speed )
        {
            Eval sendResult = Eval.NG;
            byte ack = 0;

            byte[] sendStream = new byte[1];
            uint length = ( uint )sendStream.Length;
            Cmd cmd = Cmd.COM_SET_PTX_USERHP_MOVE;

            switch (cmdMode)
            {
                case CmdMode.COM_MODE_MEC:
                    return false;
                case CmdMode.COM_MODE_PT_PULSE:
                case CmdMode.COM_MODE_PT_ANGLE:
                    cmd = Cmd.COM_SET_PT_USERHP_MOVE;
                    break;
                default:
                    break;
            }
            
            sendStream[0] = speed;
            // 0xFF means no payload at all: a length of 0 makes SetCommand send only the command.
            // Any other speed is sent as one byte.
            if ( speed == 0xFF ) length = 0;

            sendResult = SetCommand( cmd, sendStream, length, ref ack );

            if ( sendResult != Eval.OK || ack != 0x20 )
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// コマンドを送信する
        /// </summary>
        /// <param name="com0">コマンド0</param>
        /// <param name="com1">コマンド1</param>
        public static bool set_cam_com( byte com0, byte com1 )
        {
            Eval sendResult;
            byte ack = 0;

            byte[] sendStream = new byte[2];
            sendStream[0] = com0;
            sendStream[1] = com1;

            // Two raw bytes sent under COM_SET_LANC_COMMAND in every mode, with no cmdMode switch.
            sendResult = SetCommand( Cmd.COM_SET_LANC_COMMAND, sendStream, ( uint )sendStream.Length, ref ack );

            if ( sendResult != Eval.OK || ack != 0x20 )
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// コマンドを取得する
        /// </summary>
        /// <param name="com0">コマンド0</param>
        /// <param name="com1">コマンド1</param>
        public static bool get_cam_com( ref byte com_exist, ref byte com0, ref byte com1 )
        {
            Eval sendResult;
            byte ack = 0;
            uint rBuflen = 3;
            byte[] rBuf = new byte[rBuflen];

            sendResult = GetCommand( Cmd.COM_GET_LANC_COMMAND, null, 0, ref ack, rBuf, ref rBuflen );

            if ( sendResult == Eval.OK && ack == 0x20 )
            {
                // The reply order differs from the parameter order: com0 at 0, com1 at 1, and
                // com_exist at 2.
                com0 = rBuf[0];
                com1 = rBuf[1];
                com_exist = rBuf[2];
            }

            if ( sendResult != Eval.OK || ack != 0x20 )
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// コマンドをOFFにする
        /// </summary>
        public static bool set_cam_com_off()
        {
            Eval sendResult;
            byte ack = 0;

            // Sent with no payload in every mode.
            sendResult = SetCommand( Cmd.COM_SET_LANC_COMMAND_OFF, null, 0, ref ack );

            if ( sendResult != Eval.OK || ack != 0x20 )
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// カメラの接続状態を取得する
        /// </summary>
        /// <param name="cam_connect">0:未接続 1:接続状態</param>
        public static bool get_cam_connect( ref byte cam_connect )
        {
            Eval sendResult;
            byte ack = 0;
            uint rBuflen = 1;
            byte[] rBuf = new byte[rBuflen];

            sendResult = GetCommand( Cmd.COM_GET_LANC_CAM_CONNECT, null, 0, ref ack, rBuf, ref rBuflen );

            if ( sendResult == Eval.OK && ack == 0x20 )
            {
                // The single status byte is returned as it is; its values are listed in the
                // parameter comment.
                cam_connect = rBuf[0];
            }

            if ( sendResult != Eval.OK || ack != 0x20 )
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// カメラのビジー状態を取得する
        /// </summary>
        /// <param name="cam_status">0:アイドル 1:コマンド実行中</param>
        public static bool get_cam_status( ref byte cam_status )
        {
            Eval sendResult;
            byte ack = 0;
            uint rBuflen = 1;
            byte[] rBuf = new byte[rBuflen];

            sendResult = GetCommand( Cmd.COM_GET_LANC_CAM_STATUS, null, 0, ref ack, rBuf, ref rBuflen );

            if ( sendResult == Eval.OK && ack == 0x20 )
            {
                // The single status byte is returned as it is; its values are listed in the
                // parameter comment. The caller's value is untouched on failure.
                cam_status = rBuf[0];
            }

            if ( sendResult != Eval.OK || ack != 0x20 )
            {
                return false;
            }

            return true;
        }
    }
}
