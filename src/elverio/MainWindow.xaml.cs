/*
 * Home window: pressing the left mouse button drags it, its own buttons close or minimize it, and
 * on load it swaps the register and login buttons for account labels when Global.IsLogin is set.
 * Each header button opens a matching checking window and hides this one instead of closing it.
 * Closing and logging out both end the whole process.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace elverio
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑 程序首页
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void 关闭(object sender, RoutedEventArgs e)
        {
            // Environment.Exit ends the process even while hidden windows are still open, and the
            // navigation handlers below leave this window hidden rather than closed.
            Environment.Exit(0);
        }

        private void 最小化(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Only the logged-in case changes anything; a guest keeps the layout declared in XAML.
            if (Global.IsLogin)
            {
                用户名.Visibility = Visibility.Visible;
                到期时间.Visibility = Visibility.Visible;
                退出.Visibility = Visibility.Visible;
                注册.Visibility = Visibility.Hidden;
                登陆.Visibility = Visibility.Hidden;
                用户名.Content = "用户名:" + Global.用户名;
                到期时间.Content = "到期时间:" + Global.到期时间;
            }
        }

        private void _头部事件(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            // Matching is on the exact button text; content that is not a string becomes null and
            // falls through every case, so the click does nothing.
            switch (btn.Content as string)
            {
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
            }
        }

        private void 登陆_Click(object sender, RoutedEventArgs e)
        {
            登陆窗口 登陆窗口 = new 登陆窗口();
            登陆窗口.ShowUpdate += Bind;
            登陆窗口.Show();
            this.Hide();
        }

        public void Bind()
        {
        }

        private void 注册_Click(object sender, RoutedEventArgs e)
        {
            // Process.Start hands the registration URL to the shell to open.
            System.Diagnostics.Process.Start("https://www.domaincheck.example/liebiao/zc.php");
        }

        private void 退出_Click(object sender, RoutedEventArgs e)
        {
            // Logging out does not clear Global; it exits the process just as the close button
            // does.
            Environment.Exit(0);
        }
    }
}
