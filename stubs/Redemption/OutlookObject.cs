// Part of the stand-in for the Redemption library (Interop.Redemption): late-bound access to the
// Outlook objects, as Redemption reaches them through IDispatch. A member is found by name on
// the interfaces the object implements (where optional parameters take Type.Missing) or else on
// its class; an int handed to an enum parameter or property is turned into that enum, as
// IDispatch does with a VARIANT.

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace Redemption
{
    internal static class OutlookObject
    {
        public static object Get(object target, string name)
        {
            PropertyInfo property = Property(target, name, p => p.GetGetMethod() != null);
            return Invoke(() => property.GetValue(target, null));
        }

        public static void Set(object target, string name, object value)
        {
            PropertyInfo property = Property(target, name, p => p.GetSetMethod() != null);
            Invoke(() => { property.SetValue(target, Convert(value, property.PropertyType), null); return null; });
        }

        /// <summary>
        /// Sets the property when the object has a writable one of that name; returns whether it did.
        /// </summary>
        public static bool TrySet(object target, string name, object value)
        {
            if (Property(target, name, p => p.GetSetMethod() != null, false) == null)
            {
                return false;
            }
            Set(target, name, value);
            return true;
        }

        public static object Call(object target, string name, params object[] args)
        {
            MethodInfo method = Members(target).OfType<MethodInfo>()
                .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == args.Length);
            if (method == null)
            {
                throw new MissingMethodException(target.GetType().FullName, name);
            }
            ParameterInfo[] parameters = method.GetParameters();
            object[] values = args.Select((a, i) => Convert(a, parameters[i].ParameterType)).ToArray();
            return Invoke(() => method.Invoke(target, values));
        }

        private static PropertyInfo Property(object target, string name, Func<PropertyInfo, bool> usable, bool required = true)
        {
            PropertyInfo property = Members(target).OfType<PropertyInfo>()
                .FirstOrDefault(p => p.Name == name && p.GetIndexParameters().Length == 0 && usable(p));
            if (property == null && required)
            {
                throw new MissingMemberException(target.GetType().FullName, name);
            }
            return property;
        }

        private static IEnumerable<MemberInfo> Members(object target)
        {
            if (target == null)
            {
                throw new ArgumentNullException(nameof(target));
            }
            Type type = target.GetType();
            return type.GetInterfaces().Concat(new[] { type })
                .SelectMany(t => t.GetMembers(BindingFlags.Public | BindingFlags.Instance));
        }

        private static object Convert(object value, Type type)
        {
            if (type.IsEnum && value != null && !type.IsInstanceOfType(value))
            {
                return Enum.ToObject(type, value);
            }
            return value;
        }

        // Rethrows what the Outlook object threw instead of the reflection wrapper.
        private static object Invoke(Func<object> call)
        {
            try
            {
                return call();
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }
    }
}
