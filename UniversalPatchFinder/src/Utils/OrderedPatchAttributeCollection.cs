using System;
using System.Collections.Generic;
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
    public class OrderedPatchAttributeCollection : MTObservableCollection<PatchAttribute>
    {

        public OrderedPatchAttributeCollection()
            : base()
        {
        }

        /// <summary>
        /// Items passed here are copied in their given order and are neither sorted nor checked for
        /// duplicates.
        /// </summary>
        public OrderedPatchAttributeCollection(IEnumerable<PatchAttribute> collection)
            : base(collection)
        {
        }

        public OrderedPatchAttributeCollection(List<PatchAttribute> list)
            : base(list)
        {
        }

        /// <summary>
        /// Oordered add.
        /// </summary>
        /// <param name="item"></param>
        public new void Add(PatchAttribute item)
        {
            for (int i = 0; i < Count; i++)
            {
                // Names are unique in this collection: an equal name throws, so the list stays
                // strictly ascending by name.
                int compRes = this[i].Name.CompareTo(item.Name);

                if (compRes > 0)
                {
                    InsertItem(i, item);
                    return;
                }
                else if (compRes == 0)
                {
                    // Only Add enforces this; items given to the constructors are not checked.
                    throw new Exception("Can't add duplicate");
                }
            }
            base.Add(item);
        }
    }
}
