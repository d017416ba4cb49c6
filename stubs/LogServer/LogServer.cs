// Stand-in for the studio's log server, the one UnitySendLog (UnitySendLog.Workers.cs) uploads to.
// It speaks what that client sends over TCP, as the client code defines it: the version line "V2.0";
// then per file five lines (password, app name, file-name prefix, file name, Base64 of the file);
// then the end-of-stream marker line; it answers one line, "Received" when every file was taken.
// A file with a wrong password is refused: it is not written and the answer is "Wrong password".
// Files go to <output folder>/<app name>/<upload number>/<prefix><file name>. It listens on 127.0.0.1 only.
// Usage: dotnet run --project stubs/LogServer -- <port> <password> [output folder]
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

public sealed class LogServer
{
    /// <summary>The client's header version line and end-of-upload marker, as UnitySendLog.Workers.cs sends them.</summary>
    public const string HeaderVersion = "V2.0";
    public const string MarkStreamEnd = "HFrhpugwfvk<<lhkfbst498/idgfzu7ew&f00d89a7gfiazug7G&F/))==&FGD/D&G)=F=DF&G/dfsiege";
    public const string Received = "Received";
    public const string WrongPassword = "Wrong password";

    private readonly string _password;
    private readonly string _outputFolder;
    private TcpListener _listener;
    private Thread _thread;
    private int _uploads;

    public LogServer(int port, string password, string outputFolder)
    {
        Port = port;
        _password = password ?? "";
        _outputFolder = Path.GetFullPath(outputFolder);
    }

    /// <summary>The port listened on; 0 before Start picks a free one.</summary>
    public int Port { get; private set; }

    /// <summary>The answer given to the last upload.</summary>
    public string LastReply { get; private set; }

    public void Start()
    {
        _listener = new TcpListener(IPAddress.Loopback, Port);
        _listener.Start();
        Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
        _thread = new Thread(Serve) { IsBackground = true, Name = "LogServer" };
        _thread.Start();
    }

    public void Stop()
    {
        _listener?.Stop();
        _thread?.Join(5000);
        _listener = null;
    }

    private void Serve()
    {
        while (true)
        {
            TcpClient client;
            try
            {
                client = _listener.AcceptTcpClient();
            }
            catch (Exception e) when (e is SocketException || e is ObjectDisposedException || e is InvalidOperationException)
            {
                return;
            }
            using (client)
            {
                try
                {
                    Handle(client.GetStream());
                }
                catch (IOException e)
                {
                    Console.WriteLine("LogServer: upload broken off: " + e.Message);
                }
            }
        }
    }

    private void Handle(NetworkStream stream)
    {
        stream.ReadTimeout = 10000;
        var reader = new StreamReader(stream, new UTF8Encoding(false), true);
        var writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
        if (reader.ReadLine() != HeaderVersion)
        {
            Reply(writer, "Unknown version");
            return;
        }
        string upload = Interlocked.Increment(ref _uploads).ToString();
        bool refused = false;
        string line;
        while ((line = reader.ReadLine()) != null && line != MarkStreamEnd)
        {
            string appName = reader.ReadLine();
            string prefix = reader.ReadLine();
            string fileName = reader.ReadLine();
            string content = reader.ReadLine();
            if (content == null)
                return;
            if (line != _password)
            {
                refused = true;
                continue;
            }
            string target = Path.Combine(_outputFolder, Safe(appName), upload, Safe(prefix + fileName));
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.WriteAllBytes(target, Convert.FromBase64String(content));
            Console.WriteLine("LogServer: wrote " + target);
        }
        if (line == null)
            return;
        Reply(writer, refused ? WrongPassword : Received);
    }

    private void Reply(StreamWriter writer, string reply)
    {
        LastReply = reply;
        writer.WriteLine(reply);
    }

    /// <summary>Keeps a received name inside the output folder.</summary>
    private static string Safe(string name)
    {
        name = Path.GetFileName(name ?? "");
        return string.IsNullOrWhiteSpace(name) || name == "." || name == ".." ? "_" : name;
    }

    public static int Main(string[] args)
    {
        if (args.Length < 2 || !int.TryParse(args[0], out int port))
        {
            Console.WriteLine("Usage: LogServer <port> <password> [output folder]");
            return 1;
        }
        var server = new LogServer(port, args[1], args.Length > 2 ? args[2] : "logs");
        server.Start();
        Console.WriteLine("LogServer: listening on 127.0.0.1:" + server.Port + ", writing to " + server._outputFolder + " (Ctrl+C stops)");
        var stop = new ManualResetEvent(false);
        Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
        stop.WaitOne();
        server.Stop();
        return 0;
    }
}
