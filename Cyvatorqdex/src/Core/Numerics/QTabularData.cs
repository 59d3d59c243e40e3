/*
 * Presents an NLua LuaTable as a read-only keyed collection. Any nested LuaTable reached through
 * the indexer or the enumerator is wrapped in a new QTabularData, so those paths never hand out a
 * raw Lua table. ToObject instead converts the whole tree into plain .NET objects: lists for
 * tables with double keys, string-keyed dictionaries otherwise.
 */
using System;
using System.Collections;
using System.Linq;
using NLua;
using Cyvator.qdex.Core.Scripting;

namespace Cyvator.qdex.Core.Numerics
{
    public class QTabularData : IQTabularData
    {
        private LuaTable table;

        public QTabularData(LuaTable table, Type[][] returnTypes = null)
        {
            this.table = table;
        }

        public int Length
        {
            get
            {
                // Counts every key, not just the array part, so a table with keys 1, 2 and "name"
                // has a Length of 3.
                return table.Keys.Count;
            }
        }

        public object this[object key]
        {
            get
            {
                // Only table values are wrapped, and a fresh wrapper is made on each access; other
                // values come back exactly as the LuaTable indexer returns them.
                var ret = table[key];

                if (ret is LuaTable)
                {
                    ret = new QTabularData(ret as LuaTable);
                }

                return ret;
            }
        }

        /// <summary>
        /// Keys and Values come straight from the table, so nested tables in Values stay raw
        /// LuaTable objects.
        /// </summary>
        public ICollection Keys => table.Keys;

        public ICollection Values => table.Values;

        /// <summary>
        /// Decorates the table's enumerator so that every value read through Current, Entry or
        /// Value has nested tables wrapped, while keys pass through unchanged.
        /// </summary>
        private class Enumerator : IDictionaryEnumerator
        {
            private IDictionaryEnumerator tableEnumerator;

            public Enumerator(IDictionaryEnumerator tableEnumerator)
            {
                this.tableEnumerator = tableEnumerator;
            }

            public bool MoveNext()
            {
                return tableEnumerator.MoveNext();
            }

            public void Reset()
            {
                tableEnumerator.Reset();
            }

            public object Current
            {
                get
                {
                    // Expects Current to be a KeyValuePair of object to object; anything else
                    // throws InvalidCastException.
                    var ret = (System.Collections.Generic.KeyValuePair<object, object>)tableEnumerator.Current;

                    if (ret.Value is LuaTable)
                    {
                        ret = new System.Collections.Generic.KeyValuePair<object, object>(ret.Key, new QTabularData(ret.Value as LuaTable));
                    }

                    return ret;
                }
            }

            public DictionaryEntry Entry
            {
                get
                {
                    // DictionaryEntry is a struct, so changing Value alters only this copy and
                    // leaves the table untouched.
                    var ret = tableEnumerator.Entry;

                    if (ret.Value is LuaTable)
                    {
                        ret.Value = new QTabularData(ret.Value as LuaTable);
                    }
                    return ret;
                }
            }

            public object Key
            {
                get
                {
                    return tableEnumerator.Key;
                }
            }

            public object Value
            {
                get
                {
                    var ret = tableEnumerator.Value;

                    if (ret is LuaTable)
                    {
                        ret = new QTabularData(ret as LuaTable);
                    }

                    return ret;
                }
            }
        }

        public IDictionaryEnumerator GetEnumerator()
        {
            return new Enumerator(table.GetEnumerator());
        }

        public object ToObject()
        {
            return ToObject(table);
        }

        private static object ToObject(LuaTable tbl)
        {
            if (null == tbl) return null;

            // Values are copied into a list and nested tables are replaced recursively, depth
            // first.
            var vals = tbl.Values.Cast<object>().ToList();
            int valueCount = vals.Count;
            for (int i = 0; i < valueCount; ++i)
            {
                if (vals[i] is LuaTable t)
                {
                    vals[i] = ToObject(t);
                }
            }

            // A single double key makes the table a sequence: the table {10, 20} becomes the list
            // [10, 20] and its keys are dropped.
            if (tbl.Keys.OfType<double>().Count() > 0) return vals;

            // Otherwise string keys are paired with values in enumeration order, so the table {a =
            // 1, b = {x = 2}} gives a dictionary mapping a to its number and b to a dictionary
            // holding x.
            return tbl.Keys.OfType<string>().Zip(vals, (key, val) => new { key, val })
               .ToDictionary(x => x.key, x => x.val);
        }
    }
}
