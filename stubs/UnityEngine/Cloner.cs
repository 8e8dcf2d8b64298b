// Stand-in for the Unity engine (not the engine): Instantiate's copy. Copies an object with its
// children and components; serialized fields (public or [SerializeField]) are copied, and references
// to objects inside the copy are pointed into the copy, as Unity does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    static class Cloner
    {
        internal static Object Clone(Object original, Vector3? position, Quaternion? rotation)
        {
            // Objects other than GameObjects and components get a shallow copy of every field in
            // this stub, unlike Unity, which copies them through serialization.
            if (!(original is GameObject) && !(original is Component))
                return (Object)original.GetType().GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(original, null);
            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject copy = null;
            bool wasAsset = Engine.BuildingAsset;
            Engine.BuildingAsset = false;
            try
            {
                Engine.Build(() =>
                {
                    copy = CopyObjects(source, map);
                    copy.name = source.name + "(Clone)";
                    foreach (KeyValuePair<Object, Object> pair in map)
                        if (pair.Key is Component from) CopyFields(from, (Component)pair.Value, map);
                    if (position.HasValue) copy.transform.position = position.Value;
                    if (rotation.HasValue) copy.transform.rotation = rotation.Value;
                    foreach (KeyValuePair<Object, Object> pair in map)
                        if (pair.Value is Component c && !(c is Transform)) Engine.ComponentAdded(c);
                });
            }
            finally { Engine.BuildingAsset = wasAsset; }
            return map[original];
        }

        static GameObject CopyObjects(GameObject source, Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(source.name);
            copy.tag = source.tag;
            copy.layer = source.layer;
            copy.m_activeSelf = source.m_activeSelf;
            if (source.transform.GetType() != typeof(Transform)) copy.AddComponentInternal(source.transform.GetType());
            map[source] = copy;
            map[source.transform] = copy.transform;
            foreach (Component c in source.m_components)
                if (!(c is Transform) && !c.m_destroyed) map[c] = copy.AddComponentInternal(c.GetType());
            foreach (Transform child in source.transform.m_children)
            {
                GameObject childCopy = CopyObjects(child.gameObject, map);
                childCopy.transform.m_parent = copy.transform;
                copy.transform.m_children.Add(childCopy.transform);
            }
            return copy;
        }

        static bool IsEngineType(Type t) { return t.Assembly == typeof(Object).Assembly; }

        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            if (from is Behaviour b) ((Behaviour)to).enabled = b.enabled;
            for (Type t = from.GetType(); t != typeof(Component) && t != null; t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (IsSerialized(f, IsEngineType(t)))
                        f.SetValue(to, CopyValue(f.GetValue(from), map));
        }

        static bool IsSerialized(FieldInfo f, bool engineType)
        {
            if (f.IsNotSerialized || f.IsInitOnly || f.IsLiteral) return false;
            if (engineType) return true;
            return (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && IsSerializableType(f.FieldType);
        }

        static bool IsSerializableType(Type t)
        {
            if (t.IsArray) return IsSerializableType(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(t.GetGenericArguments()[0]);
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
                || (t.IsValueType && (IsEngineType(t) || t.IsSerializable)) || (t.IsClass && t.IsSerializable && !typeof(Delegate).IsAssignableFrom(t));
        }

        static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            // A null field of a serializable class stays null in this stub, unlike Unity, which
            // gives the copy a new default instance.
            if (value == null) return null;
            if (value is Object o) { Object mapped; return map.TryGetValue(o, out mapped) ? mapped : o; }
            Type t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || value is string) return value;
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(t.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; ++i) copy.SetValue(CopyValue(array.GetValue(i), map), i);
                return copy;
            }
            if (value is IList list && t.IsGenericType)
            {
                IList copy = (IList)Activator.CreateInstance(t);
                foreach (object item in list) copy.Add(CopyValue(item, map));
                return copy;
            }
            if (t.IsClass && t.IsSerializable && !IsEngineType(t))
            {
                object copy = Activator.CreateInstance(t, true);
                // Every field of a nested serializable class is copied here, private ones
                // included, unlike Unity, which copies only its public and [SerializeField]
                // fields.
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    if (!f.IsNotSerialized && !f.IsLiteral) f.SetValue(copy, CopyValue(f.GetValue(value), map));
                return copy;
            }
            return value;
        }
    }
}
