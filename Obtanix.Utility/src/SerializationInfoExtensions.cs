/*
 * Adds typed reads and membership checks to SerializationInfo. Get casts the stored value to the
 * requested type. TryGet first asks CanGetValue whether the named member holds a compatible value,
 * so an absent or differently typed member returns false instead of making GetValue throw. Exists
 * and CanGetValue both scan the stored members by name, in order.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;

namespace Obtanix.Utility
{
    public static class SerializationInfoExtensions
    {
        public static T Get<T>(this SerializationInfo info, string memberName)
        {
            return (T) info.GetValue(memberName, typeof (T));
        }

        /// <summary>
        /// Leaves member unchanged when it returns false, so the caller's default value survives.
        /// </summary>
        public static bool TryGet<T>(this SerializationInfo info, string memberName, ref T member)
        {
            if (!info.CanGetValue(memberName, typeof (T)))
            {
                return false;
            }
            member = info.Get<T>(memberName);
            return true;
        }

        public static bool Exists(this SerializationInfo info, string member)
        {
            SerializationInfoEnumerator enumerator = info.GetEnumerator();
            while (enumerator.MoveNext())
            {
                // The name match is case-sensitive and ordinal.
                if (enumerator.Current.Name.Equals(member))
                {
                    return true;
                }
            }

            return false;
        }

        public static bool CanGetValue(this SerializationInfo info, string member, Type type)
        {
            SerializationInfoEnumerator enumerator = info.GetEnumerator();
            while (enumerator.MoveNext())
            {
                // Only the first member with this name is tested, because the return below follows
                // it either way.
                if (!enumerator.Current.Name.Equals(member))
                {
                    continue;
                }
                Type t = enumerator.Current.ObjectType;
                // A stored null counts as readable for any type that can hold null. Otherwise the
                // stored type must match exactly, implement the requested interface, or derive
                // from it.
                return (enumerator.Current.Value == null && (!type.IsValueType || Nullable.GetUnderlyingType(type) != null)) || t == type || t.GetInterfaces().Contains(type) || t.IsSubclassOf(type);

            }
            return false;
        }
    }
}
