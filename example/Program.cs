using System;

// Does the installer's part: runs the System Assessment Tool for the request JSON given as the argument.
class Program
{
    static void Main(string[] args)
    {
        Console.WriteLine(new SystemInformation.SystemInformation(args[0]).getSystemInfo());
    }
}
