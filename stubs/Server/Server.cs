// Stand-in for the app's account and processing server (the PHP endpoints under
// LoginScreen.userHandlingPath) and its UMIK calibration-file download. Not the real server.
// Start: dotnet run --project stubs/Server -- --port P --data DIR
// Listens on http://127.0.0.1:P/ only. Accounts come from DIR/accounts.txt ("email password" a line),
// calibration files from DIR/umik/SERIAL.txt.
// Endpoints (form posts, application/x-www-form-urlencoded; the answer's first line is a
// UserHandlingResult name, the rest is the payload):
//   login.php   email, password                    -> OK | OKProFeatures | WrongPassword | NameDoesNotExist
//   forgot.php  email                              -> OK | NameDoesNotExist (the reset mail goes to stdout)
//   change.php  email, password, newPassword       -> Success | WrongPassword | NameDoesNotExist
//   process.php email, password, channel, nearField, mainListeningPoint ("freq gain" lines)
//               -> OK + the correction as "freq gain" lines | DataCorruption | account errors
//   umik.php?serial=N (GET)                        -> DIR/umik/N.txt, else 404
// A missing field gives DataCorruption. No account is Pro (the purchase check stays in force) unless
// a test in the same process calls SetPro.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;

namespace PelroTix.ServerStandIn
{
    /// <summary>
    /// The account and processing server stand-in, startable in-process.
    /// </summary>
    public class Server
    {
        /// <summary>The loopback port listened on (a free one if 0 was given).</summary>
        public int Port { get; }

        /// <summary>Root address of the endpoints, with a trailing slash.</summary>
        public string Root => $"http://127.0.0.1:{Port}/";

        readonly string dataFolder;
        readonly HttpListener listener = new HttpListener();
        readonly HashSet<string> pro = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        readonly object accountLock = new object();

