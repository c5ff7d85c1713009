/*
 * Sets a property on a Windows Forms control from any thread, naming the property through a lambda
 * such as () => label.Text. The lambda is checked against the control's type, then the value is
 * either marshaled to the control's UI thread or assigned by reflection.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using System.Reflection;
using System.Windows.Forms;

namespace E_ClientCS.Utilities
{
    public static class InvokeControlPropertyExtension
    {
        private delegate void SetPropertyThreadSafeDelegate<TResult>(Control @this, Expression<Func<TResult>> property, TResult value);

        public static void SetPropertyThreadSafe<TResult>(this Control control, Expression<Func<TResult>> property, TResult value)
        {
            PropertyInfo propertyInfo = (property.Body as MemberExpression).Member as PropertyInfo;

            // The control's type must be or derive from the property's reflected type and have a
            // property of that name and type. Otherwise ArgumentException is thrown.
            if (propertyInfo == null ||
                !propertyInfo.ReflectedType.IsAssignableFrom(control.GetType()) ||
                control.GetType().GetProperty(propertyInfo.Name, propertyInfo.PropertyType) == null)
            {
                throw new ArgumentException("The lambda expression 'property' must reference a valid property on this Control.");
            }

            if (control.InvokeRequired)
            {
                // Invoke blocks until the UI thread reruns this same method, where InvokeRequired
                // is false, so it falls through to the reflection branch.
                control.Invoke(new SetPropertyThreadSafeDelegate<TResult>(SetPropertyThreadSafe), new object[] { control, property, value });
            }
            else
            {
                // The setter is found by name on the control's runtime type, so only the property
                // name from the lambda is used, not its target object.
                control.GetType().InvokeMember(propertyInfo.Name, BindingFlags.SetProperty, null, control, new object[] { value });
            }
        }
    }
}
