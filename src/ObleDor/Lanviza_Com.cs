/*
 * Frames commands to and from a device over either a serial port or a TCP connection, keeping a
 * single process-wide link in static fields. Open picks the transport and records it in m_sel only
 * on success. SendCmd, RecvAcknowledge and RecvResponse branch on m_sel to write or read through
 * com_port or lan_strm, and return DISCON when nothing is open. A typical exchange calls SendCmd
 * to write one STX…ETX frame with an XOR check byte, then RecvAcknowledge to read a single status
 * byte, then RecvResponse to parse the reply frame byte by byte. Close tears down the active
 * transport and resets m_sel so Open can run again.
 */
using System.Net.Sockets;
using System.IO.Ports;
using System;
using System.Windows;
using System.Threading;

namespace ObleDor
{
    /// <summary>
    /// Transport selector; CONN_NONE marks the idle state that Open requires and Close restores.
    /// </summary>
    public enum ComDev
    {
        CONN_RS232C = 0,
        CONN_LAN = 1,
        CONN_NONE = 256
    };

    /// <summary>
    /// All members are static, so the process holds at most one connection at a time.
    /// </summary>
    public class Lanviza_Com
    {
        /* 接続デバイス */
        private static ComDev m_sel = ComDev.CONN_NONE;

        /******************************
		 * 通信関数
		 *****************************/
        public static Boolean Open(ComDev port_sel, String port_name, UInt32 port_flag)
        {
            Boolean bRet = false;

            // A second Open while a link is active returns false without touching the existing
            // connection, so Close must run first.
            if (m_sel == ComDev.CONN_NONE)
            {
                // port_name and port_flag mean different things per transport: serial port name
                // and baud rate, or host address and TCP port. Any other port_sel leaves bRet
                // false.
                if (port_sel == ComDev.CONN_RS232C)
                {
                    bRet = COM_Open(port_name, port_flag);
                }
                else if (port_sel == ComDev.CONN_LAN)
                {
                    bRet = LAN_Open(port_name, port_flag);
                }

                // m_sel is recorded only after the transport opened, so a failed Open leaves the
                // class idle.
                if (bRet == true)
                {
                    m_sel = port_sel;
                }
            }
            return bRet;
        }

        /*==========================================================
         * 機能：通信切断
         * 
         * 処理：
         * 
         *	全ての接続を切断して内部データ初期化
         * 
         * 引数：なし
         * 
         * 戻り値：接続OK=true，切断NG=false
         * 
         *==========================================================*/
        public static Boolean Close()
        {
            Boolean bRet = false;

            // Close returns false when nothing was open or the transport threw, but m_sel is reset
            // either way, so the next Open is allowed even after a failed close.
            if (m_sel != ComDev.CONN_NONE)
            {
                if (m_sel == ComDev.CONN_RS232C)
                {
                    /* RS232C切断 */
                    bRet = COM_Close();
                }
                else if (m_sel == ComDev.CONN_LAN)
                {
                    /* LAN切断 */
                    bRet = LAN_Close();
                }
            }
            /* 状態クリア */
            m_sel = ComDev.CONN_NONE;

            return (bRet);
        }

        /******************************
		 * 制御コード
		 *****************************/
        //パケットタイプ
        private enum Type
        {
            /// <summary>
            /// Frame type byte; only ALBATROSS is written by SendCmd and accepted by RecvResponse.
            /// </summary>
            COMMON = 0xFF,
            ALBATROSS = 0x01,
        };
        //方向
        private enum Dir
        {
            /// <summary>
            /// Direction byte: PC2DEV is sent, and RecvResponse rejects any reply whose direction
            /// is not DEV2PC.
            /// </summary>
            PC2DEV = 0x80,
            DEV2PC = 0x40,
        };
        //制御コード
        private enum Flag
        {
            /// <summary>
            /// STX and ETX bound every frame; the acknowledge byte is checked against 0x20 rather
            /// than against ACK here.
            /// </summary>
            STX = 0x02,
            ETX = 0x03,
            ACK = 0x06,
            NAK = 0x15,
        };

