/*
 * Checks the seeded state of a newly created database and its refresh interval. The constructor
 * deletes the file so that each test initializes from scratch.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace StreamWardenPro.Tests
{
    [Collection("DbFile")]
    public class SqliteDatabaseHelperTests
    {
        private SqliteDatabaseHelper db = new SqliteDatabaseHelper();

        public SqliteDatabaseHelperTests()
        {
            File.Delete(new Res().DbPath);
        }

        [Fact]
        public async Task FirstStartCreatesSeededDatabase()
        {
            await db.InitializeDatabaseAsync();

            var rows = db.FindAllChannel().Rows.Cast<System.Data.DataRow>().ToList();
            Assert.True(File.Exists(new Res().DbPath));
            // The database is seeded with sixteen rows; the last four have a single-space Url,
            // which MainForm skips.
            Assert.Equal(16, rows.Count);
            Assert.Equal("新闻综合", rows[0]["Channel"]);
            Assert.Equal("交通FM92.5", rows[11]["Channel"]);
            Assert.All(rows.Skip(12), row => Assert.Equal(" ", row["Url"]));
            // SQLite returns integer columns as long, hence the double cast.
            Assert.Equal(Enumerable.Range(1, 16), rows.Select(row => (int)(long)row["id"]));
        }

        [Fact]
        public async Task RefreshIntervalIsReTimeInMilliseconds()
        {
            await db.InitializeDatabaseAsync();

            // 300000 ms is five minutes at 60000 ms per ReTime minute.
            Assert.Equal(300000, db.GetTimeRefrush());
        }
    }
}
