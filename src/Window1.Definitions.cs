/*
 * Shared declarations for the main window: button constants, a static lock, a device-type enum and
 * delegate types, together with two one-way binding converters and the parameter classes that
 * carry device settings. The parameter classes are mutable field bags marked Serializable, so
 * ObjectCopier.Clone can deep-copy them by a binary round trip. Most constructors set every field
 * to zero; a few set fixed defaults such as -1 or 7. The joystick classes pair a reading with a
 * flag that marks a change since the previous detection.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using Microsoft.DirectX.DirectInput;
using System.ComponentModel;

namespace PTX_control
{
    /// <summary>
    /// Window1.xaml 
    /// </summary>
    public partial class Window1 : Window, INotifyPropertyChanged
    {
        #region Constant values

        private static int origin_button_1st = 9;
        private static int origin_button_2nd = 3;
        /// <summary>
        /// -1 marks that no button is assigned, unlike the two real indices above.
        /// </summary>
        private static int origin_button_none = -1; //何も割り当てない


        #endregion

        #region Member variable


        /// <summary>
        /// Being static, one lock object is shared by every Window1 instance, so code that locks on
        /// it is serialised across all windows.
        /// </summary>
        static private readonly object AccessLock = new object();
        #endregion

        #region 定義

        /// <summary>
        /// Casting a raw integer to TargetType gives a named member only for 0x5000, 0x50 and 0;
        /// any other number stays an unnamed enum value.
        /// </summary>
        private enum TargetType
        {
            MEC5000 = 0x5000,
            PTLAN50 = 0x50,
            Unknown = 0x0
        }

        /// <summary>
        /// A named delegate type lets a matching method be passed where a System.Delegate is
        /// expected, such as Dispatcher.Invoke.
        /// </summary>
        private delegate void ReconnectionDelegate(ObleDor.Eval comResult);

        /// <summary>
        /// Parameterless counterpart of ReconnectionDelegate.
        /// </summary>
        private delegate void SetDelegate();

        #endregion

    }

    #region Converter

    /// <summary>
    /// Just inverts the passed parameter when it is a bool.
    /// </summary>
    public class BoolConverter : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// Negates the bound value, so true becomes false. The cast throws for null or any non-bool
        /// value, so the source must always be a bool.
        /// </summary>
        public object Convert(object value, Type targetType,
                              object parameter, System.Globalization.CultureInfo culture)
        {
            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType,
                                  object parameter, System.Globalization.CultureInfo culture)
        {
            // Only one-way bindings may use this converter; a two-way binding throws here when the
            // target changes.
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Full controlでUI描画スレッドの例外を防止するため
    /// </summary>
    public class TextConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType,
                              object parameter, System.Globalization.CultureInfo culture)
        {
            // Returns the value's string form, so an int 42 becomes "42". ToString is called
            // directly, so the source must not be null.
            return value.ToString();
        }

        public object ConvertBack(object value, Type targetType,
                                  object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    #endregion

    #region パラメータ構造体

    /// <summary>
    /// Full control parameter definition
    /// </summary>
    [Serializable]
    [DataContract]
    public class VersionParam
    {
        /// <summary> Firmware version (major) </summary>
        [DataMember]
        public byte nFirmMajor1;
        /// <summary> Firmware version (minor1) </summary>
        public byte nFirmMajor2;
        /// <summary> Firmware version (minor2) </summary>
        public ushort nFirmMinor;

        /// <summary>
        /// Parameter setting
        /// </summary>
        public VersionParam()
        {
            // A new instance reads as version 0.0.0 across its three parts.
            nFirmMajor1 = 0;
            nFirmMajor2 = 0;
            nFirmMinor = 0;
        }
    }

    /// <summary>
    /// Serializable is what lets ObjectCopier.Clone copy this class. The arrays are created with
    /// each instance, so a clone gets its own arrays rather than sharing the original's.
    /// </summary>
    [Serializable]
    [DataContract]
    public class NetWorkParam
    {
        /// <summary>
        /// Array lengths are fixed at 4 bytes for the address, mask and gateway and 6 for the MAC;
        /// indexing past them throws IndexOutOfRangeException.
        /// </summary>
        [DataMember]
        public byte[] nIP = new byte[4];			//!< IP Address
        public byte[] nSubnet = new byte[4];			//!< Subnet Mask
        public byte[] nGateway = new byte[4];			//!< Gateway
        public byte[] nMac = new byte[6];			//!< Mac Address
        /// <summary>
        /// As a ushort, the port covers 0 to 65535.
        /// </summary>
        public ushort nPort;			                 //!< Port
    }

    [Serializable]
    [DataContract]
    public class ModelName_Param
    {
        [DataMember]
        public string nName0;
        public string nName1;
        public string nName2;

        /// <summary>
        /// The names start as empty strings rather than null, so string calls on them work before
        /// any name is set.
        /// </summary>
        public ModelName_Param()
        {
            nName0 = "";
            nName1 = "";
            nName2 = "";
        }
    }

    [Serializable]
    [DataContract]
    public class EEPROM_Param
    {
        [DataMember]
        public ushort nAddress;			                    //!< 読み出し開始アドレス
        public byte nSize;			                        //!< 読みだしサイズ
        /// <summary>
        /// The 256-byte buffer covers the largest read nSize can describe, because a byte size runs
        /// from 0 to 255.
        /// </summary>
        public byte[] nData = new byte[256];                //!< 読み出しデータ

        public EEPROM_Param()
        {
            nAddress = 0;
            nSize = 0;
        }
    }

    /// <summary>
    /// Camera アドレス取得・設定用USBパラメータ定義
    /// </summary>
    [Serializable]
    [DataContract]
    public class Mac_Unique_Param
    {
        [DataMember]
        public byte nFlag;					//!< Write指示フラグ
        /// <summary>
        /// The pass code, serial and MAC buffers keep the lengths set here (4, 6 and 9 bytes), and
        /// a clone copies them at the same sizes.
        /// </summary>
        public byte[] nPassCode = new byte[4];				//!< MACアドレス取得・設定用パスワード
        public byte[] nSerialNum = new byte[6];	            //!< Camera固有シリアル番号（英数字６桁）
        public byte[] nMacAddress = new byte[9];		        //!< MACアドレス（１６進文字列）


        public Mac_Unique_Param()
        {
            nFlag = 0;
        }
    }

    /// <summary>
    /// パン／チルト／ロール駆動スイッチ定義
    /// </summary>
    [Serializable]
    [DataContract]
    public class PtTrig_Param
    {
        [DataMember]
        public byte nPan;                   //!< パン動作指示
        public byte nTilt;                  //!< チルト動作指示
        public byte nRoll;                  //!< ロール動作指示


        public PtTrig_Param()
        {
            nRoll = 0;
            nTilt = 0;
            nPan = 0;
        }
    }

    /// <summary>
    /// Camera現在ステータス定義
    /// </summary>
    [Serializable]
    [DataContract]
    public class PtCurrent_Param
    {
        [DataMember]
        public byte nStatus;                //!< 現在ステータス
        public byte nError;                 //!< エラーメッセージ(0=発生無し　1～=エラー発生)
        /// <summary>
        /// Positions are signed shorts from -32768 to 32767, so they can lie on either side of
        /// zero.
        /// </summary>
        public short nPanPos;               //!< パン現在位置
        public short nTiltPos;              //!< チルト現在位置
        public short nRollPos;              //!< ロール現在位置


        public PtCurrent_Param()
        {
            nStatus = 0;
            nError = 0;
            nPanPos = 0;
            nTiltPos = 0;
            nRollPos = 0;
        }
    }

    /// <summary>
    /// Camera設定用モータ情報定義
    /// </summary>
    [Serializable]
    [DataContract]
    public class PtMotor_Param
    {
        [DataMember]
        public ushort nPanStepAngle;            //!< 1パルスステップ角（パン）
        public ushort nPanGearRatio;            //!< ギア比（パン）
        /// <summary>
        /// Step angles and gear ratios are unsigned, while the soft limits are signed shorts. A
        /// limit can therefore lie below zero, for example a left limit of -100 with a right limit
        /// of 100.
        /// </summary>
        public short nPanLeftLimit;             //!< 左方向ソフトリミット位置（パン）
        public short nPanRightLimit;            //!< 右方向ソフトリミット位置（パン）

        public ushort nTiltStepAngle;           //!< 1パルスステップ角（チルト）
        public ushort nTiltGearRatio;           //!< ギア比（チルト）
        public short nTiltUpLimit;              //!< アップ方向ソフトリミット位置（チルト）
        public short nTiltDownLimit;            //!< ダウン方向ソフトリミット位置（チルト）

        public ushort nRollStepAngle;           //!< 1パルスステップ角（ロール）
        public ushort nRollGearRatio;           //!< ギア比（ロール）
        public short nRollCwLimit;              //!< 右回転ソフトリミット位置（ロール）
        public short nRollCcwLimit;             //!< 左回転ソフトリミット位置（ロール）

        /// <summary>
        /// Every field starts at zero, so an unfilled instance carries zero limits, zero ratios and
        /// zero step angles on all three axes.
        /// </summary>
        public PtMotor_Param()
        {
            nPanStepAngle = 0;
            nPanGearRatio = 0;
            nPanLeftLimit = 0;
            nPanRightLimit = 0;

            nTiltStepAngle = 0;
            nTiltGearRatio = 0;
            nTiltUpLimit = 0;
            nTiltDownLimit = 0;

            nRollStepAngle = 0;
            nRollGearRatio = 0;
            nRollCwLimit = 0;
            nRollCcwLimit = 0;
        }
    }

    /// <summary>
    /// Camera設定用数値制御速度定義
    /// </summary>
    [Serializable]
    [DataContract]
    public class PtSpeed_Param
    {
        /// <summary>
        /// Each speed is one byte from 0 to 255, one per axis.
        /// </summary>
        [DataMember]
        public byte nPanSpeed;          //!< パン駆動速度
        public byte nTiltSpeed;         //!< チルト駆動速度
        public byte nRollSpeed;         //!< ロール駆動速度

        public PtSpeed_Param()
        {
            nRollSpeed = 0;
            nTiltSpeed = 0;
            nPanSpeed = 0;
        }
    }

    /// <summary>
    /// Camera設定用制御モード定義
    /// </summary>
    [Serializable]
    [DataContract]
    public class PtCtrlMode_Param
    {
        [DataMember]
        public byte nCtrlMode;              //!< PTR制御モード

        public PtCtrlMode_Param()
        {
            nCtrlMode = 0;
        }
    }

    /// <summary>
    /// Camera設定用カメラ設置モード定義
    /// </summary>
    [Serializable]
    [DataContract]
    public class PtMount_Param
    {
        [DataMember]
        public byte nMode;                  //!< カメラ取付方向

        public PtMount_Param()
        {
            nMode = 0;
        }
    }

    /// <summary>
    /// Camera設定用速度テーブル最大値定義
    /// </summary>
    [Serializable]
    [DataContract]
    public class PtMaxSpdTbl_Param
    {
        /// <summary>
        /// Table maxima exist only for pan and tilt; unlike PtSpeed_Param, there is no roll entry.
        /// </summary>
        [DataMember]
        public byte nPanMaxTbl;             //!< パンモータ速度テーブル最大値
        public byte nTiltMaxTbl;            //!< チルトモータ速度テーブル最大値

        public PtMaxSpdTbl_Param()
        {
            nPanMaxTbl = 0;
            nTiltMaxTbl = 0;
        }
    }

    /// <summary>
    /// Camera設定用移動可能範囲定義
    /// </summary>
    [Serializable]
    [DataContract]
    public class PtMovingRange_Param
    {
        [DataMember]
        public byte nPanMode;               //!< パンモータ制御モード
        public byte nTiltMode;              //!< チルトモータ制御モード
        /// <summary>
        /// These limits are signed shorts like those in PtMotor_Param, and each axis has its own
        /// mode byte.
        /// </summary>
        public short nPanLeftPos;           //!< パン方向左リミット
        public short nPanRightPos;          //!< パン方向右リミット
        public short nTiltUpPos;            //!< チルト方向上リミット
        public short nTiltDownPos;          //!< チルト方向下リミット

        public PtMovingRange_Param()
        {
            nPanMode = 0;
            nTiltMode = 0;
            nPanLeftPos = 0;
            nPanRightPos = 0;
            nTiltUpPos = 0;
            nTiltDownPos = 0;
        }
    }

    /// <summary>
    /// Camera設定用ユーザー指定ホーム位置定義
    /// </summary>
    [Serializable]
    [DataContract]
    public class PtUserHP_Param
    {
        [DataMember]
        public byte nMode;          //!< 制御モード
        /// <summary>
        /// The home position is given as signed pan and tilt values, with one mode byte for both.
        /// </summary>
        public short nPanPos;       //!< パン方向指定位置
        public short nTiltPos;      //!< チルト方向指定位置

        public PtUserHP_Param()
        {
            nMode = 0;
            nPanPos = 0;
            nTiltPos = 0;
        }
    }

    /// <summary>
    /// ファームバージョン（CCU）定義
    /// </summary>
    [Serializable]
    [DataContract]
    public class CCU_Info_Param
    {
        public byte nRevision;                      //!< 版数
        /// <summary>
        /// The array lengths are fixed at 9, 11 and 5 bytes and are zero-filled until written.
        /// </summary>
        public byte[] nSerial_No = new byte[9];     //!< 製造番号
        public byte[] nBuild_Date = new byte[11];   //!< ビルド日付
        public byte[] nBuild_Time = new byte[5];    //!< ビルド時間

        public CCU_Info_Param()
        {
            // Unlike the other parameter classes, the revision starts at 7 rather than 0.
            nRevision = 7;
        }
    }

    /// <summary>
    /// Advas共通コマンド定義
    /// </summary>
    [Serializable]
    [DataContract]
    public class Common_Param
    {
        [DataMember]
        public ushort nCommand;				                //!< CMD ID
        public ushort nSendSize;		                    //!< 送信サイズ
        public ushort nResSize;		                        //!< 受信サイズ
        /// <summary>
        /// The constructor sets nothing, so the command id and both sizes start at 0 and the
        /// 32-byte data buffer starts all zero.
        /// </summary>
        public byte[] nData = new byte[32];                //!< データリスト

        public Common_Param()
        {
        }
    }

    /// <summary>
    /// Advas開発用テストコマンド定義
    /// </summary>
    [Serializable]
    [DataContract]
    public class TestData_Param
    {
        [DataMember]
        public byte[] nData = new byte[256];	//!< テストデータ

        public TestData_Param()
        {
        }
    }

    /// <summary>
    /// Joystick Axesを定義
    /// </summary>
    [Serializable]
    [DataContract]
    public class JoystickAxes_Param
    {
        [DataMember]
        public bool changed;    //!< 前回検知分と変化あり
        public int position;    // Positionを表す。

        public JoystickAxes_Param()
        {
            changed = false;
            position = 0;
        }
    }

    /// <summary>
    /// Joystick Buttonを定義
    /// </summary>
    [Serializable]
    [DataContract]
    public class JoystickButton_Param
    {
        [DataMember]
        public bool changed;    // 前回検知分と変化あり
        /// <summary>
        /// changed and pushed are separate, so a release shows as changed true with pushed false.
        /// </summary>
        public bool pushed;     // 押された状態

        public JoystickButton_Param()
        {
            changed = false;
            pushed = false;
        }
    }

    /// <summary>
    /// Joystick POVを定義
    /// </summary>
    [Serializable]
    [DataContract]
    public class JoystickPov_Param
    {
        [DataMember]
        public bool changed;    // 前回検知分と変化あり
        public int pov;         // 角度を表す。

        public JoystickPov_Param()
        {
            changed = false;
            // pov starts at -1 rather than 0, so a fresh instance differs from a real angle of 0.
            pov = -1;
        }
    }

    /// <summary>
    /// PTRex設定定義
    /// </summary>
    public class Setting1_Param
    {
        public enum PTREX_FLAG
        {
            NULL = 0x00,        //!< 未使用
            /// <summary>
            /// TILT_USE is the single bit 0x02, so it can be tested in a flags byte with a bitwise
            /// AND, for example (flags &amp; 0x02) != 0.
            /// </summary>
            TILT_USE = 0x02,    //!< チルト使用
        }
    }

    /// <summary>
    /// Camera COM接続状態を定義
    /// </summary>
    [Serializable]
    [DataContract]
    public class CamCtrl_Param
    {
        [DataMember]
        public byte nConnect;           //!< pin 8-9
        public byte nStatus;            //!< pin 13
        public byte nComExist;          //!< CMD has COM
        public byte nCom0;              //!< COM 0
        public byte nCom1;              //!< COM 1

        /// <summary>
        /// All five status bytes start at 0.
        /// </summary>
        public CamCtrl_Param()
        {
            nConnect = 0;
            nStatus = 0;
            nComExist = 0;
            nCom0 = 0;
            nCom1 = 0;
        }
    }

    #endregion

    #region パラメータコピー関数
    /// <summary>
    /// Static class that helps to make deep copies of objects. Very useful for cloning objects.
    /// </summary>
    public static class ObjectCopier
    {
        /// <summary>
        /// Perform a deep copy of an object.
        /// </summary>
        /// <typeparam name="T">The type of object being copied.</typeparam>
        /// <param name="source">The object instance to copy.</param>
        /// <returns>The copied object.</returns>
        public static T Clone<T>(T source)
        {
            // The type must be serializable
            if (!typeof(T).IsSerializable)
            {
                // The check looks at the static type T. An object held in a variable of a
                // non-serializable base or interface type is rejected here even if its own class
                // is Serializable, and a field whose type lacks Serializable makes Serialize throw
                // later.
                throw new ArgumentException("The type must be serializable.", "source");
            }

            // Don't serialize a null object, simply return the default for that object 
            if (Object.ReferenceEquals(source, null))
            {
                // A null source returns default(T), which is null for reference types, and nothing
                // is serialized.
                return default(T);
            }

            // The object graph is written to memory and read back as new objects, so every
            // reachable field, including arrays such as NetWorkParam.nIP, is copied rather than
            // shared.
            IFormatter formatter = new BinaryFormatter();
            Stream stream = new MemoryStream();
            // using disposes the stream even when Serialize or Deserialize throws.
            using (stream)
            {
                formatter.Serialize(stream, source);
                // The stream must be rewound after writing; otherwise Deserialize would start
                // reading at the end of the data and fail.
                stream.Seek(0, SeekOrigin.Begin);
                return (T)formatter.Deserialize(stream);
            }
        }
    }
    #endregion
}
