/*
 * Runs a WPF window that loads domains from a text file into a table and checks each one, writing
 * one result per service into that domain's row. Importing rebuilds the shared DataTable, which
 * the list view shows through its DefaultView. Starting a check opens a TCP connection to the
 * configured server and runs a background thread over the rows. For each row, that thread asks the
 * SOAP client for a WeChat verdict and sends the domain over the socket for a Tencent verdict,
 * posting each result back to the UI thread. Two flags coordinate start and stop: one says a run
 * is wanted, the other says a worker is still active.
 */
using System;
using System.Data;
using System.Data.Sql;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using elverio.ServiceApi;
using IPVOD.Hotel.Remoting;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


namespace elverio
{
    /// <summary>
    /// 域名监控.xaml 的交互逻辑
    /// </summary>
    public partial class 域名监控 : Window
    {
        /// <summary>
        /// Set when the user starts a run and cleared by the stop button; the worker thread polls
        /// it before every row and exits when it becomes false.
        /// </summary>
        private bool 运行状态 = false;
        /// <summary>
        /// Stays true from the start of a run until the worker thread has actually exited, so it
        /// can lag behind 运行状态; imports, navigation and a new start are refused while it is set.
        /// </summary>
        private bool 运行锁 = false;
        /// <summary>
        /// SOAP client shared by every row check on the worker thread; its WX method supplies the
        /// WeChat verdict.
        /// </summary>
        apiSoapClient client = new apiSoapClient();
        /// <summary>
        /// Holds the imported domains; its columns are rebuilt on each import as 备注, 域名列表, 微信, 腾讯,
        /// 奇虎 (indexes 0 to 4), and the worker writes results by those indexes.
        /// </summary>
        DataTable DataTable = new DataTable("ds");
        //任务量
        int i = 0;

        /// <summary>
        /// Per-user settings file in the Favorites folder; section "Jk" holds one key per short
        /// date, used for the daily usage check.
        /// </summary>
        IniFile Ini = new IniFile(Environment.GetFolderPath(Environment.SpecialFolder.Favorites) + "/Config.ini");

        public 域名监控()
        {
            InitializeComponent();
        }
        //拖动窗口
        private void Window_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // DragMove must be called while the left button is down, which is why it sits in this
            // handler.
            DragMove();
        }

        /// <summary>
        /// 关闭
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void 关闭(object sender, RoutedEventArgs e)
        {
            // Environment.Exit ends the whole process, including any windows that navigation has
            // hidden rather than closed.
            Environment.Exit(0);
        }

        /// <summary>
        /// 最小化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void 最小化(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        //加载触发事件
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Puts the fixed description line into the rich text box, in white text.
            Paragraph paragraph = new Paragraph(new Run("域名实时监控是否被微信、QQ、360等拦截，360暂时不可用") { Foreground = Brushes.White });
            RichTextBox.Document.Blocks.Add(paragraph);
            // When logged in, the user name, expiry and logout controls are shown and the register
            // and login buttons are collapsed.
            if (Global.IsLogin)
            {
                用户名.Visibility = Visibility.Visible;
                到期时间.Visibility = Visibility.Visible;
                退出.Visibility = Visibility.Visible;
                注册.Visibility = Visibility.Collapsed;
                登陆.Visibility = Visibility.Collapsed;
                用户名.Content = "用户名:" + Global.用户名;
                到期时间.Content = "到期时间:" + Global.到期时间;
            }

