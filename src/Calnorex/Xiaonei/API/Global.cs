/*
 * Holds constants shared by the API classes: service endpoint addresses, connection settings, and
 * pause lengths in milliseconds, such as the retry pause Catcher uses. It also wraps text in
 * randomly chosen emoticon lines, drawn from a single shared Random instance.
 */
using System;
using System.Linq;
using System.Text;

namespace Calnorex.Xiaonei.API
{
    public static class Global
    {
        public const string URL_LOGINPAGE = "http://login.xiaonei.com/Login.do";

        public const string URL_LOGINWAPPAGE = "http://m.xiaonei.com/whome.do";

        public const string URL_WAPHOST = "http://m.xiaonei.com/";

        public const string URL_NEWITEM = "http://home.xiaonei.com/feedretrieve.do";

        public const string URL_LOGINHOST = "http://login.xiaonei.com/";

        public const string URL_FEEDRETRIEVE = "http://home.xiaonei.com/feedretrieve.do";

        public const string URL_FRIENDLIST = "http://friend.xiaonei.com/getFriendList.do";

        public const string URL_GOSSIP = "http://www.xiaonei.com/gossip.do";

        public const string URL_WAP_GOSSIP = "http://m.xiaonei.com/wgossip.do";

        /// <summary>
        /// Ends with "id=", so a user id is appended to form the full address.
        /// </summary>
        public const string URL_PROFILE = "http://www.xiaonei.com/profile.do?id=";

        public const string URL_WAP_PROFILE = "http://m.xiaonei.com/profile.do?id=";

        public const string URL_BUYANDSELL_COMFORT = "http://friendsell.xiaonei.com/friendsell/comfort.do";

        public const string URL_BUYANDSELL_ABUSE = "http://friendsell.xiaonei.com/friendsell/abuse.do";

        public const string URL_FRIENDS_OF_FRIEND = "http://friend.xiaonei.com/GetFriendList.do";

        /// <summary>
        /// The query string embeds a JSON options object, so this is a complete address rather than
        /// a prefix.
        /// </summary>
        public const string URL_FRIENDS_JSON = "http://gift.xiaonei.com/friendsSelector.do?p={\"init\":true,\"uid\":true,\"uhead\":false,\"uname\":true,\"group\":false,\"net\":false,\"param\":{}}";

        public const string URL_BUYANDSELL_HOME = "http://friendsell.xiaonei.com/friendsell/home.do";

        public const string URL_CARPARK_HOME = "http://mapp.xiaonei.com/carpark/home.do";

        public const string URL_GETCAR = "http://mapp.xiaonei.com/carpark/getcars.do";

        public const string URL_CARPARK_FRIENDS = "http://mapp.xiaonei.com/carpark/friends.do";

        public const string URL_DOG_GETDOGS = "http://dog.xiaonei.com/hall.do?method=friendsJSON&id=";

        public const string URL_FARM_API = @"http://xn.hf.fminutes.com/api.php";

        public const string STRING_FARM_KEY = "FARM_KEY_PLACEHOLDER";

        public const int INT_FARM_DECODEKEY = 0;

        public const string STRING_FARMKEY_HOST = "xn.hf.fminutes.com";

        public const int INT_FARMKEY_PORT = 3333;
        

        /// <summary>
        /// Milliseconds; Catcher sleeps this long before each retry.
        /// </summary>
        public const int Visit_SPAN = 500;

        public const int LEAVEMESSAGE_SPAN = 1000;


        public static string[] EMOTIONS = new string[] {"ο-_-)０)。０)","m(_ _)m","(/_\\) ","|(- _-)|","(⊙０⊙)","⊙ . ⊙","\\(^ 0^)/","－ －||||","?~?"
                                                     ,"(T_T)","ＱＱ","Ｑ０Ｑ","〒△〒","T△T ","U／／／U","～ ≧◇≦ "};

        /// <summary>
        /// A single shared instance, so calls made in quick succession still draw different values.
        /// </summary>
        public static Random RANDOM = new Random();

        /// <summary>
        /// Returns a block that opens with a line break, is filled with random emoticons until it
        /// reaches a random target length of up to n/2 characters, and closes with another line
        /// break.
        /// </summary>
        public static string GetEmotionLine(int n)
        {
            // NextDouble is below 1, so the target lies between 0 and n/2; for example, n = 40
            // with a draw of 0.5 gives 40 × 0.25 = 10.
            int length = Convert.ToInt32(n * (0.5 * RANDOM.NextDouble()));
            StringBuilder sb = new StringBuilder();
            sb.AppendLine();
            int lineLength = 0;
            // Because this is a do-while, at least one emoticon is appended even when the target
            // is 0. The length check counts the opening line break as well.
            do
            {
                string emotion = EMOTIONS[RANDOM.Next(EMOTIONS.Length)];
                lineLength += emotion.Length;
                sb.Append(emotion);

                // Starts a new line once the characters added since the last break exceed 50.
                if (lineLength > 50)
                {
                    lineLength = 0;
                    sb.AppendLine();
                }
            }
            while (sb.Length < length);


            sb.AppendLine();

            return sb.ToString();
        }

        public static string GetEmotionContent(string content)
        {
            // The two lines are drawn independently, so the block before the content and the block
            // after it usually differ in length and emoticons.
            return GetEmotionLine(content.Length) + content + GetEmotionLine(content.Length);
        }
    }
}
