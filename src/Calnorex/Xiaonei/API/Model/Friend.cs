/*
 * A Person with an added Category, the element type FriendManager builds and writes to XML.
 */
namespace Calnorex.Xiaonei.API.Model
{
    public class Friend : Person
    {
        public string Category { get; set; }
    }
}
