// Stand-in for the engine's bridge to Android Java plug-ins (not the bridge): there is no Java side
// here. A host that stands in for a device registers what a Java method answers; an unregistered
// call answers the type's default.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        static readonly Dictionary<string, Func<object[], object>> s_methods = new Dictionary<string, Func<object[], object>>();
        readonly string m_className;

        public AndroidJavaObject(string className) { m_className = className; }

        /// <summary>Host side: what the static Java method className.methodName answers.</summary>
        public static void Register(string className, string methodName, Func<object[], object> answer)
        {
            s_methods[className + "." + methodName] = answer;
        }

        object Answer(string methodName, object[] args)
        {
            Func<object[], object> answer;
            return s_methods.TryGetValue(m_className + "." + methodName, out answer) ? answer(args) : null;
        }

        public void CallStatic(string methodName, params object[] args) { Answer(methodName, args); }
        public T CallStatic<T>(string methodName, params object[] args) { object r = Answer(methodName, args); return r is T t ? t : default(T); }
        public T GetStatic<T>(string fieldName) { object r = Answer(fieldName, null); return r is T t ? t : default(T); }
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
