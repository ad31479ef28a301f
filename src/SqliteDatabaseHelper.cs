/*
 * Creates and reads a SQLite file at the path taken from Res. InitializeDatabaseAsync builds the
 * stream and setting tables and fills them with seed rows. FindAllChannel loads every stream row
 * into a DataTable, and GetTimeRefrush turns the stored ReTime setting into milliseconds. Each
 * method opens its own connection and closes it before returning, so no connection is shared
 * between calls. The two readers need the tables that initialization creates, so initialization
 * has to run first on a new file.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.Threading.Tasks;

namespace StreamWardenPro
{
    public class SqliteDatabaseHelper
    {
        /// <summary>
        /// Used here only for DbPath.
        /// </summary>
        private Res res = new Res();

        public async Task InitializeDatabaseAsync()
        {
            // Task.Run moves the blocking SQLite calls off the caller's thread, and awaiting it
            // passes any exception from a step back to the caller.
            await Task.Run(() =>
            {
                

                //创建SQLite连接
                using SQLiteConnection Connection = new SQLiteConnection("data source=" + res.DbPath);
                using SQLiteCommand cmd = new SQLiteCommand();
                // 打开连接
                Connection.Open();
                cmd.Connection = Connection;

                string column = "id INTEGER PRIMARY KEY AUTOINCREMENT,Channel varchar(100),IsRadio varchar(100) ,Url varchar(200)";
                // Plain CREATE TABLE throws if the stream table already exists, so a second run on
                // the same file stops here. No transaction wraps the steps, so rows written before
                // a failure stay in the file.
                cmd.CommandText = "CREATE TABLE stream (" + column + ")";
                cmd.ExecuteNonQuery();

                // Each insert reuses the same command object. On a new table AUTOINCREMENT numbers
                // the ids from 1 in insertion order, and these rows carry '否' in IsRadio.
                cmd.CommandText = "INSERT INTO  stream (Channel,IsRadio,Url) VALUES ('新闻综合','否','http://hls.tvstation.example/hls/hstv1.m3u8')";
                cmd.ExecuteNonQuery();
                cmd.CommandText = "INSERT INTO  stream (Channel,IsRadio,Url) VALUES ('衡水公共','否','http://hls.tvstation.example/hls/hstv2.m3u8')";
                cmd.ExecuteNonQuery();
                cmd.CommandText = "INSERT INTO  stream (Channel,IsRadio,Url) VALUES ('枣强','否','http://hbzq.countylive.example:1937/live/zqzh.stream_360p/playlist.m3u8')";
                cmd.ExecuteNonQuery();
                cmd.CommandText = "INSERT INTO  stream (Channel,IsRadio,Url) VALUES ('武邑','否','http://hbwy.countylive.example:2036/live/stream:wy1.stream/playlist.m3u8')";
                cmd.ExecuteNonQuery();
                cmd.CommandText = "INSERT INTO  stream (Channel,IsRadio,Url) VALUES ('深州','否','http://hbsz.countylive.example:2036/live/stream:sztv.stream_360p/playlist.m3u8')";
                cmd.ExecuteNonQuery();
                cmd.CommandText = "INSERT INTO  stream (Channel,IsRadio,Url) VALUES ('武强','否','http://hbwq.countylive.example:2035/live/stream:wqt.stream/playlist.m3u8')";
                cmd.ExecuteNonQuery();
                cmd.CommandText = "INSERT INTO  stream (Channel,IsRadio,Url) VALUES ('饶阳','否','http://hbry.countylive.example:1938/live/1001.stream_360p/playlist.m3u8')";
                cmd.ExecuteNonQuery();
                cmd.CommandText = "INSERT INTO  stream (Channel,IsRadio,Url) VALUES ('安平','否','http://shou.webportal.example/live/apxw.m3u8')";
                cmd.ExecuteNonQuery();
                cmd.CommandText = "INSERT INTO  stream (Channel,IsRadio,Url) VALUES ('景县','否','http://hbjx.countylive.example:1935/live/stream:jx1.stream_360p/playlist.m3u8')";
                cmd.ExecuteNonQuery();

                // These three rows carry '是' in IsRadio, unlike the rows above.
                cmd.CommandText = "INSERT INTO  stream (Channel,IsRadio,Url) VALUES ('综合FM101.9','是','http://hls.tvstation.example/hls/radio1.m3u8')";
                cmd.ExecuteNonQuery();
                cmd.CommandText = "INSERT INTO  stream (Channel,IsRadio,Url) VALUES ('文艺FM96.1','是','http://hls.tvstation.example/hls/radio2.m3u8')";
                cmd.ExecuteNonQuery();
                cmd.CommandText = "INSERT INTO  stream (Channel,IsRadio,Url) VALUES ('交通FM92.5','是','http://hls.tvstation.example/hls/radio3.m3u8')";
                cmd.ExecuteNonQuery();

                // Four placeholder rows with a single space for Channel and Url, which brings the
                // stream table to 16 rows: 9 + 3 + 4.
                cmd.CommandText = "INSERT INTO  stream (Channel,IsRadio,Url) VALUES (' ','否',' ')";
                cmd.ExecuteNonQuery();
                cmd.CommandText = "INSERT INTO  stream (Channel,IsRadio,Url) VALUES (' ','否',' ')";
                cmd.ExecuteNonQuery();
                cmd.CommandText = "INSERT INTO  stream (Channel,IsRadio,Url) VALUES (' ','否',' ')";
                cmd.ExecuteNonQuery();
                cmd.CommandText = "INSERT INTO  stream (Channel,IsRadio,Url) VALUES (' ','否',' ')";
                cmd.ExecuteNonQuery();

                // The column variable is reused for the second table's schema.
                column = "id INTEGER PRIMARY KEY AUTOINCREMENT,name varchar(100),val varchar(200)";
                cmd.CommandText = "CREATE TABLE setting (" + column + ")";
                cmd.ExecuteNonQuery();

                // Values are stored as text. GetTimeRefrush parses ReTime with Convert.ToInt32, so
                // it must stay an integer string.
                cmd.CommandText = "INSERT INTO  setting (name,val) VALUES ('ReTime','5')";
                cmd.ExecuteNonQuery();

                cmd.CommandText = "INSERT INTO  setting (name,val) VALUES ('ReTimeOut','100')";
                cmd.ExecuteNonQuery();

                cmd.Dispose();
                Connection.Close();

            });
        }

        public DataTable FindAllChannel()
        {
            //创建SQLite连接
            using SQLiteConnection Connection = new SQLiteConnection("data source=" + res.DbPath);
            using SQLiteCommand cmd = new SQLiteCommand();
            // 打开连接
            Connection.Open();
            cmd.Connection = Connection;

            cmd.CommandText = "SELECT * FROM stream";
            // SELECT * yields the id, Channel, IsRadio and Url columns. DataTable.Load reads the
            // whole result, so the table is still usable after the connection closes.
            SQLiteDataReader sqliteDataReader = cmd.ExecuteReader();
            DataTable dt = new DataTable();
            dt.Load(sqliteDataReader); 

            cmd.Dispose();
            Connection.Close();

            return dt;
        }

        /// <summary>
        /// Reads ReTime as minutes and returns milliseconds.
        /// </summary>
        public int GetTimeRefrush()
        {
            //创建SQLite连接
            using SQLiteConnection Connection = new SQLiteConnection("data source=" + res.DbPath);
            using SQLiteCommand cmd = new SQLiteCommand();
            // 打开连接
            Connection.Open();
            cmd.Connection = Connection;

            cmd.CommandText = "SELECT val FROM setting where name ='ReTime'";
            SQLiteDataReader sqliteDataReader = cmd.ExecuteReader();
            DataTable dt = new DataTable();
            dt.Load(sqliteDataReader);

            cmd.Dispose();
            Connection.Close();

            // Uses the first matching row and throws if none exists or if val is not an integer.
            // For the seeded '5' this gives 5*60*1000 = 300000. The unchecked int multiply wraps
            // for values above 35791.
            return Convert.ToInt32(dt.Rows[0]["val"].ToString())*60*1000;
        }
    }
}
