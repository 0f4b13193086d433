// PhoneHost: the app on the Windows Phone stand-in, driven by typed commands on standard input (see README.md).
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace PhoneHost
{
    public static class Program
    {
        public static int Main()
        {
            Screen.Printed = Console.WriteLine;
            var commands = new BlockingCollection<string>();
            new Thread(() =>
            {
                for (string line; (line = Console.ReadLine()) != null;) commands.Add(line);
                commands.CompleteAdding();
            }) { IsBackground = true }.Start();
            try
            {
                var phone = new Phone();
                while (!phone.Closed)
                {
                    if (Dispatcher.Current.RunOne(20)) continue;
                    if (commands.TryTake(out string line))
                    {
                        if (string.IsNullOrWhiteSpace(line)) continue;
                        if (Console.IsInputRedirected) Console.WriteLine("> " + line);
                        try { Console.Write(phone.Do(line)); }
                        catch (CommandError e) { Console.WriteLine("error: " + e.Message); }
                    }
                    else if (commands.IsCompleted) phone.Do("quit");
                }
                return 0;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Unhandled exception: " + e);
                return 1;
            }
        }
    }
}
