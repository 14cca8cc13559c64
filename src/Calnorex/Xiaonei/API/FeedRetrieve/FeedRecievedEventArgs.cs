/*
 * Event data pairing a batch of received feed items with the account they came from.
 */
using System;
using System.Collections.Generic;
using Calnorex.Xiaonei.API.Model;

namespace Calnorex.Xiaonei.API.FeedRetrieve
{
    public class FeedRecievedEventArgs : EventArgs
    {
        public IList<FeedItem> FeedItems { get; set; }
        public Account Acct { get; set; }
    }
}
