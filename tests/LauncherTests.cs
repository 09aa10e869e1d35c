/*
 * Exercises Launcher.LaunchGame from a fresh temporary working directory per test: one test runs a
 * shell script that records its arguments, the other expects an error dialog when the target
 * cannot start. The dialog is caught by a WinForms timer that reads and closes the first open
 * form.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Launcher.Tests
{
    public class LauncherTests
    {
        public LauncherTests()
        {
            // xUnit builds a new instance per test, so each test gets its own empty directory for
            // relative file names.
            Environment.CurrentDirectory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        }

        [Fact]
        public void LaunchGameStartsTheGameWithItsArguments()
        {
            // Writes to args.tmp then renames, so the polling loop never reads a half-written args
            // file.
            File.WriteAllText("game.sh", "#!/bin/sh\necho \"$@\" > args.tmp && mv args.tmp args\n");
            Process.Start("chmod", "+x game.sh").WaitForExit();

            Launcher.LaunchGame(Path.GetFullPath("game.sh"), "-w 800");

            for (int i = 0; i < 50 && !File.Exists("args"); i++)
            {
                Thread.Sleep(100);
            }
            Assert.True(Directory.Exists("players"));
            Assert.Equal("-w 800\n", File.ReadAllText("args"));
        }

        [Theory]
        [InlineData("missing.sh")]
        [InlineData("game.sh")]
        public void LaunchGameShowsAnErrorWhenTheGameCannotStart(string file)
        {
            File.WriteAllText("game.sh", "#!/bin/sh\n");
            string caption = null;
            var thread = new Thread(() =>
            {
                var timer = new System.Windows.Forms.Timer { Interval = 200 };
                timer.Tick += (sender, e) =>
                {
                    caption = Application.OpenForms[0].Text;
                    Application.OpenForms[0].Close();
                };
                timer.Start();
                Launcher.LaunchGame(file, "");
                timer.Stop();
            });
            thread.Start();
            thread.Join();

            Assert.Equal("Error", caption);
        }
    }
}
