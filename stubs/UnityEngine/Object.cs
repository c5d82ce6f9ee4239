// Stand-in for Unity's UnityEngine.Object: name, Unity's fake null, Instantiate (clones a whole hierarchy) and Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		[NonSerialized] string m_Name = "";
		[NonSerialized] internal bool destroyed;

		public virtual string name { get { return m_Name; } set { m_Name = value; } }

		// A destroyed Object equals null, as in Unity.
		static bool Dead(Object o) => (object)o == null || o.destroyed;
		public static bool operator ==(Object a, Object b) => Dead(a) && Dead(b) || (object)a == (object)b;
		public static bool operator !=(Object a, Object b) => !(a == b);

		// Done at once (Unity waits for the end of the frame).
		public static void Destroy(Object obj)
		{
			if (Dead(obj)) return;
			if (obj is GameObject go)
			{
				go.transform.Detach();
				Kill(go);
			}
			else if (obj is Component c)
			{
				c.gameObject.components.Remove(c);
				c.destroyed = true;
			}
			else obj.destroyed = true;
			Scheduler.StopInactive();
		}

		static void Kill(GameObject go)
		{
			go.destroyed = true;
			foreach (var c in go.components) c.destroyed = true;
			foreach (var child in go.transform.children) Kill(child.gameObject);
		}

		// The clone gets the same component types with their serialized fields (see Copy); references to
		// objects inside the cloned hierarchy point at the clone's own objects. It is a root at the
		// original's world pose.
		public static T Instantiate<T>(T original) where T : Object
		{
			var src = original as GameObject ?? ((Component)(Object)original).gameObject;
			var map = new Dictionary<Object, Object>();
			var copy = CloneTree(src, map);
			foreach (var pair in map)
				if (pair.Key is Component c) Copy(c, (Component)pair.Value, map);
			copy.name = src.name + "(Clone)";
			copy.transform.Attach(null);
			copy.transform.position = src.transform.position;
			copy.transform.rotation = src.transform.rotation;
			return (T)map[original];
		}

		static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
		{
			var go = new GameObject(src.name, (Transform)Activator.CreateInstance(src.transform.GetType(), true));
			go.tag = src.tag;
			go.m_Active = src.m_Active;
			map[src] = go;
			map[src.transform] = go.transform;
			foreach (var c in src.components)
			{
				if (c == src.transform) continue;
				var n = (Component)Activator.CreateInstance(c.GetType(), true);
				n.m_GO = go;
				go.components.Add(n);
				map[c] = n;
			}
			foreach (var child in src.transform.children)
			{
				var t = CloneTree(child.gameObject, map).transform;
				t.m_Parent = go.transform;
				go.transform.children.Add(t);
			}
			return go;
		}

		// Fields declared by the stand-in's own types are all copied; fields of the game's scripts only
		// when public or [SerializeField] (and not readonly). [NonSerialized] fields are never copied.
		static void Copy(Component from, Component to, Dictionary<Object, Object> map)
		{
			for (var type = from.GetType(); type != typeof(Component); type = type.BaseType)
			{
				bool standIn = type.Assembly == typeof(Object).Assembly;
				foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsDefined(typeof(NonSerializedAttribute))) continue;
					if (!standIn && (f.IsInitOnly || !f.IsPublic && !f.IsDefined(typeof(SerializeField)))) continue;
					f.SetValue(to, Map(f.GetValue(from), map));
				}
			}
		}

		// Objects through the map, arrays and lists copied element by element, UnityEvents fresh.
		static object Map(object value, Dictionary<Object, Object> map)
		{
			switch (value)
			{
				case Object o:
					return map.TryGetValue(o, out var n) ? n : o;
				case Events.UnityEventBase e:
					return Activator.CreateInstance(e.GetType());
				case Array a:
					var array = (Array)a.Clone();
					for (int i = 0; i < array.Length; i++) array.SetValue(Map(a.GetValue(i), map), i);
					return array;
				case IList l:
					var list = (IList)Activator.CreateInstance(l.GetType());
					foreach (var item in l) list.Add(Map(item, map));
					return list;
				default:
					return value;
			}
		}
	}
}
