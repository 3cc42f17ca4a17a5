using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Braremex.Tests
{
    /// <summary>
    /// The program as a user starts it: the README's start.sh (without its build, which the test run has
    /// done), in a fresh run folder, so that every job is tried through HTTP as a client sends it.
    /// </summary>
    public sealed class StartedProgram : IDisposable
    {
        public const string ConsumerKey = "local-consumer-key";
        public readonly string Address;
        public readonly string ServerName;
        private Process _process;
        private readonly string _run;
        private readonly StringBuilder _output = new StringBuilder();
        private readonly string _start;
        private readonly HashSet<string> _done = new HashSet<string>();

        public StartedProgram()
        {
            var root = Path.GetDirectoryName(typeof(StartedProgram).Assembly.Location);
            while (!File.Exists(Path.Combine(root, "Braremex.sln"))) root = Path.GetDirectoryName(root);
            _start = Path.Combine(root, "start.sh");
            // The settings of the repo on ports of their own, so that a started program elsewhere is left alone.
            var run = _run = Path.Combine(Path.GetTempPath(), "braremex-test-" + Guid.NewGuid().ToString("N"));
            CopyDirectory(Path.Combine(root, "settings", "registry"), Path.Combine(run, "registry"));
            var values = Path.Combine(run, "registry/LocalMachine/software/velvinex/lormevan/values.xml");
            Address = $"http://127.0.0.1:{FreePort()}/";
            ServerName = "127.0.0.1," + FreePort();
            File.WriteAllText(values, File.ReadAllText(values)
                .Replace("http://127.0.0.1:8580/", Address).Replace("127.0.0.1,14330", ServerName));
            Start();
        }

        /// <summary>Puts in what several tests read, once for the program: the first time one of them asks.</summary>
        public void Once(string name, Action seed)
        {
            lock (_done)
            {
                if (_done.Contains(name)) return;
                seed();
                _done.Add(name);
            }
        }

        /// <summary>Stops the program and starts it again on the same run folder (its databases and settings).</summary>
        public void Restart()
        {
            Stop();
            Start();
        }

        private void Start()
        {
            var info = new ProcessStartInfo("setsid", "bash " + _start) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            info.EnvironmentVariables["BRAREMEX_NO_BUILD"] = "1";
            info.EnvironmentVariables["BRAREMEX_RUN"] = _run;
            _process = Process.Start(info);
            _process.OutputDataReceived += (sender, e) => { lock (_output) _output.AppendLine(e.Data); };
            _process.ErrorDataReceived += (sender, e) => { lock (_output) _output.AppendLine(e.Data); };
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();

            for (var started = DateTime.Now; ; Thread.Sleep(500))
            {
                try
                {
                    if (Send(HttpMethod.Get, "API/Framework/GetCurrentVersion").StatusCode == HttpStatusCode.OK) return;
                }
                catch (AggregateException) { }
                if (_process.HasExited || DateTime.Now - started > TimeSpan.FromSeconds(120))
                {
                    Dispose();
                    throw new InvalidOperationException("The program did not start:\n" + _output);
                }
            }
        }

        private static int FreePort()
        {
            var listener = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static void CopyDirectory(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (var file in Directory.GetFiles(from)) File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            foreach (var directory in Directory.GetDirectories(from)) CopyDirectory(directory, Path.Combine(to, Path.GetFileName(directory)));
        }

        public HttpResponseMessage Send(HttpMethod method, string path, object body = null, string token = null, string consumerKey = ConsumerKey)
        {
            var handler = new HttpClientHandler { UseCookies = false };
            using (var client = new HttpClient(handler) { BaseAddress = new Uri(Address), Timeout = TimeSpan.FromSeconds(60) })
            {
                var request = new HttpRequestMessage(method, path);
                if (consumerKey != null) request.Headers.Add("ConsumerKey", consumerKey);
                if (token != null) request.Headers.Add("Cookie", "MELRETIXSession=" + token);
                if (body != null) request.Content = new StringContent(body as string ?? JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
                var response = client.SendAsync(request).Result;
                response.Content.LoadIntoBufferAsync().Wait();
                return response;
            }
        }

        /// <summary>Posts one chunk as AngularFileUploadMemoryStreamProvider reads it: form fields, then the file part.</summary>
        public HttpResponseMessage SendChunk(string route, string token, string key, int number, int chunkSize, int totalSize, string fileName, string text)
        {
            using (var client = new HttpClient(new HttpClientHandler { UseCookies = false }) { BaseAddress = new Uri(Address) })
            {
                var form = new MultipartFormDataContent
                {
                    { new StringContent(key), "key" },
                    { new StringContent(chunkSize.ToString()), "_chunkSize" },
                    { new StringContent(text.Length.ToString()), "_currentChunkSize" },
                    { new StringContent(number.ToString()), "_chunkNumber" },
                    { new StringContent(totalSize.ToString()), "_totalSize" },
                    { new ByteArrayContent(Encoding.ASCII.GetBytes(text)), "file", fileName }
                };
                var request = new HttpRequestMessage(HttpMethod.Post, "API/Upload/" + route) { Content = form };
                request.Headers.Add("ConsumerKey", ConsumerKey);
                request.Headers.Add("Cookie", "MELRETIXSession=" + token);
                var response = client.SendAsync(request).Result;
                response.Content.LoadIntoBufferAsync().Wait();
                return response;
            }
        }

        /// <summary>Sends the request and reads the JSON answer, failing with the body when it is not a success.</summary>
        public JToken Call(HttpMethod method, string path, object body = null, string token = null)
        {
            var response = Send(method, path, body, token);
            var text = response.Content.ReadAsStringAsync().Result;
            Assert.True(response.IsSuccessStatusCode, $"{method} {path}: {(int)response.StatusCode} {text}");
            return string.IsNullOrEmpty(text) ? null : JToken.Parse(text);
        }

        /// <summary>Runs SQL in a database of the SQL Server stand-in, as the input a job reads; parameters are named @p0, @p1, ….</summary>
        public int Sql(string database, string sql, params object[] parameters) => Run(database, sql, parameters, command => command.ExecuteNonQuery());

        /// <summary>Runs SQL in a database of the SQL Server stand-in and answers the first column of its first row as a number.</summary>
        public int Scalar(string database, string sql, params object[] parameters) => Run(database, sql, parameters, command => Convert.ToInt32(command.ExecuteScalar()));

        private int Run(string database, string sql, object[] parameters, Func<System.Data.SqlClient.SqlCommand, int> run)
        {
            using (var connection = new System.Data.SqlClient.SqlConnection($"Data Source={ServerName};Initial Catalog={database};User ID=test;Password=test"))
            using (var command = new System.Data.SqlClient.SqlCommand(sql, connection))
            {
                for (var i = 0; i < parameters.Length; i++) command.Parameters.AddWithValue("@p" + i, parameters[i] ?? DBNull.Value);
                connection.Open();
                return run(command);
            }
        }

        public string Login(string user, string password, string database = "DEMO", string company = "DEMO") =>
            Call(HttpMethod.Post, "API/Authentication/Login",
                new { username = user, password, database, company }).ToObject<string>();

        private void Stop()
        {
            // setsid made the script the leader of its own group: the stand-in and the service go with it.
            if (!_process.HasExited) Process.Start("kill", "-TERM -- -" + _process.Id).WaitForExit();
            _process.WaitForExit(10000);
        }

        public void Dispose()
        {
            Stop();
            Directory.Delete(_run, true);
        }
    }

    [CollectionDefinition("program")]
    public class ProgramCollection : ICollectionFixture<StartedProgram> { }
}
