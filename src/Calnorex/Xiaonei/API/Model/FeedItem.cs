/*
 * A feed entry whose identity is its Content and Url: Equals, GetHashCode and the operators ignore
 * HTML and Date, so the same entry fetched at different times compares equal.
 */
using System;

namespace Calnorex.Xiaonei.API.Model
{
    public class FeedItem
    {
        public string Content { get; set; }
        public string Url { get; set; }
        //HTML
        public string HTML { get; set; }
        public DateTime Date { get; set; }

        public override bool Equals(object obj)
        {
            FeedItem objb = obj as FeedItem;
            if (objb == null)
            {
                return false;
            }
            else if (objb.Content == this.Content && objb.Url == this.Url)
            {
                return true;
            }
            return false;
        }
        public override int GetHashCode()
        {
            // Both fields must be non-null when hashed, since GetHashCode is called on each.
            return Content.GetHashCode() + Url.GetHashCode();
        }
        public static bool operator ==(FeedItem o1, FeedItem o2)
        {
            // Object.Equals treats two nulls as equal and one null as unequal before calling
            // Equals, so these operators do not throw on null.
            return Object.Equals(o1, o2);
        }
        public static bool operator !=(FeedItem o1, FeedItem o2)
        {
            return !(o1 == o2);
        }
        public override string ToString()
        {
            return Content + Environment.NewLine + Url;
        }
    }
}
