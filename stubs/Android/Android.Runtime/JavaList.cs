// Stands in for Android.Runtime.JavaList<T> of Xamarin's Mono.Android: a java.util.List seen from managed
// code as an IList<T>, and the conversion of a managed list into a Java one.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Android.Runtime
{
    [Register("java/util/ArrayList", DoNotGenerateAcw = true)]
    public class JavaList<T> : Java.Lang.Object, IList<T>
    {
        public JavaList(IntPtr handle, JniHandleOwnership transfer)
            : base(handle, transfer)
        {
        }

        List<JavaObject> Items
        {
            get { return ((JavaArrayList) JavaHeap.Deref(Handle)).Items; }
        }

        public static IList<T> FromJniHandle(IntPtr handle, JniHandleOwnership transfer)
        {
            if (handle == IntPtr.Zero)
            {
                return null;
            }
            return new JavaList<T>(handle, transfer);
        }

        /// <summary>
        /// A local reference to a Java list holding the Java objects of the items (the same Java list
        /// when the items already are one).
        /// </summary>
        public static IntPtr ToLocalJniHandle(IList<T> items)
        {
            if (items == null)
            {
                return IntPtr.Zero;
            }
            JavaList<T> javaList = items as JavaList<T>;
            if (javaList != null)
            {
                return JavaHeap.NewLocalRef(JavaHeap.Deref(javaList.Handle));
            }
            JavaArrayList list = new JavaArrayList();
            foreach (T item in items)
            {
                list.Items.Add((JavaObject) JavaHeap.ToJava(item));
            }
            return JavaHeap.NewLocalRef(list);
        }

        public T this[int index]
        {
            get { return (T) JavaHeap.ToManaged(Items[index], typeof(T)); }
            set { Items[index] = (JavaObject) JavaHeap.ToJava(value); }
        }

        public int Count
        {
            get { return Items.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public void Add(T item)
        {
            Items.Add((JavaObject) JavaHeap.ToJava(item));
        }

        public void Clear()
        {
            Items.Clear();
        }

        public bool Contains(T item)
        {
            return IndexOf(item) >= 0;
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            for (int i = 0; i < Count; i++)
            {
                array[arrayIndex + i] = this[i];
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            for (int i = 0; i < Count; i++)
            {
                yield return this[i];
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Java's List.indexOf compares with equals(). This stub matches only the same Java object
        /// or two java.lang.String objects with equal text, so Contains and Remove can miss items
        /// that Java would find.
        /// </summary>
        public int IndexOf(T item)
        {
            object javaItem = JavaHeap.ToJava(item);
            for (int i = 0; i < Items.Count; i++)
            {
                JavaString text = Items[i] as JavaString;
                if (ReferenceEquals(Items[i], javaItem) || (text != null && javaItem is JavaString && text.Value == ((JavaString) javaItem).Value))
                {
                    return i;
                }
            }
            return -1;
        }

        public void Insert(int index, T item)
        {
            Items.Insert(index, (JavaObject) JavaHeap.ToJava(item));
        }

        public bool Remove(T item)
        {
            int index = IndexOf(item);
            if (index < 0)
            {
                return false;
            }
            Items.RemoveAt(index);
            return true;
        }

        public void RemoveAt(int index)
        {
            Items.RemoveAt(index);
        }
    }
}
