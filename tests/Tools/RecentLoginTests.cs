/*
 * Seeds a user, a class and their link into the main database under a random id, points the
 * GardenID setting at that id and reopens RecentLogin, so each run works on its own rows. Dispose
 * deletes those rows and the recent_login entries for both names, restores the setting and reopens
 * RecentLogin again. The test records logins for two names and checks their order by recency, the
 * class lookups and the class folder name. It then closes and reopens RecentLogin to check that
 * the values are read back from the database.
 */
using System;
using System.Data.SQLite;
using System.Linq;
using Bus.Tools;
using Simple.Config;
using Simple.DB;
using Xunit;

namespace Tests.Tools
{
    /// <summary>T5：RecentLogin 在主数据库上记录登录，列出登录与班级，按班级找最近的登录。</summary>
    public class RecentLoginTests : IDisposable
    {
        /// <summary>
        /// A random six-digit suffix keeps the names, class id and garden id apart from other runs
        /// that share the same main database file.
        /// </summary>
        readonly int _id = new Random().Next(100000, 999999);
        readonly string _a, _b, _cls, _oldGarden;

        public RecentLoginTests()
        {
            _a = "t5a" + _id; _b = "t5b" + _id; _cls = "大二班" + _id;
            // The class's GID is the same id that GardenID is set to below, and the assertion that
            // GetClassNames yields only this class depends on that pairing.
            Exec("INSERT INTO Users (ID, uName) VALUES (@u, @n); INSERT INTO Classes (ID, tName, Stus, GID) VALUES (@c, @t, 1, @g); INSERT INTO TClassRelat (CID, UserID) VALUES (@c, @u);");
            _oldGarden = AppConfig.DefaultDbSettings["GardenID"];
            AppConfig.DefaultDbSettings["GardenID"] = _id.ToString();
            // Reopening comes after the setting change, which is the order the class-list
            // assertions depend on.
            RecentLogin.Close();
            RecentLogin.Open();
        }

        void Exec(string sql)
        {
            new SQLiter().Dispose(); // 主数据库不存在时按其结构新建
            using (var c = new SQLiteConnection("Data Source=" + SQLiter.MainDBFile))
            using (var cmd = new SQLiteCommand(sql, c))
            {
                c.Open();
                // All six parameters are bound whichever script runs, so the insert and the delete
                // scripts can share this one helper.
                cmd.Parameters.AddWithValue("@u", _id);
                cmd.Parameters.AddWithValue("@n", _a);
                cmd.Parameters.AddWithValue("@c", _id);
                cmd.Parameters.AddWithValue("@t", _cls);
                cmd.Parameters.AddWithValue("@g", _id);
                cmd.Parameters.AddWithValue("@b", _b);
                cmd.ExecuteNonQuery();
            }
        }

        public void Dispose()
        {
            // The recent_login delete covers both names, because the test records a login for _b
            // even though _b was never inserted into Users.
            Exec("DELETE FROM Users WHERE ID=@u; DELETE FROM Classes WHERE ID=@c; DELETE FROM TClassRelat WHERE CID=@c; DELETE FROM recent_login WHERE uname IN (@n, @b);");
            AppConfig.DefaultDbSettings["GardenID"] = _oldGarden;
            RecentLogin.Close();
            RecentLogin.Open();
        }

        [Fact]
        public void SetListAndFindByClass()
        {
            // _a goes in upper-cased here and lower-cased later, and the Take(2) ordering
            // assertions expect both calls to land on a single entry.
            RecentLogin.Set(_a.ToUpper(), "p1", false);
            RecentLogin.Set(_b, "p1", false);
            // 最近的登录在前
            Assert.Equal(new[] { _b, _a }, RecentLogin.GetLogins().Take(2).Select(l => l.UserName));
            // Setting _a again must move it to the front, replace password p1 with p2 and turn
            // auto-login on.
            RecentLogin.Set(_a, "p2", true);
            Assert.Equal(new[] { _a, _b }, RecentLogin.GetLogins().Take(2).Select(l => l.UserName));

            Assert.Equal(new[] { _cls }, RecentLogin.GetClassNames().Select(c => c.ClassName));
            // The folder name is the class name, an underscore and the shared id; for example, id
            // 123456 gives 大二班123456_123456.
            Assert.Equal(_cls + "_" + _id, RecentLogin.GetClassNames()[0].ToClassFolder());
            Assert.Equal(_a, RecentLogin.GetUserName(_cls));
            // An unknown class gives an empty string, not null.
            Assert.Equal("", RecentLogin.GetUserName("没有的班"));
            Assert.Equal("p2", RecentLogin.GetRecentLoginByClassName(_cls).UserPwd);

            // 重新打开后从数据库读回
            RecentLogin.Close();
            RecentLogin.Open();
            RecentLogin.LoginItem a = RecentLogin.GetRecentLogin(_a);
            Assert.True(a.AutoLogin);
            Assert.Equal("p2", a.UserPwd);
            // LastLogin must fall within a minute of now, so it has to hold the time of the Set
            // calls above rather than a default value.
            Assert.True((DateTime.Now - a.LastLogin).TotalMinutes < 1);
            Assert.False(RecentLogin.GetRecentLogin(_b).AutoLogin);
        }
    }
}
