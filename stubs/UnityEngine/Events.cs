// Stand-in for Unity's UnityEngine.Events (UnityEvent, UnityAction) (DrainPlan runs without Unity).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>A listener wired in the Inspector: a public method of the target, called by name.</summary>
    internal sealed class PersistentCall
    {
        public UnityEngine.Object target;
        public string method;
        public object argument;   // fixed argument; null = none (or the event's own argument)
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        internal readonly List<PersistentCall> persistentCalls = new List<PersistentCall>();

        internal void AddPersistentListener(UnityEngine.Object target, string method, object argument = null)
        {
            persistentCalls.Add(new PersistentCall { target = target, method = method, argument = argument });
        }

        /// <summary>
        /// Calls the persistent listeners as Unity does before the runtime ones: a null or destroyed
        /// target is skipped; the method gets the fixed argument, else the event's argument, else none.
        /// </summary>
        internal void InvokePersistentCalls(object eventArgument, Type eventArgumentType)
        {
            foreach (PersistentCall call in persistentCalls.ToArray())
            {
                if (call.target == null)
                    continue;
                Type type = call.target.GetType();
                MethodInfo method;
                object[] args;
                if (call.argument != null)
                {
                    method = FindMethod(type, call.method, call.argument.GetType());
                    args = new[] { call.argument };
                }
                else
                {
                    method = eventArgumentType != null ? FindMethod(type, call.method, eventArgumentType) : null;
                    args = new[] { eventArgument };
                    if (method == null)
                    {
                        method = FindMethod(type, call.method, null);
                        args = new object[0];
                    }
                }
                if (method == null)
                    throw new MissingMethodException(type.Name, call.method);
                method.Invoke(call.target, BindingFlags.DoNotWrapExceptions, null, args, null);
            }
        }

        // A public instance method with no parameter (argumentType null) or one that takes argumentType.
        private static MethodInfo FindMethod(Type type, string name, Type argumentType)
        {
            foreach (MethodInfo method in type.GetMethods(BindingFlags.Public | BindingFlags.Instance))
            {
                if (method.Name != name)
                    continue;
                ParameterInfo[] parameters = method.GetParameters();
                if (argumentType == null ? parameters.Length == 0
                    : parameters.Length == 1 && parameters[0].ParameterType.IsAssignableFrom(argumentType))
                    return method;
            }
            return null;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        private readonly List<UnityAction> calls = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            calls.Add(call);
        }

        public void RemoveListener(UnityAction call)
        {
            calls.RemoveAll(c => c == call);
        }

        internal void Invoke()
        {
            InvokePersistentCalls(null, null);
            foreach (UnityAction call in calls.ToArray())
                call();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        private readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call)
        {
            calls.Add(call);
        }

        public void RemoveListener(UnityAction<T0> call)
        {
            calls.RemoveAll(c => c == call);
        }

        internal void Invoke(T0 arg0)
        {
            InvokePersistentCalls(arg0, typeof(T0));
            foreach (UnityAction<T0> call in calls.ToArray())
                call(arg0);
        }
    }
}
