/*
 * Holds shared look and configuration values as instance fields: status colors with darker
 * variants, the window title, the database file path, short status labels and a yes/no prompt
 * helper. Each new Res builds its own copies, and SqliteDatabaseHelper keeps a private one.
 */
using System.Drawing;
using System.Windows.Forms;

namespace StreamWardenPro
{
    public class Res
    {
        public Color Color_FontColor = Color.FromArgb(213, 229, 230);

        public Color Color_DefColor = Color.FromArgb(52, 73, 94);
        public Color Color_Success = Color.FromArgb(46, 204, 113);
        public Color Color_Later = Color.FromArgb(245, 171, 53);
        public Color Color_Error = Color.FromArgb(255, 108, 92);
        public Color Color_Nostream = Color.FromArgb(140, 154, 169);

        public Color Color_DarkDefColor = Color.FromArgb(44, 62, 80);
        public Color Color_DarkSuccess = Color.FromArgb(0, 156, 65);
        public Color Color_DarkLater = Color.FromArgb(230, 126, 34);
        public Color Color_DarkError = Color.FromArgb(215, 60, 44);
        public Color Color_DarkNostream = Color.FromArgb(92, 106, 121);

        public Color Color_Loading = Color.FromArgb(52, 152, 219);

        public string Str_AppName = "Stream Warden Pro Bate";
        /// <summary>
        /// Built from Application.StartupPath when the instance is created, so the database file
        /// sits beside the executable.
        /// </summary>
        public string DbPath = Application.StartupPath + @"\ChannelEngine.dbf";

        public string NetSuccess = "200";
        public string NetError = "50x";
        public string NetUrlError = "40x";

        /// <summary>
        /// Blocks until the user answers, then returns DialogResult.Yes or DialogResult.No, with
        /// Str_AppName as the caption.
        /// </summary>
        public DialogResult Msg_YesNo(string Msg)
        {
            return MessageBox.Show(Msg, Str_AppName, MessageBoxButtons.YesNo);
        }
    }
}
