/*
 * Holds a version as three integers and orders versions part by part, Major first, so v1.10.0
 * sorts above v1.9.9. The operators all go through Compare, which puts null below every version
 * and treats two nulls as equal, so == and < also work on null references. ToString writes the
 * lower-case "v" form, which the string constructor reads back.
 */
using System;

namespace Library.Types
{
    /// <summary>
    /// A firmware or hardware version such as "v2.2.0": major, minor and build, compared in that
    /// order.
    /// </summary>
    public class Ver : IComparable<Ver>
    {
        public static readonly Ver Min = new Ver(0, 0, 0);
        public static readonly Ver Max = new Ver(255, 255, 255);

        public int Major;
        public int Minor;
        public int Build;

        public Ver() { }

        public Ver(int major, int minor, int build)
        {
            Major = major; Minor = minor; Build = build;
        }

        /// <summary>
        /// Reads "v2.2.0", "2.2" or "V1.0.8"; missing parts are 0.
        /// </summary>
        public Ver(string s)
        {
            // Split always gives at least one part, so parts[0] exists, but int.Parse throws on an
            // empty or non-numeric part, as with "" or "v2.x"; "2.2" gives 2, 2, 0.
            var parts = s.Trim().TrimStart('v', 'V').Split('.');
            Major = parts.Length > 0 ? int.Parse(parts[0]) : 0;
            Minor = parts.Length > 1 ? int.Parse(parts[1]) : 0;
            Build = parts.Length > 2 ? int.Parse(parts[2]) : 0;
        }

        /// <summary>
        /// System.Version reports Build as -1 when the version has only two parts, so Math.Max
        /// turns "2.2" into v2.2.0 instead of v2.2.-1.
        /// </summary>
        public Ver(Version v) : this(v.Major, v.Minor, Math.Max(v.Build, 0)) { }

        public int CompareTo(Ver other)
        {
            // A null other sorts below this version, matching Compare, where a null left side
            // gives -1.
            if (other is null) return 1;
            if (Major != other.Major) return Major.CompareTo(other.Major);
            if (Minor != other.Minor) return Minor.CompareTo(other.Minor);
            return Build.CompareTo(other.Build);
        }

        public static int Compare(Ver a, Ver b) => a is null ? (b is null ? 0 : -1) : a.CompareTo(b);
        public static bool operator <(Ver a, Ver b) => Compare(a, b) < 0;
        public static bool operator >(Ver a, Ver b) => Compare(a, b) > 0;
        public static bool operator <=(Ver a, Ver b) => Compare(a, b) <= 0;
        public static bool operator >=(Ver a, Ver b) => Compare(a, b) >= 0;
        public static bool operator ==(Ver a, Ver b) => Compare(a, b) == 0;
        public static bool operator !=(Ver a, Ver b) => Compare(a, b) != 0;
        public override bool Equals(object obj) => obj is Ver v && this == v;
        /// <summary>
        /// Equal versions give equal hashes, as Equals needs; parts within 0 to 255, the range of
        /// Min and Max, fill separate bytes.
        /// </summary>
        public override int GetHashCode() => (Major << 16) | (Minor << 8) | Build;
        public override string ToString() => $"v{Major}.{Minor}.{Build}";
    }
}
