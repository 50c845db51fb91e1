// Stand-in for Android.Content.Intent (Mono.Android): an explicit intent naming a CLR type, with
// string extras, or an implicit intent with an action, data and type.
using System;
using System.Collections.Generic;

namespace Android.Content
{
    public class Intent : Java.Lang.Object
    {
        private readonly Dictionary<string, object> _extras = new Dictionary<string, object>();

        public const string ActionView = "android.intent.action.VIEW";

        /// <summary>An implicit intent for whatever component handles the action.</summary>
        public Intent(string action)
        {
            Action = action;
        }

        public string Action { get; }

        public Android.Net.Uri Data { get; private set; }

        public string Type { get; private set; }

        public Intent SetDataAndType(Android.Net.Uri data, string type)
        {
            Data = data;
            Type = type;
            return this;
        }

        /// <summary>An explicit intent for the component class <paramref name="type"/>
        /// (e.g. a Service subclass).</summary>
        public Intent(Context packageContext, Type type)
        {
            ComponentType = type ?? throw new ArgumentNullException(nameof(type));
        }

        /// <summary>Host-only: the CLR type the intent names (null for an implicit intent).</summary>
        public Type ComponentType { get; }

        public bool HasExtra(string name) => _extras.ContainsKey(name);

        public string GetStringExtra(string name) => _extras.TryGetValue(name, out var v) ? v as string : null;

        public Intent PutExtra(string name, string value)
        {
            _extras[name] = value;
            return this;
        }
    }
}
