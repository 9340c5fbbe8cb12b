/*
 * Runs the SystemUtilitiesAutorun.exe launcher under mono from a private temp copy and checks that
 * it starts SystemUtilities.exe from its own folder, or exits with 0 and writes nothing when there
 * is none.
 */
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace SystemUtilities.Tests
{
    public class LauncherTests
    {
        private static string CopyLauncherToNewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            File.Copy(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "SystemUtilitiesAutorun.exe"), Path.Combine(folder, "SystemUtilitiesAutorun.exe"));
            return folder;
        }

        private static int RunLauncher(string folder)
        {
            // Started from another folder, so that only the launcher's own folder can be searched.
            using (Process launcher = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(folder, "SystemUtilitiesAutorun.exe") + "\"") { UseShellExecute = false, WorkingDirectory = Path.GetTempPath() }))
            {
                // A launcher that hangs fails here after 30 seconds instead of blocking the test
                // run.
                Assert.True(launcher.WaitForExit(30000));
                return launcher.ExitCode;
            }
        }

        [Fact]
        public void StartsTheProgramBesideIt()
        {
            string folder = CopyLauncherToNewFolder();
            string marker = Path.Combine(folder, "started");
            // A stand-in SystemUtilities.exe that leaves a mark where it is started.
            string program = Path.Combine(folder, "SystemUtilities.exe");
            // A shell script with a shebang, made executable by chmod, runs as the program on
            // Unix.
            File.WriteAllText(program, "#!/bin/sh\ntouch \"" + marker + "\"\n");
            Process.Start("chmod", "+x \"" + program + "\"").WaitForExit();

            Assert.Equal(0, RunLauncher(folder));

            // The program may start after the launcher exits, so this waits up to 100 × 100 ms,
            // ten seconds, for the mark.
            for (int i = 0; i < 100 && !File.Exists(marker); i++)
            {
                Thread.Sleep(100);
            }
            Assert.True(File.Exists(marker));
        }

        [Fact]
        public void ExitsQuietlyWithNoProgramBesideIt()
        {
            string folder = CopyLauncherToNewFolder();

            Assert.Equal(0, RunLauncher(folder));

            // The pause gives anything the launcher started time to write before the folder is
            // checked to hold only the launcher.
            Thread.Sleep(500);
            Assert.Equal(new[] { Path.Combine(folder, "SystemUtilitiesAutorun.exe") }, Directory.GetFiles(folder));
        }
    }
}
