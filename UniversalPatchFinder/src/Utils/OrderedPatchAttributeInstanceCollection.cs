using System;
using System.Collections.ObjectModel;
using UniversalPatchFinder.model;
using UPFPlugin;


namespace UniversalPatchFinder.Utils
{
    /// <summary>
    /// Our own ObservableCollection to be able to control the sorting and ordering of the items.
    /// This can be usefull to get a lexicographically by default, ordered view over the Attributes
    /// collection when displaying in multicolumn.
    /// </summary>
    public class OrderedPatchAttributeInstanceCollection : MTObservableCollection<PatchAttributeInstance>
    {
        /// <summary>
        /// Oordered add.
        /// </summary>
        /// <param name="item"></param>
        public new void Add(PatchAttributeInstance item)
        {
            // Ordering is by attribute name, then by value within the same name.
            for (int i = 0; i < Count; i++)
            {
                int compRes = this[i].Attribute.Name.CompareTo(item.Attribute.Name);

                if (compRes > 0)
                {
                    InsertItem(i, item);
                    return;
                }
                else if (compRes == 0)
                {
                    // Equal name and equal value is refused; the == on Value decides what counts
                    // as equal.
                    if (this[i].Value == item.Value)
                    {
                        throw new Exception("Can't add duplicate");
                    }
                    // For the same name, insert before the first instance with a greater value;
                    // otherwise keep scanning past it.
                    compRes = this[i].Value.CompareTo(item.Value);
                    if (compRes > 0)
                    {
                        InsertItem(i, item);
                        return;
                    }
                }
            }
            // Appends when every existing element sorts before or equal to the item.
            base.Add(item);
        }

        /// <summary>
        /// The tag that holds the given domain value, or null.
        /// </summary>
        public PatchAttributeInstance GetPatchAttributeInstance(PatchAttributeDomainValue domainValue)
        {
            foreach (PatchAttributeInstance instance in this)
            {
                if (instance.DomainValueId == domainValue.Id)
                    return instance;
            }
            return null;
        }
    }
}
