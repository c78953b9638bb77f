// Stand-in for the Unity engine, written from this game's calls: Instantiate. A clone gets the
// hierarchy, its components and their serialized fields; references into the original hierarchy are
// pointed at the clone's own parts.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Cloner
    {
        internal static T Clone<T>(T original, Transform parent, Vector3? position, Quaternion? rotation) where T : Object
        {
            GameObject source = original is Component c ? c.gameObject : original as GameObject;
            if (source == null)
            {
                throw new ArgumentException("Instantiate takes a GameObject or a component");
            }

            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            Host.BeginClone();
            GameObject copy;
            try
            {
                copy = CopyTree(source, map);
                copy.name = source.name + "(Clone)";
                foreach (KeyValuePair<Object, Object> pair in map)
                {
                    if (pair.Key is Component from && !(from is Transform))
                    {
                        CopyFields(from, (Component)pair.Value, map);
                    }
                }

                copy.transform.SetParent(parent, false);
                if (position.HasValue)
                {
                    copy.transform.position = position.Value;
                    copy.transform.rotation = rotation.Value;
                }
            }
            finally
            {
                Host.EndClone(copy = (GameObject)map[source]);
            }

            return (T)map[original];
        }

        private static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
        {
            Type[] kind = source.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes;
            GameObject copy = new GameObject(source.name, kind);
            map[source] = copy;
            map[source.transform] = copy.transform;
            copy.tag = source.tag;
            copy.layer = source.layer;
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            copy.transform.localScale = source.transform.localScale;
            if (!source.activeSelf)
            {
                copy.SetActive(false);
            }

            foreach (Component component in source.components)
            {
                if (component is Transform || component.isDestroyed)
                {
                    continue;
                }

                Component made = (Component)Activator.CreateInstance(component.GetType(), true);
                made.gameObject = copy;
                copy.components.Add(made);
                map[component] = made;
            }

            foreach (Transform child in source.transform.children)
            {
                GameObject childCopy = CopyTree(child.gameObject, map);
                childCopy.transform.SetParent(copy.transform, false);
            }

            return copy;
        }

        private static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            bool engine = from.GetType().Assembly == typeof(Object).Assembly;
            for (Type type = from.GetType(); type != typeof(MonoBehaviour) && type != typeof(Behaviour) && type != typeof(Component); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Scripts keep what the engine serializes (public or [SerializeField] fields);
                    // the rest comes from their own initializers, as in the engine.
                    bool serialized = field.IsPublic || field.IsDefined(typeof(SerializeField));
                    if (field.IsInitOnly || field.IsDefined(typeof(NonSerializedAttribute)) || (!engine && !serialized) || typeof(Events.UnityEventBase).IsAssignableFrom(field.FieldType))
                    {
                        continue;
                    }

                    field.SetValue(to, Remap(field.GetValue(from), map));
                }
            }

            if (from is Behaviour fromBehaviour)
            {
                ((Behaviour)to).enabledSilently = fromBehaviour.enabled;
            }
        }

        private static object Remap(object value, Dictionary<Object, Object> map)
        {
            if (value is Object reference)
            {
                return map.TryGetValue(reference, out Object inClone) ? inClone : reference;
            }

            if (value is Array array && !array.GetType().GetElementType().IsValueType)
            {
                Array copy = (Array)array.Clone();
                for (int i = 0; i < copy.Length; i++)
                {
                    copy.SetValue(Remap(copy.GetValue(i), map), i);
                }

                return copy;
            }

            return value is Array values ? values.Clone() : value;
        }
    }
}
