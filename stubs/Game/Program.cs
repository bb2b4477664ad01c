// Stand-in for the game client SyraVo.exe that the launcher installs and starts with
// -LauncherToken=... -LaunchGameInstanceID=... -ClientIndex=N. It logs its arguments and sets
// the console title that MainWindow.IsGameRun looks for ("(1)" or "(2)").
using System;
using System.IO;
using System.Linq;

namespace SyraVo
{
    class Program
    {
        static void Main(string[] args)
        {
            string line = DateTime.Now.ToString("s") + " " + string.Join(" ", args);
            Console.WriteLine(line);
            File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SyraVo.log"), line + Environment.NewLine);

            string index = args.Where(arg => arg.StartsWith("-ClientIndex=")).Select(arg => arg.Substring("-ClientIndex=".Length)).FirstOrDefault();
            Console.Title = "SyraVo (" + index + ")";

            Console.WriteLine("Press Enter to quit.");
            Console.ReadLine();
        }
    }
}
