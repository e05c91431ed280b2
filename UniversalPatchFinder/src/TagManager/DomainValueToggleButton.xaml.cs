/*
 * Makes a toggle button that stays in step with the ListBoxItem it sits in, so the button is
 * checked exactly when the row is selected. A plain click moves the row's selection. A Ctrl+click
 * also writes the change to the database for every patch selected in MainPageModel: it adds the
 * button's domain value when the row was unselected, and deletes it when the row was selected.
 * When Ctrl is held the cursor changes to an "add" cursor.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using UniversalPatchFinder.Database;
using UniversalPatchFinder.Main;
using UniversalPatchFinder.model;

namespace UniversalPatchFinder.TagManager
{
    /// <summary>
    /// Interaction logic for domainValueToggleButton.xaml
    /// </summary>
    public partial class DomainValueToggleButton : ToggleButton
    {
        public DomainValueToggleButton()
        {
            InitializeComponent();
        }

        private void listBoxItem_Unselected(object sender, RoutedEventArgs e)
        {
            this.IsChecked = false;
        }

        private void listBoxItem_Selected(object sender, RoutedEventArgs e)
        {
            this.IsChecked = true;
        }

        /// <summary>
        /// Walks up the visual tree, starting with this button itself. It matches the exact runtime
        /// type only, so a subclass of parentType is skipped. It returns null when no such ancestor
        /// exists.
        /// </summary>
        private DependencyObject FindParent(Type parentType)
        {
            DependencyObject parent = this;
            while (parent != null && parent.GetType() != parentType)
                parent = System.Windows.Media.VisualTreeHelper.GetParent(parent);
            return parent;
        }

        #region EventHandling

        private void ToggleButton_Click(object sender, RoutedEventArgs e)
        {
            ListBoxItem listBoxItem = (ListBoxItem)FindParent(typeof(ListBoxItem));
            if (listBoxItem != null)
            {
                // update database if CTRL key is depressed
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    PatchAttributeDomainValue domainValue = this.DataContext as PatchAttributeDomainValue;
                    // ToggleButton has already flipped IsChecked by the time Click fires, but the
                    // row's selection still holds the old state. So an unselected row here means
                    // the button has just been checked, and the value is added.
                    if (!listBoxItem.IsSelected)
                    {
                        // applying to all selected patches
                        foreach (LibraryPatch selectedLibraryPatch in MainPageModel.Instance.SelectedLibraryPatches)
                        {
                            selectedLibraryPatch.ForceLoadPatchAttributeInstances();
                            LibrariesDb.Instance.AddPatchAttributeInstance(selectedLibraryPatch, domainValue.Attribute.Name, domainValue.Value, domainValue.Attribute.Type, true);
                        }
                    }
                    else
                    {
                        // removing from all selected patches
                        foreach (LibraryPatch selectedLibraryPatch in MainPageModel.Instance.SelectedLibraryPatches)
                        {
                            selectedLibraryPatch.ForceLoadPatchAttributeInstances();
                            // The instance to delete is looked up per patch, so patches that never
                            // had this value are passed over.
                            PatchAttributeInstance symbolPatchAttributeInstanceClicked = selectedLibraryPatch.PatchAttributesMap.GetPatchAttributeInstance(domainValue);
                            if (symbolPatchAttributeInstanceClicked != null)
                                LibrariesDb.Instance.DeletePatchAttributeInstance(symbolPatchAttributeInstanceClicked);
                        }
                    }
                }
                // This pushes the new checked state into the list's selection. The Selected or
                // Unselected handlers then echo it back into IsChecked, which leaves the two
                // equal.
                listBoxItem.IsSelected = this.IsChecked.Value;
            }
        }

        private void ToggleButton_Loaded(object sender, RoutedEventArgs e)
        {
            ListBoxItem listBoxItem = (ListBoxItem)FindParent(typeof(ListBoxItem));
            if (listBoxItem != null)
            {
                // Selection changes made by the list itself, such as clicking elsewhere in the row
                // or using the keyboard, flow back into IsChecked through these handlers.
                listBoxItem.Selected += new RoutedEventHandler(listBoxItem_Selected);
                listBoxItem.Unselected += new RoutedEventHandler(listBoxItem_Unselected);
            }
        }

        private void ToggleButton_MouseEnter(object sender, MouseEventArgs e)
        {
            // Taking focus on hover lets key presses reach PreviewKeyDown, which is what switches
            // the Ctrl cursor.
            this.Focus();
        }

        private void ToggleButton_MouseLeave(object sender, MouseEventArgs e)
        {
        }

        private void CheckCtrl()
        {
            // An override cursor already in place is cleared once neither Ctrl key is down. With
            // no override, holding either Ctrl key installs the "add.cur" cursor.
            if (Mouse.OverrideCursor != null)
            {
                if (!(Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
                    Mouse.OverrideCursor = null;
            }
            else
            {
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                    Mouse.OverrideCursor = model.ViewModel.GetCursorFromResources("add.cur");
            }
        }

        private void ToggleButton_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            CheckCtrl();
        }

        #endregion      
    }
}
