/*
 * Holds one site account's credentials and cookie session, and hands itself to the friend and feed
 * managers it creates. Login posts the credentials, then reads the ids from the returned cookies
 * and the name from the page title. The Visit overloads fetch through Catcher and pass each
 * response to Check. Check refetches after a wait page; on a login page it raises
 * CheckCodeRequired and tries again, giving up on the fifth login page. VisitWithoutCheckCode,
 * VisitBytes and the form-posting Visit fetch only once.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using Calnorex.Xiaonei.API.FeedRetrieve;
using Calnorex.Xiaonei.API.Model;
using Calnorex.Xiaonei.API.Friends;
using System.Threading;
using System.IO;

namespace Calnorex.Xiaonei.API
{
    public class Account
    {
        /// <summary>
        /// 需要验证码时触发
        /// </summary>
        public event EventHandler<CommonEventArgs<string>> CheckCodeRequired;

        /// <summary>
        /// Created once per account; Login and LoginWap pass it to Catcher, so cookies set by those
        /// requests stay with this account.
        /// </summary>
        private CookieContainer cookieContainer;

        public string Email { get; set; }
        public string Password { get; set; }
        public CookieContainer AccountCookieContainer
        {
            get { return cookieContainer; }
        }
        public bool Online { get; private set; }
        public bool MobileOnline { get; private set; }

        /// <summary>
        /// Filled in by Login from cookies and the page title; empty until a login succeeds.
        /// </summary>
        public Person info { get; private set; }

        public FeedManager Feed { get; private set; }
        public FriendManager Friend { get; private set; }

        public Account(string email, string password)
        {
            MobileOnline = false;
            this.cookieContainer = new CookieContainer();
            info = new Person();
            this.Email = email;
            this.Password = password;
            Feed = new FeedManager(this);
            Friend = new FriendManager(this);
        }
        /// <summary>
        /// Leaves Email and Password null, so set them before Login or AccountPath, which escape
        /// and use them.
        /// </summary>
        public Account()
        {
            MobileOnline = false;
            this.cookieContainer = new CookieContainer();
            info = new Person();
            Feed = new FeedManager(this);
            Friend = new FriendManager(this);
        }

        /// <summary>
        /// 在用户名文件夹路径后加\\str
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public string AccountPath(string str)
        {
            // The folder is named after Email, sits relative to the working directory, and is
            // created on first use.
            if (!Directory.Exists(Email))
                Directory.CreateDirectory(Email);
            return Path.Combine(Email, str);
        }

        public void Login()
        {
            Catcher catcher = new Catcher(Global.URL_LOGINPAGE, cookieContainer);
            string content = catcher.GetContent(string.Format("email={0}&password={1}&autoLogin=true",
                Uri.EscapeDataString(Email), Uri.EscapeDataString(Password)));
            CookieCollection cc = cookieContainer.GetCookies(new Uri(Global.URL_LOGINHOST));

            try
            {
                // If any of these four cookies is missing, the indexer yields null and reading
                // Value throws, which the catch treats as a failed login.
                info.Hostid = cc["hostid"].Value;
                info.Univid = cc["univid"].Value;
                info.Univyear = cc["univyear"].Value;
                info.Userid = cc["userid"].Value;
                Regex regex = new Regex(@"<title>校内 - ([\u4e00-\u9fa5]+)[^\u4e00-\u9fa5]*?</title>");
                // A title that does not match does not fail the login; Name just gets no text.
                info.Name = regex.Match(content).Groups[1].Value;
                Online = true;
            }
            catch
            {
                Online = false;
                // Any failure above, not only a bad password, ends here with Online reset to
                // false.
                throw new ArgumentException("Incorrect account");
            }

        }
        public void LoginWap()
        {
            Catcher catcher = new Catcher(Global.URL_LOGINWAPPAGE, cookieContainer);
            catcher.GetContent(string.Format("email={0}&password={1}&autoLogin=true",
                Uri.EscapeDataString(Email), Uri.EscapeDataString(Password)));
            // Set without looking at the response, so it marks only that the request completed.
            MobileOnline = true;
        }
        /// <summary>
        /// Handlers get the URL that returned a login page; Check refetches it after they return,
        /// so any session repair has to finish before then.
        /// </summary>
        protected void OnCheckCodeRequired(CommonEventArgs<string> e)
        {
            if (CheckCodeRequired != null)
            {
                CheckCodeRequired(this, e);
            }
        }

        /// <summary>
        /// Each pass builds a new Catcher; tries is incremented before Check, so the first fetch
        /// counts as 1.
        /// </summary>
        public string Visit(string url, string data)
        {
            string content;
            int tries = 0;
            do
            {
                Catcher catcher = new Catcher(url, this);
                content = catcher.GetContent(data);
            } while (!Check(content, url, ++tries));
            return content;
        }
        public string VisitWithoutCheckCode(string url)
        {
            Catcher catcher = new Catcher(url, this);
            return catcher.GetContent();
        }

        public string Visit(string url)
        {
            string content;
            int tries = 0;
            do
            {
                Catcher catcher = new Catcher(url, this);
                content = catcher.GetContent();
            } while (!Check(content, url, ++tries));
            return content;
        }

        public string Visit(string url, string data, string referer)
        {
            string content;
            int tries = 0;
            do
            {
                Catcher catcher = new Catcher(url, this);
                content = catcher.GetContent(data, referer);
            } while (!Check(content, url, ++tries));
            return content;
        }
        /// <summary>
        /// Single fetch with no Check: GetFormData builds the post body from the form at formPath
        /// in the already fetched content and the given fields.
        /// </summary>
        public string Visit(string content, string formPath, string url, Dictionary<string, string> data, string referer)
        {
            Catcher catcher = new Catcher(url, this);
            return catcher.GetContent(Catcher.GetFormData(content, formPath, data), referer);
        }
        /// <summary>
        /// False to fetch again; a login page on the fifth try throws instead of asking again.
        /// </summary>
        private bool Check(string content, string url, int tries)
        {
            // Matches the registration hint text or the login page title, either of which means
            // the session was not accepted.
            Regex registerRegex = new Regex(@"(用来登录网站、收激活信、不会公开。|<title>校内 - 登录</title>)");

            bool done = !registerRegex.IsMatch(content);
            if (!done)
            {
                // With a login page every time, tries 1 to 4 raise CheckCodeRequired and refetch,
                // and the fifth throws, so handlers get four chances.
                if (tries >= 5)
                    throw new InvalidOperationException("Still asked to log in after 5 tries: " + url);
                OnCheckCodeRequired(new CommonEventArgs<string>(url));
            }
            else
            {
                // A wait page is refetched after a one-second pause with no cap of its own, but
                // tries still grows, so a later login page at 5 or more throws at once.
                done = !Regex.IsMatch(content, "校内 - 请等待...");
                if (!done)
                {
                    Thread.Sleep(1000);
                }
            }
            return done;
        }

        public byte[] VisitBytes(string url, string data, string referer)
        {
            Catcher catcher = new Catcher(url, this);
            return catcher.GetBytesContent(data, referer);
        }


        public string VisitWithoutCheckCode(string url, string data)
        {
            Catcher catcher = new Catcher(url, this);
            return catcher.GetContent(data);
        }
    }
}
