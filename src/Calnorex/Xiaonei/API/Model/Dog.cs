/*
 * Plain record of a friend's dog: its id and name, and its owner's id and name, as filled in by
 * DogManager.GetDogIds.
 */
using System;

namespace Calnorex.Xiaonei.API.Model
{
   public partial class Dog
    {
       /// <summary>
       /// 初始构造
       /// </summary>
       public Dog(String myId, String hostId, String myName, String hostName)
       {
           this.hostId = hostId;
           this.hostName = hostName;
           this.myId = myId;
           this.myName = myName;
       }
       /// <summary>
       /// 默认构造
       /// </summary>
       public Dog()
       {
           this.hostId = null;
           this.hostName = null;
           this.myId = null;
           this.myName = null;
       }
        public string myId { get; set; }
        /// <summary>
        /// FeedDog addresses the feed request with this owner id, not with myId.
        /// </summary>
        public string hostId { get; set; }
        public string myName { get; set; }
        public string hostName { get; set; }

    }
}
