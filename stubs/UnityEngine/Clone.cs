// Stand-in for the Unity engine: Instantiate (hierarchy clone with Unity's serialized-field copy rules).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine {
    internal static class Cloner {
        internal static Object Instantiate(Object original, Transform parent, bool worldPositionStays, bool hasParent) {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var srcGo = original as GameObject ?? (original as Component)?.gameObject;
            // Unity also clones objects that are neither a GameObject nor a Component, such as a
            // ScriptableObject, but this stub throws NotSupportedException for them.
            if (srcGo == null) throw new NotSupportedException("Instantiate of " + original.GetType().Name);
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<(Component, Component)>();
            var root = CloneTree(srcGo, map, pairs);
            foreach (var (s, d) in pairs) CopyFields(s, d, map, 0);
            root.name = srcGo.name + "(Clone)";
            Transform rt = root.transform, st = srcGo.transform;
            if (hasParent && parent != null) {
                rt.parentT = parent;
                parent.children.Add(rt);
                rt.CopyLocal(st);
                if (worldPositionStays) {
                    rt.position = st.position;
                    rt.rotation = st.rotation;
                    Vector3 ls = st.lossyScale, ps = parent.lossyScale;
                    rt.localScale = new Vector3(ls.x / ps.x, ls.y / ps.y, ls.z / ps.z);
                }
            } else {
                rt.position = st.position;
                rt.rotation = st.rotation;
            }
            Engine.Refresh(root);
            return original is GameObject ? root : (Object)map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<object, object> map, List<(Component, Component)> pairs) {
            var go = new GameObject(src.name) { layer = src.layer, tag = src.tag };
            go.active = src.active;
            map[src] = go;
            var t = go.transform;
            if (src.transform is RectTransform) t = t.ReplaceWith(typeof(RectTransform));
            t.CopyLocal(src.transform);
            map[src.transform] = t;
            foreach (var c in src.components) {
                if (c is Transform) continue;
                var d = (Component)Activator.CreateInstance(c.GetType(), true);
                d.go = go;
                go.components.Add(d);
                if (d is MonoBehaviour mb) Engine.behaviours.Add(mb);
                map[c] = d;
                pairs.Add((c, d));
            }
            foreach (var ch in src.transform.children) {
                var cg = CloneTree(ch.gameObject, map, pairs);
                cg.transform.parentT = t;
                t.children.Add(cg.transform);
            }
            return go;
        }

        static bool IsSerialized(FieldInfo f) =>
            !f.IsStatic && !f.IsInitOnly && (f.Attributes & FieldAttributes.NotSerialized) == 0 && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && IsSerializableType(f.FieldType);

        static bool IsSerializableType(Type t) {
            // Any struct passes this test whether or not it is marked [Serializable], whereas
            // Unity serializes a custom struct only when it carries [Serializable].
            if (t.IsPrimitive || t.IsEnum || t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            // Nested containers such as int[][] or List<int[]> pass here through the recursion,
            // but Unity's serializer does not serialize nested containers.
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(t.GetGenericArguments()[0]);
            return IsUserSerializable(t);
        }

        static bool IsUserSerializable(Type t) =>
            t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t) && t.Namespace?.StartsWith("System") != true;

        /// <summary>Copies the serialized fields declared on the object's class and its bases.</summary>
        static void CopyFields(object src, object dst, Dictionary<object, object> map, int depth) {
            for (var t = src.GetType(); t != null && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    if (IsSerialized(f)) f.SetValue(dst, CopyValue(f.GetValue(src), map, depth));
        }

        static object CopyValue(object v, Dictionary<object, object> map, int depth) {
            // A null value comes back as null, so a null field of a [Serializable] class type
            // stays null in the clone, whereas Unity's serializer does not keep null for such
            // fields and gives them a new instance.
            if (v == null || v is string || v.GetType().IsPrimitive || v.GetType().IsEnum) return v;
            if (v is Object o) return map.TryGetValue(o, out var r) ? r : o;
            var t = v.GetType();
            if (t.IsArray) {
                var a = (Array)v;
                var copy = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) copy.SetValue(CopyValue(a.GetValue(i), map, depth), i);
                return copy;
            }
            if (v is IList list && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) {
                var copy = (IList)Activator.CreateInstance(t);
                foreach (var e in list) copy.Add(CopyValue(e, map, depth));
                return copy;
            }
            if (!IsUserSerializable(t) || depth >= 10) return t.IsValueType ? v : null;
            var n = t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null
                ? RuntimeHelpers.GetUninitializedObject(t) : Activator.CreateInstance(t, true);
            CopyFields(v, n, map, depth + 1);
            return n;
        }
    }
}
