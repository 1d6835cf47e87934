// Console stand-in for the Xamarin.Forms phone head: the program. It starts the real App on the
// console platform, prints the screen, and then reads one command a line from standard input
// (typed or piped; lines starting with # are comments) and prints the screen after each, until
// `quit` or the end of the input.
using System.Text;

namespace Brarinex.Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Console.InputEncoding = Encoding.UTF8;
            Console.OutputEncoding = Encoding.UTF8;
            bool echo = Console.IsInputRedirected;

            using var driver = new Driver();
            Console.WriteLine(Driver.Help);
            Console.WriteLine(driver.Start());
            while (true)
            {
                if (!echo) Console.Write("> ");
                var line = Console.ReadLine()?.Trim();
                if (line == null) break;
                if (line.Length == 0 || line.StartsWith("#")) continue;
                if (echo) Console.WriteLine("> " + line);
                if (line == "quit" || line == "exit") break;
                Console.WriteLine(driver.Execute(line));
            }
            driver.Settle();
            return 0;
        }
    }
}
