// Stand-in for the engine's message dispatch: finds Awake, Start, Update, ... and SendMessage targets by name, private ones too.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Messages
    {
        static readonly ConcurrentDictionary<(Type, string), MethodInfo[]> cache = new ConcurrentDictionary<(Type, string), MethodInfo[]>();
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        static MethodInfo[] Find(Type type, string name) => cache.GetOrAdd((type, name), key =>
        {
            for (var t = key.Item1; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
            {
                var methods = t.GetMethods(Flags).Where(m => m.Name == key.Item2 && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition).ToArray();
                if (methods.Length > 0) return methods;
            }
            return Array.Empty<MethodInfo>();
        });

        internal static bool Has(Object target, string name) => Find(target.GetType(), name).Length > 0;

        /// <summary>Calls the message; an exception is logged, as the engine does, and the caller goes on.</summary>
        internal static bool Send(Object target, string name, object argument = null)
        {
            var methods = Find(target.GetType(), name);
            if (methods.Length == 0) return false;
            try
            {
                var result = Invoke(target, methods, argument);
                if (result is IEnumerator routine && target is MonoBehaviour behaviour && behaviour.gameObject.activeInHierarchy)
                    Coroutines.Start(behaviour, routine);
            }
            catch (Exception exception)
            {
                Debug.LogException(exception);
            }
            return true;
        }

        internal static object Call(Object target, string name, object argument)
        {
            var methods = Find(target.GetType(), name);
            if (methods.Length == 0) throw new MissingMethodException(target.GetType().Name, name);
            return Invoke(target, methods, argument);
        }

        static object Invoke(Object target, MethodInfo[] methods, object argument)
        {
            var method = methods.FirstOrDefault(m => m.GetParameters().Length == (argument == null ? 0 : 1)) ?? methods[0];
            var parameters = method.GetParameters();
            var arguments = parameters.Length == 0 ? null : new[] { argument ?? (parameters[0].ParameterType.IsValueType ? Activator.CreateInstance(parameters[0].ParameterType) : null) };
            try
            {
                return method.Invoke(target, arguments);
            }
            catch (TargetInvocationException exception) when (exception.InnerException != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(exception.InnerException).Throw();
                throw;
            }
        }
    }
}
