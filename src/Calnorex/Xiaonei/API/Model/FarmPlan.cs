/*
 * Describes one planned harvest: when it is due, whose plot, which place and seed, and whether the
 * plot is the account's own. FarmTask reads person and place from it.
 */
using System;
using System.Runtime.CompilerServices;
using Calnorex.Xiaonei.API.Farm;
using Calnorex.Xiaonei.API.Model;

namespace Calnorex.Xiaonei.API.Model
{
    public class FarmPlan
    {
        public DateTime time { get ;set; }
        public Person person { get;set; }
        public int place { get;set; }
        public Seed s { get;set; }
        public bool isHost { get; set; }
        public FarmPlan(DateTime time, Person p, int place,Seed seed)
        {
            this.time = time;
            this.person = p;
            this.place = place;
            this.s = seed;
            // The four-argument form treats the plot as a friend's.
            this.isHost = false;
        }
        public FarmPlan(DateTime time, Person p, int place, Seed seed, bool isHost)
        {
            this.time = time;
            this.person = p;
            this.place = place;
            this.s = seed;
            this.isHost = isHost;
        }
        public override string ToString()
        {
            // isHost picks the harvesting wording and otherwise the stealing wording; FarmTask
            // decides by Hostid instead.
            if (this.isHost)
            {
                return string.Format("从{0}的位置{1}上收获{2}", person.Name, place, s.seedName);
            }
            return string.Format("从{0}的位置{1}上偷取{2}", person.Name, place, s.seedName);
        }
    }
}
