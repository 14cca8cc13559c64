/*
 * Fetches the account's news feed and returns only entries newer than the last batch. GetLastest
 * posts the f value and the host id, then parses each headline div into a FeedItem. It stops at
 * the first item equal to or older than the remembered newest one. A non-empty batch updates that
 * marker and raises FeedRecieved.
 */
using System;
using System.Collections.Generic;

namespace Calnorex.Xiaonei.API.FeedRetrieve
{
    public class FeedManager
    {
        Account account;

        public EventHandler<FeedRecievedEventArgs> FeedRecieved; 

        /// <summary>
        /// Newest item of the previous non-empty batch; it is null until the first such batch, so
        /// the first call keeps every headline.
        /// </summary>
        Model.FeedItem lastItem;

        public FeedManager(Account account) 
        { 
            this.account = account; 
        }

        void OnFeedRecieved(FeedRecievedEventArgs e) 
        { 
            if (FeedRecieved != null) 
                FeedRecieved(this, e); 
        }

        public IList<Model.FeedItem> GetLastest(int f)
        {
            if (!account.Online)
                throw new InvalidOperationException("Invalid operation to get feed.Please Login.");
            
            string html= account.Visit(Global.URL_FEEDRETRIEVE,
                string.Format("f={0}&host={1}", f, account.info.Hostid));
            
            HtmlAgilityPack.HtmlDocument doc = new HtmlAgilityPack.HtmlDocument();
            doc.LoadHtml(html);
            HtmlAgilityPack.HtmlNodeCollection headlines= doc.DocumentNode.SelectNodes(@"//div[@class='headline']") ?? new HtmlAgilityPack.HtmlNodeCollection(doc.DocumentNode);            
            List<Model.FeedItem> list = new List<Model.FeedItem>();
            foreach (var node in headlines)
            {
                HtmlAgilityPack.HtmlNode date = node.SelectSingleNode("descendant::span[@class='date']");

                Model.FeedItem item = new Model.FeedItem()
                {
                    Content = node.InnerText,
                    Url =
                        node.SelectSingleNode("descendant::a[@href and @target]").
                        Attributes["href"].Value,
                    HTML = node.InnerHtml
                };
                if (date != null)
                {
                    item.Date = DateTime.Parse(date.InnerText);
                }
                else
                {
                    // An item without a date span is stamped with the current time, so it passes
                    // the age test unless it equals the marker.
                    item.Date = DateTime.Now;
                }
                // Relies on the page listing newest first. If the marker is dated 10:05, the first
                // item dated 10:00 ends the batch, even when later items would be newer.
                if (lastItem!=null &&(item.Equals(lastItem) || item.Date<lastItem.Date))
                    break;                    
                list.Add(item);                
            }

            if (list.Count > 0)
            {
                // list[0] is the topmost item kept, and it becomes the next call's stopping point.
                lastItem = list[0];
                OnFeedRecieved(new FeedRecievedEventArgs() { FeedItems = list, Acct = account });
            }
            return list;
    }

        public IList<Model.FeedItem> GetLastest()
        {
            return GetLastest(-1);
        }

    }
}
