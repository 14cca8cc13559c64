/*
 * These tests cover friend pets, friend homes and their message boards, the car park and dogs, all
 * against StandInTest's local server with fresh sample data. Each test logs in one or more sample
 * accounts, acts through the library's managers, and checks either the returned page text or the
 * state a fresh manager reads back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Calnorex.Xiaonei.API;
using Calnorex.Xiaonei.API.CarPark;
using Calnorex.Xiaonei.API.DogPet;
using Calnorex.Xiaonei.API.Friends;
using Calnorex.Xiaonei.API.Model;
using Xunit;

namespace Calnorex.Tests
{
    public class GameTests : StandInTest
    {
        static FriendHome Home(Account account, string hostid)
        {
            // Builds a FriendHome for a Person with only Hostid set, and sets SleepTime to 0.
            return new FriendHome(new Person { Hostid = hostid }, account) { SleepTime = 0 };
        }

        [Fact]
        public void FriendSellListsPetsAndComfortAndAbuseActOnOne()
        {
            Account account = LogIn();
            CommonItem[] pets = account.Friend.GetFriendPetIDs();
            // Each pet item carries the host id as Value, plus the host's name.
            Assert.Equal(new[] { "200000002 李四", "200000003 王五" }, pets.Select(p => p.Value + " " + p.Name));

            // A comfort and then an abuse on the same pet report mood 70 and then 60 in the
            // response text.
            Assert.Contains("你安慰了李四，现在的心情:70", Home(account, pets[0].Value).Comfort("1"));
            Assert.Contains("你欺负了李四，现在的心情:60", Home(account, pets[0].Value).Abuse("2"));
            // The other sample account has no friend pets to list.
            Assert.Empty(LogIn("wangwu@example.com", "ww123456").Friend.GetFriendPetIDs());
        }

        [Fact]
        public void FriendHomeTakesPublicAndWhisperedMessagesAndWalksFriendPages()
        {
            Account zhang = LogIn();
            Account wang = LogIn("wangwu@example.com", "ww123456");
            Account li = LogIn("lisi@example.com", "ls123456");
            FriendHome home = Home(zhang, "200000002");
            Assert.Contains("<h1>李四</h1>", home.VisitHome());

            Assert.Equal(FriendHome.LeaveMessageStatus.OK, home.DoLeaveMessage("明天见", false));
            // The pause of over a second keeps the second message from coming back TooQuick, as it
            // does in LeaveMessageTellsTooQuickAndSame.
            Thread.Sleep(1100);
            Assert.Equal(FriendHome.LeaveMessageStatus.OK, home.DoLeaveMessage("只给你看", true));
            Assert.Contains("张三: 明天见</div>", Home(wang, "200000002").VisitHome());
            // The whispered message is hidden from a third account but shown, marked, to the host.
            Assert.DoesNotContain("只给你看", Home(wang, "200000002").VisitHome());
            Assert.Contains("张三: 只给你看 (悄悄话)", Home(li, "200000002").VisitHome());

            string twoForms = "<form id=\"search\"><input name=\"q\" value=\"李\"/></form><form id=\"commentPostForm\"><input name=\"id\" value=\"200000002\"/></form>";
            // GetFormData reads only the form matched by the XPath, so the search form's q is left
            // out. The output is name=value pairs, each followed by '&', with the supplied body
            // before the form's own id input.
            Assert.Equal("body=hi&id=200000002&", Catcher.GetFormData(twoForms, "//form[@id='commentPostForm']", new Dictionary<string, string> { { "body", "hi" } }));

            // Fills FriendHomes with the host's friends, each with id, name and network.
            home.GetFriends();
            Assert.Equal(new[] { "200000001 张三 北京大学", "200000003 王五 北京大学", "200000004 赵六 复旦大学" },
                home.FriendHomes.Select(f => f.Info.Hostid + " " + f.Info.Name + " " + f.Info.NetWork));
        }

        [Fact]
        public void LeaveMessageTellsTooQuickAndSame()
        {
            FriendHome home = Home(LogIn(), "200000002");
            Assert.Equal(FriendHome.LeaveMessageStatus.OK, home.DoLeaveMessage("你好", false));
            // A second message sent at once is refused as TooQuick. After over a second, repeating
            // the first text is refused as Same.
            Assert.Equal(FriendHome.LeaveMessageStatus.TooQuick, home.DoLeaveMessage("再见", false));
            Thread.Sleep(1100);
            Assert.Equal(FriendHome.LeaveMessageStatus.Same, home.DoLeaveMessage("你好", false));
            // An unknown host id makes DoLeaveMessage throw NullReferenceException.
            Assert.Throws<NullReferenceException>(() => Home(LogIn(), "209999999").DoLeaveMessage("你好", false));
        }

        [Fact]
        public void CarParkReadsCarsAndSpotsParksAndSells()
        {
            Account account = LogIn();
            CarManager cars = new CarManager(account);
            List<string> lines = new List<string>();
            // Collects every HasGet message from both reads below, in order.
            cars.HasGet += (s, e) => lines.Add(e.message);

            cars.GetAll();
            // The second car has no host, so its HostName is empty. Its message line below has a
            // double space for the same reason.
            Assert.Equal(new[] { "宝马 10000001 李四", "奥迪 10000002 " }, cars.Cars.Select(c => c.CarName + " " + c.CarID + " " + c.HostName));
            Assert.Equal(new[] { "200000002 李四" }, cars.friends.Select(f => f.Hostid + " " + f.Name));
            Assert.Equal(new[] { "李四 30000003" }, cars.Poses.Select(p => p.Host.Name + " " + p.PosID));
            cars.GetFreePos();
            Assert.Equal(new[] { "李四", "王五" }, cars.AllFriends.Select(f => f.Name));
            Assert.Equal(new[] { "李四 30000005", "王五 30000007" }, cars.FreePoses.Select(p => p.Host.Name + " " + p.PosID));
            Assert.Equal(new[] { " 宝马 停于 李四 的车位", " 奥迪 停于  的车位", " 李四 有空闲车位 1 个", " 李四 有空闲车位 1 个", " 王五 有空闲车位 1 个" }, lines);

            // Parks the second car in the first of Poses, then sells the first car by id. A fresh
            // manager afterwards sees only the parked car.
            Assert.Contains("你的奥迪停在了李四的私家车位", cars.ParkCar(cars.Cars[1], cars.Poses[0]));
            Assert.Contains("你卖掉了宝马", cars.SellCar("10000001"));
            CarManager after = new CarManager(account);
            after.GetCarIDs();
            Assert.Equal(new[] { "奥迪 李四" }, after.Cars.Select(c => c.CarName + " " + c.HostName));
            Assert.Equal(new[] { "私家车位:奔驰(李四)", "私家车位:空闲" }, after.GetMyParkLot().Split('\n', System.StringSplitOptions.RemoveEmptyEntries));
        }

        [Fact]
        public void DogsKeepTheHungryOnesWithDecodedNamesAndFeedingOneFillsIt()
        {
            Account account = LogIn();
            DogManager dogs = new DogManager(account);
            // Of the sample dogs, only one is kept. Its name is stored decoded from escapes.
            dogs.GetDogIds();
            Dog dog = dogs.Dogs.Single();
            Assert.Equal(new[] { "1000002", "200000002", "小黑", "李四" }, new[] { dog.dogId, dog.hostId, dog.dogName, dog.hostName });

            Assert.Contains("你喂了李四的小黑", dogs.FeedDog(dog));
            DogManager again = new DogManager(account);
            again.GetDogIds();
            // After feeding, a fresh read keeps no dog.
            Assert.Empty(again.Dogs);
        }

        [Fact]
        public void U2SDecodesUnicodeEscapesAndKeepsWordsButReturnsTokenlessInputUnchanged()
        {
            Assert.Equal("小黑ab1", DogManager.U2S("\\u5C0F\\u9ED1ab1"));
            Assert.Equal("- -", DogManager.U2S("- -"));
        }
    }
}
