/*
 * Downloads web pages over HTTP with a shared cookie container, either as a GET or as a
 * form-encoded POST, and returns the body as text in the instance's encoding or as raw bytes. Each
 * request comes from GetWebRequest, and the response is copied in 1024-byte chunks into memory.
 * Progress is reported through static events shared by all instances. A failure is retried by the
 * method calling itself after a pause, counted by a per-instance counter that a success resets.
 * GetFormData builds a POST body from a page's form fields plus caller values, ready for the data
 * argument of GetContent or GetBytesContent.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Net;
using System.Threading;
using HtmlAgilityPack;

namespace Calnorex.Xiaonei.API
{
    public class HttpWebResponseProcessedEventArgs : System.EventArgs
    {
        /// <summary>
        /// Cumulative bytes read from the response so far, not the size of the latest chunk.
        /// </summary>
        public long BytesDownloaded { get; set; }


        public long TotalBytes { get; set; }
    }

    public class Catcher
    {
        /// <summary>
        /// Static, so one handler receives Started, Processed and Finished from every Catcher
        /// instance, with the sender identifying which one.
        /// </summary>
        public static EventHandler Started;

        public static EventHandler<HttpWebResponseProcessedEventArgs> Processed;

        public static EventHandler Finished;


        private Encoding encoding;

        private string url;

        private CookieContainer cookieContainer;

        /// <summary>
        /// Consecutive failed attempts for this instance; reaching 5 stops the retries and
        /// rethrows, and any success sets it back to 0.
        /// </summary>
        private int retries;

        private void OnStarted()
        {
            if (Catcher.Started != null)
            {
                Catcher.Started(this, EventArgs.Empty);
            }
        }

        private void OnProcessed(HttpWebResponseProcessedEventArgs e)
        {
            if (Catcher.Processed != null)
            {
                Catcher.Processed(this, e);
            }
        }

        private void OnFinished()
        {
            if (Catcher.Finished != null)
            {
                Catcher.Finished(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The cookie container is held by reference, so cookies set by responses are seen by every
        /// other holder of the same container, such as the Account it came from.
        /// </summary>
        public Catcher(string url, CookieContainer cookieContainer, Encoding encoding)
        {
            this.url = url;
            this.encoding = encoding;
            this.cookieContainer = cookieContainer;
            retries = 0;
        }

        public Catcher(string url, CookieContainer cookieContainer)
            : this(url, cookieContainer, Encoding.UTF8)
        {
        }

        /// <summary>
        /// Uses the account's cookie container with UTF-8 decoding.
        /// </summary>
        public Catcher(string url, Account account)
            : this(url, account.AccountCookieContainer)
        { }

        /// <summary>
        /// Builds a fresh request for every attempt, because an HttpWebRequest can be sent only
        /// once; the defaults are POST with a form-urlencoded body, no keep-alive, automatic
        /// redirects and a 20-second (20000 ms) timeout.
        /// </summary>
        private HttpWebRequest GetWebRequest()
        {
            HttpWebRequest request =
                WebRequest.Create(url)
                as HttpWebRequest;

            request.Method = @"POST";
            request.KeepAlive = false;
            request.ContentType = @"application/x-www-form-urlencoded";
            request.CookieContainer = this.cookieContainer;
            request.Accept = "text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8";
            request.AllowAutoRedirect = true;

            request.UserAgent = @"Mozilla/5.0 (Windows; U; Windows NT 6.0; zh-CN; rv:1.9.0.5) Gecko/2008120122 Firefox/3.0.5";
            request.Timeout = 20000;

            return request;
        }

        /// <summary>
        /// Fetches the URL with GET and returns the body decoded with the instance's encoding.
        /// </summary>
        public string GetContent()
        {
            String str;
            try
            {
                OnStarted();
                
                HttpWebRequest request = GetWebRequest();

                // Overrides the POST default set by GetWebRequest.
                request.Method = "GET";

                HttpWebResponse webResponse =
                    request.GetResponse()
                    as HttpWebResponse;

                Stream stream = webResponse.GetResponseStream();

                Stream ms = new MemoryStream();
                try
                {
                    long length = 0;
                    byte[] arrBytes = new byte[1024];
                    // Processed is raised after each chunk is written and carries the running
                    // total; for example, a 2500-byte body is read as 1024, 1024 and 452 bytes and
                    // reported as 1024, 2048 and 2500.
                    int readBytesCount = stream.Read(arrBytes, 0, arrBytes.Length);
                    while (readBytesCount > 0)
                    {
                        length = length + readBytesCount;
                        
                        ms.Write(arrBytes, 0, readBytesCount);
                        readBytesCount = stream.Read(arrBytes, 0, arrBytes.Length);

                        OnProcessed(new HttpWebResponseProcessedEventArgs
                        {
                            BytesDownloaded = length
                        });
                    }
                    // Rewinds so the reader starts at the first buffered byte.
                    ms.Position = 0;
                    using (StreamReader reader = new StreamReader(ms, encoding))
                    {
                        str = reader.ReadToEnd();
                    }
                }
                finally
                {
                    // Runs whether or not reading succeeded, so Finished follows Started for each
                    // attempt that got a response.
                    OnFinished();

                    ms.Close();
                    stream.Close();
                    webResponse.Close();
                }
                retries = 0;
            }
            catch (Exception ex)
            {
                // Closing the error response releases its connection before the retry.
                if (ex is WebException && ((WebException)ex).Response != null)
                    ((WebException)ex).Response.Close();
                //处理HTTP连接重试
                retries++;
                // The counter starts at 0, which allows one try plus up to four retries, each
                // after a pause of Global.Visit_SPAN (500 ms); the fifth consecutive failure
                // rethrows.
                if (retries < 5)
                {
                    Thread.Sleep(Global.Visit_SPAN);
                    // The retry is a recursive call, so the result of the attempt that succeeds is
                    // passed back up through each level.
                    str = GetContent();
                }
                else
                {
                    throw ex;
                }

            }
            return str;

        }

        /// <summary>
        /// Builds a form-urlencoded body. Inputs that have both a name and a value under the node
        /// matched by the XPath formPath are added to dic unless the key is already there, so
        /// caller values take precedence over the page's. dic is modified in place. Values are
        /// escaped with Uri.EscapeDataString, keys are not, and every pair ends with '&amp;'; for
        /// example, {user: "a b"} gives "user=a%20b&amp;".
        /// </summary>
        public static string GetFormData(string content,string formPath,Dictionary<string,string> dic )
        {
            HtmlAgilityPack.HtmlDocument doc = new HtmlDocument();
            doc.LoadHtml(content);

            HtmlNode loginFormNode = doc.DocumentNode.SelectSingleNode(formPath);

            // SelectNodes returns null when nothing matches, so an empty collection keeps the loop
            // valid.
            HtmlNodeCollection loginFormDataNodes = loginFormNode.SelectNodes("descendant::input[@name and @value]") ?? new HtmlNodeCollection(loginFormNode);

            foreach (HtmlNode loginFormDataPair in loginFormDataNodes)
            {
                string value = loginFormDataPair.Attributes["value"].Value;
                string name = loginFormDataPair.Attributes["name"].Value;
                if (!dic.ContainsKey(name))
                {
                    dic.Add(name, value);
                }
            }

            StringBuilder data = new StringBuilder();

            foreach (string key in dic.Keys)
            {
                data.AppendFormat("{0}={1}&", key, Uri.EscapeDataString(dic[key]));
            }

            return data.ToString(); 
        }

        public string GetContent(string data)
        {
            return GetContent(data, null); 
        }

        /// <summary>
        /// Posts data, encoded with the instance's encoding, and returns the decoded reply; the
        /// referer is set only when it is not null.
        /// </summary>
        public string GetContent(string data, string referer)
        {
            HttpWebRequest request = GetWebRequest();

            if (referer != null)
            {
                request.Referer = referer;
            }
            String str = null;
            try
            {
                OnStarted();

                byte[] arrByteValue = encoding.GetBytes(data);
                // ContentLength is the encoded byte count, which differs from the string length
                // when characters take more than one byte.
                request.ContentLength = arrByteValue.Length;
                Stream streamReqHtml = request.GetRequestStream();

                streamReqHtml.Flush();
                streamReqHtml.Write(arrByteValue, 0, arrByteValue.Length);
                streamReqHtml.Close();

                HttpWebResponse webResponse =
                    request.GetResponse()
                    as HttpWebResponse;

                Stream stream = webResponse.GetResponseStream();

                Stream ms = new MemoryStream();
                try
                {
                    long length = 0;
                    byte[] arrBytes = new byte[1024];
                    int readBytesCount = stream.Read(arrBytes, 0, arrBytes.Length);
                    while (readBytesCount > 0)
                    {
                        length = length + readBytesCount;

                        ms.Write(arrBytes, 0, readBytesCount);
                        readBytesCount = stream.Read(arrBytes, 0, arrBytes.Length);

                        OnProcessed(new HttpWebResponseProcessedEventArgs {
                         BytesDownloaded = length
                        });
                    }
                    ms.Position = 0;
                    using (StreamReader reader = new StreamReader(ms, encoding))
                    {
                        str = reader.ReadToEnd();
                    }
                }
                finally
                {
                    OnFinished();

                    ms.Close();
                    stream.Close();
                    webResponse.Close();
                }
                retries = 0;
            }
            catch (Exception ex)
            {
                if (ex is WebException && ((WebException)ex).Response != null)
                    ((WebException)ex).Response.Close();
                //处理HTTP连接重试
                retries++;
                if (retries < 5)
                {
                    Thread.Sleep(Global.Visit_SPAN);
                    // Retries with the same data and referer; the recursive call builds a new
                    // request.
                    str = GetContent(data, referer);
                }
                else
                {
                    throw ex;
                }
                
            }
            return str;
        }

        /// <summary>
        /// Follows the same POST flow as GetContent(data, referer) but returns the raw response
        /// bytes without decoding them.
        /// </summary>
        public byte[] GetBytesContent(string data, string referer)
        {
            HttpWebRequest request = GetWebRequest();

            if (referer != null)
            {
                request.Referer = referer;
            }
            byte[] read = new byte[1024];
            byte[] output;
            int readBytesCount = 0;
            try
            {
                OnStarted();

                byte[] arrByteValue = encoding.GetBytes(data);
                request.ContentLength = arrByteValue.Length;
                Stream streamReqHtml = request.GetRequestStream();

                streamReqHtml.Flush();
                streamReqHtml.Write(arrByteValue, 0, arrByteValue.Length);
                streamReqHtml.Close();


                HttpWebResponse webResponse =
                    request.GetResponse()
                    as HttpWebResponse;

                Stream stream = webResponse.GetResponseStream();

                Stream ms = new MemoryStream();
                try
                {
                    byte[] arrBytes = new byte[1024];
                    long length = 0;

                    int count = stream.Read(arrBytes, 0, arrBytes.Length);

                    while (count > 0)
                    {
                        length = count + length;

                        ms.Write(arrBytes, 0, count);
                        count = stream.Read(arrBytes, 0, arrBytes.Length);
                        OnProcessed(new HttpWebResponseProcessedEventArgs
                        {
                            BytesDownloaded = length
                        });
                    }

                    ms.Position = 0;
                    // Sizes the array to the total counted in the loop, then copies the memory
                    // stream into it.
                    read = new byte[length];
                    readBytesCount = ms.Read(read, 0, read.Length);

                }
                finally
                {
                    OnFinished();

                    ms.Close();
                    stream.Close();
                    webResponse.Close();
                }

                retries = 0;
            }
            catch (Exception ex)
            {
                if (ex is WebException && ((WebException)ex).Response != null)
                    ((WebException)ex).Response.Close();
                //处理HTTP连接重试
                retries++;
                if (retries < 5)
                {
                    Thread.Sleep(Global.Visit_SPAN);
                    output = GetBytesContent(data, referer);
                    // Returns at once, so the copy below, which would use this failed attempt's
                    // empty buffers, is skipped.
                    return output;
                }
                else
                {
                    throw ex;
                }
            }

            // Copies the bytes actually read into an array of exactly that size.
            output = new byte[readBytesCount];

            for (int i = 0; i < readBytesCount; i++)
            {
                output[i] = read[i];
            }

            return output;
        }

    }
}
