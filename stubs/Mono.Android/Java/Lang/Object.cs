// Stand-in for Java.Lang.Object / Java.Lang.Class (Mono.Android): the root of bound Java types,
// and the class lookup MainActivity uses to compare service names.
using System;

namespace Java.Lang
{
    /// <summary>Root of every stand-in Android type.</summary>
    public class Object
    {
    }

    /// <summary>Java class handle; here only a wrapper over a CLR type.</summary>
    public sealed class Class : Object
    {
        private readonly Type _type;

        private Class(Type type) { _type = type; }

        /// <summary>The class name; on this host the CLR full name of the type.</summary>
        public string CanonicalName => _type.FullName;

        public static Class FromType(Type type)
        {
            if (type == null) throw new ArgumentNullException(nameof(type));
            return new Class(type);
        }
    }
}
