// Stand-in for NAnt's NAnt.Core.Attributes (the NAnt host is not served by any registry). They
// only mark how a build file names a task and its attributes; this stand-in reads none of them
// but TaskName.
using System;

namespace NAnt.Core.Attributes {
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class TaskNameAttribute : Attribute {
        public TaskNameAttribute(string name) { Name = name; }
        public string Name { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class TaskAttributeAttribute : Attribute {
        public TaskAttributeAttribute(string name) { Name = name; }
        public string Name { get; private set; }
        public bool Required { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class StringValidatorAttribute : Attribute {
        public bool AllowEmpty { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class BuildElementAttribute : Attribute {
        public BuildElementAttribute(string name) { Name = name; }
        public string Name { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class BuildElementCollectionAttribute : Attribute {
        public BuildElementCollectionAttribute(string collectionName, string childElementName) {
            Name = collectionName;
            ChildElementName = childElementName;
        }
        public string Name { get; private set; }
        public string ChildElementName { get; private set; }
    }
}
