using System;

namespace Ozeki
{
    /// <summary>Describes an OzML notification for the API documentation: its name, when it is sent, its category.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class OzA_Api_NotificationDescription : Attribute
    {
        public string Name { get; private set; }
        public string Description { get; private set; }
        public OzApi_CommandCategory Category { get; private set; }

        public OzA_Api_NotificationDescription(string name, string description, OzApi_CommandCategory category)
        {
            Name = name;
            Description = description;
            Category = category;
        }
    }
}
