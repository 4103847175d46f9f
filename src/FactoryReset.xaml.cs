/*
 * Confirmation dialog that sends a factory-reset command through ObleDor.Lanviza_Cmd and then
 * closes itself when a 15-second progress animation ends. The constructor stores the reset mode
 * and shows the system warning icon. OK disables both buttons, issues the command and starts the
 * animation. The ValueChanged handler sets DialogResult to true when the bar reaches 100. Cancel
 * sets DialogResult to false before anything is sent.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace PTX_control
{
    /// <summary>
    /// FactoryReset.xaml の相互作用ロジック
    /// </summary>
    public partial class FactoryReset : Window
    {
        #region member variable

        Window1 _parent;
        /// <summary>
        /// True when the dialog was built with normal set; it picks the mode byte sent in
        /// btn_Ok_Click.
        /// </summary>
        bool rst_mode;
        #endregion

        #region PropertyChanged Member

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
        #endregion

        #region ウィンドウイベント

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public FactoryReset(bool normal)
        {
            InitializeComponent();

            rst_mode = normal;

            #region ダイアログ上のアイコン設定
            System.Drawing.Icon DIcon = System.Drawing.SystemIcons.Warning;
            // Converts the GDI+ warning icon's handle into a WPF BitmapSource so the Image control
            // can display it.
            BitmapSource DIconBit = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(DIcon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions()); image1.Source = DIconBit;
            #endregion

            // Stays hidden until OK is pressed, so the bar appears only while the reset runs.
            progressBar1.Visibility = System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// ロード
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Owner is resolved on load; the as-cast leaves _parent null when the owner is not a
            // Window1.
            _parent = Window.GetWindow(Owner) as Window1;
        }

        private void btn_Ok_Click(object sender, RoutedEventArgs e)
        {
            // The buttons are disabled before the command goes out, so a second click cannot
            // resend it and the dialog cannot be cancelled mid-reset.
            btn_OK.IsEnabled = false;
            btn_Cancel.IsEnabled = false;
            progressBar1.Visibility = System.Windows.Visibility.Visible;

            // The mode byte is 0 when rst_mode is true and 16 otherwise.
            ObleDor.Lanviza_Cmd.factory_reset((byte)(rst_mode ? 0 : 16));

            DoubleAnimation ScrollAnimation = new DoubleAnimation();
            ScrollAnimation.From = 0;
            ScrollAnimation.To = 100;
            ScrollAnimation.Duration =
                new Duration(TimeSpan.FromSeconds(15));
            ScrollAnimation.AutoReverse = false;
            // The animation makes one 0-to-100 pass over 15 seconds, and every value it sets
            // raises progressBar1_ValueChanged.
            ScrollAnimation.RepeatBehavior = new RepeatBehavior(1);

            //Animation start
            progressBar1.BeginAnimation(RangeBase.ValueProperty, ScrollAnimation);

        }

        /// <summary>
        /// Cancel Button.
        /// </summary>
        private void btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
        private void progressBar1_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Only the animation's final value, exactly 100.0, matches. Setting DialogResult then
            // closes the dialog when it was opened with ShowDialog.
            if(e.NewValue .Equals (100.0))
            {
                this.DialogResult = true;
            }
        }

        #endregion
    }

}
