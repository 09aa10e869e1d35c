/*
 * Starts a game executable from the launcher's working directory after making sure that directory
 * and its players subfolder can be written. A failed write probe makes the launcher restart itself
 * through the runas verb and close. An administrator process adds allow rules for the built-in
 * Users group to both folders. The game is then started with the native CreateProcess call, and
 * the launcher closes once the game starts or fails to start.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Security.AccessControl;
using System.IO;

namespace Launcher
{
    public static class Launcher
    {
        /// <summary>
        /// Native process creation using the two structs declared below as marshalled layouts. A
        /// false return means no process was created.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern bool CreateProcess(
            string lpApplicationName,
            string lpCommandLine,
            IntPtr lpProcessAttributes,
            IntPtr lpThreadAttributes,
            bool bInheritHandles,
            uint dwCreationFlags,
            IntPtr lpEnvironment,
            string lpCurrentDirectory,
            ref STARTUPINFO lpStartupInfo,
            out PROCESS_INFORMATION lpProcessInformation);

        /// <summary>
        /// Hands the executable to the shell with the runas verb, which asks for elevation. Returns
        /// true once the start request is accepted. Returns false when Process.Start throws a
        /// Win32Exception, for example when the prompt is declined.
        /// </summary>
        static bool RunLauncherElevated(string fileName)
        {
            System.Diagnostics.ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo();

            psi.Verb = "runas";
            psi.FileName = fileName;

            try
            {
                System.Diagnostics.Process.Start(psi);
                return true;
            }
            catch (System.ComponentModel.Win32Exception) { }

            return false;
        }

        /// <summary>
        /// Adds two Users allow rules with full control. The first applies to the folder itself.
        /// The second is InheritOnly with container and object inheritance, so it reaches files and
        /// subfolders but not the folder. The list is written only after both rules are added, and
        /// any exception while reading or writing it yields false.
        /// </summary>
        static bool GivePermissions(string folder)
        {
            // The launcher's own executable must exist before any access rule is touched,
            // otherwise a message is shown and nothing changes.
            if (!File.Exists(Application.ExecutablePath))
            {
                MessageBox.Show("Some updater files do not exist!");
                return false;
            }

            try
            {
                FileSystemRights Rights = FileSystemRights.FullControl;
                FileSystemAccessRule Access = new FileSystemAccessRule(
                    new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null),
                    Rights,
                    AccessControlType.Allow);

                DirectoryInfo Info = new DirectoryInfo(folder);
                DirectorySecurity Security = Info.GetAccessControl(AccessControlSections.Access);
                Security.AddAccessRule(Access);

                var Flags = InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit;

                Access = new FileSystemAccessRule(
                    new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, new SecurityIdentifier("S-1-0-0")),
                    Rights,
                    Flags,
                    PropagationFlags.InheritOnly,
                    AccessControlType.Allow);

                Security.AddAccessRule(Access);
                Info.SetAccessControl(Security);
            }
            catch
            {
                return false;
            }
            return true;
        }

        public static void LaunchGame(string file, string arguments)
        {
            try
            {
                // Probes write access with relative paths, which resolve against the current
                // directory. A throw from creating players or from either create/delete pair falls
                // into the catch, for example File.Create("tmp") in a read-only folder.
                if (!Directory.Exists("players"))
                {
                    Directory.CreateDirectory("players");
                }
                File.Create("tmp").Close();
                File.Delete("tmp");

                File.Create("players/tmp").Close();
                File.Delete("players/tmp");
            }
            catch
            {
                // When the elevated restart is accepted, this instance exits. When it is refused,
                // the user is warned and the launch continues without elevation.
                if (RunLauncherElevated(Application.ExecutablePath))
                {
                    Application.Exit();
                    return;
                }

                string msg = "Could not start launcher as administrator. " +
                    "This can lead into some game problems";
                MessageBox.Show(msg, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            // Only a process in the Administrators role changes the folder access rules.
            if (new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator))
            {
                try
                {
                    GivePermissions(Environment.CurrentDirectory);
                    GivePermissions(Environment.CurrentDirectory + "\\players");
                }
                catch
                {
                    string msg = "Cannot change folder permissions, this can lead into some stats problems";
                    MessageBox.Show(msg, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }

            // The game file is checked only after the folder steps, and a missing file ends the
            // launcher with an error.
            if (!File.Exists(file))
            {
                MessageBox.Show("Cannot Launch Game, File Is Missing", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Application.Exit();
                return;
            }

            var startupInfo = new STARTUPINFO();
            var processInfo = new PROCESS_INFORMATION();
            // cb must hold the marshalled size of the structure. The remaining fields stay zero or
            // null, so default window settings and standard handles apply.
            startupInfo.cb = (uint)Marshal.SizeOf(startupInfo);

            // The command line repeats the quoted path as its first token before the arguments, so
            // file C:\g\game.exe with arguments -w gives "C:\g\game.exe" -w. No handles are
            // inherited, and the null environment and directory pass on the launcher's own.
            if (!CreateProcess(
                file,
                "\"" + file + "\" " + arguments,
                IntPtr.Zero,
                IntPtr.Zero,
                false,
                0,
                IntPtr.Zero,
                null,
                ref startupInfo,
                out processInfo))
            {
                MessageBox.Show("Cannot Launch Game", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Application.Exit();
                return;
            }

            System.Diagnostics.Process.GetProcessById((int)processInfo.dwProcessId);
            Application.Exit();
        }

        /// <summary>
        /// Filled by CreateProcess with the new process and thread handles and their IDs. Only the
        /// process ID is read here.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct PROCESS_INFORMATION
        {
            public IntPtr hProcess;
            public IntPtr hThread;
            public uint dwProcessId;
            public uint dwThreadId;
        }

        /// <summary>
        /// Sequential Ansi layout marshalled as the native startup structure, so the order and
        /// types of these fields must stay as they are.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct STARTUPINFO
        {
            public uint cb;
            public string lpReserved;
            public string lpDesktop;
            public string lpTitle;
            public uint dwX;
            public uint dwY;
            public uint dwXSize;
            public uint dwYSize;
            public uint dwXCountChars;
            public uint dwYCountChars;
            public uint dwFillAttribute;
            public uint dwFlags;
            public short wShowWindow;
            public short cbReserved2;
            public IntPtr lpReserved2;
            public IntPtr hStdInput;
            public IntPtr hStdOutput;
            public IntPtr hStdError;
        }
    }
}
