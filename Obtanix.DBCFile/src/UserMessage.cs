using System;

namespace Obtanix.DBCFile
{
    /// <summary>
    /// Delegate type for user-defined messages
    /// </summary>
    public delegate void UserMessage(string path);
}
