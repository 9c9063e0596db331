/*
 * Marks a property with the key name CommandBase uses when writing that property to AMF or JSON.
 */
using System;

namespace ServerSide.Commands
{
    [AttributeUsage(AttributeTargets.All)]
    public class AmfProperty : Attribute
    {
        public AmfProperty(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}
