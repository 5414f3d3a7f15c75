/*
 * A value type that names a plugin group by its number alone. Equality, the == and != operators
 * and the hash code all compare only that number, so two separately built instances with the same
 * number are interchangeable. Number 0 is the default or none group, shown as "(Default)"; every
 * other number is shown as its digits. The language zero-initializes structs, so
 * default(PluginGroup) has number 0 and equals DefaultGroup.
 */
using System;

namespace BraleLin.Models
{
    /// <summary>
    /// Defines group of plugins
    /// </summary>
    [Serializable]
    internal struct PluginGroup: IEquatable<PluginGroup>
    {
        /// <summary>
        /// Returns or sets group number (unique number supposed)
        /// </summary>
        private readonly int _groupNumber;

        /// <summary>
        /// Default (none) plugins group has <see cref="GroupNumber"/> equal to 0
        /// </summary>
        private static PluginGroup _defaultGroup = new PluginGroup(0);
        /// <summary>
        /// Group1 number equals 1
        /// </summary>
        private static PluginGroup _group1 = new PluginGroup(1);
        /// <summary>
        /// Group2 number equals 2
        /// </summary>
        private static PluginGroup _group2 = new PluginGroup(2);
        /// <summary>
        /// Group3 number equals 3
        /// </summary>
        private static PluginGroup _group3 = new PluginGroup(3);

        /// <summary>
        /// Returns default (none) plugins group
        /// </summary>
        public static PluginGroup DefaultGroup { get => _defaultGroup; }
        /// <summary>
        /// Returns group #1 (#1 is set by default)
        /// </summary>
        public static PluginGroup Group1 { get => _group1; }
        /// <summary>
        /// Returns group #2
        /// </summary>
        public static PluginGroup Group2 { get => _group2; }
        /// <summary>
        /// Returns group #3
        /// </summary>
        public static PluginGroup Group3 { get => _group3; }
        /// <summary>
        /// Returns group number
        /// </summary>
        public int GroupNumber { get => _groupNumber; }

        /// <summary>
        /// Class constructor
        /// </summary>
        /// <param name="groupNumber">Plugin group number</param>
        public PluginGroup(int groupNumber)
        {
            // No range check is made, so negative or large numbers are accepted and count as
            // ordinary groups.
            _groupNumber = groupNumber;
        }

        /// <summary>
        /// Tells if comparing object is equal to this one
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            // Boxed PluginGroup values are unboxed and compared by number; null or any other type
            // gives false.
            if (!(obj is PluginGroup))
            {
                return false;
            }
            return Equals((PluginGroup)obj);
        }
        /// <summary>
        /// Returns object hash code
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // Matches Equals, since equal groups have equal numbers and so equal hashes, which
            // keeps the struct usable as a dictionary key.
            return _groupNumber.GetHashCode();
        }
        /// <summary>
        /// Converts object to string
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Uses the number-only == operator, so any instance with number 0 prints "(Default)".
            // For example, new PluginGroup(2) prints "2".
            if (this == DefaultGroup)
            {
                return "(Default)";
            }
            return _groupNumber.ToString();
        }

        /// <summary>
        /// Tells if first object is equal to the second one
        /// </summary>
        /// <param name="firstGroup"></param>
        /// <param name="secondGroup"></param>
        /// <returns></returns>
        public static bool operator ==(PluginGroup firstGroup, PluginGroup secondGroup)
        {
            // Structs cannot be null, so this compares only the numbers.
            return firstGroup._groupNumber == secondGroup._groupNumber;
        }
        /// <summary>
        /// Tells if first object is NOT equal to the second one
        /// </summary>
        /// <param name="firstGroup"></param>
        /// <param name="secondGroup"></param>
        /// <returns></returns>
        public static bool operator !=(PluginGroup firstGroup, PluginGroup secondGroup)
        {
            return !(firstGroup == secondGroup);
        }
        /// <summary>
        /// Tells if comparing object is equal to this one
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public bool Equals(PluginGroup obj)
        {
            // Same number comparison as ==, without boxing.
            return obj.GroupNumber == this.GroupNumber;
        }
    }
}
