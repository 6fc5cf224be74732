// Stand-in for the Dorvavik app, which these machines lack: prints each argument it got and
// stays open until a line or the end comes on its standard input.
using System;

class Dorvavik
{
    static void Main(string[] args)
    {
        foreach (var arg in args)
        {
            Console.WriteLine("app arg: " + arg);
        }
        Console.ReadLine();
    }
}
