/*
 * Turns the farm's per-plot JSON into typed plot states. GetFarmStatus walks the farmlandStatus
 * array and numbers each plot by its order. Each constructor reads the plot's single-letter fields
 * and looks up the seed name in FarmManager.ServerSeeds when that list is loaded. It then splits
 * the n map into visitors who stole (value 1) and visitors who helped (value 0).
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Calnorex.Xiaonei.API.Farm;

namespace Calnorex.Xiaonei.API.Model
{
    /// <summary>
    /// 土地状态
    /// </summary>
    public class FarmLandState
    {

        public byte Seed { get; private set; }
        public string SeedName { get; private set; }
        public byte TotalRemainProducts { get; private set; }
        public byte TotalProducts { get; private set; }
        public bool HasWeed { get; private set; }
        public bool HasBug { get; private set; }
        public bool HasBigBug { get; private set; }
        public byte BigBugBlood { get; private set; }
        public bool NeedWater { get; private set;}
        public byte Chemist { get; private set; }
        public byte GrowState { get; private set; }
        public int PlantTime { get; private set; }
        public DateTime HarvestTime { get; private set; }
        public byte Position { get; set; }
        public int q { get; private set; }
        public string[] PersonsStolen { get; private set; }

        public byte GrowCycleStage { get; private set; }
        public string[] PersonsHelped { get; private set; }

        public byte LeastHarvestProducts { get; set; }

        /// <summary>
        /// True while the plot holds more than its minimum remainder and this id has not yet stolen
        /// from it. For example, 10 left with a minimum of 8 passes and 8 left fails. The bytes are
        /// promoted to int before subtracting, so a shortfall gives a negative number instead of
        /// wrapping.
        /// </summary>
        public bool CanStole(string id)
        {
            return this.TotalRemainProducts - LeastHarvestProducts > 0 && (!this.PersonsStolen.Contains(id));
        }

        /// <summary>
        /// 是否为空地块
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                return (this.Seed == 0);
            }
        }

        public bool IsRoot
        {
            get
            {
                return GrowState == 7;
            }
        }

        public byte Bug
        {
            get;
            set;
        }

        public byte Weed
        {
            get;
            set;
        }

        /// <summary>
        /// 构造
        /// </summary>
        public FarmLandState(JToken o)
        {
            this.q = (int)o["q"];
            this.Seed = (byte)((int)o["a"]);


            this.GrowState = (byte)((int)o["b"]);
            this.Bug = (byte)((int)o["g"]);
            this.HasBug = this.Bug != 0;
            this.Weed = (byte)((int)o["f"]);
            this.HasWeed = this.Weed != 0;

            // The water field is inverted: 0 means the plot needs water.
            this.NeedWater = ((int)o["h"]) == 0;

            // Compares u as text, so any value other than the literal 0 counts as a big bug.
            this.HasBigBug = !(o["u"].ToString() == "0");
            this.BigBugBlood = (byte)((int)o["t"]);

            this.TotalProducts = (byte)((int)o["k"]);
            this.TotalRemainProducts = (byte)((int)o["m"]);
            this.LeastHarvestProducts = (byte)((int)o["l"]);

            this.Chemist = (byte)((int)o["o"]);

            // SeedName stays null when the seed list is not loaded or has no entry for this seed
            // id.
            if (FarmManager.ServerSeeds != null)
            {
                Seed serverSeed = FarmManager.ServerSeeds.FirstOrDefault(seed => seed.seedId == this.Seed);
                if (serverSeed == null)
                    this.SeedName = null;
                else
                    this.SeedName = serverSeed.seedName;
            }
            // If n is absent or holds something other than properties, the error is swallowed, and
            // any visitor array not yet assigned stays null.
            try
            {
                var stolen = from p in o["n"] where J2I(((JProperty)p).Value) == 1 select ((JProperty)p).Name;
                this.PersonsStolen = stolen.ToArray();
                var helped = from p in o["n"] where J2I(((JProperty)p).Value) == 0 select ((JProperty)p).Name;
                this.PersonsHelped = helped.ToArray();
            }
            catch
            {
            }

        
        }


        public static List<FarmLandState> GetFarmStatus(JToken o)
        {
            List<FarmLandState> states = new List<FarmLandState>();
            // Position is the zero-based index in the array, so the third entry gets 2.
            byte index = 0;

            foreach (JToken jt in o["farmlandStatus"])
            {
                FarmLandState state = new FarmLandState(jt);
                state.Position = index++;
                states.Add(state);
            }
            return states;
        }

        /// <summary>
        /// Strips quotes before converting, so 1 and "1" both read as 1.
        /// </summary>
        static int J2I(JToken jt)
        {
            return Convert.ToInt32(jt.ToString().Replace("\"", string.Empty));
        }
    }

}
