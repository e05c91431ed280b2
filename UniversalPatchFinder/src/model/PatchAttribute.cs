using UniversalPatchFinder.Utils;
using UPFPlugin;

namespace UniversalPatchFinder.model
{
    /// <summary>
    /// A kind of tag: its name, the type of its values and, when it uses domain values, the values
    /// it allows.
    /// </summary>
    public class PatchAttribute : Entity
    {
        private string name;
        private AttributeType type;
        private bool useDomainValues;
        private OrderedPatchAttributeDomainValueCollection domainValues = new OrderedPatchAttributeDomainValueCollection();

        public string Name
        {
            get { return this.name; }
            set { this.name = value; NotifyPropertyChanged("Name"); }
        }

        public AttributeType Type
        {
            get { return this.type; }
            set { this.type = value; NotifyPropertyChanged("Type"); }
        }

        public bool UseDomainValues
        {
            get { return this.useDomainValues; }
            set { this.useDomainValues = value; NotifyPropertyChanged("UseDomainValues"); }
        }

        public OrderedPatchAttributeDomainValueCollection DomainValues
        {
            get { return this.domainValues; }
        }

        /// <summary>
        /// The column of PatchAttributeInstance and PatchAttributeDomainValue that search filters
        /// compare: the text for strings, else the number (dates as file times, booleans as 0/1).
        /// </summary>
        public string SqlColumnValue
        {
            get { return this.type == AttributeType.STRING ? "Value" : "NumericValue"; }
        }

        public PatchAttributeDomainValue GetPatchAttributeDomainValueById(long id)
        {
            foreach (PatchAttributeDomainValue domainValue in domainValues)
            {
                if (domainValue.Id == id)
                    return domainValue;
            }
            return null;
        }
    }
}
