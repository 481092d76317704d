/*
 * Configuration section for the head file whose single property returns the collection of
 * TTecHeadElement entries; these sit directly under the section as addHead elements and are keyed
 * by address.
 */
using System.Configuration;
using System.Xml.Serialization;

namespace VeltaDex.Iris
{
    public sealed class IrisHeadDefinitionConfigurationSection : ConfigurationSection
    {
        #region CTor
        
        public IrisHeadDefinitionConfigurationSection()
        { }

        #endregion
        #region Properties

        [ConfigurationProperty("headProperties", IsDefaultCollection = true)]
        [ConfigurationCollection(typeof(TTecHeadElement), AddItemName = "addHead")]
        public TTecHeadElementCollection HeadProperties
        {
            get { return (TTecHeadElementCollection)this["headProperties"]; }
        }

        #endregion
    }
}