        /******************************
		 * RS232C関数
		 *****************************/
        //接続端子
        private static System.IO.Ports.SerialPort com_port;

        /*==========================================================
		 * 機能：RS-232C通信ポートオープン
		 *==========================================================*/
        private static Boolean COM_Open(String port_name, UInt32 baud_rate)
        {
            // 通信設定
            try
            {
                // 8 data bits, no parity, one stop bit, no flow control; reads wait up to 4000 ms
                // and writes 500 ms before the port throws TimeoutException, which the send and
                // receive methods turn into TIMEOUT.
                com_port = new System.IO.Ports.SerialPort(portName: port_name, baudRate: (Int32)baud_rate)
                {
                    DataBits = 8,
                    StopBits = StopBits.One,
                    Parity = Parity.None,
                    Handshake = Handshake.None,
                    WriteTimeout = 500,
                    ReadTimeout = 4000,
                    DtrEnable = true,
                    RtsEnable = true,
                    WriteBufferSize = 2048,
                    ReadBufferSize = 2048,
                    DiscardNull = false
                };
                com_port.Open();
                // Discarding both buffers right after opening drops any bytes left over from
                // before the connection.
                com_port.DiscardInBuffer();
                com_port.DiscardOutBuffer();
            }
            catch (Exception)
            {
                //接続失敗
                return (false);
            }

            //正常
            return (true);
        }

        /*==========================================================
		 * 機能：RS-232C通信ポートClose
		 *==========================================================*/
        private static Boolean COM_Close()
        {
            // This runs only after an RS-232C Open succeeded; any exception from Close or Dispose
            // is reported as false.
            try
            {
                com_port.Close();
                com_port.Dispose();
            }
            catch (Exception)
            {
                //通信失敗
                return (false);
            }

            //正常
            return (true);
        }

        /******************************
		 * Ethernet関数
		 *****************************/
        //接続端子
        private static TcpClient lan_port;	//LAN通信Class
        private static NetworkStream lan_strm;	//LAN通信ストリーム

        /*==========================================================
		 * 機能：Ethernet通信ポートオープン
		 *==========================================================*/
        private static Boolean LAN_Open(String ip_addr, UInt32 port)
        {
            // 通信設定
            try
            {
                // The TcpClient constructor connects synchronously, so an unreachable host or a
                // refused port throws here and Open returns false.
                lan_port = new TcpClient(ip_addr, (int)port);
                lan_port.SendTimeout = 500;
                lan_port.ReceiveTimeout = 4000;
                lan_port.SendBufferSize = 2048;
                lan_port.ReceiveBufferSize = 2048;
                lan_strm = lan_port.GetStream();
                // The stream's own timeouts govern ReadByte and Write; a read timeout surfaces as
                // an IOException wrapping a SocketException with TimedOut, which the receive
                // methods check for.
                lan_strm.ReadTimeout = 4000;
                lan_strm.WriteTimeout = 500;
            }
            catch (Exception)
            {
                //接続失敗
                return (false);
            }

            //正常
            return (true);
        }

        /*==========================================================
         * 機能：Ethernet通信ポートClose
         *==========================================================*/
        private static Boolean LAN_Close()
        {
            try
            {
                // The stream is closed before the client; a failure in either is returned as
                // false.
                lan_strm.Close();
                lan_port.Close();
            }
            catch (Exception)
            {
                //通信失敗
                return (false);
            }
            //正常
            return (true);
        }

