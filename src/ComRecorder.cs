/*
 * Records pan and tilt command lines to a text file, each stamped with the milliseconds since
 * recording began. recPrepare opens a new file in the folder held in the application settings,
 * recStart resets and starts the stopwatch, recItem appends formatted lines, and recStop closes
 * the file and stops the watch. Lines passed to recItem before recPrepare succeeds, or after
 * recStop, are dropped. getRecStatus reports one of three states from the two flags.
 */
using System;
using System.Text;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics; //始動時間の計測用

namespace PTX_control
{
    /// <summary>
    /// パン・チルトコマンドのファイル操作用
    /// </summary>
    class ComRecorder
    {
        /// <summary>
        /// Writer for the open file; it is null when no file is open, and the write, flush and
        /// close helpers do nothing in that case.
        /// </summary>
        private StreamWriter sw;

        /// <summary>
        /// Set only when OpenFile succeeds and cleared by recStop; recItem checks it before writing
        /// anything.
        /// </summary>
        private bool fileOpened = false;    //ファイルオープン

        /// <summary>
        /// Timestamps come from this watch, which recStart resets to zero.
        /// </summary>
        private Stopwatch stopWatch = new Stopwatch();  //ストップウォッチ
        private string recFileName = "";

        private bool recording = false;

        public void recPrepare()
        {
            // The name comes from the current time, so each recPrepare call opens a different file
            // unless two calls fall in the same second.
            recFileName = createFileName();

            string fileName = get_recFilePath() + '\\' + recFileName;
            // If opening fails, OpenFile has already shown the error, and fileOpened stays false.
            bool opened = OpenFile(fileName);
            if (opened)
            {
                fileOpened = true;
            }
        }

        /// <summary>
        /// レコーディング開始
        /// </summary>
        public void recStart()
        {
            startStopWatch();
            recording = true;
        }

        /// <summary>
        /// レコーディング停止
        /// </summary>
        public void recStop()
        {
            // The file is closed only if one was opened; the stopwatch is stopped in every case
            // and keeps its last value until the next recStart.
            if (fileOpened)
            {
                CloseFile();
                fileOpened = false;
            }

            stopStopWatch();
            recording = false;
        }

        /// <summary>
        /// レコーディング （fileopenされてない場合は何もしない 
        /// </summary>
        /// <param name="time">記録時刻　-1の場合算出する</param>
        /// <param name="str">記録アイテム</param>
        public void recItem(Int64 time, string str)
        {
            if (!fileOpened)
                return;

            // A time of -1 asks for the stopwatch reading; any other value is written unchanged.
            // For example, time 1000 with "START,-2000,-1000" writes "   1000, START,-2000,-1000":
            // {0,7} right-aligns the number in seven characters, and longer numbers are not cut.
            if (time == -1)
            {
                time = getStopWatchMs();
            }

            //フォーマットと付け足し
            //時刻[ms単位],コマンドコード,パラメータ,パラメータ,・・・,パラメータ(例：1000,START,-2000,-1000)
            WriteFile(String.Format("{0,7}, ", time) + str + Environment.NewLine);
        }

        /// <summary>
        /// ファイル書き出し
        /// </summary>
        public void recFlush()
        {
            Int64 stopWatchMs;

            // The stopwatch is read before and after the flush to print how long the flush took;
            // while the watch is stopped, both reads are equal and the printed time is 0.
            stopWatchMs = getStopWatchMs();
            FlushFile();

            Int64 stopWatchMs2;
            stopWatchMs2 = getStopWatchMs();

            System.Console.WriteLine("sw flush time = " + (stopWatchMs2 - stopWatchMs).ToString());
        }

        /// <summary>
        /// 記録するフォルダの選択
        /// </summary>
        public void recFolderSel()
        {
            // The dialog opens at the stored folder, and the setting is replaced only when the
            // user confirms a choice.
            string filePath = get_recFilePath();
            filePath = selectFolder(filePath);
            if (filePath != null)
            {
                set_recFilePath(filePath);
            }
        }

        /// <summary>
        /// コマンド記録状態取得
        /// </summary>
        /// <returns>記録状態を表す文字列</returns>
        public string getRecStatus()
        {
            // fileOpened is checked first, so recStart without an open file still reports "Stop".
            if (!fileOpened)
            {
                return "Stop";
            }
            else if (recording)
            {
                return "Recording";
            }
            else
            {
                return "Pre Rec.";
            }
        }

