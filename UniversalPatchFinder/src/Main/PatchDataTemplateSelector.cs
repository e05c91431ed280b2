/*
 * Chooses how each LibraryPatch in a WPF list is drawn: separator patches get SeparatorTemplate,
 * and every other patch type gets StringTemplate.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using UniversalPatchFinder.model;

namespace UniversalPatchFinder.Main
{
    class PatchDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate SeparatorTemplate
        {
            get;
            set;
        }

        public DataTemplate StringTemplate
        {
            get;
            set;
        }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Every item must be a LibraryPatch; any other object makes this cast throw.
            LibraryPatch patch = (LibraryPatch)item;
            if (patch.Type == LibraryPatch.PatchType.Separator)
            {
                return SeparatorTemplate;
            }
            return StringTemplate;
        }
    }
}
