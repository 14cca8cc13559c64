/*
 * Stand-in for the gone servers: the social network's hosts under xiaonei.com (login, m, home, www,
 * friend, gift, friendsell, mapp, dog) and the farm game's host of Global.URL_FARM_API. It is no
 * copy of them: a small HTTP proxy on 127.0.0.1 that answers each request by its host and path
 * from a state held in memory, loaded from a JSON data file, and changed by every action. Pages
 * and replies are shaped as the library's scrapers read them. The caller is known by the cookies
 * set at login; on the farm host, which gets no such cookies, by the uId in the query.
 * Start: dotnet run --project stubs -- PORT "$PWD/stubs/sample-data.json", then HTTP_PROXY=http://127.0.0.1:PORT
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace StandIn
{
    public class Server
    {
        public static void Main(string[] args)
        {
            WebApplication app = Start(int.Parse(args[0]), args[1]);
            Console.WriteLine("Stand-in proxy listening on " + app.Urls.First());
            app.WaitForShutdown();
        }

        /// <summary>
        /// Listens on 127.0.0.1:port (0 takes a free port, read back from app.Urls) with the state of dataFile.
        /// </summary>
        public static WebApplication Start(int port, string dataFile)
        {
            State state = new State(JsonSerializer.Deserialize<Data>(File.ReadAllText(dataFile), State.Json));
            WebApplicationBuilder builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            WebApplication app = builder.Build();
            app.Urls.Add("http://127.0.0.1:" + port);
            app.Run(async ctx =>
            {
                HttpRequest req = ctx.Request;
                Dictionary<string, string> form = req.Query.ToDictionary(q => q.Key, q => q.Value.ToString());
                if (req.HasFormContentType)
                    foreach (var f in await req.ReadFormAsync())
                        form[f.Key] = f.Value.ToString();
                string reply;
                lock (state)
                    reply = state.Answer((req.Host.Host + req.Path.Value).ToLowerInvariant(), form, req.Cookies, ctx.Response);
                ctx.Response.ContentType = "text/html; charset=utf-8";
                await ctx.Response.WriteAsync(reply);
            });
            app.StartAsync().Wait();
            return app;
        }
    }

    public class Data
    {
        public int pageSize;
        public string weather;
        public List<User> users;
        public List<FeedEntry> feed;
        public JsonArray seeds;
    }

    public class User
    {
        public string hostid, userid, email, password, name, univid, univyear, network;
        public List<string> friends;
        public List<Pet> pets;
        public List<Car> cars;
        public List<Spot> spots;
        public Dog dog;
        public List<Message> board;
        public Farm farm;
        public DateTime lastPost;
    }

    public class FeedEntry { public string hostid, text, url, date; }
    public class Pet { public string id; public int mood; }
    public class Car { public string id, name; }
    public class Spot { public string id, kind, car; }
    public class Dog { public string id, name; public bool hungry; }
    public class Message { public string from, body; public bool whisper; }
    public class Farm { public int money, FB, exp; public string headPic; public List<Plot> plots; }

    /// <summary>
    /// One plot under the farm's own field letters: a seed, b grow state (6 ripe, 7 withered),
    /// f weeds, g bugs, h watered, u and t big bug, k products, m left, l least left, o, q, and n
    /// the visitors who helped (0) or stole (1).
    /// </summary>
    public class Plot
    {
        public int a, b, f, g, h, u, t, k, m, l, o, q;
        public Dictionary<string, int> n = new Dictionary<string, int>();
    }

    public class State
    {
        public static readonly JsonSerializerOptions Json = new JsonSerializerOptions { IncludeFields = true };
        readonly Data data;

        public State(Data data)
        {
            this.data = data;
        }

        static string Get(Dictionary<string, string> form, string key)
        {
            string value;
            return form.TryGetValue(key, out value) ? value : null;
        }

        User Find(string hostid)
        {
            return data.users.FirstOrDefault(u => u.hostid == hostid);
        }

        static string Page(string title, string body)
        {
            return "<html><head><title>校内 - " + title + "</title></head><body>\n" + body + "\n</body></html>";
        }

        static string LoginPage()
        {
            return Page("登录", "<form id=\"loginForm\" method=\"post\" action=\"http://login.xiaonei.com/Login.do\">"
                + "<input type=\"text\" name=\"email\"/><input type=\"password\" name=\"password\"/></form>");
        }

        IEnumerable<User> Slice(List<string> ids, int page)
        {
            return ids.Skip(page * data.pageSize).Take(data.pageSize).Select(Find);
        }

        public string Answer(string where, Dictionary<string, string> form, IRequestCookieCollection cookies, HttpResponse response)
        {
            if (where == "xn.hf.fminutes.com/api.php")
                return FarmAction(Find(Get(form, "uId")), form);
            if (where == "login.xiaonei.com/login.do" || where == "m.xiaonei.com/whome.do")
                return Login(form, response);
            User me = Find(cookies["hostid"]);
            if (me == null || me.userid != cookies["userid"])
                return LoginPage();
            switch (where)
            {
                case "home.xiaonei.com/feedretrieve.do": return Feed(me);
                case "gift.xiaonei.com/friendsselector.do":
                    return JsonSerializer.Serialize(new { candidate = me.friends.Select(Find).Select(f => new { id = long.Parse(f.hostid), name = f.name }) });
                case "friendsell.xiaonei.com/friendsell/home.do":
                    return Page(me.name, "<ul class=\"helotlist\">" + string.Concat(me.pets.Select(p => "<li><a class=\"bold\" href=\"/friendsell/home.do?i="
                        + p.id + "\">" + Find(p.id).name + "</a> 心情:" + p.mood + "</li>\n")) + "</ul>");
                case "friendsell.xiaonei.com/friendsell/comfort.do": return PetAction(me, Get(form, "id"), "安慰", 10);
                case "friendsell.xiaonei.com/friendsell/abuse.do": return PetAction(me, Get(form, "id"), "欺负", -10);
                case "www.xiaonei.com/profile.do": return Profile(me, Find(Get(form, "id")));
                case "www.xiaonei.com/gossip.do": return Gossip(me, Find(Get(form, "id")), Get(form, "body"), Get(form, "only_to_me") == "1");
                case "friend.xiaonei.com/getfriendlist.do": return FriendList(Find(Get(form, "id")), int.Parse(Get(form, "curpage") ?? "0"));
                case "mapp.xiaonei.com/carpark/getcars.do": return Cars(me);
                case "mapp.xiaonei.com/carpark/friends.do": return CarFriends(me, int.Parse(Get(form, "curpage") ?? "0"));
                case "mapp.xiaonei.com/carpark/home.do":
                    if (Get(form, "op") == "parking")
                        return Parking(me, form);
                    return Park(me, Get(form, "id") == null ? me : Find(Get(form, "id")));
                case "mapp.xiaonei.com/carpark/sellcar.do": return SellCar(me, Get(form, "id"), Get(form, "confirm"));
                case "dog.xiaonei.com/hall.do":
                    return JsonSerializer.Serialize((Find(Get(form, "id")) ?? me).friends.Select(Find).Where(f => f.dog != null).Select(f => new
                    { dog_id = long.Parse(f.dog.id), dog_name = f.dog.name, owner_id = long.Parse(f.hostid), owner_name = f.name, dog_hungry = f.dog.hungry }));
                case "mapp.xiaonei.com/petdog/frienddoghandle.do": return FeedDog(me, Find(Get(form, "friendid")));
            }
            response.StatusCode = 404;
            return Page("页面不存在", where);
        }

        string Login(Dictionary<string, string> form, HttpResponse response)
        {
            User u = data.users.FirstOrDefault(x => x.email == Get(form, "email") && x.password == Get(form, "password"));
            if (u == null)
                return LoginPage();
            CookieOptions options = new CookieOptions { Domain = ".xiaonei.com", Path = "/" };
            response.Cookies.Append("hostid", u.hostid, options);
            response.Cookies.Append("univid", u.univid, options);
            response.Cookies.Append("univyear", u.univyear, options);
            response.Cookies.Append("userid", u.userid, options);
            return Page(u.name, "<p>" + u.name + "，欢迎回来</p>");
        }

        string Feed(User me)
        {
            StringBuilder sb = new StringBuilder();
            foreach (FeedEntry f in data.feed.Where(f => me.friends.Contains(f.hostid)).OrderByDescending(f => DateTime.Parse(f.date, CultureInfo.InvariantCulture)))
                sb.Append("<div class=\"headline\"><a href=\"" + f.url + "\" target=\"_blank\">" + Find(f.hostid).name + "</a> "
                    + WebUtility.HtmlEncode(f.text) + " <span class=\"date\">" + f.date + "</span></div>\n");
            return Page(me.name, sb.ToString());
        }

        string PetAction(User me, string id, string verb, int change)
        {
            Pet pet = me.pets.FirstOrDefault(p => p.id == id);
            if (pet == null)
                return Page(me.name, "<p>他不是你的宠物</p>");
            pet.mood = Math.Max(0, Math.Min(100, pet.mood + change));
            return Page(me.name, "<p>你" + verb + "了" + Find(id).name + "，现在的心情:" + pet.mood + "</p>");
        }

        string Profile(User me, User owner)
        {
            if (owner == null)
                return Page(me.name, "<p>用户不存在</p>");
            StringBuilder sb = new StringBuilder("<h1>" + owner.name + "</h1><p>" + owner.network + "</p>\n");
            foreach (Message m in owner.board.Where(m => !m.whisper || me == owner || m.from == me.hostid))
                sb.Append("<div class=\"gossip\">" + Find(m.from).name + ": " + WebUtility.HtmlEncode(m.body) + (m.whisper ? " (悄悄话)" : "") + "</div>\n");
            sb.Append("<form id=\"commentPostForm\" method=\"post\" action=\"/gossip.do\"><input type=\"hidden\" name=\"id\" value=\"" + owner.hostid
                + "\"/><input type=\"checkbox\" name=\"only_to_me\" value=\"1\"/>悄悄话<textarea name=\"body\"></textarea></form>");
            return Page(owner.name, sb.ToString());
        }

        string Gossip(User me, User owner, string body, bool whisper)
        {
            if (owner == null || string.IsNullOrEmpty(body))
                return Page(me.name, "<p>留言失败</p>");
            if (DateTime.Now - me.lastPost < TimeSpan.FromSeconds(1))
                return "<p>留言失败</p>你短时间内发表的内容太快了，请稍后再试";
            if (owner.board.Any(m => m.from == me.hostid && m.body == body))
                return "[{\"error\":\"不能重复发表相同的内容\"}]";
            owner.board.Add(new Message { from = me.hostid, body = body, whisper = whisper });
            me.lastPost = DateTime.Now;
            if (!whisper)
                data.feed.Insert(0, new FeedEntry { hostid = me.hostid, text = "给" + owner.name + "留言了", url = "http://www.xiaonei.com/profile.do?id=" + owner.hostid,
                    date = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) });
            return JsonSerializer.Serialize(new[] { new { id = owner.board.Count, name = me.name, body, whisper } });
        }

        string FriendList(User owner, int page)
        {
            StringBuilder sb = new StringBuilder();
            foreach (User f in owner == null ? new User[0] : Slice(owner.friends, page))
                sb.Append("<div class=\"info\">\n<dl>\n<dt>姓名:</dt>\n<dd><a href=\"http://xiaonei.com/profile.do?id=" + f.hostid + "\">" + f.name
                    + "</a></dd>\n<dt>网络:</dt>\n<dd>" + f.network + "</dd>\n</dl>\n</div>\n");
            return Page("好友", sb.ToString());
        }

        /// <summary>
        /// The user whose park holds the car, or null.
        /// </summary>
        User ParkedAt(string carId)
        {
            return data.users.FirstOrDefault(u => u.spots.Any(s => s.car == carId));
        }

        /// <summary>
        /// Frees whichever spot holds the car.
        /// </summary>
        void Unpark(string carId)
        {
            foreach (Spot s in data.users.SelectMany(u => u.spots).Where(s => s.car == carId))
                s.car = null;
        }

        string Cars(User me)
        {
            StringBuilder sb = new StringBuilder();
            foreach (Car c in me.cars)
            {
                User host = ParkedAt(c.id);
                sb.Append("<div class=\"pager\"><b>" + c.name + "</b><a href=\"/carpark/sellcar.do?id=" + c.id + "\">卖车</a> <span>"
                    + (host == null ? "没有停放" : "停在" + host.name + "的车位") + "</span></div>\n");
            }
            return Page(me.name, sb + "<div class=\"pager\">共" + me.cars.Count + "辆车</div>");
        }

        string CarFriends(User me, int page)
        {
            StringBuilder sb = new StringBuilder();
            foreach (User f in Slice(me.friends, page))
                sb.Append("<div class=\"pager\"><a href=\"/carpark/home.do?id=" + f.hostid + "\">" + f.name + "</a>"
                    + (f.spots.Any(s => s.kind == "私家" && s.car == null) ? "" : "<span>(车位已满)</span>") + "</div>\n");
            return Page(me.name, sb + "<div class=\"pager\">第" + (page + 1) + "页</div>");
        }

        string Park(User me, User owner)
        {
            if (owner == null)
                return Page(me.name, "<p>用户不存在</p>");
            StringBuilder sb = new StringBuilder("<div class=\"sec\">" + owner.name + "的停车场</div>\n<div class=\"sec\">共" + owner.spots.Count + "个车位</div>\n<div class=\"sec\">");
            foreach (Spot s in owner.spots)
            {
                if (s.car != null)
                {
                    User carOwner = data.users.First(u => u.cars.Any(c => c.id == s.car));
                    sb.Append("<span>" + s.kind + "车位:" + carOwner.cars.First(c => c.id == s.car).name + "(" + carOwner.name + ")</span>"
                        + (owner == me ? " | <a href=\"/carpark/ticket.do?parkid=" + s.id + "\">贴条</a>" : ""));
                }
                else
                    sb.Append("<span>" + s.kind + "车位:空闲" + (owner == me ? "" : "，<a href=\"/carpark/home.do?op=parking&amp;guestId="
                        + owner.hostid + "&amp;parkid=" + s.id + "\">停车</a>") + "</span>");
                sb.Append("<br/>");
            }
            return Page(me.name, sb + "</div>");
        }

        /// <summary>
        /// Without a car, the page to choose one, which carries the parker's carOwnerGameId; with
        /// a car and that id, the car moves to the spot.
        /// </summary>
        string Parking(User me, Dictionary<string, string> form)
        {
            User guest = Find(Get(form, "guestId"));
            Spot spot = guest == null ? null : guest.spots.FirstOrDefault(s => s.id == Get(form, "parkid"));
            if (spot == null || spot.car != null)
                return Page(me.name, "<p>这个车位不能停车</p>");
            string carId = Get(form, "car");
            if (carId == null)
                return Page(me.name, "<form method=\"post\" action=\"/carpark/home.do?op=parking&amp;guestId=" + guest.hostid + "&amp;parkid=" + spot.id
                    + "&amp;carOwnerGameId=" + me.hostid + "&amp;step=2\">" + string.Concat(me.cars.Select(c => "<input type=\"radio\" name=\"car\" value=\"" + c.id + "\"/>" + c.name)) + "</form>");
            Car car = me.cars.FirstOrDefault(c => c.id == carId);
            if (car == null || Get(form, "carOwnerGameId") != me.hostid)
                return Page(me.name, "<p>参数错误</p>");
            Unpark(car.id);
            spot.car = car.id;
            return Page(me.name, "<p>你的" + car.name + "停在了" + guest.name + "的" + spot.kind + "车位</p>");
        }

        string SellCar(User me, string carId, string confirm)
        {
            Car car = me.cars.FirstOrDefault(c => c.id == carId);
            if (car == null)
                return Page(me.name, "<p>没有这辆车</p>");
            if (confirm != "确定")
                return Page(me.name, "<form method=\"post\"><input type=\"submit\" name=\"confirm\" value=\"确定\"/></form>");
            me.cars.Remove(car);
            Unpark(car.id);
            return Page(me.name, "<p>你卖掉了" + car.name + "</p>");
        }

        string FeedDog(User me, User owner)
        {
            if (owner == null || owner.dog == null || !me.friends.Contains(owner.hostid))
                return Page(me.name, "<p>不是你的好友</p>");
            if (!owner.dog.hungry)
                return Page(me.name, "<p>" + owner.dog.name + "已经吃饱了</p>");
            owner.dog.hungry = false;
            return Page(me.name, "<p>你喂了" + owner.name + "的" + owner.dog.name + "</p>");
        }

        /// <summary>
        /// mod user: a farm's status; mod shop: the seed list; mod farmlandstatus: an action on
        /// the plot at place of ownerId's farm. Harvest and clearing are the owner's, scrounging a
        /// visitor's, once each and never below the plot's least remainder.
        /// </summary>
        string FarmAction(User me, Dictionary<string, string> form)
        {
            if (me == null)
                return "{\"code\":0,\"direction\":\"请先登录\",\"exp\":0,\"harvest\":0}";
            string mod = Get(form, "mod"), act = Get(form, "act");
            if (mod == "shop")
                return data.seeds.ToJsonString();
            User owner = Find(Get(form, "ownerId")) ?? me;
            if (mod == "user")
                return JsonSerializer.Serialize(new
                {
                    user = new { uId = long.Parse(owner.hostid), userName = owner.name, owner.farm.headPic, owner.farm.money, owner.farm.FB, owner.farm.exp },
                    weather = new { weatherDesc = data.weather },
                    farmlandStatus = owner.farm.plots
                }, Json);
            int place = int.Parse(Get(form, "place") ?? "-1");
            Plot p = place >= 0 && place < owner.farm.plots.Count ? owner.farm.plots[place] : null;
            bool own = owner == me;
            int harvest = 0, mark;
            string done = null;
            if (mod == "farmlandstatus" && p != null && p.a != 0)
            {
                switch (act)
                {
                    case "clearWeed": if (p.f > 0) { p.f = 0; done = "除草"; } break;
                    case "spraying": if (p.g > 0) { p.g = 0; done = "杀虫"; } break;
                    case "water": if (p.h == 0) { p.h = 1; done = "浇水"; } break;
                    case "harvest":
                        if (own && p.b == 6 && p.m > 0) { harvest = p.m; p.m = 0; p.b = 7; done = "收获"; }
                        break;
                    case "scrounge":
                        if (!own && p.b == 6 && p.m > p.l && !(p.n.TryGetValue(me.hostid, out mark) && mark == 1))
                        {
                            harvest = Math.Min(p.m - p.l, Math.Max(1, p.k / 10));
                            p.m -= harvest;
                            p.n[me.hostid] = 1;
                            done = "偷取";
                        }
                        break;
                    case "scarify":
                        if (own && p.b == 7) { owner.farm.plots[place] = new Plot { h = 1 }; done = "铲除枯萎的作物"; }
                        break;
                }
            }
            if (done == null)
                return JsonSerializer.Serialize(new { code = 0, direction = "无法" + act, exp = 0, harvest = 0 });
            if (!own && !p.n.ContainsKey(me.hostid))
                p.n[me.hostid] = 0;
            me.farm.exp += 2;
            return JsonSerializer.Serialize(new { code = 1, direction = done + "成功", exp = 2, harvest });
        }
    }
}