            Bind();
        }

        /// <summary>
        /// 导航事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _头部事件(object sender, RoutedEventArgs e)
        {
            // Blocked while a worker is active, because hiding this window would leave the run
            // going with no visible way to stop it.
            if (运行锁)
            {
                MessageBox.Show("请先停止业务");
                return;
            }
            Button bt = sender as Button;
            Console.WriteLine(bt.Content);
            // Dispatches on the button's visible caption, so changing a caption in XAML breaks its
            // navigation. Each target opens a new window and hides this one, including a fresh
            // instance of this same window.
            switch (bt.Content as string)
            {
                case "首页":
                    MainWindow mainWindow = new MainWindow();
                    mainWindow.Show();
                    Hide();
                    break;
                case "备案检测":
                    备案检测 备案检测 = new 备案检测();
                    备案检测.Show();
                    Hide();
                    break;
                case "微信检测":
                    微信检测 微信检测 = new 微信检测();
                    微信检测.Show();
                    Hide();
                    break;
                case "QQ检测":
                    QQ检测 qQ检测 = new QQ检测();
                    qQ检测.Show();
                    Hide();
                    break;
                case "域名监控":
                    域名监控 域名监控 = new 域名监控();
                    域名监控.Show();
                    Hide();
                    break;
                case "认证域名检测":
                    认证检测 认证检测 = new 认证检测();
                    认证检测.Show();
                    Hide();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 左侧导航事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void 左侧导航事件(object sender, RoutedEventArgs e)
        {
            Button bt = sender as Button;
            // Dispatches on the button's Name rather than its caption. The link entries open a
            // Global URL via Process.Start, and several export entries do nothing.
            switch (bt.Name)
            {
                case "批量导入域名":
                    if (运行锁)
                    {
                        MessageBox.Show("请先停止业务");
                        return;
                    }
                    if (!Global.IsLogin)
                    {
                        MessageBox.Show("本功能使用请先登陆", "提示");
                        return;
                    }
                    // The columns are cleared and re-added on every import, so any earlier data
                    // and results are discarded before the file dialog even opens.
                    DataTable.Columns.Clear();
                    DataTable.Rows.Clear();
                    DataTable.Clear();
                    DataColumn dc0 = new DataColumn("备注");
                    DataColumn dc = new DataColumn("域名列表");
                    DataColumn dc1 = new DataColumn("微信");
                    DataColumn dc2 = new DataColumn("腾讯");
                    DataColumn dc3 = new DataColumn("奇虎");
                    //将创建的DataColumn对象添加到DataTable中
                    DataTable.Columns.Add(dc0);
                    DataTable.Columns.Add(dc);
                    DataTable.Columns.Add(dc1);
                    DataTable.Columns.Add(dc2);
                    DataTable.Columns.Add(dc3);
                    //创建一个OpenFileDialog对象
                    OpenFileDialog o = new OpenFileDialog();
                    //设置对话框为就是显示txt文件
                    o.DefaultExt = ".txt";
                    // Only .txt files are offered; each line becomes one row.
                    o.Filter = "txt file|*.txt";
                    //打开对话框
                    //文件选择成功---true
                    if (o.ShowDialog() == true)
                    {
                        //拿到选取的txt文件的路径
                        string filepath = o.FileName.ToString();

                        //把文件内容以流的方式返回
                        StreamReader stream = new StreamReader(filepath);
                        //循环读取文件
                        string line = "";

                        // Reads line by line until end of file or until the row limit below is
                        // hit.
                        while ((line = stream.ReadLine()) != null)
                        {
                            //判断读取的文件是否存在域名和备注
                            if (line.Contains("----"))
                            {
                                // A line such as "shop----a.com" splits into remark "shop" and
                                // domain "a.com"; any further "----" parts are ignored.
                                string[] strs = line.Split(new string[] { "----" }, StringSplitOptions.None);
                                //创建空行
                                DataRow dr = DataTable.NewRow();
                                //添加
                                dr[0] = strs[0].ToString();
                                dr[1] = strs[1].ToString();
                                dr[2] = "";
                                //表格中写入此行
                                DataTable.Rows.Add(dr);
                            }
                            else
                            {
                                //创建空行
                                DataRow dr = DataTable.NewRow();
                                //添加
                                dr[0] = "未备注";
                                // Lines without the separator keep the whole line as the domain
                                // and get the placeholder remark.
                                dr[1] = line;
                                dr[2] = "";
                                //表格中写入此行
                                DataTable.Rows.Add(dr);
                            }

                            // Stops reading once the row count equals Global.数量; the check runs
                            // after each add, so a limit of 3 keeps the first three lines.
                            if (DataTable.Rows.Count == Global.数量)
                            {
                                break;
                            }
                        }
                        stream.Close();
                    }
                    // Binding the DefaultView lets later cell writes on the worker thread appear
                    // in the list without rebinding.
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
                    // Process.Start with a URL string opens it through the shell in the default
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

                default:
                    break;
            }
        }

        /// <summary>
        /// 开始检测
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void 开始检测_Click(object sender, RoutedEventArgs e)
        {
            // A run needs both a login and at least one imported row.
            if (!Global.IsLogin)
            {
                MessageBox.Show("本功能使用请先登陆", "提示");
                return;
            }
            if (DataTable.Rows.Count == 0)
            {
                MessageBox.Show("骚年！先导入数据吧");
            }
            else
            {
                // The button caption doubles as the run state: "开始检测" starts a run and "停止检测"
                // requests a stop.
                if (开始检测.Content.ToString() == "开始检测")
                {
                    if (运行锁)
                    {
                        MessageBox.Show("请稍后 上一个任务还正在停止");
                        return;
                    }
                    // Both flags are set before any connection attempt, so a second click during
                    // connecting is treated as a stop request.
                    运行锁 = true;
                    运行状态 = true;
                    开始检测.Content = "停止检测";
                }
                else//停止检测
                {
                    // Stopping only clears the request flag; the worker notices at its next check
                    // and then clears 运行锁, so the lock can stay set briefly.
                    运行状态 = false;
                    开始检测.Content = "开始检测";
                    return;
                }

                // The Tencent check server is Global.服务器 on fixed TCP port 88; Parse throws if
                // that value is not an IP literal.
                IPEndPoint ip = new IPEndPoint(IPAddress.Parse(Global.服务器), 88);
                //创建客户端Socket，获得远程ip和端口号
                Socket sockClient = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                try
                {
                    sockClient.Connect(ip);
                }
                catch (SocketException ex)
                {
                    MessageBox.Show("无法与服务器建立连接" + ex, "域名拦截检测 系统提示");
                    运行锁 = false;
                    开始检测.Content = "开始检测";
                    return;
                }

                // A single connected socket is captured by the worker and reused for every row,
                // one request and one reply at a time.
                Thread t = new Thread(new ThreadStart(delegate
                {
                    // Writes the current row index i under today's date, then reads it back as the
                    // usage figure. On a first run i is 0, so "0" is stored and passes any limit
                    // of 0 or more.
                    Ini.IniWriteValue("Jk", DateTime.Now.ToString("d"), i.ToString());
                    int 用户日使用次数 = int.Parse(Ini.IniReadValue("Jk", DateTime.Now.ToString("d")));
                    // A usage figure above Global.次数 ends the thread without checking, after
                    // clearing the lock.
                    if (用户日使用次数 > Global.次数)
                    {
                        运行锁 = false;
                        MessageBox.Show("您今天次数已经用完，待明天程序重新重置，或者升级成为会员");
                    }
                    else
                        while (true)
                        {
                            //长期监控
                            if (!运行状态)
                            {
                                // The outer loop lets a run continue as long as monitoring is
                                // requested; it exits only through the stop flag or a socket
                                // failure.
                                运行锁 = false;
                                return;
                            }

                            // i is the field, not a local, so the position persists between loop
                            // passes and is what gets stored in the INI file.
                            for (; i < DataTable.Rows.Count; i++)
                            {
                                if (!运行状态)
                                {
                                    运行锁 = false;
                                    return;
                                }
                                {
                                    // Cells are written through Dispatcher.Invoke because the
                                    // table is bound to the list view on the UI thread. Invoke is
                                    // synchronous, so the lambda still sees the same i.
                                    this.Dispatcher.Invoke(new Action(() => DataTable.Rows[i][2] = "正在检测..."));
                                    string url = DataTable.Rows[i]["域名列表"].ToString();
                                    string str = client.WX(Global.Key, "http://" + url);
                                    JObject jo = JsonConvert.DeserializeObject(str) as JObject;
                                    string txt = jo["Text"].ToString();
                                    this.Dispatcher.Invoke(new Action(() => DataTable.Rows[i][2] = txt));
                                }

                                //腾讯检测
                                this.Dispatcher.Invoke(new Action(() => DataTable.Rows[i][3] = "正在检测..."));
                                //开始发送
                                string strMsg = DataTable.Rows[i]["域名列表"].ToString();
                                Console.WriteLine(strMsg);
                                //将字符串解析为字节
                                byte[] arrSendMsg = System.Text.Encoding.UTF8.GetBytes(strMsg);

                                //0前缀
                                byte[] buff = new byte[arrSendMsg.Length + 1];
                                // Request frame: a 0 byte followed by the UTF-8 domain, so "a.com"
                                // is sent as six bytes, 0 then the five characters.
                                buff[0] = 0;
                                Buffer.BlockCopy(arrSendMsg, 0, buff, 1, arrSendMsg.Length);

                                //发送
                                sockClient.Send(buff);

                                // One Receive into a 2 MiB buffer is treated as the whole reply.
                                byte[] arrRecMsg = new byte[1024 * 1024 * 2];
                                //将接收到的数据存入到输入arrRecMsg中
                                int length = -1;
                                try
                                {
                                    //返回值为接收的字节数
                                    length = sockClient.Receive(arrRecMsg);
                                    // A zero-byte read means the server closed the connection; it
                                    // is turned into a SocketException so that it takes the same
                                    // exit path as a network error.
                                    if (length == 0) throw new SocketException((int)SocketError.Disconnecting); //服务器关闭了连接
                                }
                                catch (SocketException ex)
                                {
                                    Console.WriteLine("异常；" + ex.Message);
                                    运行锁 = false;
                                    this.Dispatcher.Invoke(new Action(() => 开始检测.Content = "开始检测"));
                                    return;
                                }
                                Console.WriteLine((int)arrRecMsg[0]);
                                // A reply starting with byte 0 carries a UTF-8 integer code after
                                // that byte; for example, the bytes 0 and '1' give length 2, text
                                // "1" and the result 已报毒.
                                if (arrRecMsg[0] == 0)
                                {
                                    //将接受到的字节数组转为人可以读懂的字符串
                                    string strRecMsg = Encoding.UTF8.GetString(arrRecMsg, 1, length - 1);
                                    Console.WriteLine(strRecMsg);
                                    // Codes 0, 1 and 2 map to 正常, 已报毒 and 非官方. Any other number
                                    // leaves "正在检测..." in the cell, and text that is not a number
                                    // makes Convert.ToInt32 throw.
                                    switch (Convert.ToInt32(strRecMsg))
                                    {
                                        case 0:
                                            this.Dispatcher.Invoke(new Action(() => DataTable.Rows[i][3] = "正常"));
                                            break;
                                        case 1:
                                            this.Dispatcher.Invoke(new Action(() => DataTable.Rows[i][3] = "已报毒"));
                                            break;
                                        case 2:
                                            this.Dispatcher.Invoke(new Action(() => DataTable.Rows[i][3] = "非官方"));
                                            break;
                                        default:
                                            break;
                                    }
                                }
                            }
                        }
                }));
                // As a background thread, it does not keep the process alive once the windows
                // exit.
                t.IsBackground = true;
                t.Start();
            }
        }

        /// <summary>
        /// 跳转登陆到登陆页面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void 登陆_Click(object sender, RoutedEventArgs e)
        {
            登陆窗口 登陆窗口 = new 登陆窗口();
            // Subscribes Bind to the login window's ShowUpdate event, so the login window can call
            // back into this one while this window is hidden.
            登陆窗口.ShowUpdate += Bind;
            登陆窗口.Show();
            Hide();
        }
        //赋值方法
        public void Bind()
        {
        }

        /// <summary>
        /// 跳转注册页面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void 注册_Click(object sender, RoutedEventArgs e)
        {
            // Opens the registration page in the default browser.
            System.Diagnostics.Process.Start("https://www.portal.example/liebiao/zc.php");
        }

        /// <summary>
        /// 注销退出软件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void 退出_Click(object sender, RoutedEventArgs e)
        {
            // Logging out ends the process outright rather than returning to a logged-out state.
            Environment.Exit(0);
        }
    }
}
