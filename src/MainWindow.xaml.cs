/*
 * Runs the whole update at startup. It extracts the bundled updaters, libraries and config.db next
 * to the executable, reads the first LED device's firmware version, and compares it with the
 * version stored in config.db. When the device is older, a worker thread runs, one after another,
 * each configured updater whose name contains the device version, and reports results through the
 * Dispatcher. With "-s" the window stays hidden and the process exits on each result the worker
 * reports.
 */
using Mouse_Firmware_Multiple_Update.Api;
using Mouse_Firmware_Multiple_Update.Common;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Resources;

namespace Mouse_Firmware_Multiple_Update
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : System.Windows.Window
    {
        /// <summary>
        /// Set only in the constructor, before Flashing starts the worker that reads it.
        /// </summary>
        private static bool _IsSilentInstall = false;               //是否静默安装标识
        /// <summary>
        /// Kept as "F" plus major.minor so it can be compared with FWVer and matched against
        /// updater names. The default is replaced once a device is found.
        /// </summary>
        private static string _DeviceFWVer = "F1.0";                //设备的固件版本

        public MainWindow()
        {
            //初始化窗体
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            this.ResizeMode = ResizeMode.NoResize;

            // ExtractResource must run before LedApi.Init, because GmLedLib.dll is only on disk
            // after extraction.
            InitializeComponent();


            //释放资源文件
            ExtractResource();


            //初始化
            List<int> lstDeviceLedId = new List<int>();           //设备LedId列表

            bool bSuccess = LedApi.Init(ref lstDeviceLedId);
            // An empty list after a successful Init means no device answered. In both cases no
            // update is attempted and "-s" is never read, so this message shows even in silent
            // mode.
            if (!bSuccess || lstDeviceLedId.Count == 0)
            {
                tb_FWVersion.Text = "Firmware Version:N/A";
                tb_Content.Text = "Please connect device and try again!";
                btn_Close.Visibility = Visibility.Visible;
            }
            else
            {
                //获取设备LED固件版本
                _DeviceFWVer = "F" + LedApi.GetDeviceFWVersion(lstDeviceLedId[0]);

                //静默安装参数检查
                string[] args = System.Environment.GetCommandLineArgs();
                // Only the first detected device's version is used. args[0] is the executable
                // path, so "-s" must be the first real argument and match exactly.
                if (args.Length > 1 && args[1] == "-s")
                {
                    ShowInTaskbar = false;
                    this.Visibility = Visibility.Hidden;
                    _IsSilentInstall = true;
                }


                //标准流程：开始Firmware更新操作
                Flashing();
            }

        }






        /// <summary>
        /// Flashing窗口关闭方法
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            // Every close request is cancelled, so the title-bar close leaves the process running.
            // Environment.Exit, from OnClick_Close or from silent mode, is what ends it.
            this.WindowState = WindowState.Minimized;       //将窗体状态设置为最小化
            e.Cancel = true;//设置窗体不继续关闭(继续关闭代表应用程序退出)

            return;
        }


        /// <summary>
        /// 关闭按钮事件
        /// </summary>
        private void OnClick_Close(object sender, RoutedEventArgs e)
        {
            // Ends this process, including a running update thread; an updater process already
            // launched is not killed.
            System.Environment.Exit(0);
        }


        /// <summary>
        /// 主流程
        /// 
        /// 1、获取本地最新的Firmware信息
        /// 2、比较选择要执行的Update程序
        /// 3、提示Update程序执行结果
        /// </summary>
        private void Flashing()
        {
            try
            {
                // Opened on the UI thread and handed to the worker, which closes it right after
                // reading.
                SQLiteConnection m_dbConnection;

                //读取Update信息数据库
                string spath = AppDomain.CurrentDomain.BaseDirectory;
                // This opens config.db, the file ExtractResource extracted into the base
                // directory.
                bool bSuccess = SqliteUtil.ConnectToDatabase(spath + "config", out m_dbConnection);

                if (!bSuccess)
                {
                    LogUtil.Error("MainWindow", "Flashing ConnectToDatabase fail");


                    this.Dispatcher.Invoke(() =>
                    {
                        tb_Content.Text = "Flash fail, Connect Database fail!";
                        btn_Close.Visibility = Visibility.Visible;                //显示关闭按钮
                    });

                    if (_IsSilentInstall) { System.Environment.Exit(0); }       //静默安装模式下直接退出

                    return;
                }

                //开启线程处理更新流程
                ThreadStart work = new ThreadStart(() =>
                {
                    // Expects table "config" with column "info" and uses the last row's text. If
                    // ReadInfo fails it returns "", and JObject.Parse("") then throws, which the
                    // wrapper below reports.
                    string info = SqliteUtil.ReadInfo(m_dbConnection, "config", "info");
                    SqliteUtil.CloseDatabase(m_dbConnection);

                    JObject jsonInfo = JObject.Parse(info);


                    //判断解析结果
                    if (jsonInfo.Property("Info") == null || jsonInfo.Property("Info").Value.ToString() == "")
                    {
                        LogUtil.Error("MainWindow", "Flashing JObject.Parse fail");

                        this.Dispatcher.Invoke(() =>
                        {
                            tb_Content.Text = "Flash fail, JObject Parse fail!";
                            btn_Close.Visibility = Visibility.Visible;                //显示关闭按钮
                        });

                        if (_IsSilentInstall) { System.Environment.Exit(0); }       //静默安装模式下直接退出

                        return;
                    }

                    string fileInfo = jsonInfo["Info"].ToString();

                    // The value of Info is turned back into text and parsed again, so it may hold
                    // a nested object or a JSON string. The expected keys are FWVer, Argument,
                    // ProgramCount and Program0 up to ProgramCount-1. A missing key makes ToString
                    // throw on null, and the wrapper catches it.
                    JObject fileJson = JObject.Parse(fileInfo);
                    string sFWVersion = fileJson["FWVer"].ToString();

                    string sArgument = fileJson["Argument"].ToString();


                    this.Dispatcher.Invoke(() =>
                    {
                        tb_FWVersion.Text = "Firmware Version:" + sFWVersion;
                    });


                    //版本判断
                   
                    if (string.Compare(_DeviceFWVer, sFWVersion) >= 0)
                    {
                        //版本不需要升级
                        this.Dispatcher.Invoke(() =>
                        {
                            // Reached when _DeviceFWVer sorts at or after sFWVersion under
                            // string.Compare. For example, "F1.9" against "F1.9" gives 0 and lands
                            // here, while "F1.5" gives a negative result and goes on to the
                            // program loop.
                            tb_Content.Text = "No need to upgrade!";
                            btn_Close.Visibility = Visibility.Visible;                //显示关闭按钮
                        });

                        if (_IsSilentInstall) { System.Environment.Exit(0); }       //静默安装模式下直接退出

                        return;
                    }


                    //比较Update程序的数量
                    int ProgramCount = int.Parse(fileJson["ProgramCount"].ToString());
                    // ProgramCount goes through int.Parse, so a non-number throws into the
                    // wrapper, and 0 skips the loop.
                    for (int count = 0; count < ProgramCount; count++)
                    {
                        // Matching is a substring test on the upper-cased name. With _DeviceFWVer
                        // "F1.5", an entry "M4_F1.5_to_F1.9.exe" is run and the others are
                        // skipped.
                        string sProgram = fileJson["Program" + count.ToString()].ToString();

                        //包含设备的Firmware版本
                        if (!sProgram.ToUpper().Contains(_DeviceFWVer)) { continue; }


                        this.Dispatcher.Invoke(() =>
                        {
                            tb_Content.Text = "Begin flash program, please wait for a while...";
                        });

                        //执行update程序
                        string sProgramPath = AppDomain.CurrentDomain.BaseDirectory + sProgram;
                        // Blocks this worker until the updater exits. The path is under the base
                        // directory, where ExtractResource wrote the files, and the same Argument
                        // string goes to every updater run.
                        bSuccess = ExecUtil.Action(sProgramPath, sArgument, true);

                        if (!bSuccess)
                        {
                            LogUtil.Error("MainWindow", "Flashing ExecUtil.Action fail");

                            this.Dispatcher.Invoke(() =>
                            {
                                tb_Content.Text = "Update fail, please try again!";
                                btn_Close.Visibility = Visibility.Visible;                //显示关闭按钮
                            });

                            if (_IsSilentInstall) { System.Environment.Exit(0); }       //静默安装模式下直接退出

                            // The first failure stops the loop, so later matching updaters are not
                            // run.
                            return;
                        }

                    }


                    this.Dispatcher.Invoke(() =>
                    {
                        // Shown after the loop whether or not any ProgramN matched.
                        tb_Content.Text = "Update Finish!";
                        btn_Close.Visibility = Visibility.Visible;                //显示关闭按钮
                    });

                    if (_IsSilentInstall) { System.Environment.Exit(0); }       //静默安装模式下直接退出


                });

                // An exception on the worker thread, such as from an unreadable config.db or a
                // missing key, is shown as a failure instead of ending the process.
                Thread thread = new Thread(new ThreadStart(() =>
                {
                    try { work(); }
                    catch (Exception e)
                    {
                        LogUtil.Error("MainWindow", "Flashing fail:" + e.Message);

                        this.Dispatcher.Invoke(() =>
                        {
                            tb_Content.Text = "Flash fail, JObject Parse fail!";
                            btn_Close.Visibility = Visibility.Visible;                //显示关闭按钮
                        });

                        if (_IsSilentInstall) { System.Environment.Exit(0); }       //静默安装模式下直接退出
                    }
                }));

                // Flashing returns right after starting the thread, so the constructor finishes
                // and the window can render while the update runs.
                thread.Start();
            }
            catch(Exception e)
            {
                // Only failures before the thread starts land here; they are logged with no screen
                // message and no silent-mode exit.
                LogUtil.Error("MainWindow", "Flashing fail:" + e.Message);
            }

        }


        /// <summary>
        /// 释放Firmware多合一更新的资源文件
        /// </summary>
        private void ExtractResource()
        {
            try
            {
                //需要释放的资源文件
                string[] lstExtract = {"config.db",
                                        "M4_F1.0_to_F1.9.exe", "M4_F1.1_to_F1.9.exe", "M4_F1.2_to_F1.9.exe", "M4_F1.3_to_F1.9.exe", "M4_F1.4_to_F1.9.exe", "M4_F1.5_to_F1.9.exe",
                                        "M4_F1.6_to_F1.9.exe", "M4_F1.7_to_F1.9.exe", "M4_F1.8_to_F1.9.exe", "GmLedLib.dll", "GvDisplay.dll", "GvIllumLib.dll",
                                        "GvIntelI2C.dll", "mfc110u.dll", "msvcp110.dll", "msvcr110.dll", "vcruntime140.dll", "vcruntime140_1.dll",
                                        "Newtonsoft.Json.dll", "SQLite.Interop.dll", "System.Data.SQLite.dll" };

                //依次释放文件
                for (int i = 0; i < lstExtract.Length; i++)
                {
                    // Each name is looked up under resource/ in this assembly, and a null result
                    // skips that name. Each file found is written next to the executable,
                    // replacing any existing copy on every start.
                    StreamResourceInfo res = Application.GetResourceStream(new Uri("pack://application:,,,/Mouse_Firmware_Multiple_Update;component/resource/" + lstExtract[i]));

                    if (res == null) { continue; }

                    // 获取源文件流
                    Stream stream = res.Stream;

                    // 生成目标文件路径
                    string path = AppDomain.CurrentDomain.BaseDirectory + lstExtract[i];

                    //创建并写入文件到路径里
                    using (FileStream filestream = File.Create(path))
                    {
                        stream.CopyTo(filestream);
                    }
                }

            }
            catch(Exception e)
            {
                // One exception, such as a target file that is in use, stops the loop, so the
                // remaining names are not extracted.
                LogUtil.Error("MainWindow", "ExtractResource fail:" + e.Message);
            }
        }
    }
}
