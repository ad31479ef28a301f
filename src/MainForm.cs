/*
 * Shows one label tile per stored channel and colours each by the HTTP status its stream URL
 * returns. On load it creates the SQLite database if its file is missing, builds tiles from the
 * channel rows, checks them all at once and then starts a timer that repeats the check. Each tile
 * keeps its DataRow in Tag, so a check can reread the name and URL. Checks are async void calls
 * started together, so they finish in any order and each updates only its own tile.
 */
using System;
using System.Data;
using System.Drawing;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace StreamWardenPro
{
    /// <summary>
    /// Main window: one tile per channel, coloured by the answer of its stream and checked again
    /// every ReTime minutes.
    /// </summary>
    public class MainForm : Form
    {
        private Res res = new Res();
        private SqliteDatabaseHelper db = new SqliteDatabaseHelper();
        private FlowLayoutPanel panel = new FlowLayoutPanel();
        /// <summary>
        /// This is internal so tests can read its Interval and stop it. As a Windows Forms timer,
        /// its Tick runs CheckAll on the UI thread.
        /// </summary>
        internal Timer timer = new Timer();
        /// <summary>
        /// One shared client serves the requests of every tile.
        /// </summary>
        private static HttpClient client = new HttpClient();

        public MainForm()
        {
            Text = res.Str_AppName;
            BackColor = res.Color_DefColor;
            ForeColor = res.Color_FontColor;
            Size = new Size(720, 420);
            panel.Dock = DockStyle.Fill;
            Controls.Add(panel);
            Load += MainForm_Load;
            FormClosing += MainForm_FormClosing;
            timer.Tick += (sender, e) => CheckAll();
        }

        private async void MainForm_Load(object sender, EventArgs e)
        {
            // 首次启动时创建数据库
            if (!File.Exists(res.DbPath))
            {
                await db.InitializeDatabaseAsync();
            }

            foreach (DataRow row in db.FindAllChannel().Rows)
            {
                // 跳过空白频道
                if (row["Url"].ToString() == " ") continue;
                panel.Controls.Add(new Label
                {
                    Tag = row,
                    Text = row["Channel"].ToString(),
                    Size = new Size(160, 60),
                    TextAlign = ContentAlignment.MiddleCenter
                });
            }
            // Each Check sets the loading colour before its first await, so every tile already
            // shows that colour when the timer starts.
            CheckAll();

            // The value is in milliseconds; the tests show that a ReTime of 7 gives 420000.
            timer.Interval = db.GetTimeRefrush();
            timer.Start();
        }

        private void CheckAll()
        {
            foreach (Label tile in panel.Controls)
            {
                Check(tile);
            }
        }

        private async void Check(Label tile)
        {
            DataRow row = (DataRow)tile.Tag;
            tile.BackColor = res.Color_Loading;
            int code = 0;
            try
            {
                // 在后台线程请求，只读响应头
                using (HttpResponseMessage response = await Task.Run(() => client.GetAsync(row["Url"].ToString(), HttpCompletionOption.ResponseHeadersRead)))
                {
                    code = (int)response.StatusCode;
                }
            }
            catch (Exception)
            {
                // 无响应：连接被拒、未知主机或超时
            }

            // A failed request leaves code at 0, and 0 or a 3xx gives an empty status. For
            // example, 404 gives the 40x text and 503 the 50x text.
            string label = code == 200 ? res.NetSuccess : code >= 500 ? res.NetError : code >= 400 ? res.NetUrlError : "";
            tile.Text = row["Channel"] + "\n" + label;
            // Any code below 400 other than 200, including 0, gets the no-stream colour.
            tile.BackColor = code == 200 ? res.Color_Success : code >= 400 ? res.Color_Error : res.Color_Nostream;
        }

        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // 退出前确认
            e.Cancel = res.Msg_YesNo("确定要退出吗？") != DialogResult.Yes;
        }
    }
}