        /// <param name="port">Loopback port; 0 picks a free one.</param>
        /// <param name="dataFolder">Folder of accounts.txt and umik/.</param>
        public Server(int port, string dataFolder)
        {
            if (port == 0)
            {
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Port = port;
            this.dataFolder = dataFolder;
            listener.Prefixes.Add(Root);
        }

        /// <summary>Starts answering on a background thread.</summary>
        public void Start()
        {
            listener.Start();
            new Thread(Loop) { IsBackground = true, Name = "Server stand-in" }.Start();
        }

        /// <summary>Stops listening; later requests are refused.</summary>
        public void Stop() => listener.Close();

        /// <summary>Marks an account Pro (login answers OKProFeatures). For tests only: nothing outside
        /// the server's own process can reach it.</summary>
        public void SetPro(string email, bool isPro)
        {
            lock (pro)
                if (isPro) pro.Add(email);
                else pro.Remove(email);
        }

        void Loop()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is InvalidOperationException) { return; }
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        void Handle(HttpListenerContext context)
        {
            int status = 200;
            string answer;
            try
            {
                string endpoint = context.Request.Url.AbsolutePath.TrimStart('/');
                if (endpoint == "umik.php")
                {
                    string serial = context.Request.QueryString["serial"];
                    string path = Path.Combine(dataFolder, "umik", serial + ".txt");
                    if (int.TryParse(serial, NumberStyles.None, CultureInfo.InvariantCulture, out _) && File.Exists(path))
                        answer = File.ReadAllText(path);
                    else (status, answer) = (404, "Not found");
                }
                else
                {
                    string body;
                    using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                        body = reader.ReadToEnd();
                    var form = HttpUtility.ParseQueryString(body);
                    answer = endpoint switch
                    {
                        "login.php" => Login(form["email"], form["password"]),
                        "forgot.php" => Forgot(form["email"]),
                        "change.php" => Change(form["email"], form["password"], form["newPassword"]),
                        "process.php" => Process(form["email"], form["password"], form["channel"], form["nearField"], form["mainListeningPoint"]),
                        _ => null
                    };
                    if (answer == null) (status, answer) = (404, "Not found");
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                (status, answer) = (500, "InternalServerError");
            }
            byte[] bytes = Encoding.UTF8.GetBytes(answer);
            context.Response.StatusCode = status;
            context.Response.ContentType = "text/plain; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            try
            {
                context.Response.OutputStream.Write(bytes);
                context.Response.Close();
            }
            catch (Exception e) when (e is HttpListenerException || e is IOException || e is ObjectDisposedException) { }
        }

        string AccountsFile => Path.Combine(dataFolder, "accounts.txt");

        /// <summary>The accounts file's lines, the email's line (-1 if unknown) and its stored password.</summary>
        string[] ReadAccounts(string email, out int line, out string password)
        {
            string[] lines = File.Exists(AccountsFile) ? File.ReadAllLines(AccountsFile) : Array.Empty<string>();
            for (line = 0; line < lines.Length; line++)
            {
                string[] parts = lines[line].Trim().Split((char[])null, 2, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 2 && parts[0].Equals(email, StringComparison.OrdinalIgnoreCase))
                {
                    password = parts[1];
                    return lines;
                }
            }
            (line, password) = (-1, null);
            return lines;
        }

        /// <summary>Checks an account; null when the credentials are right, else the error.</summary>
        string Check(string email, string password)
        {
            if (string.IsNullOrEmpty(email) || password == null) return "DataCorruption";
            string stored;
            lock (accountLock)
                ReadAccounts(email, out _, out stored);
            return stored == null ? "NameDoesNotExist" : stored != password ? "WrongPassword" : null;
        }

        string Login(string email, string password)
        {
            string error = Check(email, password);
            lock (pro)
                return error ?? (pro.Contains(email) ? "OKProFeatures" : "OK");
        }

        string Forgot(string email)
        {
            if (string.IsNullOrEmpty(email)) return "DataCorruption";
            string stored;
            lock (accountLock)
                ReadAccounts(email, out _, out stored);
            if (stored == null) return "NameDoesNotExist";
            Console.WriteLine($"To: {email}\nSubject: Password reset\n\nA password reset was asked for this account. " +
                $"Your reset code is {Guid.NewGuid():N}. If you did not ask for it, ignore this mail.\n");
            return "OK";
        }

        string Change(string email, string password, string newPassword)
        {
            if (string.IsNullOrEmpty(newPassword) || newPassword != newPassword.Trim() || newPassword.IndexOfAny(new[] { '\r', '\n' }) >= 0)
                return "DataCorruption";
            lock (accountLock)
            {
                string error = Check(email, password);
                if (error != null) return error;
                string[] lines = ReadAccounts(email, out int line, out _);
                lines[line] = lines[line].Trim().Split((char[])null, 2, StringSplitOptions.RemoveEmptyEntries)[0] + ' ' + newPassword;
                File.WriteAllLines(AccountsFile, lines);
            }
            return "Success";
        }

        string Process(string email, string password, string channel, string nearField, string mainListeningPoint)
        {
            string error = Check(email, password);
            if (error != null) return error;
            if (string.IsNullOrWhiteSpace(channel) || ParseCurve(nearField) == null) return "DataCorruption";
            List<(double freq, double gain)> curve = ParseCurve(mainListeningPoint);
            double[] reference = curve?.Where(b => b.freq >= 200 && b.freq <= 2000).Select(b => b.gain).ToArray();
            if (reference == null || reference.Length == 0) return "DataCorruption";
            double level = reference.Average();
            StringBuilder result = new StringBuilder("OK");
            foreach ((double freq, double gain) in curve)
                result.Append('\n').Append(freq.ToString(CultureInfo.InvariantCulture)).Append(' ')
                    .Append(Math.Clamp(level - gain, -12, 6).ToString(CultureInfo.InvariantCulture));
            return result.ToString();
        }

        /// <summary>Parses "freq gain" lines; null if any line is malformed or there are none.</summary>
        static List<(double, double)> ParseCurve(string text)
        {
            if (text == null) return null;
            List<(double, double)> result = new List<(double, double)>();
            foreach (string line in text.Split('\n'))
            {
                string[] parts = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 0) continue;
                if (parts.Length != 2 ||
                    !double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out double freq) ||
                    !double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double gain) ||
                    !(freq > 0) || !double.IsFinite(freq) || !double.IsFinite(gain))
                    return null;
                result.Add((freq, gain));
            }
            return result.Count == 0 ? null : result;
        }

        /// <summary>dotnet run --project stubs/Server -- --port P --data DIR; runs until killed.</summary>
        public static int Main(string[] args)
        {
            int port = -1;
            string data = null;
            for (int i = 0; i + 1 < args.Length; i += 2)
                if (args[i] == "--port") int.TryParse(args[i + 1], out port);
                else if (args[i] == "--data") data = args[i + 1];
            if (port < 1 || port > 65535 || data == null || !Directory.Exists(data))
            {
                Console.Error.WriteLine("Usage: Server --port P --data DIR (DIR holds accounts.txt and umik/N.txt)");
                return 1;
            }
            Server server = new Server(port, data);
            server.Start();
            Console.WriteLine($"Server stand-in listening on {server.Root}");
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
