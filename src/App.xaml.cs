using System;
using System.Windows;

namespace PTX_control
{
    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>
    public class App : Application
    {
        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            this.StartupUri = new System.Uri("Window1.xaml", System.UriKind.Relative);
        }

        /// <summary>
        /// アプリケーションのメイン エントリ ポイントです。
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.STAThreadAttribute()]
        public static void Main()
        {
            SplashScreen ss = new SplashScreen("img/ptx_splash.gif");
            ss.Show(true);
            var app = new PTX_control.App();
            app.InitializeComponent();
            app.Run();
        }
    }
}
