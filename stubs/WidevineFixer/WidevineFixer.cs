// Stand-in for the WidevineFixer helper, which these machines lack: prints that it ran, and from
// which path.
using System;
using System.Reflection;

class WidevineFixer
{
    static void Main()
    {
        Console.WriteLine("WidevineFixer ran from " + Assembly.GetEntryAssembly().Location);
    }
}
