using System;

namespace VeltaDex.Global
{
    /// <summary>
    /// A text for a person describing an enum value.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class EnumValueDescription : Attribute
    {
        public EnumValueDescription(string description)
        {
            Description = description;
        }

        public string Description { get; private set; }
    }
}
