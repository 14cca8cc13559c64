using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading;
using HtmlAgilityPack;
using Calnorex.Xiaonei.API.Model;

namespace Calnorex.Xiaonei.API.Friends
{
    public class FriendHome
    {
        private Account account;

        public Person Info { get; private set; }
        public IList<FriendHome> FriendHomes { get; private set; }
        public int SleepTime { get; set; }

        public FriendHome(Person p, Account account)
        {
            Info = p;
            this.account = account;
            FriendHomes = new List<FriendHome>();
            SleepTime = 500;
        }

        public string VisitHome()
        {
            return account.Visit("http://www.xiaonei.com/profile.do?id=" + Info.Hostid);
        }

        public string LeaveMessage(string message, bool whisper)
        {
            try
            {
                string content = VisitHome();
                Dictionary<string, string> data = new Dictionary<string, string>();
                data.Add("body", message);
                if (!whisper)
                    data.Add("only_to_me", "0");
                Thread.Sleep(SleepTime);
                return account.Visit(content, "//form[@id='commentPostForm']", "http://www.xiaonei.com/gossip.do", data, "http://www.xiaonei.com/profile.do?id=" + Info.Hostid);
            }
            catch
            {
                account.Login();
                throw;
            }
        }

        public LeaveMessageStatus DoLeaveMessage(string message, bool whisper)
        {
            message = LeaveMessage(message, whisper);
            if (message.IndexOf("你短时间内发表的内容太快了") > 0)
                return LeaveMessageStatus.TooQuick;
            if (message.IndexOf("[{\"error\":\"") >= 0)
                return LeaveMessageStatus.Same;
            return LeaveMessageStatus.OK;
        }

        public string Comfort(string comforttype)
        {
            string content = account.Visit("http://friendsell.xiaonei.com/friendsell/comfort.do",
                string.Format("id={0}&comforttype={1}", Info.Hostid, comforttype),
                "http://friendsell.xiaonei.com/friendsell/abuse.do");
            return content;
        }

        public string Abuse(string paintype)
        {
            string content = account.Visit("http://friendsell.xiaonei.com/friendsell/abuse.do",
                string.Format("id={0}&paintype={1}", Info.Hostid, paintype),
                "http://friendsell.xiaonei.com/friendsell/comfort.do");
            return content;
        }

        public void GetFriends()
        {
            GetFriends(0);
        }

        private void GetFriends(int page)
        {
            string content = account.Visit("http://friend.xiaonei.com/GetFriendList.do" + string.Format("?id={0}&curpage={1}", Info.Hostid, page.ToString()));
            HtmlDocument doc = new HtmlDocument();
            doc.LoadHtml(content);
            HtmlNodeCollection nodes = doc.DocumentNode.SelectNodes("//div[@class='info']");
            Regex idRegex = new Regex(@"http://xiaonei\.com/profile\.do\?id=([0-9]+)");
            Regex nameRegex = new Regex(@"([\u4e00-\u9fa5]+)[^\u4e00-\u9fa5]*?");
            if (nodes == null)
            {
                // Only an empty first page means a lost session; a later one ends the list.
                if (page == 0)
                    account.Login();
                return;
            }
            foreach (HtmlNode node in nodes)
            {
                string network = node.ChildNodes[1].ChildNodes[7].InnerText;
                FriendHomes.Add(new FriendHome(new Person
                {
                    Hostid = idRegex.Match(node.InnerHtml).Groups[1].Value,
                    Name = nameRegex.Match(node.ChildNodes[1].ChildNodes[3].InnerText).Groups[1].Value,
                    NetWork = network
                }, account));
            }
            if (nodes.Count > 0)
                GetFriends(page + 1);
        }

        public enum LeaveMessageStatus
        {
            OK,
            TooQuick,
            Same
        }
    }
}
