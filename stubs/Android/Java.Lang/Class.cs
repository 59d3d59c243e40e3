// Stands in for Java.Lang.Class of Xamarin's Mono.Android (java.lang.Class): the class of an object, whose
// declared fields are those of the stand-in's managed type.
using System.Reflection;
using Android.Runtime;
using Java.Lang.Reflect;

namespace Java.Lang
{
    [Register("java/lang/Class", DoNotGenerateAcw = true)]
    public sealed class Class : Object
    {
        readonly System.Type type;

        internal Class(System.Type type)
        {
            this.type = type;
        }

        /// <summary>
        /// The field of this name that the class itself declares, public or not.
        /// </summary>
        public Field GetDeclaredField(string name)
        {
            FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
            if (field == null)
            {
                throw new NoSuchFieldException(name);
            }
            return new Field(field);
        }

        public override string ToString()
        {
            return "class " + type.FullName;
        }
    }
}
