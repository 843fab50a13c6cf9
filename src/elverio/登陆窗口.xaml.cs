/*
 * A borderless login window: the login button trims both text fields and asks the SOAP service
 * client to check them. On success it fills the shared static Global state with the credentials, a
 * hash-derived key, and the account name, expiry and level-based limits read from the returned
 * user table. It then raises ShowUpdate, opens the main window and hides itself. Three static
 * switch helpers map a membership level string to an export flag and two numeric limits. Header
 * buttons pick a target window by their Content text.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using elverio.ServiceApi;

namespace elverio
{
    /// <summary>
    /// 登陆窗口.xaml 的交互逻辑
    /// </summary>
    public partial class 登陆窗口 : Window
    {
        /// <summary>
        /// A new client is created on each login attempt and closed on both outcomes, so this field
        /// only refers to the latest one.
        /// </summary>
        private elverio.ServiceApi.apiSoapClient client;

      
            ///委托定义
            public delegate void DisplayUpdate();
            ///事件定义
            public event DisplayUpdate ShowUpdate;
            
        public 登陆窗口()
        {
           
            InitializeComponent();

        }


        /// <summary>
        /// 最上方工具栏的鼠标事件  允许按住拖动
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left button to be held down, which this handler guarantees
            // because it runs on left-button-down.
            this.DragMove();
            //把窗口标题栏的按下事件设置为拖动窗口方法 
            //也就是让窗口可以跟随鼠标位置移动
        }

        private void 关闭(object sender, RoutedEventArgs e)
        {
            // Ends the whole process with code 0, so windows that were only hidden end with it.
            Environment.Exit(0);
        }

        private void 最小化(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void 首页_Click(object sender, RoutedEventArgs e)
        {
            MainWindow mainWindow = new MainWindow();
            mainWindow.Show();
            // Hide rather than Close keeps this window instance alive while the new main window is
            // shown.
            this.Hide();
        }

        private void 用户登陆_Click(object sender, RoutedEventArgs e)
        {
            client = new apiSoapClient();
            // Name and Pass are text controls from the XAML, and both values are trimmed of
            // surrounding whitespace before they are sent.
            var Name = this.Name.Text.Trim();
            var Pass = this.Pass.Text.Trim();
            if (client.IsLogin(Name, Pass))
            {
                MainWindow mainWindow = new MainWindow();
                Global.IsLogin = true;
                Global.Name = Name;
                Global.Pass = Pass;
                // The key hashes the plain concatenation, so a name of "a" and a password of "bc"
                // hash the string "abc".
                Global.Key = GetMd5Hash(Name + Pass);

                // GetUser returns a DataSet, and the lines below read only the first row of its
                // first table, so they expect at least one row.
                var re = client.GetUser(Name);
                client.Close();

                Global.用户名 = re.Tables[0].Rows[0]["账号"].ToString();
                Global.到期时间 = re.Tables[0].Rows[0]["到期时间"].ToString();
                Global.导出 = 登陆窗口.DaoChu(re.Tables[0].Rows[0]["级别"].ToString());
                Global.数量 = 登陆窗口.ShuShuLiang(re.Tables[0].Rows[0]["级别"].ToString());
                Global.次数 = 登陆窗口.CiShu(re.Tables[0].Rows[0]["级别"].ToString());

                // Raised after Global is filled, so subscribers see the new login state. It is
                // also raised before the main window is shown.
                ShowUpdate();
                mainWindow.Show();
                this.Hide();
            }
            else
            {
                client.Close();
                MessageBox.Show("登陆失败");
            }
        }

        /// <summary>
        /// Gives true for 普通会员, 高级会员 and 钻石会员. Gives false for 注册会员 and for any other string,
        /// including an unknown level.
        /// </summary>
        public static Boolean DaoChu(string 会员级别)
        {
            switch (会员级别)
            {
                case "注册会员":
                    return false;

                case "普通会员":
                    return true;

                case "高级会员":
                    return true;

                case "钻石会员":
                    return true;

                default:
                    return false;
            }
        }
        /// <summary>
        /// Gives 300 for 注册会员, 1000 for 普通会员 and int.MaxValue for the two higher levels. An
        /// unrecognised level gets 0.
        /// </summary>
        public static int ShuShuLiang(string 会员级别)
        {
            switch (会员级别)
            {
                case "注册会员":
                    return 300;

                case "普通会员":
                    return 1000;

                case "高级会员":
                    return int.MaxValue;

                case "钻石会员":
                     return int.MaxValue;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Gives 300 for 注册会员 and int.MaxValue for the other three named levels. An unrecognised
        /// level gets 0, the same default as ShuShuLiang.
        /// </summary>
        public static int CiShu(string 会员级别)
        {
            switch (会员级别)
            {
                case "注册会员":
                    return 300;

                case "普通会员":
                    return int.MaxValue;

                case "高级会员":
                    return int.MaxValue;

                case "钻石会员":
                    return int.MaxValue;
                default:
                    return 0;
            }
        }


        /// <summary>
        /// A null input returns null. Otherwise the UTF-8 bytes are hashed, and each of the 16
        /// digest bytes becomes two lowercase hex digits, which gives a 32-character string.
        /// </summary>
        public static string GetMd5Hash(string input)
        {
            // Convert the input string to a byte array and compute the hash. 
            if (input == null) return null;
            System.Security.Cryptography.MD5 md5Hash = System.Security.Cryptography.MD5.Create();
            byte[] data = md5Hash.ComputeHash(Encoding.UTF8.GetBytes(input));
            StringBuilder sBuilder = new StringBuilder();

            for (int i = 0; i < data.Length; i++)
            {
                // "x2" pads each byte to two digits, so a byte of 10 becomes "0a" and the length
                // stays fixed.
                sBuilder.Append(data[i].ToString("x2"));
            }

            return sBuilder.ToString();
        }

        private void _头部事件(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            Console.WriteLine(btn.Content);
            // Matches on the button's Content text. Content that matches no case, or is not a
            // string, falls to the default branch and does nothing.
            switch (btn.Content as string)
            {
                case "首页":
                    MainWindow mainWindow = new MainWindow();
                    mainWindow.Show();
                    this.Hide();
                    break;
                case "备案检测":
                    备案检测 备案检测 = new 备案检测();
                    备案检测.Show();
                    this.Hide();
                    break;
                case "微信检测":
                    微信检测 微信检测 = new 微信检测();
                    微信检测.Show();
                    this.Hide();
                    break;
                case "QQ检测":
                    QQ检测 qq检测 = new QQ检测();
                    qq检测.Show();
                    this.Hide();
                    break;
                case "域名监控":
                    域名监控 域名监控 = new 域名监控();
                    域名监控.Show();
                    this.Hide();
                    break;
                case "认证域名检测":
                    认证检测 认证检测 = new 认证检测();
                    认证检测.Show();
                    this.Hide();
                    break;
                default:
                    break;
            }
        }

        private void 注册_Click(object sender, RoutedEventArgs e)
        {
            // Opens the registration page address through Process.Start, and the login window
            // stays as it is.
            System.Diagnostics.Process.Start("https://www.obvino.com/liebiao/zc.php");

        }
    }
}
