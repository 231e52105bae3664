using System;
using NUnit.Framework;

namespace NUnit.Phone.Core.Impl.Tests
{
    [TestFixture]
    public class AbstractTestTests
    {
        private TestAssembly parent;
        private TestAssembly first;
        private TestAssembly second;

        [SetUp]
        public void SetUp()
        {
            // Every test starts from one parent holding exactly two children, so a parent's state
            // depends on both.
            parent = new TestAssembly("parent", null);
            first = new TestAssembly("first", null);
            second = new TestAssembly("second", null);
            parent.Children.Add(first);
            parent.Children.Add(second);
        }

        [Test]
        public void a_parent_with_one_child_selected_and_one_not_is_undecided()
        {
            // Selection has three states: the parent reads null while its children disagree and
            // true once they all agree.
            first.IsSelected = true;

            Assert.That(parent.IsSelected, Is.Null);

            second.IsSelected = true;

            Assert.That(parent.IsSelected, Is.True);
        }

        [Test]
        public void selecting_a_parent_selects_every_child()
        {
            parent.IsSelected = true;

            Assert.That(first.IsSelected, Is.True);
            Assert.That(second.IsSelected, Is.True);
            Assert.That(parent.IsSelected, Is.True);
        }

        [Test]
        public void a_child_removed_from_the_parent_no_longer_changes_it()
        {
            parent.Children.Remove(second);
            // The parent is reset after the removal, so any later change to it could only come
            // from a child that still notifies it.
            parent.IsSelected = null;
            second.IsSelected = true;

            // A child still subscribed would make the parent recompute from first (false).
            Assert.That(parent.IsSelected, Is.Null);
        }

        /// <summary>
        /// An empty name must fail the same way as a null one, with ArgumentNullException rather
        /// than ArgumentException.
        /// </summary>
        [TestCase(null)]
        [TestCase("")]
        public void a_test_needs_a_name(string name)
        {
            Assert.That(() => new TestAssembly(name, null), Throws.ArgumentNullException);
        }
    }
}
