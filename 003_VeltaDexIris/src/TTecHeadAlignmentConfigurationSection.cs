/*
 * Maps alignments.config onto .NET configuration classes: a section holds one collection of
 * per-head alignment elements, and each element carries two angles plus two datum child elements.
 * The collection is keyed by name but read by position, so the order of entries in the file
 * decides which head each entry applies to. The four datum coordinates are read and written only
 * as a whole DatumLocation, which the child element builds from, and writes back to, its own
 * attributes.
 */
using System;
using System.Configuration;
using VeltaDex.Head;

namespace VeltaDex.Iris
{
    /// <summary>
    /// The alignment of each head, in alignments.config: addAlignment entries in head address
    /// order, since HeadAlignments[i] is positional.
    /// </summary>
    public sealed class TTecHeadAlignmentConfigurationSection : ConfigurationSection
    {
        /// <summary>
        /// The collection is the section's default collection with addAlignment as the element name
        /// for its entries, so HeadAlignments[i] follows the order of those entries.
        /// </summary>
        [ConfigurationProperty("headAlignments", IsDefaultCollection = true)]
        [ConfigurationCollection(typeof(TTecHeadAlignment), AddItemName = "addAlignment")]
        public TTecHeadAlignmentCollection HeadAlignments
        {
            get { return (TTecHeadAlignmentCollection)this["headAlignments"]; }
        }
    }

    public sealed class TTecHeadAlignmentCollection : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement()
        {
            return new TTecHeadAlignment();
        }

        /// <summary>
        /// Name is the map key, so each head's entry needs a distinct name; a repeated name is
        /// treated as a duplicate key when the collection loads.
        /// </summary>
        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((TTecHeadAlignment)element).Name;
        }

        public override ConfigurationElementCollectionType CollectionType
        {
            // AddRemoveClearMap lets the file use add, remove and clear entries, and a remove or
            // clear changes which entries remain and so shifts every later position.
            get { return ConfigurationElementCollectionType.AddRemoveClearMap; }
        }

        /// <summary>
        /// index is a position among the entries that remain after loading, counted from 0; it is
        /// not the name key.
        /// </summary>
        public TTecHeadAlignment this[int index]
        {
            get { return (TTecHeadAlignment)BaseGet(index); }
        }
    }

    /// <summary>
    /// A head's saber angles and its datum printing forward and in reverse, in inches.
    /// </summary>
    public sealed class TTecHeadAlignment : ConfigurationElement
    {
        [ConfigurationProperty("name", IsRequired = true, IsKey = true)]
        public String Name
        {
            get { return (string)this["name"]; }
            set { this["name"] = value; }
        }

        /// <summary>
        /// An absent angle or reverseAngle attribute reads as 0.0.
        /// </summary>
        [ConfigurationProperty("angle", DefaultValue = 0.0)]
        public Double Angle
        {
            get { return (double)this["angle"]; }
            set { this["angle"] = value; }
        }

        [ConfigurationProperty("reverseAngle", DefaultValue = 0.0)]
        public Double ReverseAngle
        {
            get { return (double)this["reverseAngle"]; }
            set { this["reverseAngle"] = value; }
        }

        /// <summary>
        /// If the forwardHeadDatum child element is absent, the configuration system supplies an
        /// empty element, so all four of its coordinates read as 0.0.
        /// </summary>
        [ConfigurationProperty("forwardHeadDatum")]
        public TTecHeadDatumElement ForwardDatumElement
        {
            get { return (TTecHeadDatumElement)this["forwardHeadDatum"]; }
        }

        [ConfigurationProperty("reverseHeadDatum")]
        public TTecHeadDatumElement ReverseDatumElement
        {
            get { return (TTecHeadDatumElement)this["reverseHeadDatum"]; }
        }

        /// <summary>
        /// Each get builds a fresh DatumLocation, so changing the returned value does not touch the
        /// configuration; only assigning through this setter writes it.
        /// </summary>
        public DatumLocation ForwardHeadDatum
        {
            get { return ForwardDatumElement.Datum; }
            set { ForwardDatumElement.Datum = value; }
        }

        public DatumLocation ReverseHeadDatum
        {
            get { return ReverseDatumElement.Datum; }
            set { ReverseDatumElement.Datum = value; }
        }
    }

    public sealed class TTecHeadDatumElement : ConfigurationElement
    {
        [ConfigurationProperty("xForward", DefaultValue = 0.0)]
        public Double XForward { get { return (double)this["xForward"]; } }

        [ConfigurationProperty("xReverse", DefaultValue = 0.0)]
        public Double XReverse { get { return (double)this["xReverse"]; } }

        [ConfigurationProperty("yForward", DefaultValue = 0.0)]
        public Double YForward { get { return (double)this["yForward"]; } }

        [ConfigurationProperty("yReverse", DefaultValue = 0.0)]
        public Double YReverse { get { return (double)this["yReverse"]; } }

        public DatumLocation Datum
        {
            // A new DatumLocation is created on every read, copied from the four attributes.
            get { return new DatumLocation { XForward = XForward, XReverse = XReverse, YForward = YForward, YReverse = YReverse }; }
            // The coordinate properties have no setters, so this setter is the only way the code
            // writes them, and it always overwrites all four together.
            set
            {
                this["xForward"] = value.XForward;
                this["xReverse"] = value.XReverse;
                this["yForward"] = value.YForward;
                this["yReverse"] = value.YReverse;
            }
        }
    }
}