        /*==========================================================
		 * 機能：データ送信コマンドクラス(Send Command)
		 *==========================================================*/
        public static Eval SendCmd(UInt32 cmd, byte[] sBuf, UInt32 len, byte idAdr = 0)
        {
            // 未接続
            if (m_sel == ComDev.CONN_NONE)
            {
                return Eval.DISCON;
            }

            /* 通信ﾃﾞｰﾀを作成する */
            byte[] wBuf = new byte[len + 10];
            byte BCC = 0;

            var index = 0;

            // The frame is 8 header bytes, len payload bytes, ETX and BCC, which is why wBuf is
            // len + 10. For cmd 0x0123 with payload d0 d1 and idAdr 0 it is 02 80 00 01 00 02 01
            // 23 d0 d1 03 BCC, 12 bytes.
            wBuf[index++] = (byte)Flag.STX;						//STX
            wBuf[index++] = (byte)Dir.PC2DEV;					//方向
            wBuf[index++] = idAdr;		//自由領域
            wBuf[index++] = (byte)Type.ALBATROSS;				//フレームタイプ
            // Length and command are big-endian 16-bit fields; bits above 16 in len or cmd are
            // dropped from the header, though len still sizes the copy.
            wBuf[index++] = (byte)((len >> 8) & 0xFF);			//データ長(上位)
            wBuf[index++] = (byte)((len >> 0) & 0xFF);			//データ長(下位)
            wBuf[index++] = (byte)((cmd >> 8) & 0xFF);			//制御コード(上位)
            wBuf[index++] = (byte)((cmd >> 0) & 0xFF);			//制御コード(下位)
            if (len > 0)
            {
                // sBuf must hold at least len bytes; with len 0 sBuf is never read.
                System.Buffer.BlockCopy(sBuf, 0, wBuf, index, (int)len);
            }
            index += (int)len;									//データ
            wBuf[index++] = (byte)Flag.ETX;						//ETX
            //ブロックチェック
            for (var i = 0; i < index; i++)
            {
                // BCC is the XOR of every byte from STX through ETX inclusive; RecvResponse checks
                // replies the same way.
                BCC ^= wBuf[i];
            }
            wBuf[index++] = BCC;                        //BCC

            // 送信
            try
            {
                if (m_sel == ComDev.CONN_RS232C)
                {
                    /* 受信ﾊﾞｯﾌｧに残っているデータをクリアする */
                    com_port.DiscardInBuffer();
                    // Stale input is discarded before writing so the following acknowledge read
                    // sees only the reply to this frame; the LAN path has no such flush.
                    com_port.DiscardOutBuffer();
                    /* データ送信 */
                    com_port.Write(wBuf, 0, index);
                }
                else if (ComDev.CONN_LAN == m_sel)
                {
                    // 送信
                    lan_strm.Write(wBuf, 0, index);
                }
            }
            catch (Exception exp)
            {
                // Only TimeoutException maps to TIMEOUT, after a 100 ms pause; every other error
                // shows a modal message box and returns SYSTEM.
                if (exp is TimeoutException)
                {
                    Console.WriteLine("Timeout Occured!!");
                    Thread.Sleep(100);
                    return Eval.TIMEOUT;
                }
                else
                {
                    MessageBox.Show(messageBoxText: "An unexpected error occurred --\r\n" + exp.Message,
                                    caption: "Error");
                    return Eval.SYSTEM;
                }
            }

            //正常
            return Eval.OK;
        }

