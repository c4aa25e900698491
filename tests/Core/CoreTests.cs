using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Bus.Core;
using Bus.Tools;
using Simple;
using Simple.DB;
using StandInServer;
using Xunit;

namespace Tests.Core
{
    // C1-C7: Bus.Core's jobs, each after a teacher's login against the stand-in server, on a new user database.
    public class CoreTests : IDisposable
    {
        /// <summary>
        /// Four upper-case file IDs that differ only in their last two characters; C2 looks F70 up
        /// in lower case, so the pool's lookup must ignore case.
        /// </summary>
        const string F70 = "7C1D0E55A7B04E7F9A1B2C3D4E5F6A70", F71 = "7C1D0E55A7B04E7F9A1B2C3D4E5F6A71", F72 = "7C1D0E55A7B04E7F9A1B2C3D4E5F6A72", F73 = "7C1D0E55A7B04E7F9A1B2C3D4E5F6A73";
        private readonly ToolsEnv _env = new ToolsEnv();
        private readonly TempDir _dir = new TempDir();

        public CoreTests()
        {
            Pather.UserDBFile = _dir.File("user.db");
            // The relogin must come first in every test: InitLoginInfo parses the response text
            // and returns the new session code, and a non-zero response code fails the constructor
            // and so the test.
            using (var rp = ReqHelper.Get(ReqHelper.ReloginMethod, ReqHelper.ReloginArgs))
            {
                string text = rp.ReceiveText();
                Assert.Equal(0, rp.ResponseCode);
                ReqHelper.SessionCode = UserInfo.InitLoginInfo(text);
            }
        }

        public void Dispose()
        {
            _env.Dispose();
            _dir.Dispose();
        }

        private static void Sql(string sql, params object[] values)
        {
            var query = new SQLQuery(sql);
            query.SetParmValue(values);
            using (var db = new SQLiter(Pather.UserDBFile)) db.ExeSql(query);
        }

        /// <summary>
        /// Returns the first column of the first row; the tests compare integer results as long
        /// values, such as 2L for a TagID.
        /// </summary>
        private static object Scalar(string sql, params object[] values)
        {
            var query = new SQLQuery(sql);
            query.SetParmValue(values);
            using (var db = new SQLiter(Pather.UserDBFile)) return db.GetScalar(query);
        }

        private static XElement ServerData(string service)
        {
            return StandIn.State.Data(service);
        }

        [Fact]
        public void C1_RegionsByCodeAndTheirChildren()
        {
            // Loading and unloading around the test keeps the region tables from carrying over;
            // codes nest by prefix (11 contains 1101, which contains 东城区), and an unknown code
            // gives null instead of throwing.
            AreaCitys.Load();
            try
            {
                Assert.Equal(34, AreaCitys.TopAreas.Count);
                Assert.Equal("北京市", AreaCitys.Areas["11"].AreaName);
                Assert.Contains(AreaCitys.Areas["11"].Citys, c => c.AreaCode == "1101");
                Assert.Contains(AreaCitys.Areas["1101"].Citys, c => c.AreaName == "东城区");
                Assert.Null(AreaCitys.Areas["99"]);
            }
            finally { AreaCitys.Unload(); }
        }

        [Fact]
        public void C2_FilePool_LoadMoveAndRemove()
        {
            // Only F70 has a real file on disk; among the rows, F71 (Local 3, Stus 0) is expected
            // in the upload queue, F72 (Local 3, Stus 6) in the other queue, and child 101's
            // record references F70 in an album.
            string path = Path.Combine(_dir.Path, "media", "a70.jpg");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, "jpeg");
            Sql(@"INSERT INTO Files (FID, ClassID, TermID, TagID, Path, Local, Stus, cLen, Intime) VALUES (@f70, 11, 21, 1, @path, 1, 0, 900, '2024-10-01T08:00:00');
INSERT INTO Files (FID, ClassID, TermID, TagID, Path, Local, Stus, cLen, Intime) VALUES (@f71, 11, 21, 1, '', 3, 0, 500, '2024-10-02T08:00:00');
INSERT INTO Files (FID, ClassID, TermID, TagID, Path, Local, Stus, cLen, Intime) VALUES (@f72, 11, 21, 2, '', 3, 6, 300, '2024-10-03T08:00:00');
INSERT INTO RecordData (ChildID, Data, Stus, OID, CTID, MID) VALUES (101, @data, 0, 1001, 21, 1);",
                F70, path, F71, F72, "<page id=\"501\" oid=\"1001\"><album id=\"1\"><img path=\"" + F70 + "\"/></album></page>");

