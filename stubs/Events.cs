// Stands in for UnityEngine.Events: UnityEventBase, UnityEvent, UnityEvent<T0> and the UnityAction
// delegates. Scripts declare UnityEvent fields (callbacks such as OnReachCallback, OnBounced) and
// invoke them; the UI stand-ins (Button.onClick, Toggle.onValueChanged, Dropdown.onValueChanged)
// hold them too.
//
// In Unity the listeners of a scene or prefab are "persistent" calls stored by the editor. Here the
// host wires them in code with AddListener, and they behave as persistent calls do:
// - Invoke calls the listeners in the order they were added, over a snapshot taken when Invoke
//   starts (a listener added or removed during Invoke takes effect from the next Invoke).
// - A listener whose target is a destroyed UnityEngine.Object is skipped, as Unity skips it.
// - UnityEventBase is [Serializable]: the engine creates a null event field empty on new components,
//   and Instantiate deep-copies it. Each listener keeps its target in a UnityEngine.Object field, so
//   when the target lies inside the copied hierarchy the copy's event calls the copied target (the
//   method is looked up through a registry index, as delegates themselves are not copied).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	[Serializable]
	public abstract class UnityEventBase
	{
		// One listener: the registered delegate (by index into the registry) and, when the delegate's
		// target is a UnityEngine.Object, that target (remapped by Instantiate).
		[Serializable]
		class Call
		{
			public Object target;
			public int index;
		}

		static readonly List<Delegate> registry = new List<Delegate>();

		List<Call> calls = new List<Call>();

		protected void AddCall(Delegate call)
		{
			if (call == null) return;
			int index;
			lock (registry) {
				index = registry.Count;
				registry.Add(call);
			}
			calls.Add(new Call { target = call.Target as Object, index = index });
		}

		protected void RemoveCall(Delegate call)
		{
			if (call == null) return;
			calls.RemoveAll(c => {
				Delegate d = Resolve(c);
				return d != null && d.Method == call.Method && ReferenceEquals(d.Target, call.Target);
			});
		}

		// The delegates to call now, bound to their (possibly remapped) targets; destroyed targets left out.
		protected Delegate[] PrepareInvoke()
		{
			var result = new List<Delegate>(calls.Count);
			foreach (Call c in calls.ToArray()) {
				Delegate d = Resolve(c);
				if (d == null) continue;
				if (d.Target is Object o && o == null) continue;
				result.Add(d);
			}
			return result.ToArray();
		}

		static Delegate Resolve(Call c)
		{
			Delegate d;
			lock (registry) {
				if (c == null || c.index < 0 || c.index >= registry.Count) return null;
				d = registry[c.index];
			}
			if (!ReferenceEquals(c.target, null) && !ReferenceEquals(c.target, d.Target)
				&& d.Method.DeclaringType.IsInstanceOfType(c.target))
				d = d.Method.CreateDelegate(d.GetType(), c.target);
			return d;
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call)
		{
			AddCall(call);
		}

		public void Invoke()
		{
			foreach (Delegate d in PrepareInvoke())
				((UnityAction)d)();
		}
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call)
		{
			AddCall(call);
		}

		public void RemoveListener(UnityAction<T0> call)
		{
			RemoveCall(call);
		}

		public void Invoke(T0 arg0)
		{
			foreach (Delegate d in PrepareInvoke())
				((UnityAction<T0>)d)(arg0);
		}
	}
}
