using Cyvator.qdex.Core.Bindings;
using Cyvator.qdex.Core.Models;
using Cyvator.qdex.Core.Parser;
using Cyvator.qdex.Core.Utilities;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Cyvator.qdex.Core.Style
{
    /// <summary>
    /// Style set that resolves a key by checking its own styles, then its linked sets, then each
    /// parent set in turn. Lookups cast ParentStyle and every linked set to QStyleSet, so each one
    /// must be a QStyleSet or the lookup throws InvalidCastException.
    /// </summary>
    public class QStyleSet
        : IQStyleSet
        , IQStyleSetReader
        , IQDeepClone<QStyleSet, IQModel>
    {
        #region Public Interface

        /// <summary>
        /// Style set for parent node.  This should be the style set of a 
        /// <see cref="QParentModel"/>, if this set is for a <see cref="QNode"/>.
        /// For a root-level style set, this should be
        /// null.
        /// </summary>
        public IQStyleSet ParentStyle { get; set; }

        /// <summary>
        /// Default constructor
        /// </summary>
        public QStyleSet()
        { }

        /// <summary>
        /// Basic constructor with parent set and this reference
        /// established.
        /// </summary>
        /// <param name="parent">The parent style set.</param>
        public QStyleSet(IQStyleSet parent)
            : this()
        {
            // The parent is stored as given. Passing null makes this a root set, and then lookups
            // stop here.
            ParentStyle = parent;
        }

        /// <summary>
        /// Gets the value of the specified styling attribute.  If this
        /// set does not define it then the value of the parent style is
        /// returned.  If there is no parent style or the parent style
        /// does not have a value for it, then the specified default value
        /// is returned.
        /// </summary>
        /// <typeparam name="T">Type of the attribute being retrieved</typeparam>
        /// <param name="name">The name of the automatic attribute.</param>
        /// <param name="defaultValue">The default value returned if not set.</param>
        /// <returns>The value of the automatic attribute.</returns>
        public T GetStyle<T>(QStyleKey name, T defaultValue = default(T))
        {
            T result;
            // A stored value of the wrong type does not fall back to defaultValue. TryGetStyle
            // throws InvalidCastException for it instead.
            if (TryGetStyle<T>(name, out result))
            {
                return result;
            }

            return defaultValue;
        }

        /// <summary>
        /// Gets all values of the specified styling attribute.  If this
        /// set does not define it then the value from the parent style.  If there is no parent style
        /// or the parent style does not have a value for it, an empty list is returned.
        /// </summary>
        /// <typeparam name="T">Type of the attribute being retrieved</typeparam>
        /// <param name="name">The name of the automatic attribute.</param>
        /// <param name="defaultValue">The default value returned if not set.</param>
        /// <returns>The value of the automatic attribute.</returns>
        public List<T> GetAllStyles<T>(QStyleKey name, T defaultValue = default(T))
        {
            // defaultValue is never used. When no set defines the key, the result is an empty
            // list, never null and never holding the default.
            TryGetAllStyles(name, out List<T> result);
            return result;
        }

        /// <summary>
        /// Retrieves the local style value indicated by the <paramref name="key"/>.
        /// </summary>
        /// <remarks>
        /// Local styles are defined as those that are present in the first
        /// level of this style set. Styles that are contained in linked
        /// in order to this style are searchable, but the non-recursive
        /// styles can be ignored through the use of the <paramref name="recursive"/>
        /// flag.
        /// </remarks>
        /// <typeparam name="T">Type of the style value</typeparam>
        /// <param name="key">The key for the style set</param>
        /// <param name="recursive">Flag indicating whether to also search non-recursive linked styles</param>
        /// <param name="value">The returned value of the key</param>
        /// <returns>Flag indicating whether the key was found</returns>
        private bool TryGetLocalStyle<T>(QStyleKey key, bool recursive, out T value)
        {
            // The recursive flag is false only for the set where the lookup starts. Parents are
            // searched with it true, so a NonCascading style is seen only by its owner and is
            // skipped when a child looks it up.
            QStyle style;
            if (styles != null && styles.TryGetValue(key, out style))
            {
                // A NonCascading style hidden from a child does not end the search. The linked
                // sets below are still checked, so a value from a linked set can show through.
                if (!recursive || !style.NonCascading)
                {
                    // A stored null reads back as null for any T that can hold it.
                    if (style.Value is T || style.Value == null && default(T) == null)
                    {
                        value = (T)style.Value;
                        return true;
                    }

                    throw new InvalidCastException(
                        string.Format(
                            CoreResources.InvalidStyleType,
                            typeof(T).Name,
                            style.Value?.GetType().Name ?? "null"
                        )
                    );
                }
            }

            if (linkedStyles != null)
            {
                // AddLinkToStyles inserts at index 0, so scanning from the front checks the most
                // recently linked set first. Linked sets are searched recursively, including their
                // own links.
                for (int i = 0; i < linkedStyles.Count; i++)
                {
                    if (((QStyleSet)linkedStyles[i]).TryGetLocalStyle<T>(key, recursive, out value))
                    {
                        return true;
                    }
                }
            }

            value = default;
            return false;
        }

        /// <summary>
        /// Retrieves the local style value indicated by the <paramref name="name"/>.
        /// </summary>
        /// <remarks>
        /// Local styles are defined as those that are present in the first
        /// level of this style set. Styles that are contained in linked
        /// styles are not searchable using this function.
        /// </remarks>
        /// <typeparam name="T">Type of the style value</typeparam>
        /// <param name="name">The key for the style set</param>
        /// <param name="value">The returned value of the key</param>
        /// <returns>Flag indicating whether the key was found</returns>
        /// <exception cref="InvalidCastException">Throws if the simple style is found and can't be cast to T</exception>
        public bool TryGetLocalStyle<T>(QStyleKey name, out T value)
        {
            return TryGetLocalStyle(name, false, out value);
        }

        /// <summary>
        /// Retrieves the style value indicated by the style <paramref name="key"/>.
        /// </summary>
        /// <remarks>
        /// Because this is a style set that cascades, the result is the first
        /// value in order of:
        ///
        /// 1) Any value assigned in the current style set
        /// 1.1) Any value assigned in a set linked in order to the
        ///      current set in reverse order. Requires that the set is
        ///      linked recursively.
        /// 3) Any value set in the Parent style set
        /// 3.1) Any value assigned in a set linked in order to the
        ///      parent set in reverse order.
        /// 4) Continue with parent style sets until value is found,
        ///    or the value is not in any set.
        /// 
        /// </remarks>
        /// <typeparam name="T">Type of the style value</typeparam>
        /// <param name="key">The key for the style set</param>
        /// <param name="recursive">Flag indicating whether to also search non-recursive linked styles</param>
        /// <param name="styleSet">The style set where the style is found</param>
        /// <param name="value">The returned value of the key</param>
        /// <returns>Flag indicating whether the key was found</returns>
        /// <exception cref="InvalidCastException">Throws if the simple style is found and can't be cast to T</exception>
        private bool TryGetStyle<T>(QStyleKey key, bool recursive, out IQStyleSet styleSet, out T value)
        {
            // A match in this set or its links wins over any ancestor. styleSet reports the set
            // that matched, even when the value actually came from one of its linked sets.
            if (TryGetLocalStyle(key, recursive, out value))
            {
                styleSet = this;
                return true;
            }

            // Ancestors are always searched with recursive set to true, which hides their
            // NonCascading entries from this set.
            if (ParentStyle != null
                && ((QStyleSet)ParentStyle).TryGetStyle(key, true, out styleSet, out value))
            {
                return true;
            }

            // value was already set to default by the failed local lookup, so only styleSet is
            // left to clear.
            styleSet = default;
            return false;
        }

        /// <summary>
        /// Retrieves the style value indicated by the style <paramref name="name"/>.
        /// </summary>
        /// <remarks>
        /// Because this is a style set that cascades, the result is the first
        /// value in order of:
        ///
        /// 1) Any value assigned in the current style set
        /// 2) Any value set in the Parent style set
        /// 3) Continue with parent style sets until value is found,
        ///    or the value is not in any set.
        /// 
        /// </remarks>
        /// <typeparam name="T">Type of the style value</typeparam>
        /// <param name="name">The key for the style set</param>
        /// <param name="value">The returned value of the key</param>
        /// <returns>Flag indicating whether the key was found</returns>
        /// <exception cref="InvalidCastException">Throws if the simple style is found and can't be cast to T</exception>
        public bool TryGetStyle<T>(QStyleKey name, out T value)
        {
            IQStyleSet _;
            return TryGetStyle(name, false, out _, out value);
        }

        /// <summary>
        /// Retrieves all style values indicated by the style <paramref name="key"/>
        /// </summary>
        /// <typeparam name="T">Type of the style value</typeparam>
        /// <param name="key">The key for the style set</param>
        /// <param name="recursive">Flag indicating whether to also search non-recursive linked styles</param>
        /// <param name="values">All values found for the given style key</param>
        /// <returns>Boolean indicating whether any value was found</returns>
        private bool TryGetAllStyles<T>(QStyleKey key, bool recursive, List<T> values)
        {
            T value;
            // Each level adds at most one value, its own or the first one found in its links. The
            // list runs from the nearest set to the root. For example, a value in this set and one
            // in its grandparent give two items, this set's first.
            bool hasStyle = TryGetLocalStyle(key, recursive, out value);
            if (hasStyle)
            {
                values.Add(value);
            }

            // if a parent style was assigned, move up an item in the hierarchy
            if (ParentStyle != null)
            {
                var parentSet = (QStyleSet)ParentStyle;
                // The |= keeps a hit found at a lower level, so the result is true if any level
                // matched.
                hasStyle |= parentSet.TryGetAllStyles<T>(key, recursive: true, values);
            }

            return hasStyle;
        }

        /// <summary>
        /// Retrieves all style values indicated by the style <paramref name="name"/>
        /// </summary>
        /// <typeparam name="T">Type of the style value</typeparam>
        /// <param name="name">The key for the style set</param>
        /// <param name="values">All values found for the given style key</param>
        /// <returns>Boolean indicating whether any value was found</returns>
        public bool TryGetAllStyles<T>(QStyleKey name, out List<T> values)
        {
            // A fresh list is created on every call, so the caller always gets a list it alone
            // holds, even when nothing matches.
            values = new List<T>();
            return TryGetAllStyles(name, recursive: false, values);
        }

        // Internal handler to route changed events to subscribers.
        private void DoOnStyleChanged()
        {
            // The handler is copied before it is invoked, so a subscriber removed on another
            // thread cannot cause a null call.
            OnStyleChanged?.Invoke();
        }

        /// <summary>
        /// Sets the value of an automatic style.  If the <paramref name="value"/>'s
        /// type is derived from <see cref="QStyleSet"/>, then an event link will
        /// be established so that changes in the properties of the style are
        /// translated as the style being changed.  If the previous value was of
        /// a type derived from <see cref="QStyleSet"/>, then the linking to the
        /// event will be removed.
        /// </summary>
        /// <remarks>
        /// By default, any style that is set with this function is non-cascading; that is, the
        /// derived type and parent type is not searched for a value first.  Only
        /// values assigned to the local style will be returned from <see cref="GetStyle{T}(QStyleKey, T)"/>
        /// or <see cref="TryGetStyle{T}(QStyleKey, out T)"/>.
        /// </remarks>
        /// <typeparam name="T">Type of the style value</typeparam>
        /// <param name="name">The key of the style</param>
        /// <param name="value">The value of the style</param>
        /// <param name="nonCascading">Flag indicating whether the style is hidden from child style sets</param>
        public void SetStyle<T>(QStyleKey name, T value, bool nonCascading = true)
        {
            // The dictionary is created only on the first write. Every reader checks styles for
            // null, so a set with no local styles costs nothing.
            if (styles == null)
            {
                // A new dictionary has no previous value, so there is no old handler to remove.
                styles = new Dictionary<QStyleKey, QStyle>();
            }
            else if (styles.TryGetValue(name, out QStyle currentValue)
                && currentValue.Value is IQStyleSet previousStyle)
            {
                // If the value is being replaced, remove any event handler that was registered.
                previousStyle.OnStyleChanged -= DoOnStyleChanged;
            }

            // The old entry is replaced, not merged, so a key holds only one value per set.
            styles[name] = new QStyle(value, nonCascading);

            // if the new value is a style set
            if (value is IQStyleSet style)
            {
                // subscribe for events to update the style set
                style.OnStyleChanged += DoOnStyleChanged;
            }

            // The event fires on every write, even when the new value equals the old one.
            DoOnStyleChanged();
        }

        // Returns the style set holding the given counter, with its current snapshot.
        private QStyleSet FindCounter(QStyleSet current, QStyleKey counterKey, out QCounterSnapshot snapshot)
        {
            // The lookup runs with recursive set to false from the given set. A snapshot stored
            // NonCascading on that set is found there, but not from its children.
            IQStyleSet style; // CounterSnapshot in current or parent
            current.TryGetStyle(counterKey, false, out style, out snapshot);
            return (QStyleSet)style;
        }

        /// <summary>
        /// Builds the counter text for a numbering style and says where to place it. With
        /// QNumberingMode.None or any other mode, the text stays null and the location is None.
        /// </summary>
        public QNumberingLocation GetNumbering(QSourceContext context, QNumbering numbering, out string text)
        {
            QNumberingLocation location = QNumberingLocation.None; // to return
            text = null;
            switch (numbering.Mode)
            {
                case QNumberingMode.Hierarchical:
                    // Hierarchical numbering finds this level's counter first, then walks up the
                    // parent sets, one ParentKey at a time, placing each outer value before the
                    // inner ones. For example, outer 2 and inner 3 with separator "." give "2.3".
                    var current = FindCounter(this, numbering.Counter, out QCounterSnapshot snapshot);
                    if (current != null)
                    {
                        text = snapshot.ToTaggedText();
                        while (true)
                        {
                            // Each search starts from the parent of the set where the last counter
                            // was found, so the same level is never read twice.
                            current = FindCounter((QStyleSet)current.ParentStyle,
                                    snapshot.CounterValue.Counter.ParentKey, out snapshot);
                            if (current == null)
                            {
                                break;
                            }
                            // The separator comes from the inner counter, the one already in text,
                            // not from the outer counter being added.
                            text = snapshot.ToTaggedText()
                                + snapshot.CounterValue.Counter.Separator + text;
                        }
                        text = numbering.ApplyPattern(text);
                        location = numbering.UseSuffix ? QNumberingLocation.Suffix : QNumberingLocation.Prefix;
                    }
                    else
                    {
                        // A numbering that names a counter no set defines is a document error,
                        // reported at the given source position.
                        throw new QParserException(context, CoreResources.MissingCounter);
                    }
                    break;
                case QNumberingMode.Flat:
                    // The variable was declared in the Hierarchical case and shares its scope, so
                    // it is reset here.
                    snapshot = null;
                    // Flat numbering shows only the innermost counter value and never looks at
                    // parent counters.
                    if (FindCounter(this, numbering.Counter, out snapshot) != null)
                    {
                        text = snapshot.ToTaggedText();
                        text = numbering.ApplyPattern(text);
                        location = numbering.UseSuffix ? QNumberingLocation.Suffix : QNumberingLocation.Prefix;
                    }
                    else
                    {
                        throw new QParserException(context, CoreResources.MissingCounter);
                    }
                    break;
            }
            return location;
        }

        // Returns prefix or suffix for node and text, or Numbering.None otherwise
        public QNumberingLocation GetAutoNumbering(QSourceContext context, out string text)
        {
            QNumberingLocation location = QNumberingLocation.None; // to return
            text = null;
            // With no Numbering style found anywhere in the chain, location stays None and text
            // stays null.
            if (TryGetStyle(QStyleKey.Numbering, out QNumbering numbering))
            {
                location = GetNumbering(context, numbering, out text);
            }
            return location;
        }

        // Style linkage for CounterReset and CounterIncrement:
        private void ProcessCounters(IQStyleSet linked)
        {
            // Every counter declared on the linked set is reset here, as a cascading QCounterValue
            // starting at its InitialValue. Each link therefore starts a new counting scope for
            // the sets below it.
            if (linked.TryGetLocalStyle(QStyleKey.Counters, out IList<QCounter> countersAll))
            {
                foreach (QCounter counterItem in countersAll)
                {
                    SetStyle(counterItem.Key, new QCounterValue(counterItem), false);
                }
            }
            // Increments are applied only when there is a parent. The counter is read from the
            // parent chain, so a reset declared on this same set cannot be the one it increments.
            if (ParentStyle != null
                && linked.TryGetLocalStyle(QStyleKey.CounterIncrements, out IList<QCounterIncrement> incrementsAll))
            {
                foreach (QCounterIncrement incrementItem in incrementsAll)
                {
                    // A counter that no ancestor holds is skipped without any error.
                    if (ParentStyle.TryGetStyle(incrementItem.Key, out QCounterValue value))
                    {
                        // The shared QCounterValue is changed in place. Every set that holds it
                        // sees the new value, so sibling nodes number 1, 2, 3 and so on.
                        value.Increment(incrementItem.Value);
                        // The snapshot freezes the value at this moment, so later increments by
                        // siblings do not change this node's number.
                        SetStyle(incrementItem.NumberingKey, new QCounterSnapshot(value), false);
                    }
                }
            }
        }

        /// <summary>
        /// Adds a reference from this style set to another by adding the link entry
        /// at the 1st order of the styles ((Linked)+Parent).
        /// </summary>
        /// <param name="key">The key of the style holding the style set to link</param>
        /// <param name="ignoreCounters">Flag indicating whether counters of the linked set are skipped</param>
        public void AddLinkToStyles(QStyleKey key, bool ignoreCounters = false)
        {
            // A key that resolves to this same set is ignored, so a set never links to itself.
            if (TryGetStyle(key, out IQStyleSet linkedStyle) && !ReferenceEquals(linkedStyle, this))
            {
                AddLinkToStyles(linkedStyle, ignoreCounters);
            }
        }

        /// <summary>
        /// Adds a reference from this style set to another by adding the link entry
        /// at the 1st order of the styles ((Linked)+Parent).
        /// </summary>
        /// <param name="styleSet">The style set to link</param>
        /// <param name="ignoreCounters">Flag indicating whether counters of the linked set are skipped</param>
        public void AddLinkToStyles(IQStyleSet styleSet, bool ignoreCounters = false)
        {
            if (linkedStyles == null)
            {
                // Capacity 1 fits the common case of a single linked set.
                linkedStyles = new List<IQStyleSet>(1);
            }

            // A new link goes in at index 0, so it takes precedence over sets linked earlier.
            linkedStyles.Insert(0, styleSet);

            // Counters are processed before the change event fires. Subscribers therefore see the
            // counter values and snapshots already in place.
            if (!ignoreCounters)
            {
                ProcessCounters(styleSet);
            }

            // Inform any easy binding interface that the styles have been updated.
            DoOnStyleChanged();

            // Register for changes in the style set
            styleSet.OnStyleChanged += DoOnStyleChanged;
        }

        #endregion

        /// <summary>
        /// Event that is triggered any time this style set has changed
        /// by adding a new style, or adding an item to the linked style list,
        /// or it is known that the value of a referenced style has changed.
        /// </summary>
        public event QStyleChangedHandler OnStyleChanged;

        /// <summary>
        /// Indexer to set and retrieve a styling attribute.
        /// </summary>
        /// <param name="name">Name of the automatic attribute.</param>
        /// <returns>The value of the automatic attribute.</returns>
        public object this[string name]
        {
            get
            {
                // Only names that parse to a real key strictly between None and SENTINEL are
                // accepted. Anything else, including numeric strings outside that range, raises
                // MissingMemberException.
                if (Enum.TryParse(name, ignoreCase: true, out QStyleKey value)
                    && value > QStyleKey.None && value < QStyleKey.SENTINEL)
                {
                    // The field is looked up by the parsed key's own name, so a name in any case
                    // or a number finds it.
                    QStyleType type = typeof(QStyleKey)
                        .GetRuntimeField(value.ToString())
                        .GetCustomAttribute<QStyleType>();
                    if (type == null)
                    {
                        throw new InvalidCastException(
                            string.Format(CoreResources.UnknownStyleType_Name, name));
                    }

                    if (type.Type.Equals(typeof(bool)))
                    {
                        // The fallback values here are false, 0, Transparent, Left, Top, Left,
                        // Visible and null.
                        return GetStyle(value, false);
                    }
                    else if (type.Type.Equals(typeof(float)))
                    {
                        return GetStyle(value, 0.0f);
                    }
                    else if (type.Type.Equals(typeof(QColor)))
                    {
                        return GetStyle(value, QColor.Transparent);
                    }
                    else if (type.Type.Equals(typeof(QHorizontalAlignment)))
                    {
                        // Alignment and visibility values are returned as their enum names, not as
                        // enum values.
                        return GetStyle(value, QHorizontalAlignment.Left).ToString();
                    }
                    else if (type.Type.Equals(typeof(QVerticalAlignment)))
                    {
                        return GetStyle(value, QVerticalAlignment.Top).ToString();
                    }
                    else if (type.Type.Equals(typeof(QTextAlignment)))
                    {
                        return GetStyle(value, QTextAlignment.Left).ToString();
                    }
                    else if (type.Type.Equals(typeof(QVisibility)))
                    {
                        return GetStyle(value, QVisibility.Visible).ToString();
                    }
                    else if (type.Type.Equals(typeof(QStyleSet)))
                    {
                        return GetStyle(value, default(QStyleSet));
                    }
                    else
                    {
                        throw new InvalidCastException(
                            string.Format(CoreResources.UnknownStyleType_Name, name));
                    }
                }

                throw new MissingMemberException(
                    string.Format(CoreResources.InvalidStyle_Name, name));
            }
            set
            {
                if (Enum.TryParse(name, ignoreCase: true, out QStyleKey key)
                    && key > QStyleKey.None && key < QStyleKey.SENTINEL)
                {
                    QStyleType type = typeof(QStyleKey)
                        .GetRuntimeField(key.ToString())
                        .GetCustomAttribute<QStyleType>();
                    if (type == null)
                    {
                        throw new InvalidCastException(
                            string.Format(CoreResources.UnknownStyleType_Name, name));
                    }
                    if (type.Type.Equals(typeof(bool)))
                    {
                        // A bool accepts a number, as many script values are numeric, where any
                        // value other than zero means true. Scripts pass a whole number as a long
                        // and any other as a double. Any other type must already be a bool, or the
                        // cast throws.
                        if (value is double || value is long)
                        {
                            SetStyle(key, Convert.ToDouble(value) != 0, nonCascading: true);
                        }
                        else
                        {
                            SetStyle(key, (bool)value, nonCascading: true);
                        }
                    }
                    else if (type.Type.Equals(typeof(float)))
                    {
                        // Only a boxed double or long (a script's whole number) is accepted. A
                        // boxed float or int throws InvalidCastException on unboxing.
                        SetStyle(key, value is long longValue ? longValue : (float)(double)value,
                            nonCascading: true);
                    }
                    else if (type.Type.Equals(typeof(QColor)))
                    {
                        QColor colorValue;
                        if (value is string valueString)
                        {
                            // Enum.TryParse also accepts numeric strings, including numbers that
                            // match no defined colour.
                            if (!Enum.TryParse(valueString, ignoreCase: true, out colorValue))
                            {
                                throw new InvalidCastException(
                                    string.Format(
                                        CoreResources.InvalidEnumeratedValue_Value_Name,
                                        valueString,
                                        "color"));
                            }
                        }
                        else
                        {
                            colorValue = (QColor)value;
                        }
                        SetStyle(key, colorValue, nonCascading: true);
                    }
                    else if (type.Type.Equals(typeof(QHorizontalAlignment)))
                    {
                        QHorizontalAlignment alignValue;
                        if (value is string valueString)
                        {
                            if (!Enum.TryParse(valueString, ignoreCase: true, out alignValue))
                            {
                                throw new InvalidCastException(
                                    string.Format(
                                        CoreResources.InvalidEnumeratedValue_Value_Name,
                                        valueString,
                                        "horizontal alignment"));
                            }
                        }
                        else
                        {
                            alignValue = (QHorizontalAlignment)value;
                        }
                        SetStyle(key, alignValue, nonCascading: true);
                    }
                    else if (type.Type.Equals(typeof(QVerticalAlignment)))
                    {
                        QVerticalAlignment alignValue;
                        if (value is string valueString)
                        {
                            if (!Enum.TryParse(valueString, ignoreCase: true, out alignValue))
                            {
                                throw new InvalidCastException(
                                    string.Format(
                                        CoreResources.InvalidEnumeratedValue_Value_Name,
                                        valueString,
                                        "vertical alignment"));
                            }
                        }
                        else
                        {
                            alignValue = (QVerticalAlignment)value;
                        }
                        SetStyle(key, alignValue, nonCascading: true);
                    }
                    else if (type.Type.Equals(typeof(QTextAlignment)))
                    {
                        QTextAlignment alignValue;
                        if (value is string valueString)
                        {
                            if (!Enum.TryParse(valueString, ignoreCase: true, out alignValue))
                            {
                                throw new InvalidCastException(
                                    string.Format(
                                        CoreResources.InvalidEnumeratedValue_Value_Name,
                                        valueString,
                                        "text alignment"));
                            }
                        }
                        else
                        {
                            alignValue = (QTextAlignment)value;
                        }
                        SetStyle(key, alignValue, nonCascading: true);
                    }
                    else if (type.Type.Equals(typeof(QVisibility)))
                    {
                        QVisibility visibilityValue;
                        if (value is string valueString)
                        {
                            if (!Enum.TryParse(valueString, ignoreCase: true, out visibilityValue))
                            {
                                throw new InvalidCastException(
                                    string.Format(
                                        CoreResources.InvalidEnumeratedValue_Value_Name,
                                        valueString,
                                        "visibility"));
                            }
                        }
                        else
                        {
                            visibilityValue = (QVisibility)value;
                        }
                        SetStyle(key, visibilityValue, nonCascading: true);
                    }
                    else if (type.Type.Equals(typeof(QStyleSet)))
                    {
                        // All values set through the indexer are non-cascading, so child sets
                        // cannot see them.
                        SetStyle(key, (QStyleSet)value, nonCascading: true);
                    }
                    else
                    {
                        throw new InvalidCastException(
                            string.Format(CoreResources.UnknownStyleType_Name, name));
                    }
                }
                else
                {
                    throw new MissingMemberException(
                       string.Format(CoreResources.InvalidStyle_Name, name));
                }
            }
        }

        #region Implementation

        /// <summary>
        /// Maps each key to its local QStyle. It stays null until the first SetStyle call.
        /// </summary>
        private Dictionary<QStyleKey, QStyle> styles;

        /// <summary>
        /// Linked sets, newest first. It stays null until the first link is added.
        /// </summary>
        private List<IQStyleSet> linkedStyles;

        #endregion
        #region IQDeepClone implementation

        /// <summary>
        /// Deep clone implementation to make a deep copy of a <see cref="QStyleSet"/> object.
        /// </summary>
        /// <param name="modelMapping">Mapping from original models to their clones</param>
        /// <param name="original">The style set being copied</param>
        public void DeepCloneMembers(
            Dictionary<IQModel, IQModel> modelMapping,
            QStyleSet original)
        {
            //Copy styles, ignoring counters:
            if (original.styles != null)
            {
                styles = new Dictionary<QStyleKey, QStyle>(original.styles.Count);
                foreach (var item in original.styles)
                {
                    var value = item.Value;
                    // Counter values and snapshots are left out, so a clone's counters come only
                    // from links and processing done later.
                    if ((value.Value is QCounterSnapshot) || (value.Value is QCounterValue))
                    {
                        continue;
                    }
                    else
                    {
                        // Only the QStyle wrapper is new. The value object inside is shared with
                        // the original.
                        var cloned = new QStyle(value.Value, value.NonCascading);
                        styles.Add(item.Key, cloned);
                    }
                }
            }
            // The linked sets are shared, but the list is copied, so a link added to either set
            // later does not change the other.
            linkedStyles = original.linkedStyles == null ? null : new List<IQStyleSet>(original.linkedStyles);
        }
        #endregion
    }
}
