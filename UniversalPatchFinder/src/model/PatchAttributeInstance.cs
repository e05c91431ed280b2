/*
 * Holds one patch's value for one attribute, either as the id of one of the attribute's domain
 * values or as text converted to a typed field by the attribute's type. Reading Value returns the
 * domain value's text when an id is set, and the stored text otherwise. Writing Value, which is
 * refused for domain-value attributes, clears the id and passes through TypedEntity, which calls
 * UpdateValue to fill the typed field before storing the text. BoolValue writes its text through
 * Value. DateValue writes the text field directly.
 */
using System;
using System.Globalization;
using UPFPlugin;
using UniversalPatchFinder.Database;

namespace UniversalPatchFinder.model
{
    public class PatchAttributeInstance : TypedEntity
    {
        /********** DATA MODEL **********/

        private LibraryPatch libraryPatch = null;
        private long? domainValueId = null;
        private bool? boolValue = null;
        protected DateTime? dateValue = null;

        public LibraryPatch LibraryPatch
        {
            get { return this.libraryPatch; }
            set { this.libraryPatch = value; NotifyPropertyChanged("LibraryPatch"); }
        }

        public override string ToString()
        {
            // Reads Value, so an id unknown to the attribute makes this throw.
            return "PAI " + Id + " " + this.Attribute.Name + "=" + Value;
        }

        public long? DomainValueId
        {
            get { return this.domainValueId; }
            set
            {
                if (value.HasValue)
                {
                    // The id is stored only once the lookup succeeds, so an unknown id is refused
                    // and the instance keeps its previous one.
                    PatchAttributeDomainValue pav = Attribute.GetPatchAttributeDomainValueById(value.Value);
                    if (pav == null)
                        throw new Exception("PatchAttributeDomainValue " + value.Value + " not set in attribute !");
                }
                this.domainValueId = value;
            }
        }

        /// <summary>
        /// Parses the text into the field matching the attribute type. A parse failure throws
        /// before the base setter stores the text.
        /// </summary>
        public override void UpdateValue(string value)
        {
            switch (this.Attribute.Type)
            {
                case AttributeType.STRING:
                    strValue = value;
                    break;
                case AttributeType.INT:
                    intValue = long.Parse(value);
                    break;
                case AttributeType.FLOAT:
                    floatValue = double.Parse(value.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
                    break;
                case AttributeType.DATE:
                    // ValueToDate sets DateValue, which writes the formatted text. The base setter
                    // then overwrites it with the caller's text, so "now" stays as the text while
                    // DateValue holds the current time.
                    ValueToDate(value);
                    break;
                case AttributeType.BOOL:
                    // bool.Parse accepts only "true" or "false" in any case, not "yes" or "1".
                    boolValue = bool.Parse(value);
                    break;
            }
        }

        protected void ValueToDate(String value)
        {
            // "now" is matched in any case. Any other text must fit the exact layout or a
            // FormatException is thrown.
            if (value.ToLower() == "now")
            {
                this.DateValue = DateTime.Now;
            }
            else
            {
                this.DateValue = DateTime.ParseExact(value, "yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture); 
            }
        }

        public override string Value
        {
            get { 
                if (domainValueId.HasValue)
                {
                    PatchAttributeDomainValue pav = Attribute.GetPatchAttributeDomainValueById(domainValueId.Value);
                    if (pav == null)
                        throw new Exception("PatchAttributeDomainValue " + domainValueId.Value + " not set in attribute !");
                    else
                        return pav.Value;
                }
                else
                    return base.Value; 
            }
            set
            {
                // Clearing the id makes the getter return the base text from now on.
                if (this.Attribute.UseDomainValues)
                    throw new Exception("This setter cannot be used when attribuet use domain values");

                this.domainValueId = null;
                base.Value = value;
            }
        }

        public bool? BoolValue
        {
            get { return boolValue; }
            // The text written is "True" or "False", which UpdateValue parses back.
            set { boolValue = value; this.Value = value?.ToString(); }
        }

        public DateTime? DateValue
        {
            get { return dateValue; }
            // This setter bypasses the Value setter, so no parsing happens. A null date formats as
            // an empty string.
            set { dateValue = value; this.value = string.Format(CultureInfo.InvariantCulture, "{0:yyyy/MM/dd HH:mm:ss}", value); this.NotifyPropertyChanged("Value"); }
        }
    }
}
