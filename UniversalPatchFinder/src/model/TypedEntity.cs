using System;
using UniversalPatchFinder.Database;
using UPFPlugin;

namespace UniversalPatchFinder.model
{
    public abstract class TypedEntity : Entity
    {
        private PatchAttribute attribute = null;
        protected string value = null;
        protected string strValue = null;
        protected long? intValue = null;
        protected double? floatValue = null;

        /// <summary>
        /// Parses the text into the typed field matching the attribute type; throws on text that
        /// cannot be converted.
        /// </summary>
        public abstract void UpdateValue(string value);

        public PatchAttribute Attribute
        {
            get { return this.attribute; }
            set { this.attribute = value; NotifyPropertyChanged("Attribute"); }
        }


        public virtual String Value
        {
            get { return this.value; }
            // UpdateValue runs first, so a value that cannot be converted throws before the stored
            // text or notification changes; null clears the text and is not converted.
            set {
                if (value != null)
                    UpdateValue(value);
                this.value = value;
                NotifyPropertyChanged("Value");
            }
        }

        public string StrValue
        {
            get { return strValue; }
            // Each typed setter also writes the text form through Value, which converts it again
            // to keep the typed field and text consistent; null clears the text.
            set { strValue = value; Value = value?.ToString(); }
        }

        public long? IntValue
        {
            get { return intValue; }
            set { intValue = value; Value = value?.ToString(); }
        }

        public double? FloatValue
        {
            get { return floatValue; }
            set { floatValue = value; Value = value?.ToString(); }
        }


    }
}
