/*
 * Plays back a timed, comma-separated command file that drives pan/tilt triggers. playOpen picks a
 * file, checks it and loads every line into playComList. playStartPos then reads a pan and tilt
 * start position from a START line near the top, and playStart restarts the stopwatch and sets
 * playing. A thread started in the constructor loops for the object's life: it idles while playing
 * is false, and otherwise walks playComList by com_counter, waits until the stopwatch reaches each
 * TRIG line's time and raises PtTrig. Progress and errors go out through LogOut, and playing,
 * com_counter, com_error and playComList are shared between the caller's methods and that thread.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using System.Threading; // Thread
using System.Diagnostics; //始動時間の計測用

namespace PTX_control
{
    /// <summary>
    /// コマンドファイルの解析結果
    /// </summary>
    public enum playCmd
    {
        /// <summary>
        /// NONE is returned only when the time field parses but the keyword is not one of the four;
        /// lines with fewer than two fields or a non-numeric time give PLAY_COM_ERROR instead.
        /// </summary>
        PLAY_COM_NONE,      //コマンド行ではない
        PLAY_COM_ERROR,     //解析エラー
        PLAY_COM_START,     //スタート位置
        PLAY_COM_STOP,      //停止
        PLAY_COM_TRIG,      //トリガ
        PLAY_COM_STAT       //ステータス
    }

    /// <summary>
    /// The time argument is either logOut_LogData or logOut_StopMsg, which mark myString as a log
    /// line or a stop notice, or else the elapsed playback milliseconds sent with an empty string
    /// about once per second.
    /// </summary>
    public delegate void LogoutDelegate(uint time, string myString);
    /// <summary>
    /// Raised with the first four numeric parameters of a TRIG line, each cast from short to byte,
    /// and with all zeros when playStop halts playback.
    /// </summary>
    public delegate void PtTrigDelegate(byte pan_mode, byte pan_speed, byte tilt_mode, byte tilt_speed);

    class ComPlayer
    {
        /// <summary>
        /// A line must have between comHeaderNum and comHeaderNum + comParamMaxNum fields, so 2 to
        /// 8 comma-separated fields; "100,TRIG" is the shortest accepted command.
        /// </summary>
        public const int comHeaderNum = 2;  //コマンドヘッダパラメータ数(Time + コマンド)
        public const int comParamMaxNum = 6;//コマンドパラメータ数の最大
        /// <summary>
        /// checkFile and getStartPos both scan indexes 0 through comCommentLine inclusive, so six
        /// lines are examined: a START on the sixth line is found, one on the seventh is not.
        /// </summary>
        public const int comCommentLine = 5;    //コメント行の最大

        /// <summary>
        /// Sentinels in the time argument of LogOut; elapsed milliseconds would need about 49.7
        /// days of playback to reach these values, so they stay apart from the per-second time
        /// messages.
        /// </summary>
        public const uint logOut_LogData = 0xFFFFFFFF;  //ログデータ出力
        public const uint logOut_StopMsg = 0xFFFFFFFE;  //停止メッセージ

        /// <summary>
        /// Restarted by playStart and read by the playback thread; TRIG and STOP times in the file
        /// are absolute milliseconds from that start, not gaps between lines.
        /// </summary>
        private Stopwatch stopWatch = new Stopwatch();  //ストップウォッチ

        /// <summary>
        /// Holds each raw line of the opened file; lines are parsed again each time they are played
        /// rather than stored parsed.
        /// </summary>
        private ArrayList playComList;
        private bool fileOpened = false;            //コマンドファイルのオープン
        private string playFileName = "";           //コマンドファイル名

        private bool playing = false;               //コマンドファイルの再生中
        /// <summary>
        /// True only between a successful playStartPos and the next playStart or playStop;
        /// getPlayStatus checks it before playing.
        /// </summary>
        private bool start_pos = false;

        private ThreadStart threadDelegate;         //ディスパッチャ・キューのサンプル
        private Thread playingComThread;            //再生用スレッド
        /// <summary>
        /// Index of the next line the playback thread parses; it is not advanced past a STOP line,
        /// and playStart resets it to 0 rather than resuming.
        /// </summary>
        private int com_counter = 0;    //コマンドカウンタ
        /// <summary>
        /// Counts lines parsed as PLAY_COM_ERROR during one playback, which includes blank lines
        /// and lines without a numeric first field; the sixth such line ends playback.
        /// </summary>
        private int com_error = 0;      //エラーカウンタ

        //出力用
        private LogoutDelegate logOutHandler = delegate(uint time, string myString)
        {
        };
        /// <summary>
        /// Subscribers are combined onto a handler that starts as an empty delegate, so
        /// logOutHandler can be invoked without a null check even when nobody has subscribed.
        /// </summary>
        public event LogoutDelegate LogOut
        {
            add { logOutHandler += value; }
            remove { logOutHandler -= value; }
        }
        /// <summary>
        /// Starts empty for the same reason as logOutHandler; it is invoked on the playback thread
        /// from ThreadPlaying and on the caller's thread from playStop.
        /// </summary>
        private PtTrigDelegate ptTrigHandler = delegate(byte pan_mode, byte pan_speed, byte tilt_mode, byte tilt_speed)
        {
        };
        public event PtTrigDelegate PtTrig
        {
            add { ptTrigHandler += value; }
            remove { ptTrigHandler -= value; }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ComPlayer()
        {
            // The thread is started once here and runs ThreadPlaying for the object's whole life;
            // playStart and playStop only change its priority and the playing flag.
            threadDelegate = new ThreadStart(ThreadPlaying);
            playingComThread = new Thread(threadDelegate);
            // Lowest while idle, when the loop only polls every 50 ms; playStart raises it to
            // Highest while it busy-waits on the stopwatch.
            playingComThread.Priority = ThreadPriority.Lowest;
            playingComThread.Start();
        }

        /// <summary>
        /// デストラクタ
        /// </summary>
        ~ComPlayer()
        {
            playQuit();
        }

        /// <summary>
        /// 再生終了
        /// </summary>
        public void playQuit()
        {

            playing = false;    //がんがるスレッド動作を終了させる

            // Clearing playing first and sleeping 10 ms lets the thread leave its inner wait loop
            // before Abort is called.
            Thread.Sleep(10);

            //がんがるスレッドを終了させる
            playingComThread.Abort();

        }

        /// <summary>
        /// ファイルのOPEN
        /// </summary>
        /// <returns>オープンに成功したかどうか</returns>
        public bool playOpen()
        {
            // The dialog opens in the folder held by the recFilePath application setting.
            string filePath = get_playFilePath();
            string fileName = "";

            //ファイル名を取得
            fileName = selectFile(filePath);
            // Cancelling the dialog leaves the previously opened file, its fileOpened state and
            // its loaded lines unchanged.
            if (fileName == null)
            {
                return fileOpened;
            }

            //ファイル名をチェック
            bool result = checkFile(fileName);
            if (!result)
            {
                // A file that fails checkFile clears fileOpened but leaves playFileName and
                // playComList from the earlier file.
                fileOpened = false;
                return false;
            }

            //コマンドファイル名を保管
            playFileName = fileName;

            //ファイルを読み出す
            fileOpened = readFile(playFileName);

            if (fileOpened == true)
            {
                logOutHandler(logOut_LogData, "play file opened!" + Environment.NewLine);
                logOutHandler(logOut_LogData, "File name : " + playFileName + Environment.NewLine);
            }

            return fileOpened;
        }

        /// <summary>
        /// オープンされているコマンドファイル名
        /// </summary>
        /// <returns></returns>
        public string getPlayOpenFile()
        {
            if (!fileOpened)
                return "";
            else
                return playFileName;
        }

        /// <summary>
        /// スタート位置取得
        /// </summary>
        /// <param name="pan_pos"></param>
        /// <param name="tilt_pos"></param>
        /// <returns></returns>
        public bool playStartPos(ref short pan_pos, ref short tilt_pos)
        {
            // getStartPos reads playComList, so a file must have been opened first.
            bool result = getStartPos(ref pan_pos, ref tilt_pos);
            start_pos = result;
            return result;
        }

        /// <summary>
        /// 再生スタート
        /// </summary>
        public void playStart()
        {
            // Playback always restarts from the first line with a fresh error count.
            com_counter = 0;
            com_error = 0;
            playingComThread.Priority = ThreadPriority.Highest;
            // The stopwatch is reset and started before playing is set, so the thread never
            // compares line times against a stale elapsed value.
            startStopWatch();
            playing = true;
            // Clearing start_pos makes getPlayStatus report "Playing" instead of "Start Pos.".
            start_pos = false;
        }

        /// <summary>
        /// 再生ストップ
        /// </summary>
        public void playStop()
        {
            stopStopWatch();
            playing = false;
            start_pos = false;
            //中止したら停止トリガを出力
            ptTrigHandler(0, 0, 0, 0);
            playingComThread.Priority = ThreadPriority.Lowest;
        }

        /// <summary>
        /// コマンド再生状態取得
        /// </summary>
        /// <returns>再生状態を表す文字列</returns>
        public string getPlayStatus()
        {
            // The order of checks matters: with a file open, a found start position is reported
            // ahead of the playing state.
            if (!fileOpened)
            {
                return "File not opened";
            }
            else if (start_pos)
            {
                return "Start Pos.";
            }
            else if (playing)
            {
                return "Playing";
            }
            else
            {
                return "Stop";
            }
        }

        /**************************************************/
        /* ストップウォッチ操作                            */
        /* リセットORスタート同時に行う                    */
        /**************************************************/
        public void startStopWatch()
        {
            // Reset followed by Start makes Elapsed count from zero for each playback.
            stopWatch.Reset();
            stopWatch.Start();
        }

        /**************************************************/
        /* ストップウォッチ停止                            */
        /**************************************************/
        public void stopStopWatch()
        {
            stopWatch.Stop();
        }

        /**************************************************/
        /* 経過時間の取得 TimeSpan                         */
        /**************************************************/
        public TimeSpan getStopWatchTs()
        {
            return stopWatch.Elapsed;
        }

        /**************************************************/
        /* 経過時間の取得 Msec単位                         */
        /**************************************************/
        public Int64 getStopWatchMs()
        {
            // Whole milliseconds, compared by the playback thread against each line's time.
            return stopWatch.ElapsedMilliseconds;
        }

        /// <summary>
        /// 再生用フォルダの取得
        /// </summary>
        /// <returns>フォルダ</returns>
        private string get_playFilePath()
        {
            return Properties.Settings.Default.recFilePath;
        }

        /// <summary>
        /// 再生用フォルダの書込み
        /// </summary>
        /// <param name="file_path">フォルダ</param>
        private void set_playFilePath(string file_path)
        {
            Properties.Settings.Default.recFilePath = file_path;
        }

        /// <summary>
        /// 再生するコマンドファイルの選択
        /// </summary>
        /// <param name="default_path">デフォルトのフォルダ</param>
        /// <returns>ファイル名</returns>
        private string selectFile(string default_path)
        {
            //OpenFileDialog クラスのインスタンスを作成
            OpenFileDialog ofd = new OpenFileDialog();

            //[ファイルの種類] ボックスに表示される選択肢を設定
            ofd.Filter = "Sequence File (*.txt)|*.txt|Sequence File (*.csv)|*.csv";

            //初期フォルダを設定し、[ファイルの種類] ボックスの初期値に最初の選択肢を設定する
            ofd.InitialDirectory = default_path;
            // FilterIndex is 1-based, so this selects the *.txt entry.
            ofd.FilterIndex = 1;

            //タイトルを設定する
            ofd.Title = "開くファイルを選択してください";

            //ダイアログボックスを閉じる前に現在のディレクトリを復元するようにする
            ofd.RestoreDirectory = true;

            //ユーザーが存在しないファイルを入力した場合に警告する
            ofd.CheckFileExists = true;

            //ユーザーが存在しないパスを入力した場合に警告するかどうかを指定する値を取得または設定
            ofd.CheckPathExists = true;

            //ダイアログを表示する
            if (ofd.ShowDialog() == DialogResult.OK)
            {
                return ofd.FileName;
            }
            else
            {
                // null tells playOpen the dialog was cancelled.
                return null;
            }
        }

        /// <summary>
        /// コマンドファイルのチェック
        /// </summary>
        /// <param name="fileName">コマンドファイル名</param>
        /// <returns>正しいファイルかどうか</returns>
        private bool checkFile(string fileName)
        {
            if (fileName.Length <= 0)
            {
                logOutHandler(logOut_LogData, "[ERROR] ファイル名が異常です" + Environment.NewLine);
                return false;
            }

            // FileInfoクラス コンストラクタ FileInfo(String)
            // 引数のファイルへのラッパ
            // 指定されたフルパスのパラメータで文字列が所定の形式に準拠していない場合
            // または、あるいは "\"で始まっている場合はSecurityExceptionが返 される。
            FileInfo fileinfo = new FileInfo(fileName);

            if (fileinfo == null)
            {
                logOutHandler(logOut_LogData, "[ERROR] ファイルを開けません" + Environment.NewLine);
                return false;
            }
            if (fileinfo.Exists == false)
            {
                logOutHandler(logOut_LogData, "[ERROR] ファイルが存在しません" + Environment.NewLine);
                return false;

            }
            // An empty file is rejected here before any reading.
            if (fileinfo.Length == 0)
            {
                logOutHandler(logOut_LogData, "[ERROR] ファイルサイズが異常です" + Environment.NewLine);
                return false;

            }

            string comStr = "";              //コマンド1行文字列
            UInt32 time = 0;    //[ms]
            int param_num = 0;   //コマンドの数
            short[] com_param = new short[ComPlayer.comParamMaxNum]; //コマンドの中身

            int comLineCounter = 0;   //コマンド行のカウンタ
            playCmd mode;

            try
            {
                //テキストファイルを読み込む
                using (StreamReader cr = new StreamReader(fileName, Encoding.GetEncoding("Shift_JIS")))
                {
                    //厳密なチェックは諦める。
                    //コメント行が5行以内であること。
                    //1行目を読み込んでコマンド行になっているかどうか調べる。
                    //どれかがOKだったら、OK
                    for (int lineNum = 0; lineNum <= comCommentLine; lineNum++)
                    {
                        // A file shorter than six lines ends the scan at end of file.
                        comStr = cr.ReadLine();
                        if (comStr == null)
                        {
                            break;
                        }
                        mode = parseCom(comStr, ref time, ref param_num, com_param);

                        // STOP and STAT lines count as well as START and TRIG, so a single
                        // recognised command in the first six lines passes; later lines are not
                        // examined.
                        if (mode != playCmd.PLAY_COM_ERROR && mode != playCmd.PLAY_COM_NONE)
                        {
                            comLineCounter++;
                        }
                    }

                }
            }
            //読み出しに失敗したら、エラーメッセージを出す
            catch (Exception)
            {
                // Any exception from opening or reading the file is reported through LogOut as a
                // read failure instead of propagating.
                logOutHandler(logOut_LogData, "[ERROR] ファイル読み込み失敗" + Environment.NewLine);
                return false;
            }

            //コマンド行が一行もなかったらエラー
            if (comLineCounter == 0)
            {
                logOutHandler(logOut_LogData, "[ERROR] コマンドファイルではありません" + Environment.NewLine);
                return false;
            }

            return true;
        }

        /// <summary>
        /// コマンドファイルの読み込み
        /// </summary>
        /// <param name="fileName">コマンドファイル名</param>
        /// <returns>読み込んだかどうか</returns>
        private bool readFile(string fileName)
        {
            string str = "";   //1行文字列

            // The list is created on the first open and reused afterwards.
            if (playComList == null)
                playComList = new ArrayList();

            // Cleared before reading, so a read that fails partway leaves only the lines read so
            // far, with fileOpened then false.
            playComList.Clear();


            //テキストファイルを読み込む
            try
            {
                // Uses the same Shift_JIS decoding as checkFile, so the lines checked are decoded
                // the same way as the lines played.
                using (StreamReader sr = new StreamReader(fileName, Encoding.GetEncoding("Shift_JIS")))
                {
                    //一行ずつ読み込む
                    while ((str = sr.ReadLine()) != null)
                    {
                        // Every line, including comments and blanks, is kept so that com_counter
                        // indexes file lines directly.
                        playComList.Add(str);
                    }
                }
            }
            //読み出しに失敗したら、エラーメッセージを出す
            catch (Exception ex)
            {
                // Unlike checkFile, a failure here is shown in a message box rather than sent
                // through LogOut.
                System.Windows.Forms.MessageBox.Show(ex.Message,
                "ERROR : ファイル読み込み失敗");
                return false;
            }

            return true;
        }


        /// <summary>
        /// ファイルサイズ取得
        /// </summary>
        /// <param name="fileName">ファイル名</param>
        /// <returns>ファイルサイズ</returns>
        private int GetFileLength(string fileName)
        {
            //FileInfoクラス コンストラクタ FileInfo(String)
            //引数のファイルへのラッパ
            //指定されたフルパスのパラメータで文字列が所定の形式に準拠していない場合
            //または、あるいは "\"で始まっている場合はSecurityExceptionが返 される。
            FileInfo fileinfo = new FileInfo(fileName);

            if (fileinfo == null)
            {
                return -1;
            }
            if (fileinfo.Exists == false)
            {
                return -1;
            }
            return (int)fileinfo.Length;
        }


        /// <summary>
        /// コマンドファイルからスタート位置を探す
        /// </summary>
        /// <param name="pan_pos"></param>
        /// <param name="tilt_pos"></param>
        /// <returns>見つかったかどうか</returns>
        private bool getStartPos(ref short pan_pos, ref short tilt_pos)
        {
            UInt32 time = 0;            // * 経過時間 [ms単位] 0 - 86,400,000ms(24h)
            int param_num = 0;          // * より詳細な情報[数値]概ね 0 - 999
            short[] com_param = new short[comParamMaxNum];  // * より詳細な情報[数値]概ね 0 - 999
            bool START_exist = false;   // * スタートコマンドの有無

            // The Count bound stops early for files shorter than six lines.
            for (int i = 0; i <= comCommentLine && i < playComList.Count; i++)
            {
                // time, param_num and com_param are reused across lines, so after the break they
                // hold the START line's values.
                playCmd mode = parseCom((string)playComList[i], ref time, ref param_num, com_param);    //文字列をコマンドに解析

                if (mode == playCmd.PLAY_COM_START)
                {
                    START_exist = true;
                    break;
                }
            }

            if (!START_exist)
            {
                return false;
            }

            // A START line needs at least six parameters, and the fifth and sixth are pan and
            // tilt: "0,START,0,0,0,0,120,-45" gives pan_pos 120 and tilt_pos -45.
            if (param_num >= 6)
            {
                //ここで値をセットする。
                pan_pos = com_param[4];
                tilt_pos = com_param[5];
            }
            else
            {
                // On false, pan_pos and tilt_pos keep the values the caller passed in.
                return false;
            }

            //ログ出力
            logOutHandler(logOut_LogData, String.Format("Start  pan_pos = {0}, tilt_pos = {1}", pan_pos, tilt_pos) + Environment.NewLine);

            return true;
        }

        /// <summary>
        /// コマンド文字列の解析
        /// </summary>
        /// <param name="com_str">文字列</param>
        /// <param name="time">出力 時刻[ms]</param>
        /// <param name="param_num">出力 パラメータ数</param>
        /// <param name="com_param">出力 パラメータ配列</param>
        /// <returns>解析結果</returns>
        public playCmd parseCom(string com_str, ref UInt32 time, ref int param_num, short[] com_param)
        {
            ArrayList strList = new ArrayList();            //文字列リスト

            // Trimming first means leading and trailing whitespace cannot form extra fields.
            string comStr = com_str.Trim();

            strList.Clear();

            // Splits by hand and trims each field; an empty field between commas is kept, but a
            // trailing comma adds none because the loop ends when the remainder is empty. For
            // example, "100, TRIG ,1,2," gives the four fields "100", "TRIG", "1" and "2".
            while (comStr.Length > 0)
            {
                int commaPos = comStr.IndexOf(",");
                if (commaPos < 0)
                {
                    strList.Add(comStr.Trim());
                    comStr = "";
                }
                else
                {
                    strList.Add(comStr.Substring(0, commaPos).Trim());
                    comStr = comStr.Remove(0, commaPos + 1);
                }
            }

            // Counts outside 2..8 are errors; this also rejects empty lines, which produce no
            // fields.
            if (strList.Count < comHeaderNum || strList.Count > (comHeaderNum + comParamMaxNum))
            {
                return playCmd.PLAY_COM_ERROR;
            }

            playCmd mode;

            // Convert.ToUInt32 throws on negatives, decimals and text, which turns such lines into
            // PLAY_COM_ERROR; time is written before the keyword is checked.
            try
            {
                //1個分(時間と型コードを取得)
                time = Convert.ToUInt32(strList[0]);
            }
            catch (Exception)
            {
                return playCmd.PLAY_COM_ERROR;
            }

            // The keyword match is exact and case-sensitive, so "trig" gives PLAY_COM_NONE.
            switch ((string)strList[1])
            {
                case "START":
                    mode = playCmd.PLAY_COM_START;
                    break;
                case "STOP":
                    mode = playCmd.PLAY_COM_STOP;
                    break;
                case "TRIG":
                    mode = playCmd.PLAY_COM_TRIG;
                    break;
                case "STAT":
                    mode = playCmd.PLAY_COM_STAT;
                    break;
                default:
                    // NONE returns before param_num is reset, so the caller still holds the
                    // previous line's param_num and com_param.
                    return playCmd.PLAY_COM_NONE;
            }

            try
            {
                //2個目以降はパラメータ
                param_num = 0;

                int endParam = comHeaderNum + comParamMaxNum;

                // Because the count check already caps fields at 8, this bound always equals
                // strList.Count, and at most six values go into com_param.
                for (int i = comHeaderNum; i < (strList.Count > endParam ? endParam : strList.Count); i++)
                {
                    // Convert.ToInt16 throws outside -32768..32767 or on non-integers; the line is
                    // then an error, but param_num and com_param keep the values converted before
                    // the failure. Entries past param_num are never cleared and keep older values.
                    com_param[param_num] = Convert.ToInt16(strList[i]);
                    param_num++;

                }

            }
            catch (Exception)
            {
                return playCmd.PLAY_COM_ERROR;
            }

            return mode;
        }


        /**************************************************/
        /* 再生用スレッド ThfreadStart版                   */
        /**************************************************/
        private void ThreadPlaying()
        {
            UInt32 time = 0;            // * 経過時間 [ms単位] 0 - 86,400,000ms(24h)
            int param_num = 0;          // * より詳細な情報[数値]概ね 0 - 999
            short[] com_param = new short[comParamMaxNum];    // * より詳細な情報[数値]概ね 0 - 999

            playCmd mode = playCmd.PLAY_COM_NONE;  //移動コマンド
            // -1 makes the first waiting pass send the 0-second tick.
            Int64 logTimePrv = -1;//前回のログ出力時刻
            // Set when a STOP line is parsed and consumed when its time arrives; it is cleared
            // while idle, so a STOP interrupted by playStop does not carry over into the next
            // playback.
            bool stop_flag = false;

            while (true)
            {
                // 再生状態＞再生スタート等の動作を開始
                if (!playing)
                {
                    stop_flag = false;
                    // Idle polling interval; playStart is noticed within about 50 ms.
                    Thread.Sleep(50);
                    continue;
                }

                // 再生位置がファイルの終了＞再生終了
                if (com_counter >= playComList.Count)
                {
                    // At the end of the list a stop notice is sent once and playing is cleared, so
                    // the next pass idles.
                    logOutHandler(logOut_LogData, "end of command file" + Environment.NewLine);
                    if (playing)
                    {
                        logOutHandler(logOut_StopMsg, "");
                        playing = false;
                    }
                    continue;
                }

                // Each line is parsed on this thread when it is reached.
                mode = parseCom((string)playComList[com_counter], ref time, ref param_num, com_param);    //文字列をコマンドに解析

                // コマンドがSTOP
                if (mode == playCmd.PLAY_COM_STOP)
                {
                    stop_flag = true;
                }
                else if (mode == playCmd.PLAY_COM_ERROR)
                {
                    com_error++;
                    // The sixth error line, when com_error reaches 6, ends playback; earlier error
                    // lines are skipped. For example, six blank or comment lines before the first
                    // TRIG stop playback before any trigger.
                    if (com_error > 5)
                    {
                        logOutHandler(logOut_LogData, "[ERROR] コマンドファイルが異常です" + Environment.NewLine);
                        logOutHandler(logOut_StopMsg, "");
                        playing = false;
                        continue;
                    }
                    com_counter++;
                    continue;
                }
                else if (mode == playCmd.PLAY_COM_TRIG)
                {
                }
                else
                {
                    // NONE, START and STAT lines are skipped at once, without waiting for their
                    // time.
                    com_counter++;
                    continue;
                }

                //現在のタイミングにくるまで待つ
                while (playing)
                {
                    // Busy-waits by rechecking the stopwatch on each pass; if playStop clears
                    // playing the loop exits and com_counter stays on the unplayed line.
                    Int64 stopWatchMs = getStopWatchMs();//現在の時刻を記録

                    // Times are absolute, so a line whose time has already passed fires at once;
                    // lines are not reordered, so an earlier time after a later one fires straight
                    // after it.
                    if (time <= stopWatchMs)
                    {
                        if (stop_flag)
                        {
                            // A STOP with exactly two parameters logs them as pan and tilt, and
                            // one with six or more logs the fifth and sixth; other counts log
                            // nothing but still stop.
                            if (param_num == 2)
                            {
                                //Stop  pan_pos = 時間 false,  pan_pos = , tilt_pos =
                                logOutHandler(logOut_LogData, String.Format("Stop({0,7})  pan_pos = {1}, tilt_pos = {2}", time, com_param[0], com_param[1]) + Environment.NewLine);
                            }
                            else if (param_num >= 6)
                            {
                                //Stop  pan_pos = 時間 false,  pan_pos = , tilt_pos =
                                logOutHandler(logOut_LogData, String.Format("Stop({0,7})  pan_pos = {1}, tilt_pos = {2}", time, com_param[4], com_param[5]) + Environment.NewLine);
                            }
                            logOutHandler(logOut_StopMsg, "");
                            playing = false;
                            stop_flag = false;
                            break;
                        }
                        // A TRIG with fewer than four parameters is consumed at its time without
                        // raising PtTrig. The byte casts keep the low 8 bits, so 300 becomes 44
                        // and -1 becomes 255.
                        if (param_num >= 4)
                        {
                            ptTrigHandler((byte)com_param[0], (byte)com_param[1], (byte)com_param[2], (byte)com_param[3]);

                            //trig 出力
                            logOutHandler(logOut_LogData, String.Format("Trig({0,7} : {1,7}) {2}, {3,3}, {4}, {5,3}", time, stopWatchMs, com_param[0], com_param[1], com_param[2], com_param[3]) + Environment.NewLine);
                        }

                        com_counter++;
                        break;

                    }

                    //ログ出力
                    if ((stopWatchMs / 1000) != logTimePrv)
                    {
                        // Sent when the whole-second value changes: at 2003 ms, 2003 / 1000 = 2
                        // differs from 1, so one tick goes out with the elapsed ms as the time
                        // argument and an empty message.
                        logOutHandler((uint)stopWatchMs, "");
                        logTimePrv = (stopWatchMs / 1000);
                    }

                    // OS制限の最小時間
                    Thread.Sleep(0);
                }

            }//while
        }//void

    }
}
