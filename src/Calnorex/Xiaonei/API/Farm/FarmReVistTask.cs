/*
 * Repeating farm chore: each run tends the account's own land, then helps friends, then schedules
 * a new copy of itself under the same name at this task's InvokeTime.
 */
using System;

using Calnorex.Xiaonei.API.Model;
using Calnorex.Xiaonei.API.Farm;
using Calnorex.Tasks;
using Newtonsoft.Json;


namespace Calnorex.Xiaonei.API.Farm
{
    /// <summary>
    /// 农场中重复运行的照料任务
    /// </summary>
    public class FarmReVistTask : Task
    {
        FarmManager manager;
        public FarmReVistTask(FarmManager fm,DateTime ReVisitTime,string name):base(ReVisitTime ,name)
        {
            this.manager = fm;
        }

        protected override void InvokeMethod()
        {
            this.manager.TakeCareOfMyLand();

            this.manager.HelpFriend();

            FarmReVistTask task =new FarmReVistTask(this.manager,this.InvokeTime,this.Name);

            manager.Sheduler.AddTask(task);
        }


    }
}
