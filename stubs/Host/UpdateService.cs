// Stand-in for the product's update service at http://update.pellalor.com/Enterprise/Service.axd (no network here),
// run by the start (stubs/Host) with --updates FOLDER. The add-in asks that fixed address with HttpWebRequest, which
// takes the proxy from http_proxy under Mono: the start command points http_proxy at the loopback port where this
// listens (127.0.0.1 only). It answers Action=QueryUpdate in the plain-text V4 format, checksummed with the project's
// own ProductUpdateResponseBuilderV4, from the folder's manifest (update.txt: the files offered with their versions,
// and the release notes) and the files themselves (sizes and MD5s computed): it lists the files newer than the
// request's Lsn, or answers "no update" when there is none. It serves those files under
// http://update.pellalor.com/Enterprise/Files/ (through the same proxy: the V4 format allows no port in the URI);
// with Corrupt it changes the first byte of each file it serves. Each request is printed and kept in Requests.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;
using PellaLor.Common;
using PellaLor.Common.Security;
using PellaLor.Common.Update.Communication;

namespace Stubs.Host {
    public sealed class UpdateService : IDisposable {
        public const int DefaultPort = 5080;
        public const string ManifestName = "update.txt";
        public const string FilesUri = "http://update.pellalor.com/Enterprise/Files/";
        /// <summary>The add-in's registry value (milliseconds) that shortens its background check's 3 h wait.</summary>
        public const string CheckIntervalValue = "UpdateCheckInterval";

        private readonly object _sync = new object();
        private readonly string _folder;
        private readonly TextWriter _out;
        private readonly List<string> _requests = new List<string>();
        private TcpListener _listener;

        /// <summary>The service of the update folder, printing to the writer.</summary>
        public UpdateService(string folder, TextWriter output) {
            _folder = Path.GetFullPath(folder);
            _out = output ?? TextWriter.Null;
        }

        /// <summary>Serve each file with its first byte changed (its MD5 no longer matches the answer).</summary>
        public bool Corrupt { get; set; }

        /// <summary>The loopback port it listens on (0 before Start picks a free one).</summary>
        public int Port { get; private set; }

        /// <summary>"QueryUpdate Lsn=... -> answer" and "GET name (bytes)" lines.</summary>
        public IList<string> Requests {
            get { lock (_sync) { return _requests.ToArray(); } }
        }

        /// <summary>The proxy address to give the add-in: http://127.0.0.1:PORT/.</summary>
        public Uri ProxyUri {
            get { return new Uri("http://127.0.0.1:" + Port + "/"); }
        }

        /// <summary>Listens on 127.0.0.1:port (0: a free port).</summary>
        public void Start(int port) {
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            new Thread(Listen) { IsBackground = true, Name = "Update service stand-in" }.Start();
            Print("[updates] http://update.pellalor.com/Enterprise/Service.axd answered on proxy " + ProxyUri + " from " + _folder + (Corrupt ? " (files served corrupt)" : string.Empty));
            if ((Environment.GetEnvironmentVariable("http_proxy") ?? string.Empty).TrimEnd('/') != ProxyUri.ToString().TrimEnd('/')) {
                Print("[updates] http_proxy is not " + ProxyUri + ": the add-in's update requests will not reach this stand-in");
            }
        }

        public void Dispose() {
            if (_listener != null) {
                _listener.Stop();
                _listener = null;
            }
        }

        /// <summary>Writes the add-in's UpdateCheckInterval registry value (milliseconds), or removes it (null).</summary>
        public static void SetCheckInterval(int? milliseconds) {
            HostSettings.SetAddinValue(CheckIntervalValue, milliseconds);
        }

        private void Listen() {
            TcpListener listener = _listener;
            while (true) {
                TcpClient client;
                try {
                    client = listener.AcceptTcpClient();
                } catch (Exception) {
                    return;
                }
                ThreadPool.QueueUserWorkItem(state => Serve(client));
            }
        }

        /// <summary>One HTTP/1.1 request (the request line holds the absolute URI when it comes through the proxy).</summary>
        private void Serve(TcpClient client) {
            using (client)
            using (NetworkStream stream = client.GetStream()) {
                int status = 404;
                string contentType = "text/plain; charset=utf-8";
                byte[] body = new byte[0];
                try {
                    StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                    string[] requestLine = (reader.ReadLine() ?? string.Empty).Split(' ');
                    while (!string.IsNullOrEmpty(reader.ReadLine())) {
                    }
                    Uri uri = requestLine.Length == 3 && requestLine[0] == "GET" ? new Uri(new Uri("http://update.pellalor.com/"), requestLine[1]) : null;
                    if (uri != null && uri.AbsolutePath.Equals("/Enterprise/Service.axd", StringComparison.OrdinalIgnoreCase)
                        && HttpUtility.ParseQueryString(uri.Query)["Action"] == "QueryUpdate") {
                        body = Encoding.UTF8.GetBytes(Answer(HttpUtility.ParseQueryString(uri.Query)));
                        status = 200;
                    } else if (uri != null && uri.AbsolutePath.StartsWith("/Enterprise/Files/", StringComparison.OrdinalIgnoreCase)) {
                        body = ServedFile(Uri.UnescapeDataString(uri.AbsolutePath.Substring("/Enterprise/Files/".Length)));
                        status = body != null ? 200 : 404;
                        contentType = "application/octet-stream";
                        body = body ?? new byte[0];
                    } else {
                        Log("[updates] not found: " + string.Join(" ", requestLine));
                    }
                } catch (Exception ex) {
                    Log("[updates] request failed: " + ex);
                    status = 500;
                }
                byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + (status == 200 ? " OK" : " Error") + "\r\nContent-Type: " + contentType
                    + "\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
                stream.Write(head, 0, head.Length);
                stream.Write(body, 0, body.Length);
            }
        }

