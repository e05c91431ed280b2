using System;
using System.Collections.ObjectModel;
using UniversalPatchFinder.model;
using UPFPlugin;


namespace UniversalPatchFinder.Utils
{
    /// <summary>
    /// Our own ObservableCollection to be able to control the sorting and ordering of the items.
    /// This can be usefull to get a lexicographically by default, ordered view over the DomainValues
    /// collection when displaying them in multicolumn.
    /// </summary>
    public class OrderedPatchAttributeDomainValueCollection : MTObservableCollection<PatchAttributeDomainValue>
    {
        /// <summary>
        /// Oordered add. Will switch to the proper type for comparing DomainValues
        /// </summary>
        /// <param name="item"></param>
        public new void Add(PatchAttributeDomainValue item)
        {
            // Get this item attribute type to indentify which value we want to take to sort
            switch (item.Attribute.Type)
            {
                // Each typed case scans for the first element strictly greater than the item and
                // inserts before it, so equal values keep insertion order; no case rejects
                // duplicates.
                case AttributeType.DotNetFloat:
                    {
                        int i;
                        for (i = 0; i < Count; i++)
                        {
                            // FloatValue.Value is read on every element, so all items in this
                            // collection are assumed to share the float type with a value set.
                            // Example: adding 2.5 to [1.0, 3.0] inserts at index 1.
                            if (this[i].FloatValue.Value.CompareTo(item.FloatValue.Value) > 0)
                            {
                                InsertItem(i, item);
                                return;
                            }
                        }
                        break;
                    }
                case AttributeType.DotNetInt:
                    {
                        int i;
                        for (i = 0; i < Count; i++)
                        {
                            if (this[i].IntValue.Value.CompareTo(item.IntValue.Value) > 0)
                            {
                                InsertItem(i, item);
                                return;
                            }
                        }
                        break;
                    }
                case AttributeType.DotNetString:
                    {
                        int i;
                        for (i = 0; i < Count; i++)
                        {
                            // String comparison is culture-sensitive, so the order can differ from
                            // an ordinal sort.
                            if (this[i].StrValue.CompareTo(item.StrValue) > 0)
                            {
                                InsertItem(i, item);
                                return;
                            }
                        }
                        break;
                    }
            }
            // Reached when no element is greater, or when the attribute type has no case; those
            // types simply append in arrival order.
            base.Add(item);
        }
    }
}
