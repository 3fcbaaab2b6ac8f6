/*
 * Implements WPF's InternalTypeHelper, through which the XAML loader reaches members of this
 * assembly that are not public. Each override does its work through reflection, passing along the
 * culture it is given.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Windows.Markup;
using System.ComponentModel;
using System.Diagnostics;

namespace App
{
    [EditorBrowsable(EditorBrowsableState.Never), DebuggerNonUserCode()]
    public sealed class ReflectionTypeHelper : InternalTypeHelper
    {

        public ReflectionTypeHelper()
        {
        }

        protected override object CreateInstance(Type type, CultureInfo culture)
        {
            // NonPublic lets this build types whose constructors are not public.
            return Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.CreateInstance, null, null, culture);
        }

        protected override object GetPropertyValue(PropertyInfo propertyInfo, object target, CultureInfo culture)
        {
            // The null index argument limits this and SetPropertyValue to properties that are not
            // indexers.
            return propertyInfo.GetValue(target, System.Reflection.BindingFlags.Default, null, null, culture);
        }

        protected override void SetPropertyValue(PropertyInfo propertyInfo, object target, object value, CultureInfo culture)
        {
            propertyInfo.SetValue(target, value, System.Reflection.BindingFlags.Default, null, null, culture);
        }

        protected override Delegate CreateDelegate(Type delegateType, object target, string handler)
        {
            // Calls a non-public instance method on target, named by a string-table entry, with
            // the delegate type and handler name. The result is cast to Delegate, so a
            // non-Delegate return value throws here.
            return ((Delegate) target.GetType().
                InvokeMember(StringTable.GetStr(9676), BindingFlags.InvokeMethod | 
                    BindingFlags.NonPublic | BindingFlags.Instance, 
                null, 
                target, 
                new object[] { delegateType, handler }, null));
        }

        protected override void AddEventHandler(EventInfo eventInfo, object target, Delegate handler)
        {
            eventInfo.AddEventHandler(target, handler);
        }
    }
}
