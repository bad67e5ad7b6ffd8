// Stand-in for Android: Java.Lang, Java.IO and Java.Security as the Xamarin.Android bindings give them.
using System;
using Android.Runtime;

namespace Java.Lang
{
    public class Object : IJavaObject, IDisposable
    {
        /// <summary>
        /// Always IntPtr.Zero, unlike the Xamarin.Android binding, where it is the JNI reference to
        /// the Java peer.
        /// </summary>
        public IntPtr Handle => IntPtr.Zero;

        public virtual bool Equals(Object obj)
        {
            return base.Equals(obj);
        }

        internal static Object Box(object value)
        {
            return new Boxed(value);
        }

        /// <summary>The .NET value a Java object passed in stands for: the boxed value, or the text of a string.</summary>
        internal static object Unbox(Object value)
        {
            return value is Boxed boxed ? boxed.Value : value?.ToString();
        }

        public static implicit operator Object(int value)
        {
            return new Boxed(value);
        }

        public static implicit operator Object(double value)
        {
            return new Boxed(value);
        }

        public static implicit operator Object(bool value)
        {
            return new Boxed(value);
        }

        public static implicit operator Object(string value)
        {
            return value == null ? null : new String(value);
        }

        public static explicit operator int(Object value)
        {
            return Convert.ToInt32(((Boxed)value).Value);
        }

        public static explicit operator float(Object value)
        {
            return Convert.ToSingle(((Boxed)value).Value);
        }

        public static explicit operator bool(Object value)
        {
            return (bool)((Boxed)value).Value;
        }

        /// <summary>A .NET value passed as a Java object (Integer, Double, Float, Boolean).</summary>
        private sealed class Boxed : Object
        {
            public Boxed(object value)
            {
                Value = value;
            }

            public object Value { get; }

            public override string ToString()
            {
                return Value is bool b ? (b ? "true" : "false") : Convert.ToString(Value, System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Does nothing, unlike the binding, where it releases the reference to the Java peer.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public interface ICharSequence : IJavaObject
    {
    }

    public sealed class String : Object, ICharSequence
    {
        private readonly string _value;

        public String(string value)
        {
            _value = value;
        }

        public override string ToString()
        {
            return _value;
        }
    }

    public sealed class Integer : Object
    {
        public Integer(int value)
        {
            Value = value;
        }

        internal int Value { get; }

        public static explicit operator Integer(int value)
        {
            return new Integer(value);
        }

        public override string ToString()
        {
            return Value.ToString();
        }
    }

    public class RuntimeException : Exception
    {
        public RuntimeException()
        {
        }

        public RuntimeException(string message) : base(message)
        {
        }
    }

    public class NullPointerException : RuntimeException
    {
    }

    public class IllegalArgumentException : RuntimeException
    {
        public IllegalArgumentException(string message) : base(message)
        {
        }
    }

    public sealed class Class : Object
    {
        private Class(Type type)
        {
            Type = type;
        }

        public Type Type { get; }

        public static Class FromType(Type type)
        {
            return new Class(type);
        }
    }

    public static class Math
    {
        public static int Max(int a, int b)
        {
            return System.Math.Max(a, b);
        }

        public static int Min(int a, int b)
        {
            return System.Math.Min(a, b);
        }

        public static int Abs(int a)
        {
            return System.Math.Abs(a);
        }
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path)
        {
            AbsolutePath = System.IO.Path.GetFullPath(path);
        }

        public string AbsolutePath { get; }
    }
}

namespace Java.Security
{
    public class MessageDigest : Java.Lang.Object
    {
        /// <summary>
        /// Ignores its input, so no digest is ever computed, unlike Java's MessageDigest, which
        /// folds the bytes into the running digest.
        /// </summary>
        public virtual void Update(byte[] input)
        {
        }
    }
}
