/*
 * Attribute that holds one configuration key string, supplied through its constructor and read
 * back through Name.
 */
using System;

namespace CyvaRix.Config
{
    public class ConfigName : Attribute
    {
        public string Name
        {
            get;
            set;
        }

        public ConfigName(string name)
        {
            Name = name;
        }
    }
}
