/*
 * Drives MainForm against a local HttpListener and a freshly deleted database file. The
 * constructor picks a free loopback port and serves requests on a background thread. Each request
 * is answered with the status mapped to its path in answers, or 200 otherwise. Each test rewrites
 * rows through raw SQL and opens the form through Start, which pumps messages until loading and
 * the first round of checks are done. It then reads the tiles from the form's panel.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace StreamWardenPro.Tests
{
    /// <summary>
    /// This class shares its collection with the database helper tests, so xUnit runs them one
    /// after another and they never delete the same file concurrently.
    /// </summary>
    [Collection("DbFile")]
    public class MainFormTests : IDisposable
    {
        private Res res = new Res();
        private HttpListener listener = new HttpListener();
        /// <summary>
        /// The listener thread reads this on every request. TimerTickChecksAgain changes the
        /// /changing answer mid-test so that later checks fail.
        /// </summary>
        private Dictionary<string, int> answers = new Dictionary<string, int> { { "/404", 404 }, { "/500", 500 }, { "/changing", 200 } };
        private string url;

        public MainFormTests()
        {
            // Every test starts without the database so that the form takes its first-start path.
            File.Delete(res.DbPath);
            url = "http://127.0.0.1:" + FreePort() + "/";
            listener.Prefixes.Add(url);
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context = listener.GetContext();
                    // For example, /404 is answered with 404, while /200 has no entry and falls
                    // through to 200.
                    context.Response.StatusCode = answers.TryGetValue(context.Request.Url.AbsolutePath, out int code) ? code : 200;
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            listener.Close();
        }

        [Fact]
        public void FirstStartCreatesDatabaseAndListsNamedChannels()
        {
            using (MainForm form = Start())
            {
                Assert.True(File.Exists(res.DbPath));
                Assert.Equal("新闻综合", Tiles(form)[0].Text.Split('\n')[0]);
                // Only the 12 seeded channels with a real URL get tiles; rows 13 to 16 hold a
                // single-space Url.
                Assert.Equal(12, Tiles(form).Count);
            }

            // Giving row 13 a URL makes it a thirteenth tile on the next start.
            Sql("UPDATE stream SET Channel='Test', Url=@value WHERE id=13", url);
            using (MainForm form = Start())
            {
                Assert.Equal(13, Tiles(form).Count);
                Assert.Equal("Test", Tiles(form)[12].Text.Split('\n')[0]);
            }
        }

        [Fact]
        public void CheckShowsStatusOfEachStream()
        {
            new SqliteDatabaseHelper().InitializeDatabaseAsync().Wait();
            Sql("UPDATE stream SET Channel='Test', Url=@value WHERE id=13", url + "200");
            Sql("UPDATE stream SET Channel='Test', Url=@value WHERE id=14", url + "404");
            Sql("UPDATE stream SET Channel='Test', Url=@value WHERE id=15", url + "500");
            // A port just released by FreePort has no listener, so the request fails and the tile
            // gets no status code.
            Sql("UPDATE stream SET Channel='Test', Url=@value WHERE id=16", "http://127.0.0.1:" + FreePort() + "/");

            using (MainForm form = Start())
            {
                List<Label> tiles = Tiles(form);
                Assert.Equal(new[] { "Test\n200", "Test\n40x", "Test\n50x", "Test\n" }, tiles.Skip(12).Select(tile => tile.Text));
                Assert.Equal(new[] { res.Color_Success, res.Color_Error, res.Color_Error, res.Color_Nostream },
                    tiles.Skip(12).Select(tile => tile.BackColor));
            }
        }

        [Fact]
        public void TimerTickChecksAgain()
        {
            new SqliteDatabaseHelper().InitializeDatabaseAsync().Wait();
            Sql("UPDATE setting SET val=@value WHERE name='ReTime'", "7");
            Sql("UPDATE stream SET Url=@value", url + "changing");

            using (MainForm form = Start())
            {
                Assert.All(Tiles(form), tile => Assert.Equal(res.Color_Success, tile.BackColor));
                // ReTime is in minutes: 7 × 60 × 1000 = 420000 ms.
                Assert.Equal(7 * 60 * 1000, form.timer.Interval);

                answers["/changing"] = 500;
                // This shortens the wait so that a tick comes within a second instead of after
                // seven minutes.
                form.timer.Interval = 1000;
                Wait(() => Tiles(form).All(tile => tile.BackColor == res.Color_Error));
                // Stopping first keeps another tick from starting new checks while the text is
                // read.
                form.timer.Stop();
                Assert.Equal("新闻综合\n50x", Tiles(form)[0].Text);
            }
        }

        /// <summary>
        /// Shows a main window as Program does and waits until it has loaded and checked every tile.
        /// </summary>
        private MainForm Start()
        {
            // Application.Run sets this context; without it awaits in the form resume off its thread
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            MainForm form = new MainForm();
            form.Show();
            // Timer.Enabled turns true only at the end of Load, after every Check has set the
            // loading colour. So once no tile is left in that colour, every first check has
            // finished.
            Wait(() => form.timer.Enabled && Tiles(form).All(tile => tile.BackColor != res.Color_Loading));
            return form;
        }

        private static List<Label> Tiles(MainForm form)
        {
            // The panel is the only control the form adds, so it is Controls[0].
            return form.Controls[0].Controls.Cast<Label>().ToList();
        }

        /// <summary>
        /// Application.DoEvents runs the posted continuations of the form's awaits. After 60
        /// seconds it gives up and the final assertion fails.
        /// </summary>
        private static void Wait(Func<bool> done)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!done() && watch.Elapsed.TotalSeconds < 60)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            Assert.True(done());
        }

        private void Sql(string sql, string value)
        {
            using (SQLiteConnection connection = new SQLiteConnection("data source=" + res.DbPath))
            using (SQLiteCommand cmd = new SQLiteCommand(sql, connection))
            {
                connection.Open();
                cmd.Parameters.AddWithValue("@value", value);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Binding to port 0 makes the OS choose an unused port, which is then released and
        /// returned.
        /// </summary>
        private static int FreePort()
        {
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            return port;
        }
    }
}
