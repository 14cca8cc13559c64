using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Calnorex.Xiaonei.API;
using Calnorex.Xiaonei.API.Model;
using Xunit;

namespace Calnorex.Tests
{
    public class AccountTests : StandInTest
    {
        [Fact]
        public void LoginFillsInfoAndLoginWapGoesMobile()
        {
            Account account = LogIn();
            Assert.True(account.Online);
            Assert.Equal(new[] { "200000001", "zhangsan", "1001", "2007", "张三" },
                new[] { account.info.Hostid, account.info.Userid, account.info.Univid, account.info.Univyear, account.info.Name });

            account.LoginWap();
            Assert.True(account.MobileOnline);

            // The email and password hold +, &, = and %, so this login only matches if they are
            // encoded correctly in the posted form.
            Assert.Equal("孙七", LogIn("sun+qi@example.com", "sq&7=+%1").info.Name);
        }

        [Fact]
        public void WrongPasswordThrowsAndStaysOffline()
        {
            Account account = new Account("zhangsan@example.com", "wrong");
            ArgumentException error = Assert.Throws<ArgumentException>(() => account.Login());
            Assert.Equal("Incorrect account", error.Message);
            Assert.False(account.Online);
        }

        [Fact]
        public void VisitReturnsThePageAndItsBytesWhileCatcherReportsProgress()
        {
            Account account = LogIn();
            List<string> seen = new List<string>();
            EventHandler started = (s, e) => seen.Add("started");
            EventHandler<HttpWebResponseProcessedEventArgs> processed = (s, e) => seen.Add("processed " + (e.BytesDownloaded > 0));
            EventHandler finished = (s, e) => seen.Add("finished");
            Catcher.Started += started;
            Catcher.Processed += processed;
            Catcher.Finished += finished;
            try
            {
                string page = account.Visit("http://www.xiaonei.com/profile.do?id=200000002");
                Assert.Contains("<title>校内 - 李四</title>", page);
                // Distinct folds repeated Processed events into one entry; a Processed with no
                // bytes would add a "processed False" entry and fail the check.
                Assert.Equal(new[] { "started", "processed True", "finished" }, seen.Distinct());
                // Fetching the same page as bytes, then decoding them as UTF-8, must give exactly
                // the string Visit returned.
                byte[] bytes = account.VisitBytes("http://www.xiaonei.com/profile.do?id=200000002", "", null);
                Assert.Equal(page, Encoding.UTF8.GetString(bytes));
            }
            finally
            {
                Catcher.Started -= started;
                Catcher.Processed -= processed;
                Catcher.Finished -= finished;
            }

            Catcher reused = new Catcher("http://www.xiaonei.com/profile.do?id=200000002", account);
            // The same Catcher instance is fetched repeatedly before the dropped connection is
            // tried on it.
            for (int n = 0; n < 4; n++)
                reused.GetContent();
            bool dropped = false;
            // The handler throws only for this Catcher and only once, so other fetches are
            // untouched.
            EventHandler dropOnce = (s, e) => { if (s == reused && !dropped) { dropped = true; throw new WebException("connection dropped"); } };
            Catcher.Started += dropOnce;
            try
            {
                // The page still comes back, so a WebException thrown once from Started does not
                // end GetContent.
                Assert.Contains("<title>校内 - 李四</title>", reused.GetContent());
            }
            finally
            {
                Catcher.Started -= dropOnce;
            }
        }

        [Fact]
        public void LoginPageRaisesCheckCodeRequiredAndAHandlerThatLogsInLetsTheVisitFinish()
        {
            Account account = new Account("lisi@example.com", "ls123456");
            List<string> asked = new List<string>();
            // The handler gets the visited URL in e.Data; after it logs in, the same Visit goes on
            // to return the page.
            account.CheckCodeRequired += (s, e) => { asked.Add(e.Data); account.Login(); };

            string page = account.Visit("http://www.xiaonei.com/profile.do?id=200000001");

            Assert.Equal(new[] { "http://www.xiaonei.com/profile.do?id=200000001" }, asked);
            Assert.Contains("<title>校内 - 张三</title>", page);

            Account stranger = new Account("lisi@example.com", "wrong");
            int times = 0;
            stranger.CheckCodeRequired += (s, e) => times++;
            Exception error = null;
            // The visit runs on a background thread with a timed Join, so an endless re-login loop
            // fails the test instead of hanging it.
            Thread visit = new Thread(() => { try { stranger.Visit("http://www.xiaonei.com/profile.do?id=200000001"); } catch (Exception e) { error = e; } }) { IsBackground = true };
            visit.Start();
            Assert.True(visit.Join(10000), "Visit never gave up");
            Assert.IsType<InvalidOperationException>(error);
            // With a login that keeps failing, the hook is raised four times before Visit throws
            // InvalidOperationException.
            Assert.Equal(4, times);
        }

