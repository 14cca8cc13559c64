/*
 * Represents another user's profile and acts on it through the owning account: visiting the home
 * page, posting a comment through its form, sending game comfort and abuse requests, and
 * collecting that user's friends page by page. All requests go through Account.Visit, so login and
 * wait pages are handled there. LeaveMessage also logs in again after any failure, then rethrows.
 */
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
        /// <summary>
        /// Pause in milliseconds between loading the profile and posting a message; defaults to
        /// Global.Visit_SPAN.
        /// </summary>
        public int SleepTime { get; set; }

        public FriendHome(Person p, Account account)
        {
            Info = p;
            this.account = account;
            FriendHomes = new List<FriendHome>();
            SleepTime = Global.Visit_SPAN;
        }

        public string VisitHome()
        {
            return account.Visit(Global.URL_PROFILE + Info.Hostid);
        }

        public string LeaveMessage(string message, bool whisper)
        {
            try
            {
                // The profile page is fetched first because the post body is built from its
                // comment form.
                string content = VisitHome();
                Dictionary<string, string> data = new Dictionary<string, string>();
                data.Add("body", message);
                // A whisper leaves only_to_me out entirely instead of sending another value.
                if (!whisper)
                    data.Add("only_to_me", "0");
                Thread.Sleep(SleepTime);
                return account.Visit(content, "//form[@id='commentPostForm']", Global.URL_GOSSIP, data, Global.URL_PROFILE + Info.Hostid);
            }
            catch
            {
                // Refreshes the session so a retry by the caller can work; if Login itself throws,
                // that exception replaces the original one.
                account.Login();
                throw;
            }
        }

        public LeaveMessageStatus DoLeaveMessage(string message, bool whisper)
        {
            message = LeaveMessage(message, whisper);
            // TooQuick is checked first, and a match at index 0 is not counted; any error JSON in
            // the reply then maps to Same.
            if (message.IndexOf("你短时间内发表的内容太快了") > 0)
                return LeaveMessageStatus.TooQuick;
            if (message.IndexOf("[{\"error\":\"") >= 0)
                return LeaveMessageStatus.Same;
            return LeaveMessageStatus.OK;
        }

        public string Comfort(string comforttype)
        {
            // Comfort and Abuse each send the other's URL as the referer.
            return account.Visit(Global.URL_BUYANDSELL_COMFORT,
                string.Format("id={0}&comforttype={1}", Info.Hostid, comforttype),
                Global.URL_BUYANDSELL_ABUSE);
        }

        public string Abuse(string paintype)
        {
            return account.Visit(Global.URL_BUYANDSELL_ABUSE,
                string.Format("id={0}&paintype={1}", Info.Hostid, paintype),
                Global.URL_BUYANDSELL_COMFORT);
        }

        public void GetFriends()
        {
            GetFriends(0);
        }

        /// <summary>
        /// Recurses once per page from 0, appending to FriendHomes without clearing it, so a second
        /// GetFriends call adds the same people again.
        /// </summary>
        private void GetFriends(int page)
        {
            string content = account.Visit(Global.URL_FRIENDS_OF_FRIEND + string.Format("?id={0}&curpage={1}", Info.Hostid, page.ToString()));
            HtmlDocument doc = new HtmlDocument();
            doc.LoadHtml(content);
            HtmlNodeCollection nodes = doc.DocumentNode.SelectNodes("//div[@class='info']");
            Regex idRegex = new Regex(@"http://xiaonei\.com/profile\.do\?id=([0-9]+)");
            Regex nameRegex = new Regex(@"([\u4e00-\u9fa5]+)[^\u4e00-\u9fa5]*?");
            // HtmlAgilityPack returns null rather than an empty collection when nothing matches.
            if (nodes == null)
            {
                // Only an empty first page means a lost session; a later one ends the list.
                if (page == 0)
                    account.Login();
                return;
            }
            foreach (HtmlNode node in nodes)
            {
                // Reads fixed child positions, the 8th and 4th children of the node's second
                // child, so a page with another layout throws here.
                string network = node.ChildNodes[1].ChildNodes[7].InnerText;
                FriendHomes.Add(new FriendHome(new Person
                {
                    Hostid = idRegex.Match(node.InnerHtml).Groups[1].Value,
                    Name = nameRegex.Match(node.ChildNodes[1].ChildNodes[3].InnerText).Groups[1].Value,
                    NetWork = network
                }, account));
            }
            // A null result has already returned, so any page reaching here has matches; recursion
            // stops only at the first page without any.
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