        /*==========================================================
		 * 機能：応答判定(Receive Check Code)
		 *==========================================================*/
        public static Eval RecvAcknowledge(ref byte resp)
        {
            // 未接続
            if (m_sel == ComDev.CONN_NONE)
            {
                return Eval.DISCON;
            }

            /* 応答待ち */
            try
            {
                // Exactly one status byte is read. resp is written before the check, so on NG the
                // caller still has the code to pass to ConvertToAckString.
                if (m_sel == ComDev.CONN_RS232C)
                {
                    /* １バイト受信 */
                    resp = (byte)com_port.ReadByte();
                }
                else if (ComDev.CONN_LAN == m_sel)
                {
                    // 1文字受信
                    resp = (byte)lan_strm.ReadByte();
                }
                else
                {
                    // Unreachable for the two open transports, since m_sel is then either RS232C
                    // or LAN.
                    return Eval.NG;
                }
                // 0x20 is the only code accepted as success, matching ACK in ConvertToAckString.
                // On LAN, if the peer has closed the stream ReadByte returns -1, which the cast
                // turns into 0xFF and thus NG.
                if (resp != 0x20)
                {
                    return Eval.NG;
                }
            }
            catch (Exception exp)
            {
                // Covers both transports: serial reads throw TimeoutException, while a network
                // stream wraps the timed-out SocketException inside an IOException.
                if (exp is TimeoutException || (exp.InnerException as SocketException)?.SocketErrorCode == SocketError.TimedOut)
                {
                    Console.WriteLine("Timeout Occured!!");
                    Thread.Sleep(100);
                    return Eval.TIMEOUT;
                }
                else
                {
                    MessageBox.Show(messageBoxText: "An unexpected error occurred --\r\n" + exp.Message,
                                    caption: "Error");
                    return Eval.SYSTEM;
                }
            }
            return Eval.OK;
        }
        /*==========================================================
		 * 機能：受信コマンドクラス(Receive Response)
		 *==========================================================*/
        public enum RecvState
        {
            /// <summary>
            /// One state per frame field, in wire order; DATA is skipped when the length field is
            /// zero.
            /// </summary>
            STX,
            DIR,
            ADRS,
            TYPE,
            LEN1,
            LEN2,
            CMD1,
            CMD2,
            DATA,
            ETX,
            BCC,
            OVERHEAD = 11
        };

        /// <summary>
        /// rlen is both input and output: on entry the largest payload the caller accepts, on
        /// return the number of payload bytes stored in rBuf. A state machine reads one byte per
        /// loop pass and returns as soon as the frame ends or a check fails; a bad leading byte
        /// ends the call instead of being skipped.
        /// </summary>
        public static Eval RecvResponse(byte[] rBuf, ref UInt32 rlen)
        {
            // 未接続
            if (m_sel == ComDev.CONN_NONE)
            {
                return Eval.DISCON;
            }

            var len = rlen;

            /* 応答待ち */
            Byte data;
            var BCC = (byte)0;
            var index = 0;
            RecvState state = RecvState.STX;
            UInt32 c_len = 0;

            try
            {
                while (true)
                {
                    /* １バイト受信 */
                    if (m_sel == ComDev.CONN_RS232C)
                    {
                        data = (byte)com_port.ReadByte();
                    }
                    else if (ComDev.CONN_LAN == m_sel)
                    {
                        data = (byte)lan_strm.ReadByte();
                    }
                    else
                    {
                        //戻る
                        return Eval.NG;
                    }

                    // Every byte, including the trailing BCC itself, is folded in. If the sender's
                    // BCC equals the XOR of the bytes before it, XORing it in cancels them and
                    // leaves 0.
                    BCC ^= data;
                    switch (state)
                    {
                        case RecvState.STX:               //先頭
                            if (data != (byte)Flag.STX)
                            {
                                //戻る
                                return Eval.NG;
                            }
                            else
                            {
                                state = RecvState.DIR;
                            }
                            break;
                        case RecvState.DIR:               //方向
                            if (data != (byte)Dir.DEV2PC)
                            {
                                //戻る
                                return Eval.NG;
                            }
                            else
                            {
                                state = RecvState.ADRS;
                            }
                            break;
                        case RecvState.ADRS:              //アドレス
                            // The address byte is accepted with any value.
                            state = RecvState.TYPE;
                            break;
                        case RecvState.TYPE:              //タイプ
                            if (data != (byte)Type.ALBATROSS)
                            {
                                //戻る
                                return Eval.NG;
                            }
                            else
                            {
                                state = RecvState.LEN1;
                            }
                            break;
                        case RecvState.LEN1:              //ﾃﾞｰﾀ長足上位除去
                            c_len = data;
                            state = RecvState.LEN2;
                            break;
                        case RecvState.LEN2:              //ﾃﾞｰﾀ長足下位除去
                            // The two length bytes combine big-endian, e.g. 0x01 then 0x04 give
                            // 260.
                            c_len = (c_len << 8) | data;
                            state = RecvState.CMD1;

                            // A reply longer than the caller's limit returns LENGTH before any
                            // payload is read, leaving the rest of the frame unread on the
                            // transport.
                            if (c_len > len)
                            {
                                //戻る
                                return Eval.LENGTH;
                            }
                            break;
                        // The command code bytes are consumed but neither checked nor returned.
                        case RecvState.CMD1:              //制御コード上位除去
                            state = RecvState.CMD2;
                            break;
                        case RecvState.CMD2:              //制御コード下位除去

                            // With no payload, rlen is set to 0 and the next byte must be ETX.
                            if (c_len == 0)
                            {
                                rlen = 0;
                                state = RecvState.ETX;
                            }
                            else
                            {
                                state = RecvState.DATA;
                            }
                            break;
                        case RecvState.DATA:              //データ
                            // rBuf must hold at least c_len bytes. rlen is updated on each byte,
                            // so if a later step fails it still reports how many payload bytes
                            // arrived.
                            rBuf[index] = data;
                            index++;
                            rlen = (UInt32)index;
                            if (index >= c_len)
                            {
                                state = RecvState.ETX;
                            }
                            break;
                        case RecvState.ETX:               //終了コード
                            if (data != (byte)Flag.ETX)
                            {
                                //戻る
                                return Eval.NG;
                            }
                            else
                            {
                                state = RecvState.BCC;
                            }
                            break;
                        // By now the BCC byte has already been XORed in at the top of the loop; a
                        // nonzero result returns BCC, with the payload already in rBuf.
                        case RecvState.BCC:               //BCC
                                                          //正常終了
                            return (BCC == 0) ? Eval.OK : Eval.BCC;
                    }
                }
            }
            catch (Exception exp)
            {
                // A timeout here returns without the 100 ms pause used by the other two methods.
                if (exp is TimeoutException || (exp.InnerException as SocketException)?.SocketErrorCode == SocketError.TimedOut)
                {
                    Console.WriteLine("Timeout Occured!!");
                    return Eval.TIMEOUT;
                }
                else
                {
                    MessageBox.Show("An unexpected error occurred --\r\n" + exp.Message, "Error");
                    return Eval.SYSTEM;
                }
            }
        }

