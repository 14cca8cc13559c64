using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using Calnorex.Xiaonei.API.Model;
namespace Calnorex.Xiaonei.API.DogPet
{
    public class DogManager
    {
        public Account Acct { get; private set; }

        public List<Model.Dog> Dogs { get; private set; }

        public DogManager(Account account)
        {
            this.Acct = account;
            this.Dogs = new List<Model.Dog>();
        }

        /// <summary>
        /// 获取所有饿了的狗狗的ID构造为Dog类存在Dogs里
        /// </summary>
        public void GetDogIds()
        {
            string json = Acct.Visit(Global.URL_DOG_GETDOGS + Acct.info.Hostid);
            // Cutting at the text between objects, instead of parsing the JSON, leaves one dog's
            // fields in each piece.
            string[] dogEntries = json.Replace("},{", "#").Split('#');
            // Each call refills Dogs, so a second call lists only the dogs still hungry.
            Dogs.Clear();
            for (int i = 0; i < dogEntries.Length; i++)
            {
                if (dogEntries[i].IndexOf("\"dog_hungry\":true") != -1)
                {
                    // Ids are matched by exact length: seven digits for the dog and nine for the
                    // owner. A failed match yields an empty string.
                    Regex idRegex = new Regex("dog_id\":([\\d]{7})");
                    Match id = idRegex.Match(dogEntries[i]);
                    Regex ownerIdRegex = new Regex("owner_id\":([\\d]{9})");
                    Match ownerId = ownerIdRegex.Match(dogEntries[i]);

                    Regex nameRegex = new Regex("dog_name\":\"([\\S]+?)\"");
                    Match name = nameRegex.Match(dogEntries[i]);

                    Regex ownerNameRegex = new Regex("owner_name\":\"([\\S]+?)\"");
                    Match ownerName = ownerNameRegex.Match(dogEntries[i]);

                    Dogs.Add(new Model.Dog(id.Groups[1].Value, ownerId.Groups[1].Value, U2S(name.Groups[1].Value), U2S(ownerName.Groups[1].Value)));
                }
            }
        }

        /// <summary>
        /// 饲养狗狗
        /// </summary>
        /// <param name="dog">要喂的狗狗，它存储的有狗狗的ID、拥有者的ID....</param>
        public string FeedDog(Model.Dog dog)
        {
            // Only the owner's id goes into the request; the dog's own id is not sent.
            return Acct.Visit("http://mapp.xiaonei.com/petdog/frienddoghandle.do?op=feed&friendid=" + dog.hostId + "&key=YOUR_APP_KEY");
        }

        /// <summary>
        /// 把Unicode编码转化为普通编码
        /// </summary>
        public static string U2S(string Unicode)
        {
            string result;
            MatchCollection mc = Regex.Matches(Unicode, @"([\w]+)|(\\u([\w]{4}))");
            if (mc != null && mc.Count > 0)
            {
                StringBuilder sb = new StringBuilder();
                foreach (Match m in mc)
                {
                    string token = m.Value;
                    if (token.StartsWith(@"\u"))
                    {
                        string hex = token.Substring(2);
                        byte[] code = new byte[2];
                        int high = Convert.ToInt32(hex.Substring(0, 2), 16);
                        int low = Convert.ToInt32(hex.Substring(2), 16);
                        code[0] = (byte)low;
                        code[1] = (byte)high;
                        sb.Append(Encoding.Unicode.GetString(code));
                    }
                    else
                    {
                        sb.Append(token);
                    }
                }
                result = sb.ToString();
            }
            else
            {
                // With no tokens at all, the input is returned unchanged.
                result = Unicode;
            }
            return result;
        }



    }
}
