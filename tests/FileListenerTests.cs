/*
 * Runs FileListener end to end against a local HTTP endpoint that records each authorised POST
 * form. xUnit builds a new instance for each test, so the constructor starts a server on a fresh
 * port and points the static APICaller fields at it. Listen then watches a temp folder for a
 * file-name pattern, Wait.Land drops files in, and Logged polls the collected log lines. Dispose
 * stops the watcher, closes the server and resets GlobalLib.suppressFiles, because that static
 * flag would otherwise carry over into later tests.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using FileListenerLib;
using FileListenerLib.Objects;
using Xunit;

namespace TalmeTo.Tests
{
    /// <summary>
    /// An HttpListener on 127.0.0.1 stands for the API: it accepts the credentials login:key and
    /// keeps the form of each POST.
    /// </summary>
    public class FileListenerTests : IDisposable
    {
        private readonly HttpListener api = new HttpListener();
        /// <summary>
        /// Concurrent because Serve enqueues on a pool thread while the tests read.
        /// </summary>
        private readonly ConcurrentQueue<NameValueCollection> posts = new ConcurrentQueue<NameValueCollection>();
        private readonly List<string> logs = new List<string>();
        private readonly string folder = Wait.NewFolder();
        private FileListener listener;

        public FileListenerTests()
        {
            // Binding port 0 lets the OS choose a free port, which is read and then released for
            // HttpListener to take. Another process could take it in between.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            api.Prefixes.Add("http://127.0.0.1:" + port + "/");
            api.Start();
            Task.Run(Serve);
            // These fields are static and shared by every test, so each constructor sets them
            // again. This undoes the wrong key that
            // CheckConnectionAsync_AnswersWhetherTheCredentialsAreAccepted sets.
            APICaller.apiAddress = "http://127.0.0.1:" + port + "/";
            APICaller.login = "login";
            APICaller.apiKey = "key";
        }

        private async Task Serve()
        {
            while (api.IsListening)
            {
                HttpListenerContext context = await api.GetContextAsync();
                // Basic authentication is the Base64 of "login:key", the pair given to APICaller
                // above.
                string expected = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("login:key"));
                bool accepted = context.Request.Headers["Authorization"] == expected;
                // Only authorised POSTs are recorded. Other requests just get a status code.
                if (accepted && context.Request.HttpMethod == "POST")
                {
                    using (StreamReader reader = new StreamReader(context.Request.InputStream))
                    {
                        // The body is read as a URL-encoded form, so post["Lot"] and the other
                        // checks look up its field names.
                        posts.Enqueue(HttpUtility.ParseQueryString(reader.ReadToEnd()));
                    }
                }
                // A 401 on a header mismatch is what makes CheckConnectionAsync answer false.
                context.Response.StatusCode = accepted ? 200 : 401;
                context.Response.Close();
            }
        }

        private void Listen(string pattern, bool readOnlyLastLine = false, int lotPos = 0, bool readSameFile = false)
        {
            // Built as Global.Readfile builds it.
            listener = new FileListener("fl1", new Piece("piece1", ""), new Import("import1", "", "piece1"),
                folder, pattern, readSameFile, lotPos, readOnlyLastLine, false);
            // Log lines arrive on watcher threads while Logged reads the list, so both sides lock
            // it.
            listener.LoggerEvent += (sender, e) => { lock (logs) logs.Add(e.Log); };
            listener.CreateWatcher();
        }

        private bool Logged(string text)
        {
            // It polls for up to ten seconds through Wait.Until and returns false on timeout, so a
            // missing message fails the assertion and does not hang.
            return Wait.Until(() => { lock (logs) return logs.Exists(log => log.Contains(text)); });
        }

        public void Dispose()
        {
            listener?.StopWatcher();
            api.Close();
            GlobalLib.suppressFiles = false;
        }

        [Fact]
        public void FileFittingThePattern_IsPostedWithImportTextLotAndMachine()
        {
            // "{lot}_{machine}.txt" splits L123_M7.txt into Lot L123 and Machine M7.
            Listen("{lot}_{machine}.txt");

            // other.csv does not fit the pattern. Assert.Single below shows that it was never
            // posted, even though it landed first.
            Wait.Land(folder, "other.csv", "not sent");
            Wait.Land(folder, "L123_M7.txt", "12.5;13.1");

            Assert.True(Logged("L123_M7.txt sent"));
            NameValueCollection post = Assert.Single(posts);
            Assert.Equal("import1", post["ImportId"]);
            Assert.Equal("12.5;13.1", post["FileContent"]);
            Assert.Equal("L123", post["Lot"]);
            Assert.Equal("M7", post["Machine"]);
        }

        [Fact]
        public void PlaceholderEndingThePattern_RunsToTheEndOfTheName()
        {
            // With nothing after {lot}, the placeholder takes the rest of the name: report_L9
            // gives L9.
            Listen("report_{lot}");

            Wait.Land(folder, "report_L9", "3.3");

            Assert.True(Logged("report_L9 sent"));
            Assert.Equal("L9", Assert.Single(posts)["Lot"]);
        }

        [Fact]
        public void ReadOnlyLastLine_SendsTheLastLineAndItsLotField()
        {
            // With lotPos 2, the lot is the second ';' field of the sent line: "2;LOT-B;4.3" gives
            // LOT-B.
            Listen("keyence{n}.csv", readOnlyLastLine: true, lotPos: 2);

            // The trailing blank line is not what gets sent. The last line with content,
            // "2;LOT-B;4.3", is.
            Wait.Land(folder, "keyence1.csv", "1;LOT-A;4.2\r\n2;LOT-B;4.3\r\n\r\n");

            Assert.True(Logged("keyence1.csv sent"));
            NameValueCollection post = Assert.Single(posts);
            Assert.Equal("2;LOT-B;4.3", post["FileContent"]);
            Assert.Equal("LOT-B", post["Lot"]);
        }

        [Fact]
        public void EmptyFile_IsNotSentWithoutSendWhenEmpty()
        {
            Listen("{lot}.txt");

            // A file holding only a line break counts as empty.
            Wait.Land(folder, "L1.txt", "\r\n");

            Assert.True(Logged("L1.txt is empty, not sent"));
            Assert.Empty(posts);
        }

        [Fact]
        public void SuppressFiles_DeletesTheSentFile()
        {
            GlobalLib.suppressFiles = true;
            // With suppressAfter at 0, deletion is expected within Wait.Until's ten seconds.
            GlobalLib.suppressAfter = 0;
            Listen("{lot}.txt");

            Wait.Land(folder, "L2.txt", "1.0");

            Assert.True(Wait.Until(() => !File.Exists(Path.Combine(folder, "L2.txt"))));
            Assert.Single(posts);
        }

        [Fact]
        public void ReadSameFile_SendsEachChangeAndKeepsTheFile()
        {
            GlobalLib.suppressFiles = true;
            GlobalLib.suppressAfter = 0;
            // readSameFile is set while suppressFiles is on. The file must survive and each change
            // must be posted.
            Listen("keyence.csv", readSameFile: true);

            Wait.Land(folder, "keyence.csv", "1;4.2\n");
            // The test waits for the first post before appending, so the append is seen as a
            // separate change.
            Assert.True(Wait.Until(() => posts.Count == 1));
            File.AppendAllText(Path.Combine(folder, "keyence.csv"), "2;4.3\n");

            Assert.True(Wait.Until(() => posts.Count == 2));
            Assert.True(File.Exists(Path.Combine(folder, "keyence.csv")));
        }

        [Fact]
        public async Task CheckConnectionAsync_AnswersWhetherTheCredentialsAreAccepted()
        {
            Assert.True(await APICaller.CheckConnectionAsync());

            // A wrong key changes the Authorization header, and the server answers 401.
            APICaller.apiKey = "wrong";
            Assert.False(await APICaller.CheckConnectionAsync());
        }
    }
}
