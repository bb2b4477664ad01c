/*
 * Drives the launcher's single window. On load it checks the launcher version against a patch API,
 * reads install data from the registry and a version file, then checks the game version and shows
 * Install, Update or the two Start buttons. A launcher update downloads files, starts the launcher
 * again and closes this one; a game update downloads into a temp folder, then rewrites the
 * registry and the version file. Each API call goes through a CallApi worker whose completion
 * handler reads the result from the worker field, so that field must still hold the same worker
 * when the handler runs. Two client slots track started game processes by index, and a timer
 * cycles the background images.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;
using System.IO;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Runtime.InteropServices;
using System.Windows.Media.Animation;
using VelraNex.Helper;
using System.Configuration;
using System.Windows.Interop;

namespace VelraNex
{
    /// <summary>
    /// Slot state kept in gameStatus: a slot becomes running only after a launch succeeds or a
    /// matching process is found, and returns to run when that process exits or before an update.
    /// </summary>
    public enum RUNNING_STATUS
    {
        run,
        running,
        down
    }

    /// <summary>
    /// MainWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class MainWindow : Window
    {
        #region 싱글톤 구현
        /// <summary>
        /// Backing field for the singleton; the constructor writes it and CloseLauncher clears it.
        /// </summary>
        private static MainWindow _instance = null;
        /// <summary>
        /// Creates a window on first access only when none exists yet; because the constructor also
        /// assigns the field, an already constructed window is returned instead of a second one.
        /// </summary>
        public static MainWindow Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new MainWindow();

                return _instance;
            }
        }
        #endregion
        /// <summary>
        /// Static game data shared across the launcher: GetInstallInfo fills path, file and
        /// curVersion, and the version API fills lastVersion. A curVersion of 0.0.0 is treated as
        /// not installed.
        /// </summary>
        public static GameData m_GameData = new GameData();

        CallApi _apiWorker;
        CallApi _launcherApiWorker; //런처 버전 조회 전용, _apiWorker와 나눈다
        /// <summary>
        /// One GameStatus per client slot, index 0 for GameStartButton1 and index 1 for
        /// GameStartButton2, both starting in the run state.
        /// </summary>
        GameStatus[] gameStatus = new GameStatus[RUNNING_COUNT] { new GameStatus(RUNNING_STATUS.run, null), new GameStatus(RUNNING_STATUS.run, null) };
        public const int RUNNING_COUNT = 2; //다중 실행 모드 시 사용할 2를 정수로 변환, 전역 변수들.
        /// <summary>
        /// This window's native handle as read in the constructor; the message filter ignores the
        /// show message when its wParam equals this value.
        /// </summary>
        IntPtr handle = IntPtr.Zero;
        /// <summary>
        /// Id of the registered show message, compared against every thread message in the filter.
        /// </summary>
        uint message = 0;

        /// <summary>
        /// Win32 returns the same id to every process that registers the same string, so another
        /// process can post this message to reach the launcher.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "RegisterWindowMessage", CharSet = CharSet.Unicode)]
        public static extern uint RegisterWindowMessage(string lpString);

        public MainWindow()
        {
            _instance = this;
            InitializeComponent();
            handle = new WindowInteropHelper(this).Handle;
            message = RegisterWindowMessage(@"SyraVo Launcher Show Message");
            // Every message pumped on this thread's loop passes through the filter, including
            // messages posted to the thread rather than to a window.
            ComponentDispatcher.ThreadFilterMessage += new ThreadMessageEventHandler(ComponentDispatcher_ThreadFilterMessage);
            // Registers the nine background images and the frame table, then starts the animation
            // timer.
            ImageLoadStart();
        }

        private void ComponentDispatcher_ThreadFilterMessage(ref MSG msg, ref bool handled)
        {
            // Only the registered show message is acted on; handled is left false, so the message
            // continues on its normal path.
            if ((uint)msg.message == message)
            {
                if (msg.wParam != handle)
                {
                    Show();
                    this.WindowState = System.Windows.WindowState.Normal;
                    this.Visibility = Visibility.Visible;
                    // Setting Topmost true and then false raises the window above the others
                    // without leaving it pinned on top.
                    this.Topmost = true;              // set to true
                    this.Topmost = false;             // set to false;
                    this.Focus();
                }
            }
        }

        private void Window_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            CloseLauncher();
        }

        private void MinButton_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = System.Windows.WindowState.Minimized;
        }

        private void SettingButton_Click(object sender, RoutedEventArgs e)
        {
            // The settings dialog receives the current language from the shared app data and
            // blocks until it is dismissed.
            var dlg = new setting(App.m_AppData.lang);
            dlg.Owner = this;
            dlg.ShowDialog();
            dlg.Close();
        }

        /// <summary>
        /// 게임 시작 버튼을 눌렀을 때 처리
        /// </summary>
        private void GameStartButton_Click(object sender, RoutedEventArgs e)
        {
            //눌려진 구동 버튼이 0번 적용이냐 1번 인지 유추.
            string btnName = ((Button)sender).Name; //눌러진 버튼 이름 가져오기, 비어있지 않으면, 0 or 1이 버튼 배열 숫자로 존재.
            // The slot comes from the last character of the button name, e.g. GameStartButton2
            // gives 2 minus 1, slot 1. This parse runs outside the try, so a name without a
            // trailing digit throws out of the handler.
            int btnIndex = int.Parse(btnName.Substring(btnName.Length - 1)) - 1; //눌려진 버튼 인덱스 값
            try
            {
                // The slot is marked running only when a process was actually started; a false
                // return, such as for a missing game file, leaves it in run.
                if (StartGameRun(btnIndex)) //순수 게임 프로세스 구동
                {
                    gameStatus[btnIndex]._status = RUNNING_STATUS.running; //실제 구동 시에만 변경하기
                }
            }
            catch (Exception ex)
            {
                SentryApi.SendException(ex);
            }
        }

        /// <summary>
        /// 게임 버전 업데이트 버튼 클릭 - APi 조회
        /// </summary>
        private void GameUpdateButton_Click(object sender, RoutedEventArgs e)
        {
            GetGameVersionApi();
        }

        /// <summary>
        /// OnLoaded 이벤트
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            CheckLauncherVersion();
            RegionManager.ParseLanguageCSV();
            RegionManager.UpdateFontFamily(App.m_AppData.lang);
            DoLauncher();
        }

        /// <summary>
        /// 게임 구동
        /// </summary>
        bool StartGameRun(int runIndex) //게임 실행, 실행 버튼 변경
        {
            Button btn;
            try
            {
                // A fresh GUID with its dashes removed (32 hex characters) identifies this game
                // instance and is hashed into the token passed on the command line.
                string uid = Guid.NewGuid().ToString().Replace("-", "");
                string token = SHA.GetSHA(uid);

                // The executable path is the registry's game folder joined with its file name.
                string path = string.Format(@"{0}\{1}", m_GameData.path, m_GameData.file);

                // A missing executable switches the UI to the install state and resets curVersion
                // to 0.0.0, which the version check handler treats as not installed.
                if (File.Exists(path) == false)
                {
                    // 설치버튼 보여주기.
                    GameInstallButton.Visibility = Visibility.Visible;
                    GameUpdateButton.Visibility = GameStartButton1.Visibility = GameStartButton2.Visibility = Visibility.Hidden;
                    m_GameData.curVersion = "0.0.0";

                    return false;
                }

                // The arguments carry the token, the instance id and a 1-based client index, so
                // slot 0 launches with -ClientIndex=1.
                string runParam = string.Format(@"-LauncherToken={0} -LaunchGameInstanceID={1} -ClientIndex={2}", token, uid, runIndex + 1);
                Console.WriteLine("RUN PARAM : " + runParam);
                // The game is started directly rather than through the shell, with no console
                // window and no redirected output.
                Process pGame = Process.Start(new ProcessStartInfo(path, runParam)
                {
                    CreateNoWindow = true,
                    RedirectStandardOutput = false,
                    UseShellExecute = false
                });
                // Without EnableRaisingEvents, the Exited handler registered below would never be
                // raised.
                pGame.EnableRaisingEvents = true;

                //버튼 종료시에 다시 켜는것 등록.
                if (runIndex == 0)
                    btn = GameStartButton1;
                else
                    btn = GameStartButton2;
                // The slot's Start button stays disabled until the Exited handler re-enables it.
                // The lambda captures runIndex and btn, so each process restores its own slot.
                btn.IsEnabled = false;

                //이벤트인데... 게임 종료시에 다시 켠다.
                pGame.Exited += (object sender, EventArgs e) => { pGame_Exited(runIndex, btn);  };

                return true;
            }
            catch (Exception ex)
            {
                // Any failure while launching, whether in hashing or in Process.Start, shows the
                // reinstall message, reports to Sentry and returns false, so the slot stays in
                // run.
                System.Windows.MessageBox.Show("런처를 다시 설치해주세요. SHA256.dll파일이 손상되었을 수 있습니다.", "VelraNex");
                Console.WriteLine(ex.Message);
                SentryApi.SendException(ex);
                return false;
            }
        }

        /// <summary>
        /// 게임 종료 처리
        /// </summary>
        private void pGame_Exited(int i, Button btn)
        {
            // Process.Exited is raised on a thread pool thread, so the status is written there
            // while the button change is marshalled to the UI thread through the Dispatcher.
            Console.WriteLine("************** 게임 종료 " + i.ToString() + " ***************");
            //게임 종료
            gameStatus[i]._status = RUNNING_STATUS.run;
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                btn.IsEnabled = true;
            }));
        }
        /// <summary>
        /// Fixed-slot form of pGame_Exited for slot 0, attached by IsGameRun to processes that were
        /// found already running; pGame2_Exited does the same for slot 1.
        /// </summary>
        private void pGame1_Exited()
        {
            Console.WriteLine("************** 게임 종료 " + 1.ToString() + " ***************");
            //게임 종료
            gameStatus[0]._status = RUNNING_STATUS.run;
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                GameStartButton1.IsEnabled = true;
            }));
        }
        private void pGame2_Exited()
        {
            Console.WriteLine("************** 게임 종료 " + 2.ToString() + " ***************");
            //게임 종료
            gameStatus[1]._status = RUNNING_STATUS.run;
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                GameStartButton2.IsEnabled = true;
            }));
        }
        /// <summary>
        /// 런처 버전 체크
        /// </summary>
        private void CheckLauncherVersion()
        {
            // Starts the launcher version request. Its completion handler, not this method, loads
            // the install data and decides whether to self-update.
            try
            {
                Dictionary<string, string> dicParam = new Dictionary<string, string>();
                dicParam.Add("ServiceID", "810");

                // Kept in its own field because GetGameVersionApi and UpdateGame replace
                // _apiWorker, while this completion handler reads its result through the field.
                _launcherApiWorker = new CallApi(getPatchApiUrl() + "/getLauncherInfo", dicParam);
                _launcherApiWorker.ResultEvent += _worker_LauncherVersion_RunWorkerCompleted;
                _launcherApiWorker.DoCallPostAsync();
            }
            catch (Exception ex)
            {
                // An exception while building or starting the request is reported to Sentry, and
                // the launcher continues without a launcher version check.
                Console.WriteLine(ex.ToString());
                SentryApi.SendException(ex);
            }
        }

        /// <summary>
        /// 패치 Api 주소 가져오기
        /// </summary>
        private string getPatchApiUrl()
        {
            // Stays empty until the config read succeeds, so a throwing read falls through to the
            // built-in default.
            string strPatchUrl = "";
            try
            {
                strPatchUrl = System.Configuration.ConfigurationManager.AppSettings["patch"];                
            }
            catch(Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }

            // A missing or empty patch setting in the app config falls back to g.PATCHAPI_URL.
            if (string.IsNullOrEmpty(strPatchUrl))
            {
                strPatchUrl = g.PATCHAPI_URL;
            }
            Console.WriteLine("PatchURL : " + strPatchUrl);
            return strPatchUrl;
        }

        /// <summary>
        ///  런처 버전 체크 - RunWorkerCompleted
        /// </summary>
        private void _worker_LauncherVersion_RunWorkerCompleted()
        {
            try
            {
                // Registry install data must be loaded first: the comparison below uses
                // App.m_AppData.curVersion, and the update path uses its path and file.
                GetInstallInfo();

                Console.WriteLine("App Path : " + App.m_AppData.path);

                Console.WriteLine("_resultString : " + _launcherApiWorker._resultString);
                // -1 is the worker's failure result. In that case, or when Code is not 200, no
                // self-update is attempted and the launcher keeps running.
                if (_launcherApiWorker._resultString != "-1")
                {
                    JObject jotemp = JObject.Parse(_launcherApiWorker._resultString);

                    //에러코드
                    if (int.Parse(jotemp["Code"].ToString()) == 200)
                    {
                        App.m_AppData.lastVersion = int.Parse(jotemp["LauncherVersion"].ToString());
                        var url = jotemp["URL"].ToString();

                        Console.WriteLine("Launcher Server Version : " + App.m_AppData.lastVersion.ToString());
                        Console.WriteLine("Launcher Local Version : " + App.m_AppData.curVersion.ToString());

                        // Integer comparison: e.g. server 12 against local 11 starts a
                        // self-update, while an equal or lower server version does nothing.
                        if (App.m_AppData.lastVersion > App.m_AppData.curVersion)
                        {

                            long totSize = 0;   //총 업데이트 사이즈
                            try
                            {
                                // A missing or unparsable FileSize is reported and leaves totSize
                                // at 0, so the space check below passes whenever any space is
                                // free.
                                totSize = System.Convert.ToInt64(jotemp["FileSize"].ToString());
                            }
                            catch (Exception ex)
                            {                                
                                SentryApi.SendException(ex);
                            }

                            // The first three characters of the install path give the drive root,
                            // e.g. D:\Launcher gives D:\; the path must be at least three
                            // characters long.
                            string installDiskName = App.m_AppData.path.Substring(0, 3);
                            Console.WriteLine("installDiskName : " + installDiskName);
                            UtilDrive _UtilDrive = new UtilDrive();
                            //디스크 여유공간 가져온다.
                            long freeSpace = _UtilDrive.getDiskFreeSpace(installDiskName);

                            Console.WriteLine("Download Size : " + totSize.ToString());
                            Console.WriteLine("Disk Free Size : " + freeSpace.ToString());
                            // An update size equal to or above the free space shows the required
                            // size and ends the process at once.
                            if (totSize >= freeSpace)
                            {
                                System.Windows.MessageBox.Show("디스크 용량이 부족합니다.\r\n필요한 용량은 " + totSize.ToString() + "MB 입니다.\r\n용량 확인 후 다시 시작하세요", "VelraNex");
                                System.Environment.Exit(0);
                                Process.GetCurrentProcess().Kill();
                                Close();
                            }

                            //설치 폴더 체크
                            DirectoryInfo folderPath = new DirectoryInfo(App.m_AppData.path);
                            // The install folder is created when absent, so it exists before it is
                            // passed to the download dialog.
                            if (folderPath.Exists == false)
                            {
                                folderPath.Create();
                            }

                            //다운로드 윈도우 실행
                            var dlFile = new DownloadFiles(JsonConvert.DeserializeObject<string[]>(jotemp["FileData"].ToString()).ToArray(), url, App.m_AppData.path, App.m_AppData.lastVersion);
                            dlFile.Owner = this;
                            // The dialog gets the server's file list, base URL, install folder and
                            // new version, and blocks until it closes; only a true result updates
                            // the stored version.
                            var result = dlFile.ShowDialog();
                            dlFile.Close();

                            if (result == true)
                            {
                                string keyName = @"SOFTWARE\VALVOTO\VelraNex";
                                // The new version is recorded in memory and in the registry only
                                // when the launcher's key already exists; otherwise the local
                                // version stays as it was.
                                RegistryKey key = Registry.CurrentUser.OpenSubKey(keyName, true);
                                if (key != null)
                                {
                                    App.m_AppData.curVersion = App.m_AppData.lastVersion;

                                    key.SetValue("VERSION", App.m_AppData.curVersion);
                                    key.Close();
                                }
                            }

                            Thread.Sleep(100);

                            //자식에게 mutex 핸들을 넘기지 않기위해 사용.
                            App.ReleaseMutex();

                            // The launcher at the registry path and file is started as a new
                            // process, then this window closes and hands over to it. This restart
                            // happens whether or not the download returned true.
                            Process.Start(new ProcessStartInfo(App.m_AppData.path + "\\" + App.m_AppData.file)
                            {
                                CreateNoWindow = true,
                                UseShellExecute = false,
                            });

                            Close();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Parse errors land here with the reinstall message, such as a missing Code,
                // LauncherVersion, URL or FileData key, or a non-numeric value.
                System.Windows.MessageBox.Show("런처 설치가 손상되었습니다. 다시 설치해주시기 바랍니다.", "VelraNex");
                Console.WriteLine(ex.ToString());
                SentryApi.SendException(ex);
            }
        }

        /// <summary>
        /// 런처 설치 정보를 가져온다.
        /// </summary>
        private void GetInstallInfo()
        {
            try
            {
                /** 레지스트리에서 런처 설치 정보 가져오기 **/
                string keyName = @"SOFTWARE\VALVOTO\VelraNex";
                RegistryKey key = Registry.CurrentUser.OpenSubKey(keyName, true);
                if (key != null)
                {
                    // GetValue returns null for a missing value, so ToString or the int cast
                    // throws into the outer catch, and the remaining fields keep their previous
                    // values. VERSION and LANG must be stored as DWORD values for the casts to
                    // work.
                    App.m_AppData.path = key.GetValue("PATH").ToString();
                    App.m_AppData.file = key.GetValue("FILE").ToString();
                    App.m_AppData.curVersion = (int)key.GetValue("VERSION");
                    App.m_AppData.lang = (int)key.GetValue("LANG");
                    appVersion.Content = "V. " + App.m_AppData.curVersion.ToString();

                    key.Close();
                }

                /** 레지스트리에서 게임 설치 정보 가져오기 **/
                keyName = @"SOFTWARE\VALVOTO\SYRAVO";
                // Game path and file come from the game's own key; when that key is missing,
                // m_GameData keeps whatever it already held.
                key = Registry.CurrentUser.OpenSubKey(keyName, true);
                if (key != null)
                {
                    m_GameData.path = key.GetValue("PATH").ToString();
                    m_GameData.file = key.GetValue("FILE").ToString();
                    key.Close();
                }

                try
                {
                    // The version file sits at the game path plus g.VERSION_PATH and holds
                    // key=value lines.
                    var reader = new StreamReader(m_GameData.path + g.VERSION_PATH);
                    while (reader.Peek() >= 0)
                    {
                        string[] str;
                        // Each line is split on every equals sign. A line whose first part equals
                        // g.VERSION_TEXT sets curVersion to the second part, and a later matching
                        // line overrides an earlier one.
                        str = reader.ReadLine().Split(new string[] { "=" }, StringSplitOptions.None);
                        if (str[0] == g.VERSION_TEXT)
                        {
                            m_GameData.curVersion = str[1];
                        }
                    }
                    reader.Close();
                }
                catch
                {
                    // A missing file or folder, or any read error, marks the game as not installed
                    // with 0.0.0.
                    m_GameData.curVersion = "0.0.0";
                }
            }
            catch(Exception ex)
            {
                SentryApi.SendException(ex);
            }
        }

        /// <summary>
        /// 런처 프로세스 실행
        /// </summary>
        private void DoLauncher()
        {
            // The game version request starts first. Running game processes are then scanned, so
            // slots already in use get their Start buttons disabled.
            GetGameVersionApi();
            IsGameRun();
        }

        private bool IsGameRun()
        {
            bool result = false;    //겜이 작동하지 않으면 false만 돌러줌.

            try
            {
                foreach (Process process in Process.GetProcesses())
                {
                    // Every process with the game's name is checked, and its window title decides
                    // which slot it belongs to.
                    if (process.ProcessName.Equals(g.GAME_PROCESS_NAME))
                    {
                        var name = process.MainWindowTitle;
                        Console.WriteLine("MainWindowTitle : " + name);
                        for (int i = 0; i < RUNNING_COUNT; i++) //다중 실행 모드 시 사용할 2를 정수로 변환, MainWindow에서 전역변수로 처리.
                        {
                            // A title containing (1) or (2) after at least one other character
                            // maps to slot 0 or 1, e.g. a title ending in (2) marks slot 1. A
                            // title that starts with the marker is not matched, because IndexOf
                            // must be above 0.
                            if (name.IndexOf("(" + (i + 1).ToString() + ")") > 0)
                            {
                                gameStatus[i]._status = RUNNING_STATUS.running;
                                // Exited fires only once EnableRaisingEvents is set; the
                                // fixed-slot handler then frees the slot and re-enables its
                                // button.
                                process.EnableRaisingEvents = true;                                
                                if (i == 0)
                                {
                                    GameStartButton1.IsEnabled = false;
                                    process.Exited += (object sender, EventArgs e) => { pGame1_Exited(); };
                                }
                                else
                                {
                                    GameStartButton2.IsEnabled = false;
                                    process.Exited += (object sender, EventArgs e) => { pGame2_Exited(); };
                                }

                                // True when at least one process matched a slot. GameExitInfo uses
                                // this to decide whether to kill games.
                                result = true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                SentryApi.SendException(ex);
            }
            return result;
        }

        private void timer_Tick(int i) //게임 구동 여부
        {
            // Polls one slot: its timer is stopped during the scan and restarted only while the
            // slot is still not running, so polling stops for good once IsGameRun finds that
            // slot's game.
            try
            {
                //Timer 멈춤.
                gameStatus[i]._timer.Stop();

                //체크
                IsGameRun();

                //실행 상태 확인
                bool isGameRun = gameStatus[i]._status == RUNNING_STATUS.running;
                Console.WriteLine("isGameRun : " + isGameRun.ToString());

                //실행중이 아니라면 다시 시작
                if (isGameRun == false)
                    gameStatus[i]._timer.Start();
            }
            catch(Exception ex)
            {
                SentryApi.SendException(ex);
            }
        }

        /// <summary>
        /// 게임 패치 버전 체크 API 호출
        /// </summary>
        private void GetGameVersionApi()
        {
            Dictionary<string, string> dicParam = new Dictionary<string, string>();
            dicParam.Add("ServiceID", "810");

            // Each call replaces _apiWorker with a new worker, so the completion handler reads the
            // newest request's result. This also runs when the Update button is clicked.
            _apiWorker = new CallApi(getPatchApiUrl() + "/getGameVersion", dicParam);
            _apiWorker.ResultEvent += _worker_GetGameVersion_RunWorkerCompleted;
            _apiWorker.DoCallPostAsync();
        }

        /// <summary>
        /// 게임 패치 버전 체크 - RunWorkerCompleted
        /// </summary>
        private void _worker_GetGameVersion_RunWorkerCompleted()
        {
            try
            {
                // A -1 result or a Code other than 200 shuts the launcher down.
                if (_apiWorker._resultString != "-1")
                {
                    Console.WriteLine("gameVersion Check - resultString : " + _apiWorker._resultString);
                    JObject jotemp = JObject.Parse(_apiWorker._resultString);

                    //에러코드
                    if (int.Parse(jotemp["Code"].ToString()) == 200)
                    {
                        m_GameData.lastVersion = jotemp["ReleaseGameVersion"].ToString();

                        Console.WriteLine("version - last : " + m_GameData.lastVersion + "  cur : " + m_GameData.curVersion);

                        // Versions are compared as exact strings, so 1.2 and 1.2.0 count as
                        // different and lead to an update.
                        if (m_GameData.lastVersion == m_GameData.curVersion)  //게임 설치가 완료된 상태
                        {
                            GameUpdateButton.Visibility = GameInstallButton.Visibility = Visibility.Hidden; //패치 버전 체크
                            GameStartButton1.Visibility = GameStartButton2.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            // The handler works in two passes. The first time the versions differ,
                            // it only reveals the Install or Update button. A later call while
                            // that button is already visible disables it, stops any running game
                            // and starts the download.
                            if (m_GameData.curVersion == "0.0.0")
                            {
                                if (GameInstallButton.Visibility == Visibility.Hidden)
                                {
                                    // 설치버튼 보여주기.
                                    GameInstallButton.Visibility = Visibility.Visible;
                                    GameUpdateButton.Visibility = GameStartButton1.Visibility = GameStartButton2.Visibility = Visibility.Hidden;
                                }
                                else
                                {
                                    // The button stays disabled until
                                    // _worker_GameUpdate_RunWorkerCompleted re-enables it at its
                                    // end.
                                    GameInstallButton.IsEnabled = false;
                                    GameExitInfo();
                                    UpdateGame();   //게임 업데이트 
                                }

                            }
                            else if (GameUpdateButton.Visibility == Visibility.Hidden)
                            {
                                // The versions differ and the game is installed, so only the
                                // Update button is shown; its click calls GetGameVersionApi again
                                // and reaches the branch below.
                                GameUpdateButton.Visibility = Visibility.Visible;
                                GameInstallButton.Visibility = GameStartButton1.Visibility = GameStartButton2.Visibility = Visibility.Hidden;
                            }
                            else
                            {
                                GameUpdateButton.IsEnabled = false;
                                GameExitInfo();
                                UpdateGame();   //게임 업데이트 
                            }
                        }
                    }
                    else //API 조회 에러로 런처 종료 상황 체크
                    {
                        CloseLauncher();
                    }
                }
                else //API 조회 실패로 인한 런처 종료 상황 체크
                {
                    CloseLauncher();
                }
            }
            catch(Exception ex)
            {
                SentryApi.SendException(ex);
            }
        }

        /// <summary>
        /// 게임 업데이트 해야되는 버전 체크
        /// </summary>
        private void UpdateGame()
        {
            try
            {
                Dictionary<string, string> dicParam = new Dictionary<string, string>();
                dicParam.Add("ServiceID", "810");
                // The server's latest version is sent with the file list request.
                dicParam.Add("Version", m_GameData.lastVersion.ToString());

                // Reassigns _apiWorker, so the update handler reads this request's result rather
                // than the version check's.
                _apiWorker = new CallApi(getPatchApiUrl() + "/getGameFileData", dicParam);
                _apiWorker.ResultEvent += _worker_GameUpdate_RunWorkerCompleted;
                _apiWorker.DoCallPostAsync();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }
        
        /// <summary>
        /// 게임 업데이트 체크, RunWorkerCompleted 
        /// </summary>
        private void _worker_GameUpdate_RunWorkerCompleted()
        {
            try
            {
                //게임이 설치된 경로 착인
                string installDir = m_GameData.path;

                //설치된 경로 확인 후
                if (installDir == null)
                {
                    // When no game path is known, one is derived beside the launcher folder and
                    // stored for the version file write below, e.g. C:\Games\Launcher becomes
                    // C:\Games\Client. A path with no backslash yields just Client, since
                    // LastIndexOf gives -1 and the cut length becomes 0.
                    installDir = App.m_AppData.path;
                    //패스로 되어있어서. 마지막꺼 잘라냄.
                    installDir = installDir.Substring(0, installDir.LastIndexOf("\\") + 1) + "Client";
                    m_GameData.path = installDir;
                }

                Console.WriteLine("Game install Path : " + installDir);

                // A -1 result, a non-200 Code and an exception each show the same message, with
                // ErrorCode 3, 2 and 4 respectively.
                if (_apiWorker._resultString != "-1")
                {
                    JObject jotemp = JObject.Parse(_apiWorker._resultString);

                    //에러코드
                    if (int.Parse(jotemp["Code"].ToString()) == 200)
                    {
                        string strFileSize = "";
                        long totSize = 0;   //총 업데이트 사이즈

                        try
                        {
                            strFileSize = jotemp["FileSize"].ToString();
                            // A missing or non-numeric FileSize shows a message but continues with
                            // totSize 0.
                            totSize = System.Convert.ToInt64(strFileSize);
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine(ex.ToString());

                            System.Windows.MessageBox.Show("FileSize 정보를 얻어오지 못했습니다.", "VelraNex");
                        }

                        // The drive root comes from the first three characters, e.g.
                        // C:\Games\Client gives C:\.
                        string installDiskName = installDir.Substring(0, 3);

                        //디스크 여유공간 가져온다.
                        UtilDrive _UtilDrive = new UtilDrive();
                        long freeSpace = _UtilDrive.getDiskFreeSpace(installDiskName);

                        Console.WriteLine("Download Size / " + installDiskName + " Free Size  : " + totSize.ToString() + " / " + freeSpace.ToString());
                        // Too little space re-enables both buttons and returns before any folder
                        // is created or any download starts.
                        if (totSize >= freeSpace)
                        {
                            System.Windows.MessageBox.Show("디스크 용량이 부족합니다.\r\n필요한 용량은 " + strFileSize + "MB 입니다.\r\n용량 확인 후 다시 시작하세요", "VelraNex");
                            GameInstallButton.IsEnabled = GameUpdateButton.IsEnabled = true;
                            return;
                        }

                        // FileData is turned back into JSON text and deserialized as a string
                        // array, which becomes the file list for the download dialog.
                        string[] updateFiles = JsonConvert.DeserializeObject<string[]>(jotemp["FileData"].ToString()).ToArray();
                        // Downloads are staged in a temp folder inside the install folder, created
                        // below when absent.
                        string localPath = installDir + "\\temp\\";
                        
                        Console.WriteLine("localPath :" + localPath);

                        //다운로드 파일 확인
                        DirectoryInfo folderPath = new DirectoryInfo(localPath);
                        if (folderPath.Exists == false)
                        {
                            folderPath.Create();
                        }
                            
                        //다운로드 윈도우 실행
                        var dlFile = new DownloadGameFile(installDir, updateFiles, localPath, this);
                        // The dialog gets the install folder, file list, temp folder and this
                        // window, and blocks until it closes. A false result leaves the versions
                        // and the registry unchanged.
                        var result = dlFile.ShowDialog();
                        dlFile.Close();
                        
                        if (result == false)
                        {
                            System.Windows.MessageBox.Show("게임 업데이트 정보를 얻어오지 못했습니다. (ErrorCode 1)\r\n다시 시도해보세요.", "VelraNex");
                        }
                        else
                        {
                            //서버 버전으로 로컬 버전을정보 업데이트
                            m_GameData.curVersion = m_GameData.lastVersion;

                            //리지스트리를 업데이트 한다
                            string keyName = @"SOFTWARE\VALVOTO\SyraVo";
                            // The game key is opened for writing, or created when absent. It then
                            // stores the install folder and executable name, so the next
                            // GetInstallInfo finds them.
                            RegistryKey key = Registry.CurrentUser.OpenSubKey(keyName, true);
                            if (key == null)
                            {
                                key = Registry.CurrentUser.CreateSubKey(keyName, true);
                            }

                            if (key != null)
                            {
                                key.SetValue("PATH", installDir);
                                // The executable name is fixed here, replacing whatever the
                                // registry held before.
                                m_GameData.file = "SyraVo.exe";
                                key.SetValue("FILE", m_GameData.file);

                                key.Close();
                            }                            

                            try
                            {
                                //클라 버전 파일 쓰기
                                StreamWriter sw = new StreamWriter(new FileStream(m_GameData.path + g.VERSION_PATH, FileMode.Create));

                                // A single VERSION_TEXT=version line replaces the file, in the
                                // format GetInstallInfo parses back on the next start; e.g.
                                // version 1.2.3 yields one line ending in =1.2.3.
                                string str = g.VERSION_TEXT + "=" + m_GameData.curVersion;
                                sw.WriteLine("{0}", str);
                                sw.Close();
                            }
                            catch
                            {
                                System.Windows.MessageBox.Show("버전 정보가 올바르지 않습니다.", "VelraNex");
                            }

                            // After a successful update, only the two Start buttons are shown.
                            GameStartButton1.Visibility = GameStartButton2.Visibility = Visibility.Visible;
                            GameInstallButton.Visibility = GameUpdateButton.Visibility = Visibility.Hidden;
                        }
                    }
                    else
                    {
                        System.Windows.MessageBox.Show("게임 업데이트 정보를 얻어오지 못했습니다. (ErrorCode 2)\r\n다시 시도해보세요.", "VelraNex");
                    }
                }
                else
                {
                    System.Windows.MessageBox.Show("게임 업데이트 정보를 얻어오지 못했습니다. (ErrorCode 3)\r\n다시 시도해보세요.", "VelraNex");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                System.Windows.MessageBox.Show("게임 업데이트 정보를 얻어오지 못했습니다. (ErrorCode 4)\r\n다시 시도해보세요.", "VelraNex");
            }
            // Reached after every outcome except the low-space return, which re-enables the
            // buttons itself.
            GameInstallButton.IsEnabled = GameUpdateButton.IsEnabled = true; //확인후에 활성화 해주기
        }

        /// <summary>
        /// Called before an update starts. gameKill runs only when IsGameRun matched a window title
        /// to a slot; both slots are then reset to run and their timers stopped where they exist.
        /// </summary>
        private void GameExitInfo()
        {
            //게임 작동중이면 종료시킨다.
            if (IsGameRun())
                gameKill();

            //구동중이 아닌 상황으로 구동버튼 변경처리.
            for (int i = 0; i < RUNNING_COUNT; i++)
            {
                gameStatus[i]._status = RUNNING_STATUS.run;
                if (gameStatus[i]._timer != null)
                    gameStatus[i]._timer.Stop();
            }
        }

        //게임 강제 종료, 다중 모드일떄 여러개 종료
        private void gameKill()
        {
            try
            {
                // Kills every process with the game's name and pauses after each one; an exception
                // from Kill ends the loop and is reported to Sentry.
                foreach (Process process in Process.GetProcesses())
                {
                    if (process.ProcessName.Equals(g.GAME_PROCESS_NAME))
                    {
                        process.Kill();
                        Thread.Sleep(2000); //다중시에 완전 종료 살짝 기다리기.
                    }
                }
            }
            catch (Exception ex)
            {
                SentryApi.SendException(ex);
            }
        }

        [DllImport("kernel32", SetLastError = true)]
        static extern bool FreeLibrary(IntPtr hModule);

        /// <summary>
        /// Calls FreeLibrary on the base address of each module in this process whose name matches
        /// exactly, waiting half a second after each call; errors while enumerating modules are
        /// reported to Sentry.
        /// </summary>
        public static void UnloadModule(string moduleName)
        {
            try
            {
                foreach (ProcessModule module in System.Diagnostics.Process.GetCurrentProcess().Modules)
                {
                    if (module.ModuleName == moduleName)
                    {
                        FreeLibrary(module.BaseAddress);
                        System.Threading.Thread.Sleep(500);
                    }
                }
            }
            catch (Exception ex)
            {
                SentryApi.SendException(ex);
            }
        }
        

        /// <summary>
        /// 런처 종료
        /// </summary>
        private void CloseLauncher()
        {
            // Shuts the application down, closes the window and clears the singleton, then ends
            // the process outright so no more launcher code runs after this call.
            Application.Current.Shutdown();
            this.Close();
            MainWindow._instance = null;
            Process.GetCurrentProcess().Kill();
            Environment.Exit(0);
        }

        public void UpdateFontFamily(string strFontPath)
        {
            // Both buttons' templates must already be applied, because FindName looks up the
            // buttonText label inside each template; the labels then take localized strings by
            // index from RegionManager.
            Label installButtonText = (Label)GameInstallButton.Template.FindName("buttonText", GameInstallButton);
            Label updateButtonText = (Label)GameUpdateButton.Template.FindName("buttonText", GameUpdateButton);

            installButtonText.Content = RegionManager.GetString(34);
            updateButtonText.Content = RegionManager.GetString(17);
        }
        


        /// <summary>
        /// The nine background layers in order, so image number n in _aniFrames refers to
        /// _aniImages[n - 1].
        /// </summary>
        List<System.Windows.Controls.Image> _aniImages = new List<System.Windows.Controls.Image>();
        // 프레임 , 유지시간
        List<(int, int)> _aniFrames = new List<(int, int)>();
        /// <summary>
        /// Its interval is rewritten on every tick to the hold time of the frame just entered.
        /// </summary>
        DispatcherTimer PictureTimer = new DispatcherTimer();
        /// <summary>
        /// Index into _aniFrames of the current frame; it wraps from the last entry back to 0.
        /// </summary>
        int frame = 0;
        Storyboard _storyboard;

        /// <summary>
        /// 이미지 로드 시작
        /// </summary>
        private void ImageLoadStart()
        {
            _aniImages.Add(bgani_01);
            _aniImages.Add(bgani_02);
            _aniImages.Add(bgani_03);
            _aniImages.Add(bgani_04);
            _aniImages.Add(bgani_05);
            _aniImages.Add(bgani_06);
            _aniImages.Add(bgani_07);
            _aniImages.Add(bgani_08);
            _aniImages.Add(bgani_09);

            // Each pair is an image number and a hold time in tenths of a second, e.g. (2, 4)
            // shows image 2 for 400 ms and (2, 100) holds it for 10 seconds.
            _aniFrames.Add((1, 3)); _aniFrames.Add((2, 4)); _aniFrames.Add((3, 2)); _aniFrames.Add((4, 4));
            _aniFrames.Add((3, 3)); _aniFrames.Add((2, 3)); _aniFrames.Add((1, 3)); _aniFrames.Add((2, 2));
            _aniFrames.Add((3, 3)); _aniFrames.Add((4, 3)); _aniFrames.Add((3, 3)); _aniFrames.Add((4, 8));
            _aniFrames.Add((2, 3)); _aniFrames.Add((3, 3)); _aniFrames.Add((4, 4)); _aniFrames.Add((5, 5));
            _aniFrames.Add((6, 5)); _aniFrames.Add((5, 5)); _aniFrames.Add((4, 5)); _aniFrames.Add((3, 5));
            _aniFrames.Add((2, 5)); _aniFrames.Add((1, 10)); _aniFrames.Add((2, 100));

            try
            {
                // The timer is started through the Dispatcher, so it begins after the constructor
                // returns. Its first tick uses the default interval, and every tick then sets the
                // next interval.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate ()
                {
                    PictureTimer.Tick += new EventHandler(ImageTick);
                    PictureTimer.Start();
                }));
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// Animates one image's opacity from _from to _to over _time milliseconds. A call such as
        /// (i, 0, 0, 1) sets the opacity almost at once, and the end value stays after the
        /// animation finishes.
        /// </summary>
        private void SetAnimation(int _i, double _from, double _to, int _time)
        {
            Image image = _aniImages[_i];

            DoubleAnimation doubleAnimation = new DoubleAnimation();
            doubleAnimation.From = _from;
            doubleAnimation.To = _to;
            doubleAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(_time));

            _storyboard = new Storyboard();
            _storyboard.Children.Add(doubleAnimation);
            Storyboard.SetTargetName(doubleAnimation, image.Name);
            Storyboard.SetTargetProperty(doubleAnimation, new PropertyPath(Image.OpacityProperty));
            _storyboard.Begin(image);
        }

        private void ImageTick(object sender, EventArgs e)
        {
            // First every image except the last in the list is reset to transparent; with nine
            // images, the loop covers indexes 0 to 7.
            for (int i = 0; i < _aniImages.Count() - 1; i++)
            {
                SetAnimation(i, 0, 0, 1);
            }

            int prev = frame;
            frame = (frame == _aniFrames.Count() - 1) ? 0 : frame + 1;
            // Hold time of the new frame in milliseconds, e.g. (3, 2) gives 200.
            int _time = _aniFrames[frame].Item2 * 100;

            // Moving to a higher image number holds the previous image opaque and fades the new
            // one in over the hold time; e.g. going from (1, 3) to (2, 4) keeps image 1 at full
            // opacity and fades image 2 in over 400 ms.
            if (_aniFrames[frame].Item1 > _aniFrames[prev].Item1)
            {
                SetAnimation(_aniFrames[prev].Item1 - 1, 1, 1, 1);
                SetAnimation(_aniFrames[frame].Item1 - 1, 0, 1, _time);
            }
            else if (_aniFrames[frame].Item1 < _aniFrames[prev].Item1)
            {
                // Moving to a lower number fades the previous image out over the hold time while
                // the new one is held opaque; e.g. the wrap from (2, 100) to (1, 3) fades image 2
                // out over 300 ms.
                SetAnimation(_aniFrames[prev].Item1 - 1, 1, 0, _time);
                SetAnimation(_aniFrames[frame].Item1 - 1, 1, 1, 1);
            }
            // The next tick comes after the new frame's hold time, so each frame stays for its
            // listed duration before the next transition.
            PictureTimer.Interval = TimeSpan.FromMilliseconds(_time);
        }
    }    
}