            FilePool.InitFilePool();
            // a file added to a tag whose list is not loaded yet is listed once
            Sql("INSERT INTO Files (FID, ClassID, TermID, TagID, Path, Local, Stus, cLen, Intime) VALUES (@f73, 11, 21, 1, '', 1, 0, 100, '2024-10-04T08:00:00');", F73);
            FilePool.AddFiles(new[] { F73 });
            // Tag 1 lists its files in insertion order, F70, F71, then the added F73; F72 starts
            // in tag 2, whose list is not loaded yet.
            Assert.Equal(new[] { F70, F71, F73 }, FilePool.GetFilesByTag(1).Select(f => f.Fid));
            Assert.Equal(new[] { F71 }, FilePool.GetUpQueueFIDs());
            Assert.Equal(new[] { F72 }, FilePool.GetAssQueueFIDs());

            // out of a tag whose list is not loaded, into a loaded one
            BusFile f72 = FilePool.Files[F72];
            // Moving F72 into the loaded tag 1 adds it to that list; moving F70 to tag 2 also
            // rewrites its TagID row, read back as 2L.
            Assert.True(FilePool.MoveToTag(f72, FileTag.Get(1), false));
            Assert.Contains(f72, FilePool.GetFilesByTag(1));

            BusFile f70 = FilePool.Files[F70.ToLower()];
            Assert.True(FilePool.MoveToTag(f70, FileTag.Get(2), false));
            Assert.Contains(f70, FilePool.GetFilesByTag(2));
            Assert.Equal(2L, Scalar("SELECT TagID FROM Files WHERE FID=@fid;", F70));

            // Removing with DataAndFile returns the children whose records used the file (only 101
            // here), marks it Deleted on the server, and drops it from the pool, from the disk and
            // from BusFile.
            var owners = FilePool.Remove(f70, FilePoolRemoveOption.DataAndFile);
            Assert.Equal(101, owners.Single().ID);
            Assert.Equal((int)FileState.Deleted, (int)ServerData("FileService").Elements("f").First(x => (string)x.Attribute("fid") == F70).Attribute("stus"));
            Assert.False(FilePool.Contains(F70));
            Assert.False(File.Exists(path));
            Assert.Empty(BusFile.GetFiles(F70));
        }

        [Fact]
        public void C3_ChildrenLogins_SyncedAndCounted()
        {
            // Syncing twice must not double the counts: child 101 still has 3 logins this term, 3
            // in 30 days and 2 in 7 days, and a child with no logins gets the shared
            // LoginInfo.Empty.
            LoginInfo.SyncLoginInfo();
            LoginInfo.SyncLoginInfo();
            LoginInfo.InitLoginInfos();

            LoginInfo li = LoginInfo.Get(101);
            Assert.Equal(new[] { 3, 3, 2 }, new[] { li.CountTerm, li.CountIn30Day, li.CountIn7Day });
            Assert.Equal("192.168.1.20", li.LastIP);
            Assert.Equal(2, LoginInfo.Get(102).CountTerm);
            Assert.Same(LoginInfo.Empty, LoginInfo.Get(104));
        }

        [Fact]
        public void C3_LoginsSinceTheLastStoredOne_FetchedAndCountedFromTheTermStart()
        {
            // stored: one early on the term's first day, the last one a day and some hours ago; the server has one after it
            DateTime last = DateTime.Today.AddDays(-1).AddHours(-2);
            Sql("INSERT INTO UserLogin (UserID, ChildID, Client, IP, Info, LoginTime) VALUES (5104, 104, 1, '192.168.1.30', '家长端', '2024-09-01T00:30:00'), (5104, 104, 1, '192.168.1.30', '家长端', @t);", last.ToString("s"));
            // The server row gives its time as days ago, one hour after the last stored login, so
            // only this row is newer than the stored data.
            ServerData("GardenService").Add(new XElement("r", new XAttribute("userid", 5104), new XAttribute("childid", 104), new XAttribute("client", 1),
                new XAttribute("userip", "192.168.1.30"), new XAttribute("info", "家长端"), new XAttribute("ago", (DateTime.Now - last.AddHours(1)).TotalDays)));
            LoginInfo.SyncLoginInfo();
            LoginInfo.InitLoginInfos();
            // 3 is the two stored logins plus the fetched one; the early login on the term's first
            // day still counts.
            Assert.Equal(3, LoginInfo.Get(104).CountTerm);
        }

