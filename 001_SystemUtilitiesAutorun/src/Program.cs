namespace SystemUtilities.Autorun
{
    using System.Diagnostics;
    using System.IO;
    using System.Reflection;

    /// <summary>
    /// Localizes the executable and launched it.
    /// </summary>
    internal class Program
    {
        /// <summary>
        /// Main entry point to the program.
        /// </summary>
        /// <param name="args">Arguments.</param>
        private static void Main(string[] args)
        {
            // Resolve beside this launcher's own file rather than the current directory, which may
            // differ when started from removable media.
            string exe = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "SystemUtilities.exe");

            // When absent, exit silently.
            if (File.Exists(exe))
            {
                new Process { StartInfo = { FileName = exe } }.Start();
            }
        }
    }
}
