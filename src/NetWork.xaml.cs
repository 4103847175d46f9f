/*
 * Network settings window whose twelve text boxes bind to the owning Window1 through the grid's
 * DataContext. The constructor gathers the boxes into an array and reads an optional error-dialog
 * caption from the app config. On load, the owner becomes the data context. The button handler
 * checks the boxes in array order and shows the messages of the first box in error. Only when no
 * box is in error does it call setNetWork on the parent.
 */
using System.ComponentModel;
using System.Configuration;
using System.Text;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;

namespace PTX_control
{
    /// <summary>
    /// NetWork.xaml の相互作用ロジック
    /// </summary>
    public partial class NetWork : Window
    {
        #region member variable

        Window1 _parent;
        private string ERROR004 = "Error";
        /// <summary>
        /// The size of 12 matches the twelve assignments in the constructor; a slot left null would
        /// make Validation.GetHasError throw ArgumentNullException.
        /// </summary>
        System.Windows.Controls.TextBox[] textBoxs = new TextBox[12];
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
        public NetWork()
        {
            InitializeComponent();
            textBoxs[0] = textBox1;
            textBoxs[1] = textBox2;
            textBoxs[2] = textBox3;
            textBoxs[3] = textBox4;

            textBoxs[4] = textBox5;
            textBoxs[5] = textBox6;
            textBoxs[6] = textBox7;
            textBoxs[7] = textBox8;
                                        
            textBoxs[8] = textBox9;
            textBoxs[9] = textBox10;
            textBoxs[10] = textBox11;
            textBoxs[11] = textBox12;

            // ERROR004 keeps its default caption of "Error" unless the config file has a key with
            // that name.
            if (ConfigurationManager.AppSettings["ERROR004"] != null)
            {
                ERROR004 = ConfigurationManager.AppSettings["ERROR004"].ToString();
            }
        }

        /// <summary>
        /// ロード
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            _parent = Window.GetWindow(Owner) as Window1;

            // Every binding inside myGrid without its own source now resolves its paths against
            // the parent Window1.
            myGrid.DataContext = _parent;
        }
        #endregion

        /// <summary>
        /// Returns true after showing one message box for the first box that has validation errors;
        /// the box lists each error's content followed by ", ". Returns false when no box has
        /// errors, so later boxes go unreported until the first one is fixed.
        /// </summary>
        private bool ValidationErrorCheck()
        {
            //デフォルトのエラーテンプレートを用いる場合には、下のようにして判定できます。
            foreach (TextBox tb in textBoxs)
            {
                bool hasError = Validation.GetHasError(tb);
                // Built fresh for each box, so messages from different boxes never mix.
                StringBuilder str = new StringBuilder();
                if (hasError)
                {

                    var errors = Validation.GetErrors(tb);

                    foreach (var err in errors)
                    {
                        str.AppendFormat("{0}, ", err.ErrorContent);
                    }
                    MessageBox.Show(str.ToString(),ERROR004);
                    return hasError;
                }
            }
            return false;
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            if (ValidationErrorCheck())
            { 
                return; 
            }
            
            // Reached only when no box currently carries a validation error.
            _parent.setNetWork();
        }
    }
}