        /// <summary>The V4 plain-text answer: the files newer than the Lsn (type Release), or "no update".</summary>
        private string Answer(System.Collections.Specialized.NameValueCollection query) {
            long lsn = Convert.ToInt64(query["Lsn"], CultureInfo.InvariantCulture);
            List<string> notes;
            List<ProductUpdateResponseFileEntry> files = Manifest(out notes);
            ProductUpdateResponseBuilderV4 builder = new ProductUpdateResponseBuilderV4 { ProductUpdateType = ProductUpdateRequestTypeEnum.Release };
            builder.FileList.AddRange(files.FindAll(file => file.LastSeenNumber > lsn));
            bool update = builder.FileList.Count != 0;
            builder.Description = update ? string.Join("\r\n", notes.Count != 0 ? notes : new List<string> { "Update" }) : "No update available";
            builder.IncludeFileInformation = update;
            if (update) {
                builder.DownloadUri = FilesUri;
            }
            StringBuilder answer = new StringBuilder();
            answer.Append(builder.GenerateChecksum() + "\r\n" + builder.Description.Replace("\r\n", "|BR|") + "\r\n" + (int)ProductUpdateRequestTypeEnum.Release + "\r\n");
            if (update) {
                answer.Append(builder.DownloadUri + "\r\n" + builder.FileList.Count + "\r\n");
                foreach (ProductUpdateResponseFileEntry file in builder.FileList) {
                    answer.Append(file.Filename + "\r\n" + file.LastSeenNumber + "\r\n" + file.MD5 + "\r\n" + file.FileSize + "\r\n" + (file.HasBeenDeleted ? 1 : 0) + "\r\n" + (file.IsMSI ? 1 : 0) + "\r\n");
                }
            }
            Log("[updates] QueryUpdate " + query["ProductName"] + " Lsn=" + lsn + " (v" + Conversion.ConvertLongToVersionNumber(lsn) + ")" + (query["AutoUpdate"] == "0" ? " by the user" : " in the background")
                + " -> " + (update ? builder.FileList.Count + " file(s): " + string.Join(", ", builder.FileList.ConvertAll(file => file.Filename + " v" + Conversion.ConvertLongToVersionNumber(file.LastSeenNumber))) : "no update"));
            return answer.ToString();
        }

        /// <summary>
        /// update.txt: "NAME VERSION [installer]" per file offered, in the order listed ("installer" marks the file the
        /// add-in launches); "notes: TEXT" lines make the release notes; '#' starts a comment line.
        /// </summary>
        private List<ProductUpdateResponseFileEntry> Manifest(out List<string> notes) {
            List<ProductUpdateResponseFileEntry> files = new List<ProductUpdateResponseFileEntry>();
            notes = new List<string>();
            foreach (string rawLine in File.ReadAllLines(Path.Combine(_folder, ManifestName))) {
                string line = rawLine.Trim();
                if (line.StartsWith("notes:", StringComparison.OrdinalIgnoreCase)) {
                    notes.Add(line.Substring(6).Trim());
                } else if (line.Length != 0 && !line.StartsWith("#")) {
                    string[] fields = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    byte[] data = File.ReadAllBytes(Path.Combine(_folder, fields[0]));
                    files.Add(new ProductUpdateResponseFileEntry(fields[0], Conversion.ConvertVersionNumberToLong(fields[1]), Hashing.MD5Hash(data, 0, data.Length), data.Length, false,
                        fields.Length > 2 && fields[2].Equals("installer", StringComparison.OrdinalIgnoreCase)));
                }
            }
            return files;
        }

        /// <summary>A file the manifest lists (corrupt if told so), or null.</summary>
        private byte[] ServedFile(string name) {
            List<string> notes;
            if (!Manifest(out notes).Exists(file => file.Filename == name)) {
                Log("[updates] GET " + name + ": not offered");
                return null;
            }
            byte[] data = File.ReadAllBytes(Path.Combine(_folder, name));
            if (Corrupt && data.Length != 0) {
                data[0] ^= 0xFF;
            }
            Log("[updates] GET " + name + " (" + data.Length + " bytes" + (Corrupt ? ", first byte changed" : string.Empty) + ")");
            return data;
        }

        private void Log(string line) {
            lock (_sync) {
                _requests.Add(line);
            }
            Print(line);
        }

        private void Print(string text) {
            lock (_out) {
                _out.WriteLine(text);
                _out.Flush();
            }
        }
    }
}
