/*
 * Drives the parking game by scraping its HTML pages. GetCarIDs reads the account's cars, and
 * GetFriendID and GetAllFriendID walk the friend list pages. GetPosIDs and GetFreePosIDs scan one
 * friend's park for empty private or free spots. ParkCar and SellCar act on a chosen car and spot.
 * Results pile up in the public lists, which nothing here clears, and HasGet reports a line of
 * text after each scrape.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using Calnorex.Xiaonei.API.Model;
using HtmlAgilityPack;

namespace Calnorex.Xiaonei.API.CarPark
{
    /// <summary>
    /// 停车管理
    /// </summary>
    public class CarManager
    {
        /// <summary>
        /// 账户
        /// </summary>
        public Account Acct { get; private set; }
        public List<Model.Car> Cars { get; private set; }
        public List<Model.Pos> Poses { get; private set; }
        public List<Model.Pos> FreePoses { get; private set; }
        /// <summary>
        /// friends holds only the entries that GetFriendID accepts; AllFriends holds every linked
        /// entry from the same pages.
        /// </summary>
        public List<Model.Person> friends { get; private set; }
        public List<Model.Person> AllFriends { get; private set; }

        /// <summary>
        /// Raised with a readable line after each car or park page is processed.
        /// </summary>
        public event HasGetEventHandler HasGet;

        public CarManager(Account account)
        {
            this.Acct = account;
            this.Cars = new List<Model.Car>();
            this.Poses = new List<Model.Pos>();
            this.FreePoses = new List<Model.Pos>();
            this.friends = new List<Model.Person>();
            this.AllFriends = new List<Model.Person>();
        }

        /// <summary>
        /// 获取本人所有汽车ID
        /// </summary>
        public void GetCarIDs()
        {
            string result = Acct.Visit(Global.URL_GETCAR);              
            HtmlDocument doc = new HtmlDocument(); 
            doc.LoadHtml(result);              
            HtmlNode root = doc.DocumentNode; 
            HtmlNodeCollection divs = root.SelectNodes("//div[@class='pager']") ?? new HtmlNodeCollection(root); 
            // The loop stops one short of the last pager div, so the final div on the page is
            // never read as a car.
            for (int i = 0; i < divs.Count - 1; i++)
            {
                // The spot owner's name is the CJK text between 在 and 的 in the fourth child; the
                // range 一-龥 covers the common CJK ideographs.
                Regex ownerRegex = new Regex("在([一-龥]+)的");                                                    
                Match owner = ownerRegex.Match(divs[i].ChildNodes[3].InnerText);                                       
                // The car id is the first eight characters left after removing the sell path from
                // the second child's href.
                Cars.Add(new Model.Car(divs[i].ChildNodes[0].InnerText,
                                       divs[i].ChildNodes[1].Attributes["href"].Value.Replace("/carpark/sellcar.do?id=", string.Empty).Substring(0, 8),
                                       owner.Groups[1].Value));
                if (this.HasGet != null)
                    this.HasGet(this, new HasGetEventArgs(string.Format(" {0} 停于 {1} 的车位", divs[i].ChildNodes[0].InnerText, owner.Groups[1].Value)));
            }
        }

        /// <summary>
        /// 获取朋友车位ID
        /// </summary>
        public void GetPosIDs(Model.Person person)
        {
            string result = Acct.Visit(Global.URL_CARPARK_HOME, "id=" + person.Hostid);
            HtmlDocument doc = new HtmlDocument();
            doc.LoadHtml(result);
            HtmlNode root = doc.DocumentNode;
            HtmlNodeCollection divs = root.SelectNodes("//div[@class='sec']");

            // The third sec div holds the park. Each private spot marked free yields its
            // eight-digit parkid, and every match is added as a Pos owned by this person.
            Regex reg = new Regex("(私家车位:空闲[\\S]{3} [\\S]+parkid=(?<parkid>[\\d]{8}))");
            MatchCollection mc  = reg.Matches(divs[2].InnerHtml);
            for (int i = 0; i < mc.Count; i++)
            {
                this.Poses.Add(new Model.Pos(person,mc[i].Groups["parkid"].Value));
            }
            //获取车位时现实的消息
            if (this.HasGet != null)
                this.HasGet(this, new HasGetEventArgs(string.Format(" {0} 有空闲车位 {1} 个", person.Name, mc.Count)));
        }

        /// <summary>
        /// 获取免费朋友车位ID
        /// </summary>
        public void GetFreePosIDs(Model.Person person)
        {
                string result = Acct.Visit(Global.URL_CARPARK_HOME, "id=" + person.Hostid);
                HtmlDocument doc = new HtmlDocument();
                doc.LoadHtml(result);
                HtmlNode root = doc.DocumentNode;
                HtmlNodeCollection divs = root.SelectNodes("//div[@class='sec']");

                // Same scan as GetPosIDs but for free spots, filling FreePoses; the progress
                // message is the same text.
                Regex reg = new Regex("(免费车位:空闲[\\S]{3} [\\S]+parkid=(?<parkid>[\\d]{8}))");
                MatchCollection mc = reg.Matches(divs[2].InnerHtml);
                for (int i = 0; i < mc.Count; i++)
                {
                    this.FreePoses.Add(new Model.Pos(person, mc[i].Groups["parkid"].Value));
                }
                //获取车位时现实的消息
                if (this.HasGet != null)
                    this.HasGet(this, new HasGetEventArgs(string.Format(" {0} 有空闲车位 {1} 个", person.Name, mc.Count)));
        }

        public void GetFriendID()
        {
            GetFriendID(0);
        }
        /// <summary>
        /// Pages start at 0. Recursion moves to the next page while a page returns more than one
        /// pager div, so the walk ends at the first page with one or none. Each page adds a stack
        /// frame.
        /// </summary>
        public void GetFriendID(int page)
        {
            string result = Acct.Visit(Global.URL_CARPARK_FRIENDS, "curpage="+page.ToString());

            HtmlDocument doc = new HtmlDocument();
            doc.LoadHtml(result);
            HtmlNode root = doc.DocumentNode;
            HtmlNodeCollection divs = root.SelectNodes("//div[@class='pager']"); //取出所有这个属性的div

            if (divs != null)
            {
                for (int i = 0; i < divs.Count; i++)
                {
                    // An entry is kept only when its first child is a link and is the div's only
                    // child. The id is the nine characters after the home path.
                    if (divs[i].ChildNodes[0].Attributes["href"] != null && divs[i].ChildNodes.Count == 1)
                    {
                        this.friends.Add(new Model.Person() { Name = divs[i].ChildNodes[0].InnerText, Hostid = divs[i].ChildNodes[0].Attributes["href"].Value.Replace("/carpark/home.do?id=", string.Empty).Substring(0, 9) });
                    }

                }
            }

            if (divs != null && divs.Count > 1)
            {
                GetFriendID(page + 1);
            }
        }

        public void GetAllFriendID()
        {
            GetAllFriendID(0);
        }
        public void GetAllFriendID(int page)
        {
            string result = Acct.Visit(Global.URL_CARPARK_FRIENDS, "curpage=" + page.ToString());

            HtmlDocument doc = new HtmlDocument();
            doc.LoadHtml(result);
            HtmlNode root = doc.DocumentNode;
            HtmlNodeCollection divs = root.SelectNodes("//div[@class='pager']"); //取出所有这个属性的div

            if (divs != null)
            {
                for (int i = 0; i < divs.Count; i++)
                {
                    // Unlike GetFriendID, any pager div whose first child is a link is kept,
                    // whatever else it contains.
                    if (divs[i].ChildNodes[0].Attributes["href"] != null)
                    {
                        this.AllFriends.Add(new Model.Person() { Name = divs[i].ChildNodes[0].InnerText, Hostid = divs[i].ChildNodes[0].Attributes["href"].Value.Replace("/carpark/home.do?id=", string.Empty).Substring(0, 9) });
                    }
                }
            }

            if (divs != null && divs.Count > 1)
            {
                GetAllFriendID(page + 1);
            }
        }

        /// <summary>
        /// 获取朋友车位同时结合GetFriendID()方法
        /// </summary>
        public void GetAllPos()
        {
            // Friends must be gathered before their parks can be scanned; calling this twice
            // appends every friend and spot again.
            GetFriendID();
            foreach (Model.Person person in friends)
            {
                GetPosIDs(person);
            }
        }

        /// <summary>
        /// 整合GetPosIDs和GetCarIDs
        /// </summary>
        public void GetAll()
        {
            GetCarIDs();
            GetAllPos();
        }

        /// <summary>
        /// 获取免费车位
        /// </summary>
        public void GetFreePos()
        {
            // Same order as GetAllPos, but over the wider AllFriends list.
            GetAllFriendID();
            foreach (Model.Person person in this.AllFriends)
            {
                GetFreePosIDs(person);
            }
        }

        /// <summary>
        /// 泊车
        /// </summary>
        /// <param name="car">你要泊的车</param>
        /// <param name="pos">你要停的车位</param>
        public string ParkCar(Model.Car car, Model.Pos pos)
        {

            // Parking takes two requests. The first parking page carries carOwnerGameId, and the
            // second must echo it along with the car id in the body. If no id is found, an empty
            // value is sent.
            string parkingPage = Acct.Visit("http://mapp.xiaonei.com/carpark/home.do?op=parking&guestId=" + pos.Host.Hostid + "&parkid=" + pos.PosID);
            Regex reg = new Regex("carOwnerGameId=([\\d]+?)&");
            Match m = reg.Match(parkingPage);
            string carOwnerGameId = m.Groups[1].Value;
            return Acct.Visit("http://mapp.xiaonei.com/carpark/home.do?op=parking&guestId=" + pos.Host.Hostid + "&parkid=" + pos.PosID + "&carOwnerGameId=" + carOwnerGameId, "car=" + car.CarID);
        }

        /// <summary>
        /// 获取我的车位信息
        /// </summary>
        public string GetMyParkLot()
        {
            string result = Acct.Visit(Global.URL_CARPARK_HOME);
            HtmlDocument doc = new HtmlDocument();
            doc.LoadHtml(result);
            HtmlNode root = doc.DocumentNode;
            HtmlNodeCollection divs = root.SelectNodes("//div[@class='sec']");           //取出所有这个属性的div
            StringBuilder parkText = new StringBuilder();
            int i = 0;
            string str;
            // Empty child texts become line breaks and the others are joined directly. Any other
            // failure, such as a missing div, is swallowed the same way and yields an empty
            // string.
            try                                                                           //逐个读取子节点直到越界
            {
                while (true)                            
                {
                    str = divs[2].ChildNodes[i++].InnerText;
                    if (str == "")
                        parkText.AppendLine();
                    else
                        parkText.Append(str);
                }
            }
            catch
            {
            }
            // Removes the ticket-link word and the separators from the joined text.
            return parkText.ToString().Replace("贴条", string.Empty).Replace(" | ", string.Empty);
        }

        /// <summary>
        /// 卖车(拿走车)
        /// </summary>
        /// <param name="CarID"></param>
        /// <returns></returns>
        public string SellCar(string CarID)
        {
            // Posts the confirmation field that the sell page expects and returns the reply
            // unparsed.
            return Acct.Visit("http://mapp.xiaonei.com/carpark/sellcar.do?id=" + CarID, "confirm=确定");
        }

        public delegate void HasGetEventHandler(object sender, HasGetEventArgs e);

    }
}
