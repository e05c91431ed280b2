/*
 * Keeps one process-wide lookup of patch attributes by numeric id and by name, fed from an ordered
 * collection. Assigning PatchAttributes unhooks the previous list's add and remove events, hooks
 * the new list's and rebuilds both maps from it, after which those events keep the maps in step.
 * UpdateAttribute replaces a single entry in both maps without touching the list. Both maps hold
 * the same objects, so each attribute needs a non-null Id and a Name no other attribute uses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UniversalPatchFinder.Utils;

namespace UniversalPatchFinder.model
{
    public class PatchAttributesCache : ViewModel
    {
        private static PatchAttributesCache instance = new PatchAttributesCache();
        public static PatchAttributesCache Instance { get { return instance; } }


        private Dictionary<long,PatchAttribute> PatchAttributesById = new Dictionary<long,PatchAttribute>();
        private Dictionary<string,PatchAttribute> PatchAttributesByName = new Dictionary<string,PatchAttribute>();


        public void UpdateAttribute(PatchAttribute pa)
        {
            // Id is nullable and a null value could not key the id map.
            if(pa.Id==null)
                throw new Exception("PatchID cannot be null");

            // The same object is stored in both maps. Another attribute already holding pa.Name
            // makes the name Add below throw after the id entry is added. The cached entry is
            // removed under the name it was stored with, which pa may have changed since.
            if (PatchAttributesById.ContainsKey(pa.Id.Value))
            {
                PatchAttributesById.Remove(pa.Id.Value);
                // Matching on Id rather than pa.Name finds the old name entry even after a rename;
                // First throws if no name entry carries that Id.
                PatchAttributesByName.Remove(PatchAttributesByName.First(entry => entry.Value.Id == pa.Id).Key);
            }
                
            PatchAttributesById.Add(pa.Id.Value, pa);
            PatchAttributesByName.Add(pa.Name, pa);
        }

        public bool ContainPatchAttributeName(string name)
        {
            return PatchAttributesByName.ContainsKey(name);
        }

        public PatchAttribute GetPatchAttributeByName(string name)
        {
            if (PatchAttributesByName.ContainsKey(name))
                return PatchAttributesByName[name];

            return null;
        }

        public PatchAttribute GetPatchAttributeById(long id)
        {
            if (PatchAttributesById.ContainsKey(id))
                return PatchAttributesById[id];
            return null;
        }


        private OrderedPatchAttributeCollection patchAttributes;
        /// <summary>
        /// Listeners are notified only after both maps have been rebuilt from the new list.
        /// </summary>
        public OrderedPatchAttributeCollection PatchAttributes { get { return patchAttributes; } set { AttachNewList(value); NotifyPropertyChanged("PatchAttributes"); } }



        private void AttachNewList(OrderedPatchAttributeCollection list)
        {
            // Null only before the first assignment; unhooking stops the old list from still
            // changing the maps.
            if(patchAttributes!=null)
            {
                patchAttributes.OnAddItem -= list_OnAddItem;
                patchAttributes.OnRemoveItem -= list_OnRemoveItem;
            }
            patchAttributes = list;
            patchAttributes.OnAddItem += list_OnAddItem;
            patchAttributes.OnRemoveItem += list_OnRemoveItem;
            fillMaps();
        }

        private void fillMaps()
        {
            // Clearing first also drops entries added through UpdateAttribute that the new list
            // lacks.
            PatchAttributesById.Clear();
            PatchAttributesByName.Clear();
            foreach (PatchAttribute pa in patchAttributes)
            {
                // A repeated id or name in the list makes Add throw, leaving the maps partly
                // filled.
                PatchAttributesById.Add(pa.Id.Value, pa);
                PatchAttributesByName.Add(pa.Name, pa);
            }
        }

        void list_OnRemoveItem(PatchAttribute item)
        {
            PatchAttributesById.Remove(item.Id.Value);
            PatchAttributesByName.Remove(item.Name);
        }

        void list_OnAddItem(PatchAttribute item)
        {
            // An id or name already cached makes Add throw.
            PatchAttributesById.Add(item.Id.Value, item);
            PatchAttributesByName.Add(item.Name, item);
        }
    }
}
