// Stand-in for Microsoft.Shell (SingleInstance<T>, ISingleInstanceApp), written from the callers in src/.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Windows;

namespace Microsoft.Shell
{
    /// <summary>
    /// An application that takes the command-line arguments of a later start.
    /// </summary>
    public interface ISingleInstanceApp
    {
        /// <summary>
        /// Handles the arguments of a later start; args[0] is that start's executable path.
        /// </summary>
        bool SignalExternalCommandLineArgs(IList<string> args);
    }

    /// <summary>
    /// Keeps one running instance per user. The first start owns a named mutex and listens on a
    /// named pipe; a later start sends its command-line arguments (one a line) through the pipe
    /// and ends. The first instance hands them to the application on its Dispatcher.
    /// </summary>
    public static class SingleInstance<TApplication> where TApplication : Application, ISingleInstanceApp
    {
        private static Mutex _mutex;

        /// <summary>
        /// The arguments of this start; [0] is the executable path.
        /// </summary>
        public static IList<string> CommandLineArgs { get; } = Environment.GetCommandLineArgs();

        /// <summary>
        /// True for the first start, which then listens for later starts; false for a later start,
        /// whose arguments have then been sent to the first one.
        /// </summary>
        public static bool InitializeAsFirstInstance(string uniqueName)
        {
            string name = uniqueName + Environment.UserName;
            bool first;
            _mutex = new Mutex(true, name, out first);
            if (first)
            {
                var listener = new Thread(() => Listen(name)) { IsBackground = true };
                listener.Start();
            }
            else
            {
                using (var client = new NamedPipeClientStream(".", name, PipeDirection.Out))
                {
                    client.Connect(5000);
                    using (var writer = new StreamWriter(client))
                    {
                        foreach (string arg in CommandLineArgs)
                        {
                            writer.WriteLine(arg);
                        }
                    }
                }
            }
            return first;
        }

        /// <summary>
        /// Releases the mutex; called when the first instance ends.
        /// </summary>
        public static void Cleanup()
        {
            if (_mutex != null)
            {
                _mutex.Close();
                _mutex = null;
            }
        }

        private static void Listen(string name)
        {
            while (true)
            {
                var args = new List<string>();
                try
                {
                    using (var server = new NamedPipeServerStream(name, PipeDirection.In))
                    {
                        server.WaitForConnection();
                        using (var reader = new StreamReader(server))
                        {
                            string line;
                            while ((line = reader.ReadLine()) != null)
                            {
                                args.Add(line);
                            }
                        }
                    }
                }
                catch (IOException)
                {
                    // A later start that broke off mid-way is ignored.
                    continue;
                }

                // Arguments that come before the application exists have nobody to take them.
                Application application = Application.Current;
                if (application != null)
                {
                    application.Dispatcher.BeginInvoke(new Action(() => ((TApplication)application).SignalExternalCommandLineArgs(args)));
                }
            }
        }
    }
}