        /// <summary>
        /// Each Is method reports the transport recorded by the last successful Open, or NONE after
        /// Close.
        /// </summary>
        public static Boolean IsLAN()
        {
            return (m_sel == ComDev.CONN_LAN);
        }

        public static Boolean IsCOM()
        {
            return (m_sel == ComDev.CONN_RS232C);
        }

        public static Boolean IsNONE()
        {
            return (m_sel == ComDev.CONN_NONE);
        }

        /// <summary>
        /// Maps a status byte from RecvAcknowledge to a name; any value not listed, e.g. 0x06,
        /// becomes NAK_UnKnown.
        /// </summary>
        public static String ConvertToAckString(Byte ack_code)
        {
            if (ack_code == 0x20) return "ACK";
            if (ack_code == 0x41) return "NAK_BUSY";
            if (ack_code == 0x42) return "NAK_BCC";
            if (ack_code == 0x81) return "NAK_NO_CMD";
            if (ack_code == 0x82) return "NAK_INIT";
            if (ack_code == 0x83) return "NAK_STATE";
            if (ack_code == 0x84) return "NAK_LENGTH";
            if (ack_code == 0x85) return "NAK_PARAMETER";
            if (ack_code == 0x86) return "NAK_MOVE";

            return "NAK_UnKnown";
        }

        /// <summary>
        /// Turns a result into a label; results not listed, such as LENGTH, give UnKnown.
        /// </summary>
        public static String ConvertToSendStatus(Eval resp)
        {
            if (resp == Eval.NG) return "NG";
            if (resp == Eval.OK) return "OK";
            if (resp == Eval.TIMEOUT) return "TIMEOUT";
            if (resp == Eval.BCC) return "BCC";
            if (resp == Eval.DISCON) return "DISCON";
            if (resp == Eval.SYSTEM) return "SYSTEM";
            return "UnKnown";
        }
    };
};
