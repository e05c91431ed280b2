/*
 * Adds and inserts both pass through InsertItem, which raises OnAddItem with the item after the
 * base class has stored it and raised its own change event. RemoveItem reads the item before
 * removing it and raises OnRemoveItem afterwards. Clear and replacing an item by index raise
 * neither event.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace UniversalPatchFinder.Utils
{
    /// <summary>
    /// An ObservableCollection that also tells which item was added or removed.
    /// </summary>
    public class MTObservableCollection<T> : ObservableCollection<T>
    {
        public event Action<T> OnAddItem;
        public event Action<T> OnRemoveItem;

        public MTObservableCollection()
            : base()
        {
        }

        public MTObservableCollection(IEnumerable<T> collection)
            : base(collection)
        {
        }

        public MTObservableCollection(List<T> list)
            : base(list)
        {
        }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            if (OnAddItem != null)
                OnAddItem(item);
        }

        protected override void RemoveItem(int index)
        {
            // The item is read first because its index no longer points to it once the base
            // removal has run.
            T item = this[index];
            base.RemoveItem(index);
            if (OnRemoveItem != null)
                OnRemoveItem(item);
        }
    }
}
