/*
 * Drives a window that loads a list of domains from a text file, sends each one to a remote server
 * over TCP for checking, and shows and exports the results. 左侧导航事件 fills DataTable from the file
 * and binds it to listView1. 开始检测_Click then starts a background thread that walks the rows from
 * index i, sends each domain, files it into _未拦截 or _已拦截 by the server's reply, and calls Bind on
 * the UI thread to redraw the counts. The two export handlers append those lists to a chosen file.
 * 运行锁 and 运行状态 are shared between the click handlers and the worker thread: the first blocks
 * navigation and re-import while a run is active, and the second tells the worker to stop after
 * the current row.
 */
using System;
using System.IO;
using System.Text;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Diagnostics;
using System.Data.OleDb;
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace elverio
{
    /// <summary>
    /// QQ检测.xaml 的交互逻辑
    /// </summary>
    public partial class QQ检测 : Window
    {
        /// <summary>
        /// 未拦截的域名
        /// </summary>
        private ArrayList _未拦截 = new ArrayList();
        /// <summary>
        /// 已拦截的域名
        /// </summary>
        private ArrayList _已拦截 = new ArrayList();
        /// <summary>
        /// Holds the unregistered-user notice shown in RichTextBox. It is kept as a field so Bind
        /// can rewrite its text in place instead of adding new blocks.
        /// </summary>
        private Paragraph paragraph = new Paragraph();
        /// <summary>
        /// Holds the count line shown in RichTextBox1, which Bind rebuilds after every checked row.
        /// </summary>
        private Paragraph paragraph1 = new Paragraph();

        /// <summary>
        /// Settings file in the user's Favorites folder. The worker keeps a per-day counter in its
        /// "Qq" section, keyed by today's short date string.
        /// </summary>
        IPVOD.Hotel.Remoting.IniFile Ini = new IPVOD.Hotel.Remoting.IniFile(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Favorites) + "/Config.ini");

        /// <summary>
        /// Rebuilt on each import with three columns, 备注, 域名列表 and 是否被拦截, which the code addresses
        /// as indexes 0, 1 and 2. Its DefaultView is the list's item source.
        /// </summary>
        DataTable DataTable = new DataTable("ds");

        /// <summary>
        /// Cleared by the stop click. The worker checks it after finishing each row and exits when
        /// it is false.
        /// </summary>
        private bool 运行状态 = false;
        /// <summary>
        /// Set by the start click and cleared by the stop click or by the worker on exit. While it
        /// is set, header navigation and import are refused.
        /// </summary>
        private bool 运行锁 = false;
        /// <summary>
        /// Index of the next row to check. Because it is a field rather than a loop local, a
        /// stopped run resumes at the row where it left off, and its value is also what gets
        /// written as the day's count.
        /// </summary>
        int i = 0;

        
        //程序运行界面
        public QQ检测()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 移动窗体事件
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove requires the left button to be held, which this event guarantees, and lets
            // the user drag the window by any area that raises the event.
            this.DragMove();
        }

        /// <summary>
        /// 关闭窗体事件
        /// </summary>
        private void 关闭(object sender, RoutedEventArgs e)
        {
            // Environment.Exit ends the whole process, so every other window, hidden or shown,
            // closes too.
            System.Environment.Exit(0);
        }
        /// <summary>
        /// 最小化窗体事件
        /// </summary>
        private void 最小化(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // When logged in, the account labels replace the register and login buttons. Otherwise
            // the defaults from the window's markup stay.
            if (Global.IsLogin)
            {
                this.用户名.Visibility = Visibility.Visible;
                this.到期时间.Visibility = Visibility.Visible;
                this.注册.Visibility = Visibility.Hidden;
                this.登陆.Visibility = Visibility.Hidden;
                this.退出.Visibility = Visibility.Visible;
                this.用户名.Content = "用户名:" + Global.用户名;
                this.到期时间.Content = "到期时间:" + Global.到期时间;
            }
            // Draws the notice and the zero counts before any import has happened.
            Bind();
        }

        private void 导出未拦截的_Click(object sender, RoutedEventArgs e)
        {
            // Export is allowed only when Global.导出 is set; otherwise a members-only message is
            // shown.
            if (Global.导出)
            {
                Microsoft.Win32.SaveFileDialog sfd = new Microsoft.Win32.SaveFileDialog();
                sfd.Filter = "txt files   (*.txt)|*.txt";
                sfd.FilterIndex = 2;
                sfd.RestoreDirectory = true;

                if (sfd.ShowDialog() == true)
                {
                    string path = sfd.FileName;
                    Console.Write(path);
                    foreach (var item in _未拦截)
                    {
                        // Each domain is a separate Write call, so the file is opened and closed
                        // once per entry. Because Write appends, an existing file keeps its old
                        // lines and the new ones follow them.
                        Write(item.ToString(),path);
                    }
                }
            }else{
                MessageBox.Show("此功能是会员专属，如需请升级会员");
            }
        }

        private void 导出已拦截的_Click(object sender, RoutedEventArgs e)
        {
            if (Global.导出)
            {
                Microsoft.Win32.SaveFileDialog sfd = new Microsoft.Win32.SaveFileDialog();
                sfd.Filter = "txt files   (*.txt)|*.txt";
                sfd.FilterIndex = 2;
                sfd.RestoreDirectory = true;

                if (sfd.ShowDialog() == true)
                {
                    string path = sfd.FileName;
                    Console.Write(path);
                    foreach (var item in _已拦截)
                    {
                        // Mirrors the other export but walks _已拦截, the domains the server reported
                        // as 已报毒 or 非官方.
                        Write(item.ToString(), path);
                    }
                }
            }
            else
            {
                MessageBox.Show("此功能是会员专属，如需请升级会员");
            }
            
        }

        /// <summary>
        /// 写入文件
        /// </summary>
        /// <param name="Body"></param>
        /// <param name="strPath"></param>
        public static void Write(string Body, string strPath)
        {
            // The true argument opens the file in append mode and creates it if it is missing.
            // Text is written with Encoding.Default.
            StreamWriter sw = new StreamWriter(strPath, true, System.Text.Encoding.Default);
            try
            {
                // Each body becomes one line ending in CRLF.
                sw.Write(Body + "\r\n");
            }
            catch
            {

            }
            finally
            {
                // Closing in finally releases the file even when writing fails, since the catch
                // above discards the error.
                sw.Close();
            }
        }

        private void _头部事件(object sender,RoutedEventArgs e)
        {
            // Navigation is refused while a run holds 运行锁.
            if (运行锁)
            {
                MessageBox.Show("请先停止业务");
                return;
            }
            Button _button = sender as Button;
            Console.WriteLine(_button.Content);

            // The button's Content text, not its Name, picks the target window. A click on "QQ检测"
            // opens a fresh instance of this same window and hides this one, so the current list
            // is not carried over.
            switch (_button.Content as string)
            {
                case "首页":
                    MainWindow a = new MainWindow();
                    a.Show();
                    this.Hide();
                    break;
                case "备案检测":
                    备案检测 b = new 备案检测();
                    b.Show();
                    this.Hide();
                    break;
                case "微信检测":
                    微信检测 c = new 微信检测();
                    c.Show();
                    this.Hide();
                    break;
                case "QQ检测":
                    QQ检测 d = new QQ检测();
                    d.Show();
                    this.Hide();
                    break;
                case "域名监控":
                    域名监控 m = new 域名监控();
                    m.Show();
                    this.Hide();
                    break;
                case "认证域名检测":
                    认证检测 f = new 认证检测();
                    f.Show();
                    this.Hide();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Redraws the status text from the current state. It is called on load, after every
        /// checked row through the Dispatcher, and by the login window's ShowUpdate event. It edits
        /// RichTextBox documents, so it must run on the UI thread.
        /// </summary>
        public void Bind()
        {
            // Logged-in users get no notice, but a notice paragraph that is already shown is left
            // in place.
            if (Global.IsLogin)
            {
            }
            else
            {
                this.paragraph.Inlines.Clear();
                this.paragraph.Inlines.Add(new Run("您是未注册用户 每天只能查询100条") { Foreground = Brushes.White });
                // The Contains check keeps the same Paragraph object from being appended again
                // each time Bind runs.
                if (!this.RichTextBox.Document.Blocks.Contains(paragraph))
                    this.RichTextBox.Document.Blocks.Add(paragraph);
            }


            // Clearing and re-adding the runs updates the numbers in place. For example, after 3
            // clean results and 2 blocked ones it reads 未拦截（3)      已拦截（2), with the blocked count
            // in red.
            this.paragraph1.Inlines.Clear();
            this.paragraph1.Inlines.Add(new Run("未拦截（") { Foreground = Brushes.Blue });
            this.paragraph1.Inlines.Add(new Run(_未拦截.Count.ToString()) { Foreground = Brushes.Blue });
            this.paragraph1.Inlines.Add(new Run(")") { Foreground = Brushes.Blue });
            this.paragraph1.Inlines.Add(new Run("      已拦截（") { Foreground = Brushes.Blue });
            this.paragraph1.Inlines.Add(new Run(_已拦截.Count.ToString()) { Foreground = Brushes.Red });
            this.paragraph1.Inlines.Add(new Run(")") { Foreground = Brushes.Blue });
            if (!this.RichTextBox1.Document.Blocks.Contains(paragraph1))
                this.RichTextBox1.Document.Blocks.Add(paragraph1);
        }

        private void 左侧导航事件(object sender, RoutedEventArgs e)
        {
            Button _button = sender as Button;

            // Unlike the header handler, this switch uses the button's Name.
            switch (_button.Name)
            {
                case "批量导入域名":
                    if (运行锁)
                    {
                        MessageBox.Show("请先停止业务");
                        return;
                    }
                    // A new import discards the earlier results and columns so that both counts
                    // and the rows start from zero.
                    _已拦截.Clear();
                    _未拦截.Clear();
                    DataTable.Columns.Clear();

                    DataTable.Rows.Clear();
                    DataTable.Clear();
                    //先要确定列
                    DataColumn col = new DataColumn("备注");
                    DataColumn col2 = new DataColumn("域名列表");
                    DataColumn col3 = new DataColumn("是否被拦截");
                    //将列添加到DataTable中列的集合中
                    DataTable.Columns.Add(col);
                    DataTable.Columns.Add(col2);
                    DataTable.Columns.Add(col3);

                    Microsoft.Win32.OpenFileDialog ofd = new Microsoft.Win32.OpenFileDialog();
                    ofd.DefaultExt = ".txt";
                    ofd.Filter = "txt file|*.txt";

                    // If the dialog is cancelled, the emptied table with its new columns is still
                    // bound below, so the list shows nothing.
                    if (ofd.ShowDialog() == true)
                    {
                        string strFileName = ofd.FileName.ToString();
                        StreamReader sr = new StreamReader(strFileName);
                        string strLine = "";
                        while (strLine != null)
                        {
                            strLine = sr.ReadLine();
                            if (strLine != null)
                            {
                                
                                //数据格式是否包含----
                                if (strLine.Contains("----"))
                                {
                                    //数组分割数据

                                    string[] values = strLine.Split(new string[] { "----" }, StringSplitOptions.None);
                                    //将数据插入表格中
                                    DataRow dr = DataTable.NewRow();
                                    // A line "abc----x.com" gives 备注 "abc" and 域名列表 "x.com";
                                    // anything after a second "----" is dropped.
                                    dr[0] = values[0].ToString();
                                    dr[1] = values[1].ToString();
                                    dr[2] = "";
                                    DataTable.Rows.Add(dr);
                                }
                                else
                                {
                                    DataRow dr = DataTable.NewRow();
                                    // Lines without the separator get the note 未备注 and use the
                                    // whole line as the domain.
                                    dr[0] = "未备注";
                                    dr[1] = strLine;
                                    dr[2] = "";
                                    DataTable.Rows.Add(dr);
                                }
                                // Reading stops once the table holds Global.数量 rows. For example,
                                // with 数量 = 100, a 150-line file loads only its first 100 lines.
                                if (DataTable.Rows.Count == Global.数量)
                                {
                                    break;
                                }
                            }
                        }
                        sr.Close();

                    }
                    //将 DataTable 作为列表的Source
                    this.listView1.ItemsSource = DataTable.DefaultView;
                    break;
                case "导入格式下载":
                    break;
                case "导出企业备案":
                    // These three cases only show the members-only message and check nothing.
                    MessageBox.Show("此功能是会员专属，如需请升级会员");
                    break;
                case "导出个人备案":
                    MessageBox.Show("此功能是会员专属，如需请升级会员");
                    break;
                case "导出从未备案":
                    MessageBox.Show("此功能是会员专属，如需请升级会员");
                    break;
                case "会员介绍":
                    // Each of these cases passes an address held in Global to Process.Start.
                    Process.Start(Global.会员介绍);
                    break;
                case "服务项目":
                    Process.Start(Global.服务项目);
                    break;
                case "软件市场":
                    Process.Start(Global.软件市场);
                    break;
                case "联系我们":
                    Process.Start(Global.联系我们);
                    break;
                case "帮助资讯":
                    Process.Start(Global.帮助资讯);
                    break;
                case "备案域名":
                    Process.Start(Global.备案域名);
                    break;
                case "域名认证":
                    Process.Start(Global.域名认证);
                    break;
                case "api接口":
                    Process.Start(Global.api接口);
                    break;
                case "订制服务":
                    Process.Start(Global.订制服务);
                    break;
                default:
                    break;
            }
        }

        //连接服务端  
        private void 开始检测_Click(object sender, RoutedEventArgs e)
        {
            // A run needs imported rows.
            if (DataTable.Rows.Count == 0)
            {
                MessageBox.Show("骚年！先导入数据吧");
                return;
            }
            // The button's text doubles as the run state: "开始检测" starts a run, and any other text
            // stops one.
            if (开始检测.Content.ToString() == "开始检测")
            {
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
                // Stopping only clears the flags. The worker notices 运行状态 after its current row
                // and then closes the socket.
                运行锁 = false;
                运行状态 = false;
                开始检测.Content = "开始检测";
                return;
            }
            //端口
            IPEndPoint serverip = new IPEndPoint(IPAddress.Parse(Global.服务器), 88);
            Socket sockClient = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                // One connection is opened per run and reused for every row.
                sockClient.Connect(serverip);
            }
            catch (SocketException ex)
            {
                MessageBox.Show("无法与服务器建立连接" + ex, "域名拦截检测 系统提示");
                return;
            }

            
            //线程一直循环接收服务器端发送的消息
            Thread thr = new Thread(() => {
                // The current i is written as today's count and read straight back, so the quota
                // check uses the index reached in this window. For example, a run stopped after 40
                // rows and then restarted writes 40.
                Ini.IniWriteValue("Qq", System.DateTime.Now.ToString("d"), i.ToString());
                int b = int.Parse(Ini.IniReadValue("Qq", System.DateTime.Now.ToString("d")));

                // With Global.次数 = 100, a start with i at 101 shows the used-up message and the
                // loop never runs, while i at 100 still passes.
                if (b > Global.次数)
                { 
                        运行锁 = false;
                        MessageBox.Show("您今天次数已经用完，待明天程序重新重置，或者升级成为会员");
                }
                else{
                    // Starts from i instead of 0 so that a resumed run skips rows already checked.
                    for (; i < DataTable.Rows.Count; i++)
                    {
                        // Row edits go through the Dispatcher because the list view is bound to
                        // this table.
                        this.Dispatcher.Invoke(new Action(() => DataTable.Rows[i][2] = "正在查询"));
                        //发送消息
                        string path = DataTable.Rows[i]["域名列表"].ToString();

                        Console.WriteLine(path);

                        //发送消息
                        byte[] data = Encoding.UTF8.GetBytes(path);
                        // Message format is one leading zero byte followed by the domain's UTF-8
                        // bytes. For example, "a.cn" becomes 5 bytes: 0, 'a', '.', 'c', 'n'.
                        byte[] SendData = new byte[data.Length + 1];

                        SendData[0] = 0;
                        System.Buffer.BlockCopy(data, 0, SendData, 1, data.Length);
                        sockClient.Send(SendData); //发送给服务端

                        //接收消息

                        byte[] buffer = new byte[1024 * 1024 * 2];

                        // Only one Receive call is made per row, so the reply is whatever that
                        // single read returns, up to the 2 MB buffer.
                        int count = -1;

                        try
                        {
                            count = sockClient.Receive(buffer);
                            if (count == 0) throw new SocketException((int)SocketError.Disconnecting); //服务器关闭了连接
                        }
                        catch (SocketException ex)
                        {
                            Console.WriteLine("异常；" + ex.Message);
                            // A receive failure or a closed connection ends the worker thread.
                            return;

                        }
                        Console.WriteLine((int)buffer[0]);
                        // Only replies whose first byte is 0 are parsed. Any other reply leaves
                        // the row's status at 正在查询 and adds nothing to either list.
                        if (buffer[0] == 0)
                        {
                            // The text after the flag byte is count - 1 bytes long. For example,
                            // the reply 0, '2' gives count 2 and str "2".
                            string str = Encoding.UTF8.GetString(buffer, 1, count - 1);
                            Console.WriteLine(str);

                            // 列表视图绑定着表格 导出读着列表 都在UI线程中改
                            this.Dispatcher.Invoke(new Action(() =>
                            {
                                // Codes 0 and 3 count as 未拦截 with status 正常, 1 counts as 已拦截 with
                                // 已报毒, and 2 counts as 已拦截 with 非官方. Any other number changes
                                // nothing, and non-numeric text makes Convert.ToInt32 throw.
                                switch (Convert.ToInt32(str))
                                {
                                    case 0:
                                        _未拦截.Add(path);
                                        DataTable.Rows[i][2] = "正常";
                                        break;
                                    case 1:
                                        _已拦截.Add(path);
                                        DataTable.Rows[i][2] = "已报毒";
                                        break;
                                    case 2:
                                        _已拦截.Add(path);
                                        DataTable.Rows[i][2] = "非官方";
                                        break;
                                    case 3:
                                        _未拦截.Add(path);
                                        DataTable.Rows[i][2] = "正常";
                                        break;
                                    default:
                                        break;
                                }
                            }));
                        }

                        // The counts are redrawn after every row, whether or not the reply was
                        // understood.
                        Action action = Bind;
                        this.Dispatcher.Invoke(action, null);


                        // The stop flag is checked only here, after a full request and reply, so a
                        // stop takes effect between rows.
                        if (!运行状态)
                        {
                            运行锁 = false;
                            sockClient.Close();
                            return;
                        }
                    }                    
                }
                
                
            });
            // As a background thread, the worker does not keep the process alive once all
            // foreground threads end.
            thr.IsBackground = true;
            thr.Start();
        }

        private void 登陆_Click(object sender, RoutedEventArgs e)
        {
            登陆窗口 g = new 登陆窗口();
            // Bind is hooked to the login window's ShowUpdate event so that this window's status
            // text can be redrawn when that event fires.
            g.ShowUpdate += new 登陆窗口.DisplayUpdate(Bind);
            g.Show();
            this.Hide();
        }

        private void 注册_Click(object sender, RoutedEventArgs e)
        {
            // Opens the registration page with Process.Start.
            Process.Start("https://www.domaincheck.example/liebiao/zc.php");
        }

        private void 退出_Click(object sender, RoutedEventArgs e)
        {
            // Like 关闭, this ends the whole process rather than just this window.
            System.Environment.Exit(0);
        }


    }
}
