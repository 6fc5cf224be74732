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
            var spaced = Path.Combine(NewFolder(), "with space");
            Process.Start("cp", "-r \"" + Out + "\" \"" + spaced + "\"").WaitForExit();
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

            launcher = Launch(Out, NewFolder(), "Dorvavik_2.0.0.0");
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
            Assert.Contains("Dorvavik_2.0.0.0\n", launcher.StandardOutput.ReadToEnd());
        }
    }
}
