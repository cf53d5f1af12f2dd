// Stand-in for the Java runtime glue of .NET for Android (Java.Lang, Java.Util, Java.IO, Java.Interop, Android.Runtime).
using System;
using System.Collections;
using System.Collections.Generic;

namespace Java.Lang
{
    /// <summary>
    /// Base of every Java peer. There is no Java side here, so it only carries an optional managed
    /// value that ToString shows, the way a boxed Java string or number prints.
    /// </summary>
    public class Object : Android.Runtime.IJavaObject
    {
        private readonly object? _value;

        public Object()
        {
        }

        internal Object(object? value)
        {
            _value = value;
        }

        public void Dispose()
        {
        }

        public override string ToString() => _value?.ToString() ?? GetType().FullName!;
    }

    public class Throwable : System.Exception
    {
        public Throwable(string? message = null) : base(message)
        {
        }
    }

    public class Exception : Throwable
    {
        public Exception(string? message = null) : base(message)
        {
        }
    }

    public class Integer : Object
    {
        private readonly int _value;

        public Integer(int value) : base(value)
        {
            _value = value;
        }

        public int IntValue() => _value;
    }

    public class Class : Object
    {
        private Class(System.Type type) : base(type.Name)
        {
        }

        public static Class FromType(System.Type type) => new(type);
    }

    public interface IIterable : Android.Runtime.IJavaObject
    {
        IEnumerator GetEnumerator();
    }
}

namespace Java.Util
{
    public class ArrayList : Java.Lang.Object, Java.Lang.IIterable
    {
        private readonly List<object?> _items = new();

        public void Add(object? item) => _items.Add(item);

        public IEnumerator GetEnumerator() => _items.GetEnumerator();
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path) : base(path)
        {
            AbsolutePath = System.IO.Path.GetFullPath(path);
        }

        public string AbsolutePath { get; }
    }
}

namespace Java.Interop
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ExportAttribute : Attribute
    {
        public ExportAttribute(string name)
        {
        }
    }
}

namespace Android.Runtime
{
    public interface IJavaObject : IDisposable
    {
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    public static class Extensions
    {
        /// <summary>Without a Java side a cast is a plain managed cast.</summary>
        public static TResult? JavaCast<TResult>(this IJavaObject? instance) where TResult : class, IJavaObject
            => (TResult?)instance;
    }
}

namespace System.Linq
{
    public static class JavaIterableExtensions
    {
        public static IEnumerable ToEnumerable(this Java.Lang.IIterable source)
        {
            var e = source.GetEnumerator();
            while (e.MoveNext())
            {
                yield return e.Current;
            }
        }
    }
}