        [Fact]
        public void FeedGivesHeadlinesAndThenOnlyWhatIsNewer()
        {
            Account account = LogIn();
            List<int> batches = new List<int>();
            // Each non-empty batch is recorded by its size; the final check of 3 then 1 shows that
            // empty calls raise nothing.
            account.Feed.FeedRecieved += (s, e) => { Assert.Same(account, e.Acct); batches.Add(e.FeedItems.Count); };

            IList<FeedItem> first = account.Feed.GetLastest();
            // Headlines come newest first, each carrying its link URL.
            Assert.Equal(new[] { "http://photo.xiaonei.com/getphoto.do?id=5001", "http://blog.xiaonei.com/GetEntry.do?id=6001", "http://status.xiaonei.com/getdoing.do?id=7001" },
                first.Select(i => i.Url));
            Assert.Contains("李四 上传了新照片《香山红叶》", first[0].Content);
            Assert.Equal(new DateTime(2009, 3, 2, 18, 20, 0), first[0].Date);
            // Nothing is newer than the last headline seen, so the second call is empty.
            Assert.Empty(account.Feed.GetLastest());

            Account friend = LogIn("lisi@example.com", "ls123456");
            // A public message from the friend becomes the single newer headline, linked to the
            // receiver's profile.
            new Calnorex.Xiaonei.API.Friends.FriendHome(account.info, friend).LeaveMessage("周末见", false);
            IList<FeedItem> newer = account.Feed.GetLastest();
            Assert.Equal("http://www.xiaonei.com/profile.do?id=200000001", newer.Single().Url);
            Assert.Contains("李四 给张三留言了", newer[0].Content);
            Assert.Equal(new[] { 3, 1 }, batches);
            Assert.Empty(LogIn("sun+qi@example.com", "sq&7=+%1").Feed.GetLastest());
        }

        [Fact]
        public void FeedBeforeLoginThrows()
        {
            // Reading the feed before logging in throws InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => new Account("zhangsan@example.com", "zs123456").Feed.GetLastest());
        }

        [Fact]
        public void FriendsAreReadSavedAndLoadedInTheAccountsFolder()
        {
            Account account = LogIn();
            bool got = false;
            account.Friend.FriendGot += (s, e) => got = true;
            account.Friend.GetFriends();
            Assert.True(got);
            Assert.Equal(new[] { "200000002 李四", "200000003 王五" }, account.Friend.friends.Select(f => f.Hostid + " " + f.Name));

            try
            {
                account.Friend.SaveFriends();
                // The file goes into a folder named after the account's email, relative to the
                // working directory.
                Assert.True(File.Exists(Path.Combine("zhangsan@example.com", "friends.xml")));
                Account again = new Account("zhangsan@example.com", "zs123456");
                // A new Account with the same email reads the saved list without logging in.
                again.Friend.LoadFriends();
                Assert.Equal(account.Friend.friends.Select(f => f.Name), again.Friend.friends.Select(f => f.Name));
            }
            finally
            {
                // Removed with its contents so the next run starts without the folder.
                Directory.Delete("zhangsan@example.com", true);
            }
        }

        [Fact]
        public void EmotionContentWrapsTheTextInEmoticonLines()
        {
            string content = Global.GetEmotionContent("你好");
            int at = content.IndexOf("你好");
            // at + 2 skips the two characters of the wrapped text, leaving what comes before and
            // after it.
            foreach (string side in new[] { content.Substring(0, at), content.Substring(at + 2) })
            {
                string rest = side;
                // Longest first, so an emoticon that contains a shorter one is removed whole.
                foreach (string emotion in Global.EMOTIONS.OrderByDescending(e => e.Length))
                    rest = rest.Replace(emotion, "");
                Assert.NotEqual(side.Trim(), rest.Trim());
                // The first check shows each side held at least one emoticon; this one shows it
                // held nothing else but whitespace.
                Assert.Equal("", rest.Trim());
            }
        }
    }
}
