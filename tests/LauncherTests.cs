using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace FenriNor
{
    public class LauncherTests
    {
        static readonly string Out = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "out"));

        static string NewFolder()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
        }

        // Starts the built launcher with mono, as a user does, from another folder.
        static Process Launch(string outDir, string home, string storeUpdates, params string[] args)
        {
            var info = new ProcessStartInfo("mono", string.Join(" ", new[] { Path.Combine(outDir, "launcher", "Launcher.exe") }.Concat(args).Select(a => "\"" + a + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                WorkingDirectory = home,
            };
            info.EnvironmentVariables["HOME"] = home;
            info.EnvironmentVariables.Remove("STORE_UPDATES");
            if (storeUpdates != null)
            {
                info.EnvironmentVariables["STORE_UPDATES"] = storeUpdates;
            }
            return Process.Start(info);
        }

        // Ends the app's input, then reads the launcher's output until it ends.
        static string Ended(Process launcher)
        {
            launcher.StandardInput.Close();
            var output = launcher.StandardOutput.ReadToEnd();
            Assert.True(launcher.WaitForExit(20000));
            Assert.Equal(0, launcher.ExitCode);
            return output;
        }

        // Copies the built launcher, app and helper into a new folder of the given name.
        static string CopyOfOut(string name)
        {
            var copy = Path.Combine(NewFolder(), name);
            Process.Start("cp", "-r \"" + Out + "\" \"" + copy + "\"").WaitForExit();
            return copy;
        }

        static string Xdotool(string arguments)
        {
            var xdotool = Process.Start(new ProcessStartInfo("xdotool", arguments) { UseShellExecute = false, RedirectStandardOutput = true });
            var output = xdotool.StandardOutput.ReadToEnd().Trim();
            xdotool.WaitForExit();
            return output;
        }

        [Fact]
        public void WidevineHelperIsCopiedOverAnEarlierOneAndRunsBeforeTheApp()
        {
            var home = NewFolder();
            var copy = Path.Combine(Directory.CreateDirectory(Path.Combine(home, ".dorvavik")).FullName, "WidevineFixer.exe");
            File.WriteAllText(copy, "earlier copy");

            var output = Ended(Launch(Out, home, null, "x"));

            var ran = output.IndexOf("WidevineFixer ran from " + copy + "\n");
            Assert.True(ran >= 0, output);
            Assert.True(ran < output.IndexOf("-windowsstore"), output);
        }

        [Fact]
        public void AppGetsTheCallersArgumentsWhetherTheLauncherPathIsQuotedOrNot()
        {
            // Mono quotes the launcher's path in the command line only when it holds a space.
            var spaced = CopyOfOut("with space");
            foreach (var outDir in new[] { Out, spaced })
            {
                var lines = Ended(Launch(outDir, NewFolder(), null, "a", "b c")).Split('\n');
                Assert.Equal(new[] { "-windowsstore", "a", "b c" }, lines.Where(l => l.StartsWith("app arg: ")).Select(l => l.Substring(9)));
            }

            Directory.Delete(Path.Combine(spaced, "app"), true);
            Assert.Contains("Cannot find the specified file", Ended(Launch(spaced, NewFolder(), null)));
        }

        [Fact]
        public void UpdatePromptEndsTheAppOnYesAndNoUpdateMeansNoPrompt()
        {
            var launcher = Launch(Out, NewFolder(), null);
            Thread.Sleep(3000);
            Assert.False(launcher.HasExited);
            Assert.Equal("", Xdotool("search --name \"Update required\""));
            Ended(launcher);

            // Mono opens the store page's address as a path from the launcher's folder, so a script
            // there stands in for the page and lets the launcher go on to end itself.
            var outDir = CopyOfOut("out");
            var page = Path.Combine(Directory.CreateDirectory(Path.Combine(outDir, "launcher", "ms-windows-store:", "pdp")).FullName, "?productid=9WZDNCRFJ235");
            File.WriteAllText(page, "#!/bin/sh\n");
            Process.Start("chmod", "+x \"" + page + "\"").WaitForExit();
            launcher = Launch(outDir, NewFolder(), "Dorvavik_2.0.0.0");
            var window = "";
            for (var i = 0; i < 60 && window == ""; i++)
            {
                Thread.Sleep(500);
                window = Xdotool("search --name \"Update required\"");
            }
            Assert.NotEqual("", window);
            Xdotool("key --window " + window + " Return");
            // The app's input is still open, so only the prompt's Yes can end the app and the launcher.
            Assert.True(launcher.WaitForExit(20000));
            var output = launcher.StandardOutput.ReadToEnd();
            Assert.Contains("\nDorvavik_2.0.0.0\n", output);
            // The silent install is waited for before the launcher ends itself.
            Assert.Contains("Store installed Dorvavik_2.0.0.0\n", output);
        }
    }
}
