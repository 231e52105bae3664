using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace NUnit.Phone.Core.Impl
{
    /// <summary>
    /// A node of the test tree. A change of <see cref="IsSelected"/> is raised through
    /// <see cref="INotifyPropertyChanged.PropertyChanged"/>, which is how a parent follows its children.
    /// </summary>
    public interface ITest : INotifyPropertyChanged
    {
        /// <summary>
        /// The unique identifier of this test.
        /// </summary>
        Guid Identifier { get; }

        /// <summary>
        /// The type of this test.
        /// </summary>
        TestType Type { get; }

        /// <summary>
        /// The name of this test.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// The description of this test, may not be applicable.
        /// </summary>
        string Description { get; }

        /// <summary>
        /// The child tests of this test.
        /// </summary>
        ICollection<ITest> Children { get; }

        /// <summary>
        /// The unique, legible full name of this test.
        /// </summary>
        string FullName { get; set; }

        /// <summary>
        /// Is this test selected for running? <code>null</code> when some children are selected
        /// and others not.
        /// </summary>
        bool? IsSelected { get; set; }
    }
}
