// Stand-in for the Java and Xamarin runtime types the app calls (Java.Lang, Java.Util,
// Android.Runtime): plain .NET classes, no Java VM behind them.
using System;

namespace Android.Runtime
{
    public enum JniHandleOwnership
    {
        DoNotTransfer,
        TransferLocalRef
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }
}

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public Object()
        {
        }

        /// <summary>
        /// Both arguments are ignored, unlike Xamarin.Android, where this constructor wraps the
        /// given JNI handle as the object's Java peer.
        /// </summary>
        public Object(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer)
        {
        }

        public virtual void Dispose()
        {
        }
    }
}

namespace Java.Util
{
    public class TimeZone
    {
        public static TimeZone Default => new TimeZone { ID = System.TimeZoneInfo.Local.Id };

        public string ID { get; private set; }
    }

    public class Locale
    {
        public static Locale Default => new Locale { Language = System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName };

        public string Language { get; private set; }
    }

    public class BitSet
    {
        private readonly System.Collections.Generic.HashSet<int> bits = new System.Collections.Generic.HashSet<int>();

        public bool Get(int index) => bits.Contains(index);

        public void Set(int index) => bits.Add(index);

        public void Clear() => bits.Clear();
    }
}
