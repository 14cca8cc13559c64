/*
 * Holds one user of the games as plain strings; FarmTask compares Hostid with the account's own
 * id.
 */
namespace Calnorex.Xiaonei.API.Model
{
    /// <summary>
    /// 农场中的人
    /// </summary>
    public class Person
    {
        public string Userid { get; set; }
        public string Univid { get; set; }
        public string Univyear { get; set; }
        public string Hostid { get; set; }
        public string Name { get; set; }
        public string NetWork { get; set; }

        /// <summary>
        /// Returns only Name, so a printed Person shows no ids.
        /// </summary>
        public override string ToString()
        {
            return Name ;
        }
    }
}
