/*
 * Startup for a WPF app that runs one instance at a time with administrator rights. The first
 * launch creates a named mutex. If that process is not elevated, it relaunches its own entry
 * assembly with the "runas" verb and shuts down; otherwise normal startup continues. A later
 * launch finds the mutex already taken, shows a message and exits.
 */
using VelraNex.Helper;
using System;
using System.Diagnostics;
using System.Reflection;
using System.Security.Principal;
using System.Threading;
using System.Windows;

namespace VelraNex
{
    /// <summary>
    /// App.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class App : Application
    {
        private static Mutex mutex = null;
        protected override void OnStartup(StartupEventArgs e)
        {
            //관리자 권한
            //앱이 관리자 권한인지?
            bool createNew;
            // createNew is true only when this call created the mutex, so the creating instance
            // also owns it.
            mutex = new Mutex(true, _LAUNCHER_PROCESS, out createNew);
            if (createNew)
            {
                if (IsRunningAsAdministrator() == false)
                { //관리자 권한으로 실행
                    Console.WriteLine("관리자 권한이 아님");
                    ProcessStartInfo proc = new ProcessStartInfo();
                    proc.UseShellExecute = true;
                    proc.FileName = Assembly.GetEntryAssembly().CodeBase;
                    proc.Verb = "runas";
                    try
                    {
                        // If the user declines the UAC prompt, a Win32Exception is thrown and
                        // ignored, and this process still shuts down below.
                        Process.Start(proc);
                    }
                    catch (System.ComponentModel.Win32Exception)
                    { //권한 상승을 거부한 경우, 그대로 종료
                    }
                    Application.Current.Shutdown();
                    return;
                }
                else { //이미 관리자 권한인 경우
                    Console.WriteLine("관리자 권한임");
                    base.OnStartup(e);
                }
            }
            else //VelraNex가 시작됐는지 체크
            {
                try
                {
                    MessageBox.Show("VelraNex가 이미 실행 중 입니다.", "VelraNex");
                    // Any exception from the message box or the exit goes to SentryApi.
                    Environment.Exit(0);
                }
                catch (Exception ex)
                {
                    SentryApi.SendException(ex);
                }
            }
        }
        public static bool IsRunningAsAdministrator()
        {
            return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
        }
        private static string _LAUNCHER_PROCESS = "VelraNex";
        /// <summary>
        /// Only the thread that owns the mutex, the one that ran OnStartup in the creating
        /// instance, can release it; any other caller gets an ApplicationException.
        /// </summary>
        public static void ReleaseMutex()
        {
            mutex.ReleaseMutex();
            mutex.Close();
        }
    }
}
