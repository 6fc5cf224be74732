using Windows.Services.Store;
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.IO;
using System.Windows.Forms;

namespace FenriNor
{
    class Start
    {
        public static void BeSureDirectoryExists(String path)
        {
            try
            {
                // CreateDirectory does nothing if the folder already exists.
                Directory.CreateDirectory(path);
            }
            catch
            {
                // just tried to create if it didn't existed, we already take care of passing the right paths trought all code.
            }
        }
        private static async Task<bool> GetEasyUpdates(Process proc)
        {
            try
            {
                StoreContext storeContext = StoreContext.GetDefault();
                var updates = await storeContext.GetAppAndOptionalStorePackageUpdatesAsync();

                if (updates.Count > 0)
                {
                    Console.WriteLine(updates[0].Package.ToString());
                    if (MessageBox.Show("Do you want to close Dorvavik to proceed with the update?", "Update required", MessageBoxButtons.YesNo) == DialogResult.Yes)
                        {
                            // The silent install request is started before the app is killed, and
                            // waited for before the launcher kills itself.
                            var result = storeContext.TrySilentDownloadAndInstallStorePackageUpdatesAsync(updates);

                            proc.Kill();
                            Process.Start(new ProcessStartInfo("ms-windows-store://pdp/?productid=9WZDNCRFJ235"));
                            await result.AsTask();
                            Process.GetCurrentProcess().Kill();
                        }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            // Returns true on every path, including when the check throws.
            return true;
        }

        // Since Dorvavik doesn't include its own plugin on the Windows Store version, we need to install it by running the right code on Windows 
        public static void WidevineFixerExecute()
        {
            try
            {
                var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".dorvavik");
                BeSureDirectoryExists(path);
                var fixerPath = Path.Combine(path, "WidevineFixer.exe");
                try
                {
                    // The copy overwrites any earlier copy in the .dorvavik folder.
                    File.Copy(Path.Combine("..", "WidevineFixer", "WidevineFixer.exe"), fixerPath, true);
                }
                catch { } // If something happened, probably the WidevineFixer.exe is still in use, we don't care anyway since we probably already have a new copy downloaded!
                RunWidevineFixer(fixerPath);
            }
            catch (Exception)
            {
            }
        }

        // Actually executes 
        public static void RunWidevineFixer(string path)
        {
            Process proc = new Process
            {
                StartInfo = { UseShellExecute = false, FileName = path, CreateNoWindow = false, ErrorDialog = true, Arguments = "" }
            };
            proc.Start();
            // Blocks until the helper finishes, so the component is in place before the app
            // launches.
            proc.WaitForExit();
        }

        public static void Main()
        {
            Process process = new Process();
            try
            {
                Console.WriteLine(Directory.GetCurrentDirectory());
                Console.WriteLine(Process.GetCurrentProcess().MainModule.FileName);
                // The relative paths to the helper and the app are resolved from the launcher's
                // own folder, whatever folder it was started from.
                Directory.SetCurrentDirectory(Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location));
                WidevineFixerExecute();

                process.StartInfo.UseShellExecute = false;
                process.StartInfo.FileName = Path.GetFullPath(Path.Combine("..", "app", "Dorvavik.exe"));
                string process_arguments = Environment.CommandLine;
                if (process_arguments.StartsWith("\""))
                {
                    int idx = process_arguments.Substring(1).IndexOf('"');
                    // The command line starts with a quoted program path here. idx is the closing
                    // quote's position in the string without its first character, so the arguments
                    // begin at idx + 3. For example, "C:\a.exe" x gives idx 8, the quote at 9, the
                    // space at 10 and arguments from 11.
                    process_arguments = idx + 3 <= process_arguments.Length ? process_arguments.Substring(idx + 3) : "";
                }
                else
                {
                    // An unquoted program path ends at the first space, so only the arguments
                    // remain after it.
                    int space = process_arguments.IndexOf(' ');
                    process_arguments = space >= 0 ? process_arguments.Substring(space) : "";
                }

                // The -windowsstore flag always comes before the caller's arguments.
                process.StartInfo.Arguments = " -windowsstore " + process_arguments;
                process.StartInfo.CreateNoWindow = false;
                process.Start();
                Console.WriteLine(process.StartInfo.Arguments);
                // Blocks Main until the update check and any prompt are done, then waits for the
                // app to exit.
                GetEasyUpdates(process).Wait();
                process.WaitForExit();
            
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }
    }
}
