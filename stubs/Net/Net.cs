// Stand-in for Windows' net.exe, for the two commands that SystemInformation runs:
// "user NAME PASSWORD /add" and "user NAME /delete". The password policy in force requires complexity
// (at least three of upper case, lower case, digit, symbol) when NET_PASSWORD_COMPLEXITY is 1, and nothing otherwise.
using System;
using System.Linq;

namespace SystemInformation.Stubs
{
    class Net
    {
        static int Main(string[] args)
        {
            bool add = args.Length == 4 && args[3].Equals("/add", StringComparison.OrdinalIgnoreCase);
            bool delete = args.Length == 3 && args[2].Equals("/delete", StringComparison.OrdinalIgnoreCase);
            if (args.Length == 0 || !args[0].Equals("user", StringComparison.OrdinalIgnoreCase) || !(add || delete))
            {
                Console.WriteLine("The syntax of this command is:\n\nNET USER [username [password] /ADD | username /DELETE]");
                return 1;
            }
            if (add && Environment.GetEnvironmentVariable("NET_PASSWORD_COMPLEXITY") == "1" && !isComplex(args[2]))
            {
                Console.WriteLine("The password does not meet the password policy requirements.");
                return 2;
            }
            Console.WriteLine("The command completed successfully.");
            return 0;
        }

        private static bool isComplex(string password)
        {
            Func<char, bool>[] categories = { char.IsUpper, char.IsLower, char.IsDigit, c => !char.IsLetterOrDigit(c) };
            return categories.Count(category => password.Any(category)) >= 3;
        }
    }
}
