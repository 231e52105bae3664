/*
 * Declares two callback delegate shapes for command switches, one receiving a single parameter
 * string and one an array of them, plus a three-level message category enum and interfaces for
 * timestamped text messages and for collectors that take them singly or in batches.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.CodeDom.Compiler;
using System.Security;
using System.ComponentModel;

namespace Obtanix
{
    public delegate void SimpleSwitchHandler(string commandSwitch, string parameter);
    public delegate void ListSwitchHandler(string commandSwitch, string[] parameters);
}

namespace Obtanix.MotoDatabase
{
    public enum MessageCategory
    {
        Error,
        Warning,
        Detail,
    }
    public interface IMessage
    {
        MessageCategory Category { get; set; }
        DateTime TimeStamp { get; set; }

        string Text { get; set; }
    }
    public interface IMessageCollector
    {
        void Add(IMessage msg);
        /// <summary>
        /// The batch form needs a collection rather than any sequence, so callers pass a list or
        /// array.
        /// </summary>
        void AddRange(System.Collections.Generic.ICollection<IMessage> messages);
    }
}
