/*
 * A short tour of the library: logs in, then uses each part once and prints what comes back.
 * It talks to the hosts named in the library, so run it through the stand-in (stubs/), with
 * HTTP_PROXY pointed at it: bash run-example.sh [email password]
 */
using System;
using System.Linq;
using System.Threading;
using Calnorex.Tasks;
using Calnorex.Xiaonei.API;
using Calnorex.Xiaonei.API.CarPark;
using Calnorex.Xiaonei.API.DogPet;
using Calnorex.Xiaonei.API.Farm;
using Calnorex.Xiaonei.API.Friends;
using Calnorex.Xiaonei.API.Model;
using HtmlAgilityPack;
using Newtonsoft.Json.Linq;

class Program
{
    /// <summary>
    /// The text of a reply page's body.
    /// </summary>
    static string Text(string html)
    {
        HtmlDocument doc = new HtmlDocument();
        doc.LoadHtml(html);
        // Falls back to the whole document when the reply has no body element, such as a bare text
        // or JSON reply.
        return (doc.DocumentNode.SelectSingleNode("//body") ?? doc.DocumentNode).InnerText.Trim();
    }

    static void Main(string[] args)
    {
        // The defaults are used unless both an email and a password are given; a lone argument is
        // ignored.
        Account account = new Account(args.Length > 1 ? args[0] : "zhangsan@example.com", args.Length > 1 ? args[1] : "zs123456");
        // Wired before the first Login, so a login page met during a later Visit triggers a fresh
        // Login and the visit can go on.
        account.CheckCodeRequired += (s, e) => account.Login();
        // Fills account.info, which every later call reads; a wrong password throws
        // ArgumentException here.
        account.Login();
        Console.WriteLine("登录: " + account.info.Name + " (" + account.info.Hostid + ")");

        // Fills friends, which the friend home and the farm loop read; with no friends, friends[0]
        // below throws.
        account.Friend.GetFriends();
        Console.WriteLine("好友: " + string.Join(", ", account.Friend.friends.Select(f => f.Name)));
        // The first call gives every headline; a later call would give only newer ones.
        foreach (FeedItem item in account.Feed.GetLastest())
            Console.WriteLine("新鲜事: " + item.Content);
        foreach (CommonItem pet in account.Friend.GetFriendPetIDs())
            Console.WriteLine("宠物: " + pet.Name + " (" + pet.Value + ")");

        Friend friend = account.Friend.friends[0];
        FriendHome home = new FriendHome(friend, account);
        Console.WriteLine("给" + friend.Name + "留言: " + home.DoLeaveMessage(Global.GetEmotionContent("周末一起吃饭吧"), false));

        CarManager cars = new CarManager(account);
        // Subscribed before GetAll and GetFreePos so that their messages are printed.
        cars.HasGet += (s, e) => Console.WriteLine("停车场:" + e.message);
        cars.GetAll();
        cars.GetFreePos();
        Car idle = cars.Cars.FirstOrDefault(c => c.HostName == string.Empty);
        // Spots listed by Poses come first; with no idle car or no spot, nothing is parked.
        Pos spot = cars.Poses.Concat(cars.FreePoses).FirstOrDefault();
        if (idle != null && spot != null)
            Console.WriteLine("停车: " + Text(cars.ParkCar(idle, spot)));

        DogManager dogs = new DogManager(account);
        dogs.GetDogIds();
        Console.WriteLine("饿了的狗狗: " + string.Join(", ", dogs.Dogs.Select(d => d.hostName + "的" + d.dogName)));
        if (dogs.Dogs.Count > 0)
            Console.WriteLine("喂狗: " + Text(dogs.FeedDog(dogs.Dogs[0])));

        TaskSheduler sheduler = new TaskSheduler();
        FarmManager farm = new FarmManager(account, sheduler);
        farm.TakeCareOfMyLand();
        farm.HelpFriend();
        // Read again after tending, so level and experience include what the two calls above
        // earned.
        FarmInfo mine = new FarmInfo(JObject.Parse(farm.RequestAction("user", "run", "ownerId=" + account.info.Hostid)));
        Console.WriteLine("农场: 照料了自己的" + mine.PlaceCount + "块地，帮了好友; 等级 " + mine.Level + "，经验 " + mine.Exp + "，天气 " + mine.Weather);
        foreach (Friend owner in account.Friend.friends)
        {
            FarmInfo info = new FarmInfo(JObject.Parse(farm.RequestAction("user", "run", "ownerId=" + owner.Hostid)));
            FarmLandState ripe = info.FarmStatus.FirstOrDefault(p => p.CanStole(account.info.Hostid));
            if (ripe == null)
                continue;
            // Set by Finished or Failed; the wait gives up after 20 seconds either way, so the
            // program still ends if neither is raised.
            ManualResetEvent done = new ManualResetEvent(false);
            FarmTask task = new FarmTask(farm, DateTime.Now.AddSeconds(1), "偷" + owner.Name + "的菜");
            // ServerSeeds was loaded by the first farm read in TakeCareOfMyLand; First throws if
            // the ripe plot's seed is not in it.
            task.param = new FarmPlan(task.InvokeTime, owner, ripe.Position, FarmManager.ServerSeeds.First(s => s.seedId == ripe.Seed));
            Console.WriteLine("计划: " + task.param);
            task.MessageUpdated += (s, e) => Console.WriteLine(e.Data);
            task.Finished += (s, e) => done.Set();
            task.Failed += (s, e) => { Console.WriteLine("失败: " + e.Exception.Message); done.Set(); };
            sheduler.AddTask(task);
            done.WaitOne(20000);
            // Only the first friend with a plot to steal from gets a task.
            break;
        }
    }
}
