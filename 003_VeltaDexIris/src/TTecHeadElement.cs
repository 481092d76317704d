/*
 * Defines one printhead entry of the head definition collection, along with the collection that
 * holds these entries. Each TTecHeadElement keeps its persisted attributes in the base element's
 * keyed storage, with address as its unique key. The collection maps each element to its address
 * through GetElementKey, so lookup, replacement and removal by number all go by address. The
 * string indexer instead scans the entries for a name match, ignoring case.
 */
using System;
using System.Configuration;
using System.Xml.Serialization;

namespace VeltaDex.Iris
{
    public sealed class TTecHeadElement : ConfigurationElement
    {
        #region Fields

        /// <summary>
        /// These plain fields hold values computed at run time; the configuration system persists
        /// only the ConfigurationProperty attributes below.
        /// </summary>
        [XmlIgnore]
        public double CalculatedVoltage;
        [XmlIgnore]
        public double CurrentThermalCompensation;

        #endregion
        #region CTor

        public TTecHeadElement()
        { }

        /// <summary>
        /// Sets only the key; the other properties keep their defaults until assigned.
        /// </summary>
        public TTecHeadElement(int address)
        {
            Address = address;
        }

        #endregion
        #region Properties

        [ConfigurationProperty("address", IsRequired = true, IsKey = true)]
        public Int32 Address
        {
            get { return (int)this["address"]; }
            set { this["address"] = value; }
        }

        [ConfigurationProperty("active", DefaultValue = true, IsRequired = false)]
        public Boolean Active
        {
            get { return (bool)this["active"]; }
            set { this["active"] = value; }
        }

        [ConfigurationProperty("rowIndex", DefaultValue = 0, IsRequired = false)]
        public Int32 RowIndex
        {
            get { return (int)this["rowIndex"]; }
            set { this["rowIndex"] = value; }
        }

        [ConfigurationProperty("headName", IsRequired = false)]
        public String Name
        {
            get { return (string)this["headName"]; }
            set { this["headName"] = value; }
        }

        [ConfigurationProperty("color", IsRequired = false)]
        public String Color
        {
            get { return (string)this["color"]; }
            set { this["color"] = value; }
        }

        [ConfigurationProperty("coupleNumber", IsRequired = false)]
        public String CoupleNumber
        {
            get { return (string)this["coupleNumber"]; }
            set { this["coupleNumber"] = value; }
        }

        [ConfigurationProperty("serialNumber", IsRequired = false)]
        public String SerialNumber
        {
            get { return (string)this["serialNumber"]; }
            set { this["serialNumber"] = value; }
        }

        [ConfigurationProperty("drivingVoltageAL", IsRequired = false)]
        public Int32 DrivingVoltageAL
        {
            get { return (int)this["drivingVoltageAL"]; }
            set { this["drivingVoltageAL"] = value; }
        }

        [ConfigurationProperty("fireVoltage7Drop", IsRequired = false)]
        public double FireVoltage7Drop
        {
            get { return (double)this["fireVoltage7Drop"]; }
            set { this["fireVoltage7Drop"] = value; }
        }

        [ConfigurationProperty("fireVoltage2Drop", IsRequired = false)]
        public double FireVoltage2Drop
        {
            get { return (double)this["fireVoltage2Drop"]; }
            set { this["fireVoltage2Drop"] = value; }
        }

        [ConfigurationProperty("fireVoltage1Drop", IsRequired = false)]
        public double FireVoltage1Drop
        {
            get { return (double)this["fireVoltage1Drop"]; }
            set { this["fireVoltage1Drop"] = value; }
        }

        [ConfigurationProperty("fireVoltageAdjustment", IsRequired = false, DefaultValue = 0.0D)]
        public double FireVoltageAdjustment
        {
            get { return (double)this["fireVoltageAdjustment"]; }
            set { this["fireVoltageAdjustment"] = value; }
        }
        #endregion
    }

    public sealed class TTecHeadElementCollection : ConfigurationElementCollection
    {
        #region CTor

        public TTecHeadElementCollection()
        {}

        #endregion
        #region Methods

        /// <summary>
        /// The configuration system calls this for each addHead entry it reads from the file.
        /// </summary>
        protected override ConfigurationElement CreateNewElement()
        {
            return new TTecHeadElement();
        }

        /// <summary>
        /// Address is the key, so the base collection treats entries with equal addresses as the
        /// same item.
        /// </summary>
        protected override Object GetElementKey(ConfigurationElement persistElement)
        {
            return ((TTecHeadElement)persistElement).Address;
        }
        #endregion
        #region Indexers
        public int IndexOf(TTecHeadElement persistElement)
        {
            return BaseIndexOf(persistElement);
        }

        public void Add(TTecHeadElement persistElement)
        {
            BaseAdd(persistElement);
        }

        public void Remove(TTecHeadElement persistElement)
        {
            // Checks membership first, so an element that is not in the collection is skipped;
            // otherwise it removes the element by its address key.
            if (BaseIndexOf(persistElement) >= 0)
                BaseRemove(persistElement.Address);
        }

        public void Remove(Int32 address)
        {
            BaseRemove(address);
        }

        /// <summary>
        /// RemoveAt takes a position in the collection, unlike Remove(Int32), which takes an
        /// address.
        /// </summary>
        public void RemoveAt(Int32 index)
        {
            BaseRemoveAt(index);
        }

        public void Clear()
        {
            BaseClear();
        }

        #endregion
        #region Properties

        /// <summary>
        /// AddRemoveClearMap lets the file use add, remove and clear elements; the add element is
        /// named addHead by the attribute on the section property.
        /// </summary>
        public override ConfigurationElementCollectionType CollectionType
        {
            get { return ConfigurationElementCollectionType.AddRemoveClearMap; }
        }

        public TTecHeadElement this[Int32 address]
        {
            // The address is the element key, not a position in the collection.
            get { return (TTecHeadElement)BaseGet((Object)address); }

            // Removes any element stored under this address, then adds value under its own
            // Address. For example, setting this[3] to an element with Address 5 removes entry 3
            // and stores the element under 5.
            set
            {
                if (BaseGet((Object)address) != null)
                    Remove(address);
                BaseAdd(value);
            }
        }

        /// <summary>
        /// The new modifier hides the base class's string indexer. Both names are lowercased before
        /// comparing, so "Cyan" finds "cyan"; the first match wins, and a name with no match
        /// returns null.
        /// </summary>
        public new TTecHeadElement this[String headName]
        {
            get 
            {
                foreach (TTecHeadElement headelement in this)
                    if (headelement.Name.ToLower() == headName.ToLower())
                        return headelement;

                return null; 
            }

            // Finds the first entry whose name matches and replaces it through the address
            // indexer, so the stored entry takes value's address. If no name matches, nothing is
            // added.
            set
            {
                foreach (TTecHeadElement headelement in this)
                    if (headelement.Name.ToLower() == headName.ToLower())
                    {
                        this[headelement.Address] = value;
                        break;
                    }
            }
        }
        #endregion
    }
}
