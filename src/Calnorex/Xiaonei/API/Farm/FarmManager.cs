/*
 * Tends the farm game through its api.php: reads a farm's status into a FarmInfo, then weeds,
 * sprays, waters, harvests and clears plots through RequestAction. The farm host gets none of the
 * social network's cookies, so every request names the acting account by its Hostid.
 */
using System;
using System.Collections.Generic;

using Calnorex.Xiaonei.API.Model;
using Calnorex.Tasks;
using Newtonsoft.Json.Linq;

namespace Calnorex.Xiaonei.API.Farm
{
    /// <summary>
    /// 农场管理
    /// </summary>
    public class FarmManager
    {
        /// <summary>
        /// 服务器的种子列表，读第一块农场之前载入
        /// </summary>
        public static List<Seed> ServerSeeds;

        public Account Acct { get; private set; }

        public TaskSheduler Sheduler { get; private set; }

        public FarmManager(Account account, TaskSheduler sheduler)
        {
            this.Acct = account;
            this.Sheduler = sheduler;
        }

        /// <summary>
        /// 向农场服务器提交操作，返回JSON
        /// </summary>
        public string RequestAction(string mod, string act, string data)
        {
            return Acct.Visit(Global.URL_FARM_API + "?mod=" + mod + "&act=" + act + "&uId=" + Acct.info.Hostid, data);
        }

        /// <summary>
        /// 照料自己的农场：除草、杀虫、浇水、收获、铲除枯萎的作物
        /// </summary>
        public void TakeCareOfMyLand()
        {
            string id = Acct.info.Hostid;
            foreach (FarmLandState land in GetFarmInfo(id).FarmStatus)
            {
                if (land.IsEmpty)
                    continue;
                Tend(id, land);
                if (land.TotalRemainProducts > 0)
                    DoAction("harvest", id, land);
                if (land.IsRoot)
                    DoAction("scarify", id, land);
            }
        }

        /// <summary>
        /// 帮好友除草、杀虫、浇水
        /// </summary>
        public void HelpFriend()
        {
            if (Acct.Friend.friends.Count == 0)
                Acct.Friend.GetFriends();
            foreach (Friend friend in Acct.Friend.friends)
            {
                foreach (FarmLandState land in GetFarmInfo(friend.Hostid).FarmStatus)
                {
                    if (!land.IsEmpty)
                        Tend(friend.Hostid, land);
                }
            }
        }

        void Tend(string ownerId, FarmLandState land)
        {
            if (land.HasWeed)
                DoAction("clearWeed", ownerId, land);
            if (land.HasBug)
                DoAction("spraying", ownerId, land);
            if (land.NeedWater)
                DoAction("water", ownerId, land);
        }

        /// <summary>
        /// The reply is read as a FarmActionInfo, so one that is not the farm's JSON throws.
        /// </summary>
        FarmActionInfo DoAction(string act, string ownerId, FarmLandState land)
        {
            return new FarmActionInfo(RequestAction("farmlandstatus", act, "ownerId=" + ownerId + "&place=" + land.Position));
        }

        FarmInfo GetFarmInfo(string ownerId)
        {
            if (ServerSeeds == null)
                LoadSeeds();
            return new FarmInfo(JObject.Parse(RequestAction("user", "run", "ownerId=" + ownerId)));
        }

        void LoadSeeds()
        {
            List<Seed> seeds = new List<Seed>();
            foreach (JToken jt in JArray.Parse(RequestAction("shop", "getShopInfo", "type=1")))
            {
                Seed seed = new Seed((int)jt["seedId"], (string)jt["seedName"], (int)jt["amount"], (int)jt["profit"]);
                seed.level = (int)jt["level"];
                seed.MaturingTime = (int)jt["MaturingTime"];
                // Set after seedId, which the growthCycle setter reads.
                seed.growthCycle = (int)jt["growthCycle"];
                seeds.Add(seed);
            }
            ServerSeeds = seeds;
        }
    }
}
