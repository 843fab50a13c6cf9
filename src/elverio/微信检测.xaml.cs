/*
 * Window that sends an imported list of domains, one at a time, to the remote WX check and sorts
 * the domains by the status that comes back. The import step fills a three-column DataTable that
 * the list view shows. 开始检测_Click then starts a background thread that queries each row. On the UI
 * thread, that thread writes the status into the third column, adds the domain to _未拦截 or _已拦截,
 * and calls Bind to redraw the counts. 运行锁 stays true while the thread runs and blocks navigation
 * and re-import; 运行状态 is the stop flag the thread polls. The export buttons write either list to a
 * text file.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.IO;
using System.Threading;
using Newtonsoft;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Schema;
using elverio.ServiceApi;
using IPVOD.Hotel.Remoting;

namespace elverio
{
    /// <summary>
    /// 微信检测.xaml 的交互逻辑
    /// </summary>
    public partial class 微信检测 : Window
    {
        /// <summary>
        /// Created in Window_Loaded and used by the checking thread for every row.
        /// </summary>
        apiSoapClient client;
         /// <summary>
         /// The paragraphs are kept as fields so that Bind can clear and refill the same block on
         /// each call instead of adding a new one.
         /// </summary>
         Paragraph paragraph=new Paragraph();
        Paragraph paragraph1 = new Paragraph();
        //提供内存里的数据库表（DataTable）
        DataTable DataTable = new DataTable("ds");
        //未拦截
        ArrayList _未拦截 = new ArrayList();
        //已拦截
        ArrayList _已拦截 = new ArrayList();
        //运行状态
        bool 运行状态 = false;
        //运行锁
        bool 运行锁 = false;
        public 微信检测()
        {
            InitializeComponent();
        }

        private void _头部事件(object sender, RoutedEventArgs e)
        {
            // While 运行锁 is set the checking thread is still running, so leaving this window is
            // refused.
            if (运行锁)
            {
                MessageBox.Show("请先停止业务");
                return;
            }
            Button _button = sender as Button;
            Console.WriteLine(_button.Content);
            // Matches on the button's visible caption, and captions that match no case do nothing.
            // Each case opens a new window and only hides this one, so this instance stays alive.
            switch (_button.Content)
            {
                case "首页":
                    MainWindow m = new MainWindow();
                    m.Show();
                    this.Hide();
                    break;
                case "备案检测":
                    备案检测 b = new 备案检测();
                    b.Show();
                    this.Hide();
                    break;
                case "微信检测":
                    微信检测 w = new 微信检测();
                    w.Show();
                    this.Hide();
                    break;
                case "QQ检测":
                    QQ检测 Q = new QQ检测();
                    Q.Show();
                    this.Hide();
                    break;
                case "域名监控":
                    域名监控 y = new 域名监控();
                    y.Show();
                    this.Hide();
                    break;
                case "认证域名检测":
                    认证检测 f = new 认证检测();
                    f.Show();
                    this.Hide();
                    break;
            }
        }
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }
        private void 关闭(object sender, RoutedEventArgs e)
        {
            // Ends the whole process, including any checking thread that is still running.
            Environment.Exit(0);
        }
        private void 最小化(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            client = new apiSoapClient();
            // Logged-in users see their name, expiry and logout; the login and register controls
            // are hidden.
            if (Global.IsLogin == true)
            {
                用户名.Visibility = Visibility.Visible;
                到期时间.Visibility = Visibility.Visible;
                退出.Visibility = Visibility.Visible;
                注册.Visibility = Visibility.Hidden;
                登陆.Visibility = Visibility.Hidden;
                用户名.Content = "用户名:" + Global.用户名;
                到期时间.Content = "到期时间:" + Global.到期时间;
            }
            // Bind runs last so the counters, and the limit note for guests, appear as soon as the
            // window opens.
            Bind();
        }
        /// <summary>
        /// Redraws the status text: the limit note in RichTextBox for a guest, and the current
        /// counts of both lists in RichTextBox1. For example, 3 normal and 1 blocked gives 未拦截（3)
        /// 已拦截（1). It is called on load, through the Dispatcher after each checked row, and when
        /// the login window raises ShowUpdate, so it must run on the UI thread.
        /// </summary>
        public void Bind()
        {
            if (Global.IsLogin == true) { }
            else
            {
               
                paragraph.Inlines.Clear();
                paragraph.Inlines.Add(new Run() { Text = "您是未注册用户 每天只能查询100条", Foreground = Brushes.White });
                // The Contains check stops repeated calls from adding the same paragraph to the
                // document twice.
                if (!RichTextBox.Document.Blocks.Contains(paragraph))
                    RichTextBox.Document.Blocks.Add(paragraph);
            }
           
            paragraph1.Inlines.Clear();
            paragraph1.Inlines.Add(new Run() { Text = "未拦截（", Foreground = Brushes.Blue });
            paragraph1.Inlines.Add(new Run() { Text = _未拦截.Count.ToString(), Foreground = Brushes.Blue });
            paragraph1.Inlines.Add(new Run() { Text = ")", Foreground = Brushes.Blue });
            paragraph1.Inlines.Add(new Run() { Text = "      已拦截（", Foreground = Brushes.Blue });
            paragraph1.Inlines.Add(new Run() { Text = _已拦截.Count.ToString(), Foreground = Brushes.Red });
            paragraph1.Inlines.Add(new Run() { Text = ")", Foreground = Brushes.Blue });
            // Same guard for the counter paragraph, which Bind rebuilds on every call.
            if (!RichTextBox1.Document.Blocks.Contains(paragraph1))
                RichTextBox1.Document.Blocks.Add(paragraph1);
        }
        private void 导出未拦截的_Click(object sender, RoutedEventArgs e)
        {
            // Export only runs when Global.导出 is true; otherwise a message is shown.
            if (Global.导出==true)
            {
                Microsoft.Win32.SaveFileDialog s = new Microsoft.Win32.SaveFileDialog();
                s.Filter = "txt files   (*.txt)|*.txt";
                s.FilterIndex = 2;
                s.RestoreDirectory = true;
                if (s.ShowDialog() == true)
                {
                    var str = s.FileName;
                    Console.Write(str);
                    // Each domain is appended through its own Write call, so choosing an existing
                    // file adds lines to its end rather than replacing it.
                    foreach (var i in _未拦截)
                    {
                        Write(i.ToString(), str);
                    }
                }
            }
            else
            {
                MessageBox.Show("此功能是会员专属，如需请升级会员");
            }
        }

        private void 导出已拦截的_Click(object sender, RoutedEventArgs e)
        {
            if (Global.导出 == true)
            {
                Microsoft.Win32.SaveFileDialog s = new Microsoft.Win32.SaveFileDialog();
                s.Filter = "txt files   (*.txt)|*.txt";
                s.FilterIndex = 2;
                s.RestoreDirectory = true;
                if (s.ShowDialog() == true)
                {
                    var str = s.FileName;
                    Console.Write(str);
                    foreach (var i in _已拦截)
                    {
                        Write(i.ToString(), str);
                    }
                }
            }
            else
            {
                MessageBox.Show("此功能是会员专属，如需请升级会员");
            }
        }

        /// <summary>
        /// Opens the file in append mode with the system default code page, writes one
        /// CRLF-terminated line and closes the file. Write errors are swallowed, but a failure to
        /// open the file is thrown to the caller.
        /// </summary>
        public static void Write(string Body, string strPath)
        {
            StreamWriter sw = new StreamWriter(strPath, true, Encoding.Default);
            try
            {
                sw.Write(Body + "\r\n");
            }
            catch
            {
            }
            finally
            {
                sw.Close();
            }
        }

        private void 左侧导航事件(object sender, RoutedEventArgs e)
        {
            Button _button = sender as Button;
            // Dispatches on the button's Name rather than its caption; the empty cases do nothing.
            switch (_button.Name)
            {
                case "批量导入域名":
                    if (运行锁)
                    {
                        MessageBox.Show("请先停止业务");
                        return;
                    }
                    // Clearing both lists and the table resets the counters before new rows
                    // arrive. The columns are rebuilt in this order because rows are filled and
                    // updated by index 0, 1 and 2.
                    _已拦截.Clear();
                    _未拦截.Clear();
                    DataTable.Columns.Clear();
                    DataTable.Rows.Clear();
                    DataTable.Clear();
                    //整理数据
                    DataColumn dc1 = new DataColumn("备注");
                    DataColumn dc2 = new DataColumn("域名列表");
                    DataColumn dc3 = new DataColumn("是否被拦截");
                    DataTable.Columns.Add(dc1);
                    DataTable.Columns.Add(dc2);
                    DataTable.Columns.Add(dc3);

                    //导入数据
                    Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
                    dialog.DefaultExt = ".txt";
                    dialog.Filter = "txt file|*.txt";


                    if (dialog.ShowDialog() == true)
                    {
                        string strTxT = dialog.FileName.ToString();
                        StreamReader _reader = new StreamReader(strTxT);
                        string line = "";
                        while ((line = _reader.ReadLine()) != null)
                        {
                            // A line such as remark----domain puts the remark in column 0 and the
                            // domain in column 1, and any text after a second separator is
                            // dropped. A line without the separator gets a default remark, with
                            // the whole line, even an empty one, as the domain.
                            if (line.Contains("----"))
                            {
                                string[] words = line.Split(new string[] { "----" }, StringSplitOptions.None);
                                DataRow dr = DataTable.NewRow();
                                dr[0] = words[0].ToString();
                                dr[1] = words[1].ToString();
                                dr[2] = "";
                                DataTable.Rows.Add(dr);
                            }
                            else
                            {
                                DataRow dr = DataTable.NewRow();
                                dr[0] = "未备注";
                                dr[1] = line;
                                dr[2] = "";
                                DataTable.Rows.Add(dr);
                            }
                            // The cap is checked after each row is added. With Global.数量 = 100,
                            // reading stops once the 100th row is in, and the rest of the file is
                            // ignored.
                            if (DataTable.Rows.Count == (Global.数量))
                            {
                                break;
                            }
                        }
                        _reader.Close();
                    }
                    // The table is bound even when the dialog was cancelled, and the view then
                    // shows the emptied table.
                    listView1.ItemsSource = DataTable.DefaultView;
                    break;
                case "导入格式下载":

                    break;
                case "导出企业备案":

                    break;
                case "导出个人备案":

                    break;
                case "导出从未备案":

                    break;
                case "会员介绍":
                    // These buttons open addresses held in Global with the system's default
                    // handler.
                    System.Diagnostics.Process.Start(Global.会员介绍);
                    break;
                case "服务项目":
                    System.Diagnostics.Process.Start(Global.服务项目);
                    break;
                case "软件市场":
                    System.Diagnostics.Process.Start(Global.软件市场);
                    break;
                case "联系我们":
                    System.Diagnostics.Process.Start(Global.联系我们);
                    break;
                case "帮助资讯":
                    System.Diagnostics.Process.Start(Global.帮助资讯);
                    break;
                case "备案域名":
                    System.Diagnostics.Process.Start(Global.备案域名);
                    break;
                case "域名认证":
                    System.Diagnostics.Process.Start(Global.域名认证);
                    break;
                case "api接口":
                    System.Diagnostics.Process.Start(Global.api接口);
                    break;
                case "订制服务":

                    System.Diagnostics.Process.Start(Global.订制服务);
                    break;
            }
        }
        //实例化ini
        IniFile Ini = new IniFile(Environment.GetFolderPath(Environment.SpecialFolder.Favorites) + "/Config.ini");
        //运行次数
        int i = 0;
        private void 开始检测_Click(object sender, RoutedEventArgs e)
        {
            if (DataTable.Rows.Count == 0)
            {
                MessageBox.Show("骚年！先导入数据吧");
            }
            else
            {
                // The same button starts and stops the check; its caption tells which state the
                // window is in.
                if (开始检测.Content.ToString() == "开始检测")
                {
                    // After a stop, the thread finishes its current row before it clears 運行锁, and
                    // a new start during that gap is refused.
                    if (运行锁)
                    {
                        MessageBox.Show("请稍后 上一个任务还正在停止");
                        return;
                    }
                    运行锁 = true;
                    运行状态 = true;
                    开始检测.Content = "停止检测";
                    
                   
                }
                else
                {
                    // Stopping only clears the flag. The thread sees it after the row it is
                    // working on and then clears 运行锁 itself.
                    运行状态 = false;
                    开始检测.Content = "开始检测";
                    
                    return;
                }
               
                
                    // Stores the current row index as today's count and reads it back, so s equals
                    // i. For example, with i = 120 and Global.次数 = 100 the run is refused.
                    Ini.IniWriteValue("Wx", DateTime.Now.ToString("d"), i.ToString());
                    int s = int.Parse(Ini.IniReadValue("Wx", DateTime.Now.ToString("d")));
                
                if (s > Global.次数)
                {
                    运行锁 = false;
                    // Puts the caption back so the next click is treated as a start.
                    this.Dispatcher.Invoke(new Action(() => 开始检测.Content = "开始检测"));
                    MessageBox.Show("您今天次数已经用完，待明天程序重新重置，或者升级成为会员");
                }
                else
                {
                    Thread th = new Thread(() =>
                    {
                        for (; i < DataTable.Rows.Count; i++)
                        {
                            // One-second pause before every request, so 100 rows take at least 100
                            // seconds.
                            Thread.Sleep(1000);
                            string ss = DataTable.Rows[i]["域名列表"].ToString();
                            Console.WriteLine(i + ss);
                            var value = client.WX(Global.Key,"http://" + ss);
                            if (value=="null")
                            {
                                运行锁 = false;
                                this.Dispatcher.Invoke(new Action(() => 开始检测.Content = "开始检测"));
                                MessageBox.Show("服务器出错");
                                return;
                            }
                            JObject jo = JsonConvert.DeserializeObject(value) as JObject;
                            var text = jo["Text"].ToString();

                            // 列表视图绑定着表格 导出读着列表 都在UI线程中改
                            this.Dispatcher.Invoke(new Action(() =>
                            {
                                // Dispatcher.Invoke waits for this delegate, so i still points at
                                // the row just queried when it runs. Statuses other than 正常 and 屏蔽
                                // are written to the table but counted in neither list.
                                DataTable.Rows[i][2] = text;
                                if (text == "正常")
                                {
                                    _未拦截.Add(ss);
                                }
                                if (text == "屏蔽")
                                {
                                    _已拦截.Add(ss);
                                }
                            }));
                            Action action;
                            action = Bind;
                            // Refreshes the counters after every row.
                            this.Dispatcher.Invoke(action);
                            // The stop flag is only checked after a row has been fully processed.
                            if (!运行状态)
                            {
                                运行锁 = false;
                                return;
                            }
                        }
                        // Reached once every row has been checked; clearing the lock lets
                        // navigation and a new import proceed.
                        运行锁 = false;
                    });
                    // A background thread, so it does not keep the process alive when the windows
                    // close.
                    th.IsBackground = true;
                    th.Start();
                }
            }
        }
        private void 登陆_Click(object sender, RoutedEventArgs e)
        {
            登陆窗口 _w = new 登陆窗口();
            // Bind is subscribed to ShowUpdate so that the login window can refresh this window's
            // status text.
            _w.ShowUpdate += Bind;
            _w.Show();
            this.Hide();
        }
        private void 注册_Click(object sender, RoutedEventArgs e)
        {
            // Opens the registration page with the system's default handler.
            System.Diagnostics.Process.Start("https://www.domaincheck.example/liebiao/zc.php");
        }

        private void 退出_Click(object sender, RoutedEventArgs e)
        {
            Environment.Exit(0);
        }
    }
}
