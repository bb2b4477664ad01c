// Stand-in for the game client SyraVo.exe that the launcher installs and starts with
// -LauncherToken=... -LaunchGameInstanceID=... -ClientIndex=N. It logs its arguments and shows
// them in a window: the launcher starts it without a console window (CreateNoWindow) and
// MainWindow.IsGameRun reads the window title ("(1)" or "(2)"). Closing the window ends it.
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace SyraVo
{
    class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            string line = DateTime.Now.ToString("s") + " " + string.Join(" ", args);
            File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SyraVo.log"), line + Environment.NewLine);

            string index = args.Where(arg => arg.StartsWith("-ClientIndex=")).Select(arg => arg.Substring("-ClientIndex=".Length)).FirstOrDefault();
            Form form = new Form { Text = "SyraVo (" + index + ")", ClientSize = new Size(640, 120) };
            form.Paint += (sender, e) => TextRenderer.DrawText(e.Graphics, string.Join(Environment.NewLine, args), form.Font, form.ClientRectangle, form.ForeColor, TextFormatFlags.WordBreak);
            Application.Run(form);
        }
    }
}
