/*
 * Describes one seed type: its id, name, amount, profit, level and timings in seconds. Setting
 * growthCycle stores the first maturing time. It also derives MatureAgain, the regrowth time, by
 * looking up the cycle's whole hours in a fixed table.
 */
namespace Calnorex.Xiaonei.API.Model
{
    public class Seed
    {
        public int seedId { get; set; }
        public string seedName { get; set; }
        public int amount { get; set; }
        public int profit { get; set; }
        public int level { get; set; }


        public int MaturingTime { get; set; }
        public int MatureAgain { get; set; }
        /// <summary>
        /// Only the growthCycle setter writes this, so it always equals the last value given to
        /// growthCycle.
        /// </summary>
        public int FirstTime { get; private set; }

        public int growthCycle
        {
            get
            {
                return this.FirstTime;

            }
            set
            {
                this.FirstTime = value;
                // value / 3600 is integer division into whole hours, so 90000 and 93599 seconds
                // both fall in the 25-hour row. Two seeds share 64 hours and are told apart by
                // seedId, so seedId must be set before growthCycle.
                if (value / 3600 == 64) //各个种子成熟时生长天数不一样，再生时间也不一样
                {
                    // For 64 hours with any other seedId, and for any hour count not listed,
                    // MatureAgain keeps its previous value, which is zero on a new Seed.
                    if (this.seedId == 15)
                        MatureAgain = 93600;
                    if (this.seedId == 23)
                        MatureAgain = 104400;
                }
                else if (value / 3600 == 25)
                {
                    MatureAgain = 36000;
                }
                else if (value / 3600 == 26)
                {
                    MatureAgain = 46800;
                }
                else if (value / 3600 == 40)
                {
                    MatureAgain = 57600;
                }
                else if (value / 3600 == 45)
                {
                    MatureAgain = 64800;
                }
                else if (value / 3600 == 57)
                {
                    MatureAgain = 90000;
                }
                else if (value / 3600 == 60)
                {
                    MatureAgain = 93600;
                }
                else if (value / 3600 == 67)
                {
                    MatureAgain = 100800;
                }
                else if (value / 3600 == 74)
                {
                    MatureAgain = 108000;
                }
                else if (value / 3600 == 63)
                {
                    MatureAgain = 100800;
                }
                else if (value / 3600 == 68)
                {
                    MatureAgain = 104400;
                }
                else if (value / 3600 == 71)
                {
                    MatureAgain = 108000;
                }
                else if (value / 3600 == 70)
                {
                    MatureAgain = 115200;
                }
                else if (value / 3600 == 75)
                {
                    MatureAgain = 111600;
                }
                else if (value / 3600 == 78)
                {
                    MatureAgain = 115200;
                }
                else if (value / 3600 == 76)
                {
                    MatureAgain = 126000;
                }
            }
        }

        public Seed(int seedId, string seedName, int amount, int profit)
        {
            this.seedId = seedId;
            this.seedName = seedName;
            this.amount = amount;
            this.profit = profit;
        }

        /// <summary>
        /// This form leaves profit at zero.
        /// </summary>
        public Seed(int seedId, string seedName, int amount)
        {
            this.seedId = seedId;
            this.seedName = seedName;
            this.amount = amount;
        }
    }
}
