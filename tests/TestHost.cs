using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Win32;
using Xunit;

// The tests share the process's environment variables and registry keys.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TalviRio.Tests
{
    /// <summary>
    /// What the machine gives the add-in in a test: a temporary folder standing for the user's
    /// local application data and the stand-in data (XDG_DATA_HOME, TALVIRIO_STUB_DATA), and the
    /// companion app and shell on PATH, which record what they were asked to open.
    /// </summary>
    internal sealed class TestHost : IDisposable
    {
        private static readonly string OriginalPath = Environment.GetEnvironmentVariable("PATH");

        public string Folder { get; } = Path.Combine(Path.GetTempPath(), "talvirio-" + Guid.NewGuid().ToString("N"));

        private string LaunchLog => Path.Combine(Folder, "bin", "launches.log");

        public TestHost()
        {
            string bin = Path.Combine(Folder, "bin");
            Directory.CreateDirectory(bin);
            foreach (string name in new[] { "evritra-companion:PARAM?launchMode=AutoLaunch", "explorer.exe" })
            {
                string program = Path.Combine(bin, name);
                File.WriteAllText(program, "#!/bin/sh\necho \"$(basename \"$0\") $*\" >> \"$(dirname \"$0\")/launches.log\"\n");
                Process.Start(new ProcessStartInfo("chmod", $"+x \"{program}\"") { UseShellExecute = false }).WaitForExit();
            }

            Environment.SetEnvironmentVariable("PATH", bin + Path.PathSeparator + OriginalPath);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Folder);
            Environment.SetEnvironmentVariable("TALVIRIO_STUB_DATA", Folder);
        }

        public string Write(string relativePath, string content)
        {
            string path = Path.Combine(Folder, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content);
            return path;
        }

        /// <summary>
        /// What the recording programs were asked to open, once at least the given count arrived
        /// or after ten seconds.
        /// </summary>
        public string[] Launches(int atLeast)
        {
            for (int i = 0; i < 100 && Read().Length < atLeast; i++)
            {
                Thread.Sleep(100);
            }

            return Read();
        }

        private string[] Read()
        {
            return File.Exists(LaunchLog) ? File.ReadAllLines(LaunchLog).Select(line => line.Trim()).ToArray() : new string[0];
        }

        /// <summary>
        /// Deletes a registry key with its subkeys, then each parent that this left empty.
        /// </summary>
        public static void DeleteKey(RegistryKey root, string path)
        {
            root.DeleteSubKeyTree(path, false);
            for (int end = path.LastIndexOf('\\'); end > path.IndexOf('\\'); end = path.LastIndexOf('\\'))
            {
                path = path.Substring(0, end);
                using (RegistryKey parent = root.OpenSubKey(path))
                {
                    if (parent == null || parent.SubKeyCount > 0 || parent.ValueCount > 0)
                    {
                        return;
                    }
                }

                root.DeleteSubKey(path);
            }
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("PATH", OriginalPath);
            Directory.Delete(Folder, true);
        }
    }
}
