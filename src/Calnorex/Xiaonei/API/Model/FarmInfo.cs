/*
 * Holds the account's farm summary: money, FB, experience, the level derived from it, weather,
 * user identity and the plot states. The JObject constructor and Update read the user and weather
 * sections of a farm status reply and rebuild FarmStatus from the same object. PlaceCount
 * therefore follows the latest update.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json;          //JSON三大assemable
using Newtonsoft.Json.Linq;


namespace Calnorex.Xiaonei.API.Model
{
    /// <summary>
    /// 农场状态信息
    /// </summary>
    public class FarmInfo
    {
        public string Weather { get; set; }
        public int Money { get; set; }
        public int FB { get; set; }
        public int Exp { get; set; }
        public int Level { get; private set; }
        public int FriendsCount = 0;        //获取农场好友数
        public int PlaceCount 
        {
            get
            {

                return this.FarmStatus.Count;
            }
        }
        
        public string UserId { get; set; }
        public string UserName { get; set; }
        public string HeadPic { get; set; }

        /// <summary>
        /// 种子的状态
        /// </summary>
        public List<FarmLandState> FarmStatus { get; set; }

        public FarmInfo(string weather, int money, int fb, int exp)
        {
            this.Weather = weather;
            this.Money = money;
            this.FB = fb;
            this.Exp = exp;
            // Level uses integer arithmetic inside the root, and 4 * exp / 100 truncates first.
            // For example, exp 1250 gives 50, then sqrt(51) ≈ 7.14, then (7.14 - 1) / 2 ≈ 3.07,
            // which becomes level 3.
            this.Level = (int)((Math.Sqrt(1 + 4 * exp / 100) - 1) / 2);

            this.FriendsCount = 0;
            this.FarmStatus = new List<FarmLandState>();
        }

        public FarmInfo()
        {
            this.FarmStatus = new List<FarmLandState>();
        }


        public FarmInfo(JObject o)
        {
            Update(o);
        }



        public void Update(JObject o)
        {

            JToken user = o["user"];
            this.FB = (int)user["FB"];
            this.Exp = (int)user["exp"];
            this.Money = (int)user["money"];
            this.HeadPic = (string)user["headPic"];
            this.Weather = (string)o["weather"]["weatherDesc"];
            this.UserId = user["uId"].ToString();
            this.UserName = (string)user["userName"];

            this.Level = (int)((Math.Sqrt(1 + 4 * Exp / 100) - 1) / 2);
            this.FarmStatus = FarmLandState.GetFarmStatus(o);
        }
    }
}
