/*
 * Pairs a parking spot id, scraped from a friend's park page, with the friend who owns it; ParkCar
 * needs both.
 */
namespace Calnorex.Xiaonei.API.Model
{
    /// <summary>
    /// 车位
    /// </summary>
    public class Pos
    {
        /// <summary>
        /// 位置所属的人
        /// </summary>
        public Person Host { get; set; }
        /// <summary>
        /// 位置的编号
        /// </summary>
        public string PosID { get; set; }

        public Pos(Person Host, string PosID)
        {
            this.Host = Host;
            this.PosID = PosID;
        }
    }
}