        /**************************************************/
        /* ストップウォッチ操作                            */
        /* リセットORスタート同時に行う                    */
        /**************************************************/
        public void startStopWatch()
        {
            // Reset comes before Start so each recording counts from zero instead of adding to the
            // last run.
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
            // Whole milliseconds; the fraction is dropped.
            return stopWatch.ElapsedMilliseconds;
        }

        /// <summary>
        /// 記録用フォルダの取得
        /// </summary>
        /// <returns>フォルダ</returns>
        private string get_recFilePath()
        {
            // The setting is read on every call, so a folder picked by recFolderSel applies to the
            // next recPrepare.
            return Properties.Settings.Default.recFilePath;
        }

        /// <summary>
        /// 記録用フォルダの書込み
        /// </summary>
        /// <param name="file_path">フォルダ</param>
        private void set_recFilePath(string file_path)
        {
            Properties.Settings.Default.recFilePath = file_path;
        }

        /// <summary>
        /// 記録するコマンドファイル名の作成
        /// </summary>
        /// <returns>ファイル名（パス無し）</returns>
        private string createFileName()
        {
            //ファイル名作成（現在時刻から）
            return "ptx" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".txt";
        }

        /// <summary>
        /// 記録するフォルダの選択
        /// </summary>
        /// <param name="default_path">デフォルトのフォルダ</param>
        /// <returns>選択したフォルダ</returns>
        private string selectFolder(string default_path)
        {
            //フォルダ参照ダイアログクラスのインスタンスを作成
            FolderBrowserDialog fbd = new FolderBrowserDialog();

            //フォルダ参照ダイアログの説明を設定
            fbd.Description = "記録データを保存するフォルダを指定してください";

            //ルートフォルダを指定する
            //デフォルトでDesktop
            fbd.RootFolder = Environment.SpecialFolder.Desktop;

            //最初に選択するフォルダを指定する
            //RootFolder以下にあるフォルダである必要がある
            fbd.SelectedPath = default_path;

            //ユーザーが新しいフォルダを作成できるようにする
            //デフォルトでTrue
            fbd.ShowNewFolderButton = true;

            //ダイアログを表示する
            if (fbd.ShowDialog() == DialogResult.OK)
            {
                Console.WriteLine(fbd.SelectedPath);
                // Returns null on Cancel so the caller can keep the old folder.
                return fbd.SelectedPath;
            }
            else
            {
                return null;
            }
        }



        /// <summary>
        /// ファイルオープン
        /// </summary>
        /// <param name="fileName">ファイル名</param>
        /// <returns>オープンできたかどうか</returns>
        private bool OpenFile(string fileName)
        {
            //1.テキストファイルに書き込む
            try
            {
                // The file is opened in append mode, so reopening the same name adds to it instead
                // of overwriting; text is written as Shift_JIS.
                sw = new StreamWriter(fileName, true, Encoding.GetEncoding("Shift_JIS"));

            }
            //オープンに失敗したら、エラーメッセージを出す
            catch (Exception ex)
            {
                // Any open error is shown to the user and turned into false; it is not thrown.
                System.Windows.Forms.MessageBox.Show(ex.Message,
                "ERROR : ログファイルのオープン失敗");
                return false;
            }
            return true;
        }

        /// <summary>
        /// ファイルクローズ
        /// </summary>
        private void CloseFile()
        {
            if (sw != null)
            {
                sw.Close();
                // Cleared so later Write, Flush or Close calls do nothing.
                sw = null;
            }
        }

        /// <summary>
        /// ファイルへの記録
        /// </summary>
        /// <param name="str"></param>
        private void WriteFile(string str)
        {
            if (sw != null)
            {
                // The writer buffers text; it reaches the file on recFlush or when the file is
                // closed.
                sw.Write(str);
            }
        }

        /// <summary>
        /// ファイルへの書き出し
        /// </summary>
        private void FlushFile()
        {
            if (sw != null)
            {
                sw.Flush();
            }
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
            // -1 means the file does not exist, which keeps it apart from an empty file of length
            // 0.
            if (fileinfo.Exists == false)
            {
                return -1;
            }
            return (int)fileinfo.Length;
        }
    }
}
