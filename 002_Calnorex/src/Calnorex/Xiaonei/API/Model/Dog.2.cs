namespace Calnorex.Xiaonei.API.Model
{
    public class Dog
    {
        public string dogId { get; set; }

        public string hostId { get; set; }

        public string dogName { get; set; }

        public string hostName { get; set; }

        public Dog(string hostId, string dogId, string dogName, string hostName)
        {
            this.hostId = hostId;
            this.dogId = dogId;
            this.dogName = dogName;
            this.hostName = hostName;
        }
    }
}
