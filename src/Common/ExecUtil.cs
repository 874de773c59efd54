/*
 * Starts external programs through Process, with every launch built the same way: a hidden window
 * style, optional no-window and shell modes, output redirected whenever the shell is not used, and
 * the same arguments and verb. Action blocks until the child exits. ActionWithNoWait returns at
 * once and leaves cleanup to the Exited event. ActionWithReturn blocks and hands back the child's
 * standard output. KillProcessByName ends every running process with a given name, and all four
 * methods catch and log their own exceptions.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.IO;
using System.Windows;

namespace Mouse_Firmware_Multiple_Update.Common
{
    public class ExecUtil
    {
        /// <summary>
        /// 执行应用程序
        /// </summary>
        /// <param name="sAppPath">可执行程序路径</param>
        /// <param name="sParameters">可执行程序启动参数</param>
        /// <param name="bCreateNoWindow">是否不显示窗口</param>
        /// <param name="bUseShellExecute">是否使用系统Shell</param>
        /// <returns>
        /// true\false
        /// </returns>
        public static bool Action(string sAppPath, string sParameters,bool bCreateNoWindow = false,bool bUseShellExecute = false)
        {
            // With the default arguments (no shell), output is redirected and discarded.
            // MainWindow passes bCreateNoWindow true so the updater runs without a console window.
            try
            {
                // WindowStyle is always Hidden. bCreateNoWindow only sets CreateNoWindow, which
                // takes effect when the shell is not used.
                ProcessStartInfo cmdsi = new ProcessStartInfo
                {
                    WindowStyle = ProcessWindowStyle.Hidden,                        //不创建窗口，不显示dos界面
                    CreateNoWindow = bCreateNoWindow,                               //不显示窗口
                    UseShellExecute = bUseShellExecute,                             //不使用系统shell
                    FileName = sAppPath,                                            //可执行程序路径

                };

                //判断是否使用系统shell
                if (bUseShellExecute) {                                             //使用系统shell，无法读取子进程数据
                    cmdsi.RedirectStandardOutput = false;                           //禁用读取子进程标准输出（无法重定向）       
                    cmdsi.RedirectStandardError = false;                            //禁用读取子进程错误输出（无法重定向）

                }else {                                                             //不使用系统shell,可以读取子进程数据
                    // Process.Start rejects redirected streams when UseShellExecute is true, which
                    // is why redirection follows the shell flag here.
                    cmdsi.RedirectStandardOutput = true;                            //启用读取子进程标准输出（可以重定向）
                    cmdsi.RedirectStandardError = true;                             //启用读取子进程错误输出（可以重定向）
                }


                //启动参数不为空
                if (!string.IsNullOrEmpty(sParameters)) cmdsi.Arguments = sParameters;


                cmdsi.Verb = "runas";                                               //提升应用程序权限（需要配置UAC）

                Process cmdprocess = Process.Start(cmdsi);                          //启动可执行程序
                // Redirected output is read and dropped, so the child never blocks on a full pipe.
                if (!bUseShellExecute) { cmdprocess.BeginOutputReadLine(); cmdprocess.BeginErrorReadLine(); }

                //等待程序执行完毕
                cmdprocess.WaitForExit();
                cmdprocess.Close();

                // True means only that the child was started and has exited. Its exit code is
                // never read, so an updater that reports failure through its exit code still
                // yields true.
                return true;

            }
            catch (Exception e)
            {
                // Any failure to start or wait, such as no file at sAppPath, ends up here and
                // returns false.
                LogUtil.Error("ExecUtil", "Action fail:" + e.Message);
                return false;
            }
        }


        /// <summary>
        /// Uses the same setup as Action but does not wait: the caller gets no result and learns of
        /// a start failure only from the log.
        /// </summary>
        public static void ActionWithNoWait(string sAppPath, string sParameters, bool bCreateNoWindow = false, bool bUseShellExecute = false)
        {
            try
            {
                ProcessStartInfo cmdsi = new ProcessStartInfo
                {
                    WindowStyle = ProcessWindowStyle.Hidden,                        //不创建窗口，不显示dos界面
                    CreateNoWindow = bCreateNoWindow,                               //不显示窗口
                    UseShellExecute = bUseShellExecute,                             //不使用系统shell
                    FileName = sAppPath,                                            //可执行程序路径

                };

                //判断是否使用系统shell
                if (bUseShellExecute)
                {                                             //使用系统shell，无法读取子进程数据
                    cmdsi.RedirectStandardOutput = false;                           //禁用读取子进程标准输出（无法重定向）       
                    cmdsi.RedirectStandardError = false;                            //禁用读取子进程错误输出（无法重定向）

                }
                else
                {                                                             //不使用系统shell,可以读取子进程数据
                    cmdsi.RedirectStandardOutput = true;                            //启用读取子进程标准输出（可以重定向）
                    cmdsi.RedirectStandardError = true;                             //启用读取子进程错误输出（可以重定向）
                }


                //启动参数不为空
                if (!string.IsNullOrEmpty(sParameters)) cmdsi.Arguments = sParameters;


                cmdsi.Verb = "runas";                                               //提升应用程序权限（需要配置UAC）

                // This process is not waited on, so the child keeps running after this method
                // returns. Its redirected output is read and dropped, and it is closed when it exits.
                Process cmdprocess = Process.Start(cmdsi);                          //启动可执行程序
                if (!bUseShellExecute) { cmdprocess.BeginOutputReadLine(); cmdprocess.BeginErrorReadLine(); }
                // EnableRaisingEvents must be true or Exited never fires.
                if (cmdprocess != null) { cmdprocess.EnableRaisingEvents = true; cmdprocess.Exited += (sender, args) => cmdprocess.Close(); }
            }
            catch (Exception e)
            {
                LogUtil.Error("ExecUtil", "ActionWithNoNeedWait fail:" + e.Message);
            }
        }


        /// <summary>
        /// 通过进程名称关闭进程
        /// </summary>
        /// <param name="processName">进程名称</param>
        public static void KillProcessByName(string processName)
        {
            // The outer catch silently ignores a failure of the process enumeration itself, and
            // nothing is logged in that case.
            try
            {
                //获取所有进程
                Process[] processes = System.Diagnostics.Process.GetProcesses();
                // If Kill throws, for example on access denied or a process that has already
                // exited, the failure is logged and the remaining matching processes are still killed.
                foreach (Process subprocess in processes)
                {
                    //与指定进程名匹配则杀死进程
                    if (subprocess.ProcessName == processName)
                    {
                        try
                        {
                            // ProcessName carries no file extension, so processName must be given
                            // without ".exe" and must match exactly, case included.
                            // CloseMainWindow only sends a close request, and Kill follows at once
                            // without waiting for it.
                            subprocess.CloseMainWindow();
                            subprocess.Kill();
                        }
                        catch (Exception e)
                        {
                            LogUtil.Error("ExecUtil", "KillProcessByName fail:" + e.Message);
                        }
                    }

                }
            }
            catch { }

        }

        /// <summary>
        /// 执行应用程序,并返回执行结果
        /// </summary>
        /// <param name="sAppPath">可执行程序路径</param>
        /// <param name="sParameters">可执行程序启动参数</param>
        /// <param name="bCreateNoWindow">是否不显示窗口</param>
        /// <param name="bUseShellExecute">是否使用系统Shell</param>
        /// <returns>
        /// 成功：返回运行结果
        /// 失败：null
        /// </returns>
        public static string ActionWithReturn(string sAppPath, string sParameters,bool bCreateNoWindow = false,bool bUseShellExecute = false)
        {
            // Requires bUseShellExecute false. With the shell, the streams are not redirected, so
            // reading StandardOutput throws InvalidOperationException and the method logs and
            // returns null.
            try
            {
                ProcessStartInfo cmdsi = new ProcessStartInfo
                {
                    WindowStyle = ProcessWindowStyle.Hidden,                        //不创建窗口，不显示dos界面
                    CreateNoWindow = bCreateNoWindow,                               //不显示窗口
                    UseShellExecute = bUseShellExecute,                             //不使用系统shell
                    FileName = sAppPath,                                            //可执行程序路径

                };

                //判断是否使用系统shell
                if (bUseShellExecute)
                {                                                               //使用系统shell，无法读取子进程数据
                    cmdsi.RedirectStandardOutput = false;                             //禁用读取子进程标准输出（无法重定向）       
                    cmdsi.RedirectStandardError = false;                         //禁用读取子进程错误输出（无法重定向）

                }
                else
                {                                                                       //不使用系统shell,可以读取子进程数据
                    cmdsi.RedirectStandardOutput = true;                              //启用读取子进程标准输出（可以重定向）
                    cmdsi.RedirectStandardError = true;                          //启用读取子进程错误输出（可以重定向）
                }


                //启动参数不为空
                if (!string.IsNullOrEmpty(sParameters)) cmdsi.Arguments = sParameters;


                cmdsi.Verb = "runas";                                               //提升应用程序权限（需要配置UAC）

                Process cmdprocess = Process.Start(cmdsi);                          //启动可执行程序


                StreamReader reader = cmdprocess.StandardOutput;                     //获取子进程标准输出
                StreamReader reader_err = cmdprocess.StandardError;                  //获取子进程错误输出
                // Both are read while the child runs, so it never blocks on a full pipe.
                Task<string> result_read = reader.ReadToEndAsync();
                Task<string> error_read = reader_err.ReadToEndAsync();

                //等待程序执行完毕
                while (!cmdprocess.HasExited) Thread.Sleep(1000);

                // HasExited is polled once a second, so the method can return up to about a second
                // after the child ends. Result then waits for each stream to reach its end.
                string result = result_read.Result;
                string error = error_read.Result;
                cmdprocess.Close();

                //返回值不为空且错误输出为空
                return !string.IsNullOrEmpty(result) && string.IsNullOrEmpty(error) ? result : "";

            }
            catch (Exception e)
            {
                LogUtil.Error("ExecUtil", "ActionWithReturn fail:" + e.Message);
                // null is returned only for exceptions. Callers must tell it apart from the ""
                // returned when stdout is empty or stderr has any text; for example, stdout "OK"
                // with stderr "warn" gives "".
                return null;
            }
        }

    }
}
