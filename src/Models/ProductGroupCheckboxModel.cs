/*
 * A tickable product group in a tree, whose Selected raises a change notification through
 * ReactiveUI, and whose ChangeSelected spreads a tick recursively through Children so a whole
 * subtree follows the group the user ticks.
 */
using System;
using System.Collections.ObjectModel;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace Plugin.App.Models
{
    public class ProductGroupCheckboxModel : ReactiveObject
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public Guid? ParentId { get; set; }

        [Reactive] public bool Selected { get; set; }

        public ObservableCollection<ProductGroupCheckboxModel> Children { get; set; } = new();

        /// <summary>
        /// The user's tick: it carries down to every group below this one.
        /// </summary>
        public void ChangeSelected(bool selected)
        {
            // Setting Selected directly changes this group alone, and this one is set before its
            // children, so notifications come parent first.
            Selected = selected;
            foreach (var child in Children)
                child.ChangeSelected(selected);
        }
    }
}
