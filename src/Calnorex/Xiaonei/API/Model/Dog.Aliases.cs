namespace Calnorex.Xiaonei.API.Model
{
    public partial class Dog
    {
        /// <summary>
        /// The dog's id under its other name; reads and writes myId.
        /// </summary>
        public string dogId { get { return myId; } set { myId = value; } }

        /// <summary>
        /// The dog's name under its other name; reads and writes myName.
        /// </summary>
        public string dogName { get { return myName; } set { myName = value; } }
    }
}
