// Stand-in for Java.Lang.Object / Java.Lang.Class (Mono.Android): the root of bound Java types,
// and the class lookup MainActivity uses to compare service names.
using System;

namespace Java.Lang
{
    /// <summary>Root of every stand-in Android type.</summary>
    public class Object : IDisposable
    {
        public virtual void Dispose() { }
    }

    /// <summary>Java class handle; here only a wrapper over a CLR type.</summary>
    public sealed class Class : Object
    {
        private Class(Type type) { Type = type; }

        public Type Type { get; }

        /// <summary>The class name; on this host the CLR full name of the type.</summary>
        public string CanonicalName => Type.FullName;

        public string Name => Type.FullName;

        public static Class FromType(Type type)
        {
            if (type == null) throw new ArgumentNullException(nameof(type));
            return new Class(type);
        }
    }
}
