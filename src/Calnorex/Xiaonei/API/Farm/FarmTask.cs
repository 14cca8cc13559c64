/*
 * Runs one scheduled harvest for the FarmPlan held in param. If the plan's plot belongs to the
 * logged-in account, it requests a harvest. Otherwise it requests a scrounge from the friend's
 * plot. Either way the JSON reply is parsed, and a positive harvest count is reported through
 * MessageUpdated.
 */
using System;

using Calnorex.Xiaonei.API.Model;
using Calnorex.Xiaonei.API.Farm;
using Calnorex.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Calnorex.Xiaonei.API.Farm
{
    /// <summary>
    /// 农场中重要的计划任务
    /// </summary>
    public class FarmTask : Task
    {
        public event EventHandler<CommonEventArgs<string>> MessageUpdated;

        FarmManager fm;
        /// <summary>
        /// Must hold a FarmPlan before the task runs, because InvokeMethod casts it without
        /// checking the type.
        /// </summary>
        public object param;

        public FarmTask(FarmManager fm, DateTime time, string name)
            : base(time, name)
        {
            this.fm = fm;
        }


        /// <summary>
        /// Reads a JSON value as an int whether the server sent a number or a quoted string, so
        /// both 5 and "5" give 5.
        /// </summary>
        static int J2I(JToken jt)
        {
            return Convert.ToInt32(jt.ToString().Replace("\"", string.Empty)); 
        }

        protected override void InvokeMethod()
        {
            FarmPlan plan =(FarmPlan) this.param;

            // The plot is the account's own, so it is harvested rather than scrounged.
            if (plan.person.Hostid == fm.Acct.info.Hostid)
            {
                string content = fm.RequestAction("farmlandstatus", "harvest", "ownerId=" + plan.person.Hostid + "&place=" + plan.place);
                JObject reply = JObject.Parse(content);
                if (J2I(reply["harvest"]) > 0)
                {
                    if (this.MessageUpdated != null)
                        this.MessageUpdated(this, new CommonEventArgs<string>(string.Format("[计划任务] 从位置{0}上收获{1}个果实",plan.place,J2I(reply["harvest"]))));
                }
                return;
            }
            else
            {
                string content = fm.RequestAction("farmlandstatus", "scrounge", "ownerId=" + plan.person.Hostid + "&place=" + plan.place);
                JObject reply = JObject.Parse(content);
                if (J2I(reply["harvest"]) > 0)
                {
                    if (this.MessageUpdated != null)
                        this.MessageUpdated(this, new CommonEventArgs<string>(string.Format("[计划任务] 从{0}的位置{1}上偷取{2}个果实", plan.person.Name, plan.place,J2I(reply["harvest"] ) )));
                }
            }
        }
    }
}
