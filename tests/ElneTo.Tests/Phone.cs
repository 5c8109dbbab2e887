using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using ElneTo.Stubs.Server;
using Xunit;

namespace ElneTo.Tests
{
    /// <summary>
    /// The app on stubs/Device, as the README starts it, against its own stubs/Server on a free
    /// loopback port: commands are typed as a user would, and each returns the screen printed after it.
    /// </summary>
    sealed class Phone : IDisposable
    {
        public readonly StubServer Server;
        public readonly string DataDir;
        readonly bool ownsServer;
        Process process;
        public string Screen { get; private set; }

        public Phone(StubServer server = null, string dataDir = null, string notification = null, string locale = null)
        {
            ownsServer = server == null;
            Server = server ?? StubServer.Start();
            DataDir = dataDir ?? Directory.CreateTempSubdirectory("elneto-").FullName;
            var config = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar)).Parent.Name;
            var root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../.."));
            var start = new ProcessStartInfo("dotnet", Path.Combine(root, "stubs/Device/bin", config, "net10.0/ElneTo.Device.dll"))
            {
                RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true,
                StandardOutputEncoding = Encoding.UTF8, WorkingDirectory = root,
            };
            start.Environment["ELNETO_SERVER"] = Server.BaseUrl;
            start.Environment["ELNETO_DATA"] = DataDir;
            if (notification != null) start.Environment["ELNETO_NOTIFICATION"] = notification;
            if (locale != null) start.Environment["LC_ALL"] = locale;
            process = Process.Start(start);
            process.ErrorDataReceived += (s, e) => { };
            process.BeginErrorReadLine();
            Screen = ReadScreen();
        }

        string ReadScreen()
        {
            var lines = new List<string>();
            var read = process.StandardOutput.ReadLineAsync();
            while (read.Wait(TimeSpan.FromSeconds(60)) && read.Result != null && read.Result != ">")
            {
                lines.Add(read.Result);
                read = process.StandardOutput.ReadLineAsync();
            }
            Assert.True(read.IsCompleted && read.Result == ">", "the device printed no screen:\n" + string.Join("\n", lines));
            return string.Join("\n", lines);
        }

        /// <summary>Types one command and returns the screen printed after it.</summary>
        public string Do(string command)
        {
            process.StandardInput.WriteLine(command);
            return Screen = ReadScreen();
        }

        /// <summary>The number of the first element on the screen whose line contains the text.</summary>
        public int Number(string text)
        {
            var line = Screen.Split('\n').FirstOrDefault(l => l.Contains(text) && Regex.IsMatch(l, @"^\s*\d+ "));
            Assert.True(line != null, $"no element '{text}' on the screen:\n{Screen}");
            return int.Parse(line.Trim().Split(' ')[0]);
        }

        /// <summary>The number of the first element on the screen below the first line holding the text.</summary>
        public int NumberAfter(string text)
        {
            var line = Screen.Split('\n').SkipWhile(l => !l.Contains(text)).Skip(1).FirstOrDefault(l => Regex.IsMatch(l, @"^\s*\d+ "));
            Assert.True(line != null, $"nothing to act on below '{text}':\n{Screen}");
            return int.Parse(line.Trim().Split(' ')[0]);
        }

        public string Tap(string text) => Do("tap " + Number(text));

        public string Type(string text, string value) => Do($"type {Number(text)} {value}");

        /// <summary>Taps Log In and goes through the server's sign-in page to the dashboard.</summary>
        public string SignIn()
        {
            Tap("[Log In]");
            Assert.Contains("(DashboardPage)", Screen);
            return Screen;
        }

        public void Dispose()
        {
            if (!process.HasExited)
            {
                process.StandardInput.WriteLine("quit");
                if (!process.WaitForExit(10000)) process.Kill(true);
            }
            process.Dispose();
            if (ownsServer) Server.Dispose();
        }
    }
}
