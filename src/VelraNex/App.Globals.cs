/*
 * Holds launcher-wide state shared through App: the AppData instance, an autorun flag, Sentry
 * setup from a configured DSN at construction, and a named process mutex.
 */
using VelraNex.Helper;
using Sentry;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Windows;

namespace VelraNex
{
    /// <summary>
    /// App.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class App : System.Windows.Application
    {
        public static AppData m_AppData = new AppData();
        static Mutex m_pMutex;   
        
        //자동실행 등록 값 여부 저장
        public static bool autorun { get; set; }
        
        public App()
        {
            SentrySdk.Init(
                ConfigManager.GetValue(ConfigManager.AppSettingKey.SentryDsn)
            );
        }

        public static bool CreateMutex()
        {
            bool createNew = false;
            // createNew is true only when this call created the named mutex, so a second launcher
            // that finds it already present gets false.
            m_pMutex = new Mutex(true, VelraNex.g.PROCESS_NAME, out createNew);

            return createNew;
        }
    }
}
