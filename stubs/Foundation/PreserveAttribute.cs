// Stand-in for Xamarin.iOS's Foundation.PreserveAttribute: the iOS linker reads it to keep members
// that are reached only through reflection. Off iOS nothing reads it; it only lets the core compile.
using System;

namespace Foundation
{
    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveAttribute : Attribute
    {
        public bool AllMembers;
    }
}
