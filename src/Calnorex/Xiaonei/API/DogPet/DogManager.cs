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
            string DOGids = Acct.Visit("http://dog.xiaonei.com/hall.do?method=friendsJSON&id=" + Acct.info.Hostid);
            // Cutting at the text between objects, instead of parsing the JSON, leaves one dog's
            // fields in each piece.
            string[] HUngryDOG = DOGids.Replace("},{", "#").Split('#');
            // Each call refills Dogs, so a second call lists only the dogs still hungry.
            Dogs.Clear();
            for (int i = 0; i < HUngryDOG.Length; i++)
            {
                if (HUngryDOG[i].IndexOf("\"dog_hungry\":true") != -1)
                {
                    // Ids are matched by exact length: seven digits for the dog and nine for the
                    // owner. A failed match yields an empty string.
                    Regex reg1 = new Regex("dog_id\":([\\d]{7})");
                    Match g1 = reg1.Match(HUngryDOG[i]);
                    Regex reg3 = new Regex("owner_id\":([\\d]{9})");
                    Match g3 = reg3.Match(HUngryDOG[i]);

                    Regex reg4 = new Regex("dog_name\":\"([\\S]+?)\"");
                    Match g4 = reg4.Match(HUngryDOG[i]);

                    Regex reg5 = new Regex("owner_name\":\"([\\S]+?)\"");
                    Match g5 = reg5.Match(HUngryDOG[i]);

                    Dogs.Add(new Model.Dog(g1.Groups[1].Value, g3.Groups[1].Value, DogManager.U2S(g4.Groups[1].Value), DogManager.U2S(g5.Groups[1].Value)));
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
            String str = Acct.Visit("http://mapp.xiaonei.com/petdog/frienddoghandle.do?op=feed&friendid=" + dog.hostId + "&key=YOUR_APP_KEY");
            return str;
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
                    string v = m.Value;
                    if (v.StartsWith(@"\u"))
                    {
                        string w = v.Substring(2);
                        byte[] code = new byte[2];
                        int a = Convert.ToInt32(w.Substring(0, 2), 16);
                        int b = Convert.ToInt32(w.Substring(2), 16);
                        code[0] = (byte)b;
                        code[1] = (byte)a;
                        sb.Append(Encoding.Unicode.GetString(code));
                    }
                    else
                    {
                        sb.Append(v);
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
