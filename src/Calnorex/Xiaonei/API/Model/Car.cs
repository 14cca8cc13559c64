/*
 * Holds one of the account's cars as read from the car list: its name, the id used to park and
 * sell it, and the name of whoever's spot it occupies.
 */
namespace Calnorex.Xiaonei.API.Model
{
    /// <summary>
    /// 停车
    /// </summary>
    public class Car
    {
        //汽车名称
        public string CarName { get; set; }
        //汽车ID
        public string CarID { get; set; }

        public string HostName { get; set; }

        public Car(string CarName,string CarID,string HostName)
        {
            this.CarName = CarName;
            this.CarID = CarID;
            this.HostName = HostName;
        }

        public override string ToString()
        {
            return CarName;
        }

    }
}
