/*
 * Reads the Game and Arguments app settings and hands both to Launcher.LaunchGame.
 */
using System;
using System.Configuration;

namespace Launcher
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Launcher.LaunchGame(ConfigurationManager.AppSettings["Game"], ConfigurationManager.AppSettings["Arguments"]);
        }
    }
}
