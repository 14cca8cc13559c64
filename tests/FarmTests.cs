/*
 * These xUnit tests drive FarmManager, FarmTask, FarmInfo, Seed and FarmPlan against the local
 * server that StandInTest starts with fresh sample data for each test. Most tests log in, perform
 * one farm action, then read the server's plot state back and compare it as flattened strings.
 * Plots fetches that state, and Describe turns one plot into a string. RunPlan pushes one plan
 * through the scheduler and collects its messages. The last four tests need no requests: they
 * build FarmInfo, Seed and FarmPlan objects directly and check the values derived from them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Calnorex.Tasks;
using Calnorex.Xiaonei.API;
using Calnorex.Xiaonei.API.Farm;
using Calnorex.Xiaonei.API.Model;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Calnorex.Tests
{
    public class FarmTests : StandInTest
    {
        /// <summary>
        /// Sends a new "user"/"run" request for the given owner on every call, so the result
        /// reflects everything done on the server before the call.
        /// </summary>
        static List<FarmLandState> Plots(FarmManager manager, string ownerId)
        {
            return new FarmInfo(JObject.Parse(manager.RequestAction("user", "run", "ownerId=" + ownerId))).FarmStatus;
        }

        static string Describe(FarmLandState p)
        {
            // Joins seven fields with single spaces in this order: seed, weed, bug, water,
            // remaining products, IsRoot, IsEmpty. An empty seed name leaves a leading space, as
            // in the expected strings for empty plots.
            return p.SeedName + " " + p.HasWeed + " " + p.HasBug + " " + p.NeedWater + " " + p.TotalRemainProducts + " " + p.IsRoot + " " + p.IsEmpty;
        }

        [Fact]
        public void TakeCareOfMyLandCleansWatersHarvestsAndClearsTheWithered()
        {
            FarmManager manager = new FarmManager(LogIn(), new TaskSheduler());
            manager.TakeCareOfMyLand();

            // After care, none of the owner's five plots has weeds or bugs, needs water or has
            // products left. The third plot has IsRoot True, and the last two are empty.
            Assert.Equal(new[] { "白萝卜 False False False 0 False False", "胡萝卜 False False False 0 False False", "白萝卜 False False False 0 True False",
                " False False False 0 False True", " False False False 0 False True" }, Plots(manager, "200000001").Select(Describe));
        }

        [Fact]
        public void HelpFriendTendsFriendsPlotsWithoutHarvestingAndIsListedAsHelper()
        {
            FarmManager manager = new FarmManager(LogIn(), new TaskSheduler());
            manager.HelpFriend();

            List<FarmLandState> plots = Plots(manager, "200000002");
            // The friend's first plot still holds 30 products, which shows that helping does not
            // harvest.
            Assert.Equal(new[] { "胡萝卜 False False False 30 False False", "白萝卜 False False False 0 False False" }, plots.Take(2).Select(Describe));
            Assert.Equal(new[] { "200000001" }, plots[1].PersonsHelped);
            Assert.Empty(plots[0].PersonsHelped);
            // A second friend, 200000003, is tended in the same call.
            Assert.Equal("玉米 False False False 0 False False", Describe(Plots(manager, "200000003")[0]));
        }

        /// <summary>
        /// Wraps a FarmPlan for the given owner and place, using a fixed seed (id 3, value 18), in
        /// a FarmTask named "plan". It queues the task and returns the MessageUpdated texts in the
        /// order they were raised.
        /// </summary>
        static List<string> RunPlan(FarmManager manager, Person owner, int place)
        {
            List<string> messages = new List<string>();
            ManualResetEventSlim finished = new ManualResetEventSlim();
            FarmTask task = new FarmTask(manager, DateTime.Now, "plan") { param = new FarmPlan(DateTime.Now, owner, place, new Seed(3, "胡萝卜", 18)) };
            task.MessageUpdated += (s, e) => messages.Add(e.Data);
            task.Finished += (s, e) => finished.Set();
            manager.Sheduler.AddTask(task);
            // Waits at most ten seconds, so a task that never finishes fails the test instead of
            // hanging it.
            Assert.True(finished.Wait(10000));
            return messages;
        }

        [Fact]
        public void PlannedTasksStealFromAFriendOnceAndHarvestTheAccountsOwnPlot()
        {
            Account account = LogIn();
            FarmManager manager = new FarmManager(account, new TaskSheduler());
            Person friend = new Person { Hostid = "200000002", Name = "李四" };

            Assert.Equal(new[] { "[计划任务] 从李四的位置0上偷取3个果实" }, RunPlan(manager, friend, 0));
            // A second run on the same plot raises no message at all, so a friend's plot is stolen
            // from only once.
            Assert.Empty(RunPlan(manager, friend, 0));
            FarmLandState plot = Plots(manager, "200000002")[0];
            // 27 is what remains after the 3 products reported in the message.
            Assert.Equal(27, plot.TotalRemainProducts);
            Assert.Equal(new[] { "200000001" }, plot.PersonsStolen);

            // Passing the account's own info as owner turns the plan into a harvest, and the
            // message wording changes with it.
            Assert.Equal(new[] { "[计划任务] 从位置2上收获20个果实" }, RunPlan(manager, account.info, 2));
        }

        [Fact]
        public void RevisitRunsBothChoresAndQueuesItsNextCopy()
        {
            TaskSheduler sheduler = new TaskSheduler();
            FarmManager manager = new FarmManager(LogIn(), sheduler);
            FarmReVistTask first = new FarmReVistTask(manager, DateTime.Now, "revisit");
            List<Task> copies = new List<Task>();
            ManualResetEventSlim queued = new ManualResetEventSlim();
            sheduler.TaskAdded += (s, e) =>
            {
                // The handler also fires for the task the test adds itself, so only later
                // additions count as copies.
                if (e.Task == first)
                    return;
                // Each copy is due at once, so it is taken out again to end the chain here.
                lock (copies)
                    copies.Add(e.Task);
                sheduler.RemoveTask(e.Task);
                queued.Set();
            };
            sheduler.AddTask(first);
            Wait(queued);

            FarmReVistTask copy = Assert.IsType<FarmReVistTask>(copies[0]);
            Assert.Equal("revisit", copy.Name);
            // The copy keeps the name but gets a new ID.
            Assert.NotEqual(first.ID, copy.ID);
            // Both chores took effect: the account's own second plot is tended, and the friend
            // lists the account as a helper.
            Assert.Equal("胡萝卜 False False False 0 False False", Describe(Plots(manager, "200000001")[1]));
            Assert.Equal(new[] { "200000001" }, Plots(manager, "200000002")[1].PersonsHelped);
        }

        [Fact]
        public void PlotReadingTellsWhoStoleAndHelpedAndWhetherItCanBeStolen()
        {
            // A hand-written farm with two plots. The first plot's n map holds one key with value
            // 1 and one with value '0'.
            JObject farm = JObject.Parse("{user:{FB:1,exp:1250,money:9,headPic:'p',uId:7,userName:'n'},weather:{weatherDesc:'w'},farmlandStatus:["
                + "{a:2,b:6,f:0,g:0,h:0,u:'0',t:0,k:20,m:10,l:8,o:0,q:0,n:{'11':1,'12':'0'}},"
                + "{a:2,b:6,f:0,g:0,h:1,u:3,t:9,k:20,m:8,l:8,o:0,q:0,n:{}}]}");
            FarmInfo info = new FarmInfo(farm);
            FarmLandState first = info.FarmStatus[0], second = info.FarmStatus[1];

            // The n entries are split by value: the key with 1 goes to PersonsStolen, the key with
            // '0' goes to PersonsHelped.
            Assert.Equal(new[] { "11" }, first.PersonsStolen);
            Assert.Equal(new[] { "12" }, first.PersonsHelped);
            // CanStole is refused for an id that already stole. On the second plot it is refused
            // even for an id that did not.
            Assert.True(first.CanStole("12"));
            Assert.False(first.CanStole("11"));
            Assert.False(second.CanStole("12"));
            Assert.True(first.NeedWater);
            Assert.False(second.NeedWater);
            Assert.False(first.HasBigBug);
            Assert.True(second.HasBigBug);
            // Position is the plot's index in the farmlandStatus array.
            Assert.Equal(1, second.Position);
        }

        [Fact]
        public void LevelComesFromExperience()
        {
            // FarmInfo's four-argument constructor takes experience last. 0 gives level 0, 1250
            // and 1999 both give 3, and 11000 gives 10.
            Assert.Equal(new[] { 0, 3, 3, 10 }, new[] { 0, 1250, 1999, 11000 }.Select(exp => new FarmInfo("w", 0, 0, exp).Level));
        }

        [Fact]
        public void GrowthCycleSetsMatureAgainByWholeHoursAndTellsTheTwo64HourSeedsApart()
        {
            // Builds a Seed with growthCycle set in seconds and reads MatureAgain.
            Func<int, int, int> again = (id, seconds) => new Seed(id, "s", 1) { growthCycle = seconds }.MatureAgain;
            // 25h 3599s gives 36000 (10h), the same as 25 whole hours would, so the partial hour
            // is dropped.
            Assert.Equal(36000, again(1, 25 * 3600 + 3599));
            Assert.Equal(126000, again(1, 76 * 3600));
            // At 64 hours the seed id decides: id 15 gives 93600 (26h), id 23 gives 104400 (29h),
            // and id 1 gives 0.
            Assert.Equal(93600, again(15, 64 * 3600));
            Assert.Equal(104400, again(23, 64 * 3600));
            Assert.Equal(0, again(1, 64 * 3600));
            Assert.Equal(0, again(1, 30 * 3600));
        }

        [Fact]
        public void PlanTextSaysHarvestForTheHostAndStealOtherwise()
        {
            Person li = new Person { Name = "李四" };
            Seed seed = new Seed(2, "白萝卜", 20);
            // The trailing true makes the text say harvest. Without it the text says steal.
            Assert.Equal("从李四的位置3上收获白萝卜", new FarmPlan(DateTime.Now, li, 3, seed, true).ToString());
            Assert.Equal("从李四的位置3上偷取白萝卜", new FarmPlan(DateTime.Now, li, 3, seed).ToString());
        }
    }
}
