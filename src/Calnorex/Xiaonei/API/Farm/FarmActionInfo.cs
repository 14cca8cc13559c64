/*
 * Parses the JSON reply to a farm action into its experience gain and direction, leaving exp at
 * zero when the reply has no exp entry.
 */
using Newtonsoft.Json.Linq;

namespace Calnorex.Xiaonei.API.Farm
{
    /// <summary>
    /// 农场操作返回信息
    /// </summary>
    public class FarmActionInfo 
    {
        public int exp { get; set; }
        public string direction { get; set; }
        public FarmActionInfo(string content)
        {
            JObject jo = JObject.Parse(content);
            if (jo["exp"] != null)
                this.exp = (int)jo["exp"];

            this.direction = (string)jo["direction"];
        }
    }

}