        [Fact]
        public void C4_RecordBook_SyncedAndItsValuesCounted()
        {
            var book = new RecordModel(1);
            Assert.Empty(book.Pages);
            // A new book has no pages until SyncModelInfo fills them from the server.
            book.SyncModelInfo();
            // relation 1004 is deleted on the server: no page for it, here nor after a restart (again below)
            Assert.Equal(new[] { "我的自画像", "老师的话", "我的一天" }, book.Pages.Select(p => p.Name));

            // the fallback (the plain template, then each page) gives the same pages
            XElement plain = RecordModel.RequestModelXml(1, XDate.MinValue);
            // The page elements are compared as sorted strings, so the two paths need only give
            // the same pages, in any order.
            Assert.Equal(book.ModelXml.Elements("page").Select(p => p.ToString()).OrderBy(s => s), plain.Elements("page").Select(p => p.ToString()).OrderBy(s => s));

            RecordPage words = book.Pages.ElementAt(1);
            // A RecordValue is cast from page XML; here the textarea is filled and the input's
            // data is empty, and after a reload child 101 counts one teacher entry done while 102
            // counts none.
            words.Values[101] = (RecordValue)"<page id=\"502\" oid=\"1002\"><textarea id=\"1\">乐于分享</textarea><input id=\"2\" data=\"\"/></page>";
            words.Values[101].Update(false);

            var again = new RecordModel(1);
            again.SyncModelInfo();
            again.LoadPageValue();
            Assert.Equal(3, again.Pages.Count());
            Assert.Equal(1, again.GetTeacherDoneCount(101));
            Assert.Equal(0, again.GetTeacherDoneCount(102));

            // a later change lists only the changed relation (1003 moved to the front): the others stay
            string later = DateTime.Now.AddMinutes(1).ToString("s");
            XElement onServer = ServerData("ModelService").Element("book");
            // Both the book's and the relation's change stamps are set one minute after now, so
            // the next sync finds only relation 1003 changed and re-sorts it to the front.
            onServer.SetAttributeValue("change", later);
            XElement moved = onServer.Element("rs").Elements("r").Single(r => (int)r.Attribute("oid") == 1003);
            moved.SetAttributeValue("sort", 0);
            moved.SetAttributeValue("change", later);
            again.SyncModelInfo();
            Assert.Equal(new[] { "我的一天", "我的自画像", "老师的话" }, again.Pages.Select(p => p.Name));
        }

        [Fact]
        public void C5_PageCopiedToTwoChildrenAndSubmitted()
        {
            var book = new RecordModel(1);
            book.SyncModelInfo();
            RecordPage words = book.Pages.ElementAt(1);
            const string text = "Tom's 进步很大";

            // One trace per child goes to the server in the given order, with the page text
            // unchanged, apostrophe included, and child 103's value is stored locally as well.
            words.CopyPDataToChilds("<page><textarea id=\"1\">" + text + "</textarea><input id=\"2\">好</input><label id=\"3\">老师寄语</label></page>", new[] { ChildInfo.GetChild(102), ChildInfo.GetChild(103) }, DateTime.Now);

            var traces = ServerData("ModelService").Element("traces").Elements("trace").ToList();
            Assert.Equal(new[] { 102, 103 }, traces.Select(t => (int)t.Attribute("child")));
            Assert.Equal(text, traces[0].Element("page").Element("textarea").Value);
            Assert.Equal(text, ((XElement)words.Values[103]).Element("textarea").Value);
            // the caption (no type) is no teacher entry
            Assert.Equal(2, words.GetTeacherDoneCount(102));
            // filled last term (20) only: not done in this one
            Sql("INSERT INTO RecordData (ChildID, Data, Stus, OID, CTID, MID) VALUES (101, @data, 0, 1002, 20, 1);", "<page id=\"502\" oid=\"1002\"><textarea id=\"1\">上学期的话</textarea></page>");
            // A row for term 20 doesn't count toward this term, so child 101's count in this book
            // stays 0.
            Assert.Equal(0, words.GetTeacherDoneCount(101));
        }

