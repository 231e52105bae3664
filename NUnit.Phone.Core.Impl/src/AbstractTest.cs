using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace NUnit.Phone.Core.Impl
{
    /// <summary>
    /// An abstract base test. Implements the <see cref="INotifyPropertyChanged"/> interface,
    /// so that the GUI can update if the selected states of child tests change.
    /// </summary>
    public abstract class AbstractTest : ITest, INotifyPropertyChanged
    {
        /// <summary>
        /// Holds the children of this test.
        /// </summary>
        private readonly ICollection<ITest> children;

        /// <summary>
        /// Holds the unique identifier for this test.
        /// </summary>
        private readonly Guid identifier;

        /// <summary>
        /// Holds to the type of this test.
        /// </summary>
        private readonly TestType type;

        /// <summary>
        /// Holds the name of the test.
        /// </summary>
        private readonly string name;

        /// <summary>
        /// Holds the description of the test, may not be applicable.
        /// </summary>
        private readonly string description;

        /// <summary>
        /// Holds the unique, legible full name of this test.
        /// </summary>
        private string fullName;

        /// <summary>
        /// Is this test selected for running? (tri-state, <code>null</code>
        /// is returned when this test has a mixed selection state, ie. when
        /// some children are selected, others not.)
        /// </summary>
        private bool? selected;

        /// <summary>
        /// Holds the reference to the <see cref="PropertyChanged"/> event
        /// listener.
        /// </summary>
        private PropertyChangedEventHandler propertyChanged = null;

        /// <summary>
        /// Creates an abstract test of a given <code>type</code> and
        /// <code>name</code>, with a <code>description</code> as well.
        /// </summary>
        /// 
        /// <param name="type">
        /// The type of this test.
        /// </param>
        /// 
        /// <param name="name">
        /// The name of this test.
        /// </param>
        /// 
        /// <param name="description">
        /// The description of this test.
        /// </param>
        internal AbstractTest(TestType type, string name, string description)
        {
            // An empty name is rejected as well as null, both with ArgumentNullException.
            if (String.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }

            this.identifier = Guid.NewGuid();
            // The collection is given this test so that every child added through Children is
            // wired to OnChildPropertyChanged.
            this.children = new TestCollection(this);

            this.type = type;
            this.name = name;
            this.description = description;
            // A new test starts unselected, and its full name equals its name until FullName is
            // set.
            this.selected = false;
            this.fullName = this.name;
        }

        /// <summary>
        /// The event to listen for, fired when a property of this object
        /// changed
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                PropertyChangedEventHandler newInstance = this.propertyChanged;

                PropertyChangedEventHandler wasInstance;
                // Lock-free update: if another thread replaced the handler between the read and
                // the exchange, CompareExchange returns the newer delegate and the combine is
                // retried on it.
                do
                {
                    wasInstance = newInstance;
                    newInstance = System.Threading.Interlocked.CompareExchange(
                        ref this.propertyChanged,
                        (PropertyChangedEventHandler)System.Delegate.Combine(wasInstance, value),
                        wasInstance);
                }
                while (newInstance != wasInstance);
            }
            remove
            {
                PropertyChangedEventHandler newInstance = this.propertyChanged;

                PropertyChangedEventHandler wasInstance;
                // Same retry loop as add, so a concurrent subscribe is not lost. Removing a
                // handler that is not subscribed leaves the delegate as it was.
                do
                {
                    wasInstance = newInstance;
                    newInstance = System.Threading.Interlocked.CompareExchange(
                        ref this.propertyChanged,
                        (PropertyChangedEventHandler)System.Delegate.Remove(wasInstance, value),
                        wasInstance);
                }
                while (newInstance != wasInstance);
            }
        }

        /// <see cref="ITest.Identifier"/>
        public Guid Identifier
        {
            get
            {
                return this.identifier;
            }
        }

        /// <see cref="ITest.Type"/>
        public TestType Type
        {
            get
            {
                return this.type;
            }
        }

        /// <see cref="ITest.Name"/>
        public string Name
        {
            get
            {
                return this.name;
            }
        }

        /// <see cref="ITest.Description"/>
        public string Description
        {
            get
            {
                return this.description;
            }
        }

        /// <see cref="ITest.Children"/>
        public ICollection<ITest> Children
        {
            get
            {
                return this.children;
            }
        }

        /// <see cref="ITest.FullName"/>
        public string FullName
        {
            get
            {
                return this.fullName;
            }
            set
            {
                // String comparison is by value, so assigning an equal string raises no event.
                if (this.fullName != value)
                {
                    this.fullName = value;
                    this.NotifyPropertyChanged("FullName");
                }
            }
        }

        /// <see cref="ITest.IsSelected"/>
        public bool? IsSelected
        {
            get
            {
                return this.selected;
            }
            set
            {
                if (this.selected != value)
                {
                    this.selected = value;

                    // A null (mixed) state is only reported upward. It never overwrites the
                    // children's own selections.
                    if (this.selected.HasValue)
                    {
                        foreach (ITest test in this.Children)
                        {
                            // Each child assignment raises that child's IsSelected change. This
                            // re-runs OnChildPropertyChanged here and can reassign selected before
                            // the loop ends. The loop passes value rather than this.selected, so
                            // every child still receives the requested state.
                            test.IsSelected = value;
                        }
                    }

                    this.NotifyPropertyChanged("IsSelected");
                }
                else if (this.selected.HasValue)
                {
                    foreach (ITest test in this.Children)
                    {
                        test.IsSelected = value;
                    }
                }
            }
        }

        /// <summary>
        /// Notify all bindings of this object that a certain property changed
        /// </summary>
        /// <param name="propertyName">The property's name</param>
        protected void NotifyPropertyChanged(String propertyName)
        {
            // The event is raised with this test as sender, which is what a parent's
            // OnChildPropertyChanged receives.
            if (this.propertyChanged != null)
            {
                this.propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Callback method that is fired when a child of this instance
        /// changes one of its properties
        /// </summary>
        /// <param name="sender">The child that changed</param>
        /// <param name="e">The change event arguments</param>
        private void OnChildPropertyChanged(
            object sender, PropertyChangedEventArgs e)
        {
            // A child's IsSelected change recomputes this test's state from all children. Any null
            // child makes this test null at once; otherwise a mix of true and false gives null,
            // all true gives true, and all false gives false. For example, children {true, false}
            // give null, and {true, true} give true.
            if (e.PropertyName == "IsSelected")
            {
                bool anySelected = false;
                bool anyUnselected = false;

                foreach (ITest test in Children)
                {
                    bool? selection = test.IsSelected;

                    if (selection == false)
                    {
                        anyUnselected = true;
                    }
                    else if (selection == true)
                    {
                        anySelected = true;
                    }
                    else
                    {
                        this.IsSelected = null;
                        return;
                    }
                }

                // Here no child is null. anySelected is set when at least one child is true, and
                // anyUnselected when at least one is false.
                if (anySelected)
                {
                    if (anyUnselected)
                    {
                        this.IsSelected = null;
                    }
                    else
                    {
                        this.IsSelected = true;
                    }
                }
                else
                {
                    // This is also reached when there are no children.
                    this.IsSelected = false;
                }
            }
        }

        /// <summary>
        /// Our list wrapper, notifying the parent on actions
        /// </summary>
        private class TestCollection : ICollection<ITest>
        {
            /// <summary>
            /// The parent this collection belongs to
            /// </summary>
            private readonly AbstractTest parent;

            /// <summary>
            /// The list we encapsulate
            /// </summary>
            private readonly ICollection<ITest> encapsulated;

            /// <summary>
            /// Creates a new instance
            /// </summary>
            /// <param name="parent">The test this instance belongs to</param>
            public TestCollection(AbstractTest parent)
            {
                this.encapsulated = new LinkedList<ITest>();
                this.parent = parent;
            }

            public void Add(ITest item)
            {
                // The handler is subscribed before the item is stored. Adding the same item twice
                // stores it twice and subscribes twice.
                item.PropertyChanged += this.parent.OnChildPropertyChanged;
                this.encapsulated.Add(item);
            }

            public void Clear()
            {
                // Every child is unsubscribed before the list is emptied, so removed children no
                // longer update this parent.
                foreach (ITest item in this.encapsulated)
                {
                    item.PropertyChanged -= this.parent.OnChildPropertyChanged;
                }

                this.encapsulated.Clear();
            }

            public bool Contains(ITest item)
            {
                return this.encapsulated.Contains(item);
            }

            public void CopyTo(ITest[] array, int arrayIndex)
            {
                this.encapsulated.CopyTo(array, arrayIndex);
            }

            public int Count
            {
                get { return this.encapsulated.Count; }
            }

            public bool IsReadOnly
            {
                get { return this.encapsulated.IsReadOnly; }
            }

            public bool Remove(ITest item)
            {
                // Exactly one subscription is dropped for each call, matching the one node that
                // the list removes.
                item.PropertyChanged -= this.parent.OnChildPropertyChanged;
                return this.encapsulated.Remove(item);
            }

            public IEnumerator<ITest> GetEnumerator()
            {
                // This is the linked list's own enumerator, so changing Children while enumerating
                // it throws.
                return this.encapsulated.GetEnumerator();
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return this.encapsulated.GetEnumerator();
            }
        }
    }
}
