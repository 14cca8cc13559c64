/*
 * Keeps the account's friend list and gathers friend data from the site. GetFriends replaces the
 * list from a JSON endpoint and then raises FriendGot. LoadFriends and SaveFriends move the same
 * list to and from an XML file, by default friends.xml in the account's folder. GetFriendPetIDs
 * separately scrapes the game home page for friends listed there, as name and id pairs.
 */
using System;
using System.Collections.Generic;
using HtmlAgilityPack;
using System.Text;
using Calnorex.Xiaonei.API.Model;
using System.Xml;
using System.IO;
using System.Xml.Serialization;
using Newtonsoft.Json.Linq;

namespace Calnorex.Xiaonei.API.Friends
{
    public class FriendManager
    {
        /// <summary>
        /// Replaced as a whole by GetFriends and LoadFriends, so references taken earlier keep
        /// pointing at the old list.
        /// </summary>
        public IList<Friend> friends { get; private set; }
        public Account Acct { get; private set; }
        public FriendManager(Account account)
        {
            this.Acct = account;

            this.friends = new List<Friend>();

        }
        /// <summary>
        /// 获得可偷小鸡的好友列表
        /// </summary>
        /// <returns></returns>
        public CommonItem[] GetFriendPetIDs()
        {
            string content = Acct.Visit(Global.URL_BUYANDSELL_HOME);
            HtmlDocument doc = new HtmlDocument();
            doc.LoadHtml(content);

            HtmlNode root = doc.DocumentNode.SelectSingleNode("//ul[@class='helotlist']");
            // No list on the page gives an empty array; a list without bold links gives an empty
            // collection through the fallback below.
            if (root == null)
                return new CommonItem[0];
            var selectedNodes = root.SelectNodes("descendant::a[@class='bold']") ?? new HtmlNodeCollection(root);

            CommonItem[] ids = new CommonItem[selectedNodes.Count];
            for (int i = 0; i < selectedNodes.Count; i++)
            {
                ids[i] = new CommonItem();
                // The id is the link's href with the home.do prefix removed; a link without href
                // throws.
                ids[i].Value = selectedNodes[i].Attributes["href"].Value.Replace("/friendsell/home.do?i=", string.Empty);
                ids[i].Name = selectedNodes[i].InnerText;
            }
            return ids;
        }
        public void LoadFriends()
        {
            LoadFriends(Acct.AccountPath("friends.xml"));
        }
        public void LoadFriends(string xmlfile)
        {
            // A missing file leaves the current list unchanged.
            if (!File.Exists(xmlfile))
                return;
            XmlSerializer ser = new XmlSerializer(typeof(List<Friend>));
            using (XmlTextReader reader = new XmlTextReader(xmlfile))
            {
                // A null resolver keeps the reader from fetching external resources the file
                // refers to.
                reader.XmlResolver = null;
                friends = (IList<Friend>)ser.Deserialize(reader);
            }
        }
        public void SaveFriends()
        {
            SaveFriends(Acct.AccountPath("friends.xml"));
        }
        public void SaveFriends(string xmlfile)
        {
            XmlSerializer ser = new XmlSerializer(typeof(List<Friend>));
            // Overwrites the file as UTF-8 with the current list.
            using (XmlTextWriter writer = new XmlTextWriter(xmlfile, Encoding.UTF8))
            {
                ser.Serialize(writer, friends);
            }
        }
        public void GetFriends()
        {
            // Cleared before the request, so a failed fetch or parse leaves an empty or partial
            // list and FriendGot is not raised.
            this.friends = new List<Friend>();
            string json = Acct.Visit(Global.URL_FRIENDS_JSON);

            JObject obj = JObject.Parse(json);
            // Each candidate entry needs id and name; double quotes are stripped from the name
            // text.
            foreach (JToken item in obj["candidate"])
            {
                friends.Add(new Friend
                {
                    Hostid = item["id"].ToString(),
                    Name = item["name"].ToString().Replace("\"", string.Empty)
                });
            }

            if (FriendGot != null)
                FriendGot(this, new EventArgs());
        }


        public event EventHandler<EventArgs> FriendGot;
    }
}
