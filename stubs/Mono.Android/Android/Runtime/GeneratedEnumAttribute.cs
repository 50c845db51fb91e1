// Stand-in for Android.Runtime.GeneratedEnumAttribute (Mono.Android): marks enum parameters of
// bound methods. No behaviour.
using System;

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.Property)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }
}
