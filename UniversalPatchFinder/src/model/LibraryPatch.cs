/*
 * A patch holds a type, Patch by default or Separator, and its tag collection.
 * ForceLoadPatchAttributeInstances reads the tags stored under the patch's Id and replaces the
 * whole collection, raising PropertyChanged so views bound to the old collection switch to the new
 * one. Tags held only in memory are dropped by the reload.
 */
using UniversalPatchFinder.Database;
using UniversalPatchFinder.Utils;

namespace UniversalPatchFinder.model
{
    /// <summary>
    /// A patch of a library, with its tags.
    /// </summary>
    public class LibraryPatch : Entity
    {
        public enum PatchType
        {
            Patch,
            Separator,
        }

        private PatchType type = PatchType.Patch;
        private OrderedPatchAttributeInstanceCollection patchAttributesMap = new OrderedPatchAttributeInstanceCollection();

        public PatchType Type
        {
            get { return this.type; }
            set { this.type = value; NotifyPropertyChanged("Type"); }
        }

        public OrderedPatchAttributeInstanceCollection PatchAttributesMap
        {
            get { return this.patchAttributesMap; }
            set { this.patchAttributesMap = value; NotifyPropertyChanged("PatchAttributesMap"); }
        }

        /// <summary>
        /// Reloads the patch's tags from the database.
        /// </summary>
        public void ForceLoadPatchAttributeInstances()
        {
            PatchAttributesMap = LibrariesDb.Instance.LoadPatchAttributeInstances(this);
        }
    }
}
