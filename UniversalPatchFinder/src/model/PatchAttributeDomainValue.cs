using System;
using System.Globalization;
using UPFPlugin;

namespace UniversalPatchFinder.model
{
    /// <summary>
    /// One of the values an attribute with domain values allows.
    /// </summary>
    public class PatchAttributeDomainValue : TypedEntity
    {
        /// <summary>
        /// Dates and booleans are kept in the integer as the database compares them: file times and
        /// 0/1.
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
                    floatValue = double.Parse(value.Replace(',', '.'), CultureInfo.InvariantCulture);
                    break;
                case AttributeType.DATE:
                    intValue = DateTime.ParseExact(value, "yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture).ToFileTimeUtc();
                    break;
                case AttributeType.BOOL:
                    intValue = bool.Parse(value) ? 1 : 0;
                    break;
            }
        }
    }
}
