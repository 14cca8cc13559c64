/*
 * Small data holders: CommonItem pairs a name with a value, such as a friend and id from
 * GetFriendPetIDs, and shows its Name when converted to text. HasGetEventArgs carries one message
 * string.
 */
using System;

namespace Calnorex.Xiaonei.API.Model
{
    public class CommonItem
    {
        public string Name { get; set; }
        public string Value { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }

    public class HasGetEventArgs : EventArgs
    {
        public string message { get; set; }

        public HasGetEventArgs(string message)
        {
            this.message = message;
        }
    }
}
