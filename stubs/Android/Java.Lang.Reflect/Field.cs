// Stands in for Java.Lang.Reflect.Field of Xamarin's Mono.Android (java.lang.reflect.Field): a field of a
// class, read through .NET reflection. A field that is not public can be read only once it is made
// accessible, as in Java.
using System.Reflection;
using Android.Runtime;

namespace Java.Lang.Reflect
{
    [Register("java/lang/reflect/Field", DoNotGenerateAcw = true)]
    public sealed class Field : Object
    {
        readonly FieldInfo field;

        internal Field(FieldInfo field)
        {
            this.field = field;
        }

        public bool Accessible { get; set; }

        public Object Get(Object obj)
        {
            if (!field.IsPublic && !Accessible)
            {
                throw new IllegalAccessException("Class cannot access a member of " + field.DeclaringType.FullName + " with modifiers \"private\"");
            }
            return field.GetValue(field.IsStatic ? null : obj) as Object;
        }
    }
}