        [Fact]
        public void C6_TextMaterials_OnServerAndLocally()
        {
            // Seeds the local table with the server's materials whose userid is at most 1,
            // reshaped into r elements with a words attribute; LastChange must then be within the
            // last minute.
            TextWords.WriteTextWords(new XElement("rs", ServerData("WordsService").Elements("w").Where(w => (int)w.Attribute("userid") <= 1).Select(w =>
                new XElement("r", new XAttribute("id", w.Attribute("id").Value), new XAttribute("words", w.Value), w.Attribute("userid"), w.Attribute("groupid"),
                    w.Attribute("tags"), w.Attribute("stus"), w.Attribute("change"), w.Attribute("intime")))));
            Assert.True(TextWords.LastChange() > DateTime.Now.AddMinutes(-1));
            TextWords.LoadUserTextWords(UserInfo.Current.ID);
            TextWords.LoadCommonTextWords();
            Assert.Equal(new[] { 301, 302 }, TextWords.Texts["评语"].Select(t => t.ID));
            Assert.Equal("节日", TextWords.Texts.GetTextWordByID(303).Tags);

            var tw = new TextWords("午睡安静，自己穿好衣服。") { Tags = "生活" };
            tw.Update(false);
            // Update(false) saves only locally and leaves a negative ID; after the material is
            // added to Texts, Update(true) puts it on the server, whose row is then found under
            // tw.ID.
            Assert.True(tw.ID < 0);
            TextWords.Texts.Add(tw);
            tw.Update(true);
            Func<XElement> onServer = () => ServerData("WordsService").Elements("w").FirstOrDefault(w => (int)w.Attribute("id") == tw.ID);
            Assert.Equal(tw.Text, onServer().Value);
            Assert.Same(tw, TextWords.Texts.GetTextWordByID(tw.ID));
            Assert.Equal(1L, Scalar("SELECT COUNT(1) FROM TextWords WHERE Tags='生活';"));

            tw.Text = "午睡安静。";
            tw.Update(true);
            Assert.Equal("午睡安静。", onServer().Value);
            tw.Share();
            // Share sets bit 2 of stus on the server and in the local row (2L), and UnShare clears
            // it, while material 303 keeps stus 1.
            Assert.Equal(2, (int)onServer().Attribute("stus") & 2);
            // the teacher's other material stays as it was
            Assert.Equal(1, (int)ServerData("WordsService").Elements("w").Single(w => (int)w.Attribute("id") == 303).Attribute("stus"));
            Assert.Equal(2L, Scalar("SELECT Stus FROM TextWords WHERE ID=@id;", tw.ID));
            tw.UnShare();
            Assert.Equal(0, (int)onServer().Attribute("stus") & 2);
            // shared in memory only: a refresh takes the stored (unshared) status
            tw.IsShare = true;
            tw.Refresh();
            Assert.False(tw.IsShare);

            // Delete removes both the server element and the local row.
            tw.Delete();
            Assert.Null(onServer());
            Assert.Equal(0L, Scalar("SELECT COUNT(1) FROM TextWords WHERE ID=@id;", tw.ID));
        }

        [Fact]
        public void C6_LocalMaterial_SavedAgain_AddedOnce()
        {
            // Saving the same local material twice updates its row rather than adding one; adding
            // the same object to Texts twice throws exactly Exception.
            var tw = new TextWords("重复的素材");
            tw.Update(false);
            tw.Text = "改过的素材";
            tw.Update(false);
            Assert.Equal("改过的素材", Scalar("SELECT Words FROM TextWords WHERE ID=@id;", tw.ID));
            TextWords.Texts.Add(tw);
            Assert.Throws<Exception>(() => TextWords.Texts.Add(tw));
        }

        [Fact]
        public void C7_UsedFilesCountedPerChild()
        {
            var book = new RecordModel(1);
            book.SyncModelInfo();
            book.Pages.First().Values[101] = (RecordValue)("<page id=\"501\" oid=\"1001\"><album id=\"1\"><img path=\"" + F70 + "\"/><img path=\"" + F71 + "\"/></album></page>");
            book.Pages.Last().Values[101] = (RecordValue)("<page id=\"503\" oid=\"1003\"><video id=\"1\"><v path=\"" + F70 + "\"/></video></page>");

            // Counts each file ID referenced in child 101's non-empty page values by walking their
            // grandchildren (img, v): F70 twice (album and video), F71 once, so there are 2
            // distinct IDs; lowering F71 to 0 drops it from GetFIDs.
            var used = new UsedFiles(101);
            foreach (var v in book.Pages.Select(p => p.Values[101]).Where(v => !v.IsEmpty))
                foreach (XElement e in ((XElement)v).Elements().Elements())
                    used[e.Attribute("path").Value]++;
            Assert.Equal(2, used[F70]);
            Assert.Equal(2, used.Count);
            used[F71]--;
            Assert.Equal(new[] { F70 }, used.GetFIDs());
        }
    }
}
