/*
 * Checks that ChangeSelected ticks and unticks a three-level tree and raises Selected's change
 * once per group, from the top down.
 */
using System.Collections.Generic;
using Plugin.App.Models;
using Xunit;

namespace Plugin.App.Tests
{
    public class ProductGroupCheckboxModelTests
    {
        [Fact]
        public void ChangeSelectedTicksAndUnticksTheGroupAndEveryGroupBelowIt()
        {
            var grandChild = new ProductGroupCheckboxModel { Name = "Зелёный чай" };
            var child = new ProductGroupCheckboxModel { Name = "Чай", Children = { grandChild } };
            var group = new ProductGroupCheckboxModel { Name = "Напитки", Children = { child } };
            var changed = new List<string>();
            // Each handler records the sender's name and the changed property, so the list keeps
            // the order in which the notifications came.
            foreach (var model in new[] { group, child, grandChild })
                model.PropertyChanged += (sender, e) => changed.Add(((ProductGroupCheckboxModel)sender).Name + "." + e.PropertyName);

            group.ChangeSelected(true);

            Assert.True(group.Selected && child.Selected && grandChild.Selected);
            // This order follows from ChangeSelected setting a group before it recurses into the
            // group's children.
            Assert.Equal(new[] { "Напитки.Selected", "Чай.Selected", "Зелёный чай.Selected" }, changed);

            group.ChangeSelected(false);

            Assert.False(group.Selected || child.Selected || grandChild.Selected);
        }
    }
}
