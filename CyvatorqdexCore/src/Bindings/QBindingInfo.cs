/*
 * Builds three static lookup tables at startup. The first two link model classes to the interfaces
 * used for their views and their bindings, and the third links each binding interface to a
 * QBindingType built from it. Initialize fills the two hand-written registries and then the
 * reflection-built table. Until it runs, all three properties are null, and each later call
 * replaces them with new dictionaries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Cyvator.qdex.Core.Models;
using Cyvator.qdex.Core.Views;

namespace Cyvator.qdex.Core.Bindings
{
    /// <summary>
    /// Helper class to store rules for dictionaries and mappings.
    /// </summary>
    public static class QBindingInfo
    {
        /// <summary>
        /// Maps models to view types.
        /// </summary>
        public static Dictionary<Type, Type> ModelsToViews { get; private set; }
        /// <summary>
        /// Maps models to binding types.
        /// </summary>
        public static Dictionary<Type, Type> ModelsToBindings { get; private set; }
        /// <summary>
        /// Maps bindable interfaces to their binding types.
        /// </summary>
        public static Dictionary<Type, QBindingType> BindableTable { get; private set; }

        /// <summary>
        /// Build all model rules.
        /// </summary>
        public static void Initialize()
        {
            // Both builders assign new dictionaries rather than clearing the old ones, so code
            // still holding a dictionary from an earlier call keeps the old contents.
            BuildTypeRegistries();
            BuildBindableTable();
        }

        /// <summary>
        /// Each model type may appear once per dictionary. Dictionary.Add throws ArgumentException
        /// on a repeated key, so adding a model twice makes Initialize fail partway through.
        /// </summary>
        private static void BuildTypeRegistries()
        {
            ModelsToViews = new Dictionary<Type, Type>();
            ModelsToBindings = new Dictionary<Type, Type>();

            // Views are looked up by the exact model Type, so a subclass of one of these models
            // finds no entry unless it is added here itself.
            ModelsToViews.Add(typeof(QModelButton), typeof(IQViewButton));
            ModelsToViews.Add(typeof(QModelSlider), typeof(IQViewSlider));
            ModelsToViews.Add(typeof(QModelGroup), typeof(IQViewGroup));
            ModelsToViews.Add(typeof(QModelImage), typeof(IQViewImage));
            ModelsToViews.Add(typeof(QModelPage), typeof(IQViewPage));
            ModelsToViews.Add(typeof(QModelChoice), typeof(IQViewChoice));
            ModelsToViews.Add(typeof(QModelChoiceList), typeof(IQViewChoiceList));
            ModelsToViews.Add(typeof(QModelOption), typeof(IQViewOption));
            ModelsToViews.Add(typeof(QModelMultiSelectList), typeof(IQViewMultiSelectList));
            ModelsToViews.Add(typeof(QModelStackLayout), typeof(IQViewStackLayout));
            ModelsToViews.Add(typeof(QModelTable), typeof(IQViewTable));
            ModelsToViews.Add(typeof(QModelTableRow), typeof(IQViewTableRow));
            ModelsToViews.Add(typeof(QModelTableData), typeof(IQViewTableData));
            ModelsToViews.Add(typeof(QModelText), typeof(IQViewText));
            ModelsToViews.Add(typeof(QModelTextInput), typeof(IQViewTextInput));
            ModelsToViews.Add(typeof(QModelSectionSubset), typeof(IQViewSectionSubset));
            ModelsToViews.Add(typeof(QModelPlot), typeof(IQViewPlot));
            // The data series model maps to the closed generic over QPoint, the same closed type
            // that BuildBindableTable adds by hand.
            ModelsToViews.Add(typeof(QModelDataSeriesPoint), typeof(IQViewDataSeries<QPoint>));
            ModelsToViews.Add(typeof(QModelPageHeader), typeof(IQViewPageHeader));
            ModelsToViews.Add(typeof(QModelPageFooter), typeof(IQViewPageFooter));
            // QModelFigure shares IQViewStackLayout with QModelStackLayout rather than having its
            // own view interface.
            ModelsToViews.Add(typeof(QModelFigure), typeof(IQViewStackLayout));
            ModelsToViews.Add(typeof(QModelVideo), typeof(IQViewVideo));
            ModelsToViews.Add(typeof(QModelSwitch), typeof(IQViewSwitch));
            ModelsToViews.Add(typeof(QModelAxis), typeof(IQViewAxis));
            ModelsToViews.Add(typeof(QModelWeb), typeof(IQViewWeb));

            // This table has 24 entries against 25 in ModelsToViews: QModelGroup has a view but no
            // binding entry, so looking it up here finds nothing.
            ModelsToBindings.Add(typeof(QModelButton), typeof(IQButton));
            ModelsToBindings.Add(typeof(QModelSlider), typeof(IQSlider));
            ModelsToBindings.Add(typeof(QModelImage), typeof(IQImage));
            ModelsToBindings.Add(typeof(QModelPage), typeof(IQPage));
            ModelsToBindings.Add(typeof(QModelChoice), typeof(IQChoice));
            ModelsToBindings.Add(typeof(QModelChoiceList), typeof(IQChoiceList));
            ModelsToBindings.Add(typeof(QModelOption), typeof(IQOption));
            ModelsToBindings.Add(typeof(QModelMultiSelectList), typeof(IQMultiSelectList));
            ModelsToBindings.Add(typeof(QModelStackLayout), typeof(IQStackLayout));
            ModelsToBindings.Add(typeof(QModelTable), typeof(IQTable));
            ModelsToBindings.Add(typeof(QModelTableRow), typeof(IQTableRow));
            ModelsToBindings.Add(typeof(QModelTableData), typeof(IQTableData));
            ModelsToBindings.Add(typeof(QModelText), typeof(IQText));
            ModelsToBindings.Add(typeof(QModelTextInput), typeof(IQTextInput));
            ModelsToBindings.Add(typeof(QModelSectionSubset), typeof(IQSectionSubset));
            ModelsToBindings.Add(typeof(QModelPlot), typeof(IQPlot));
            ModelsToBindings.Add(typeof(QModelDataSeriesPoint), typeof(IQDataSeries<QPoint>));
            // Page header and footer have their own view interfaces above, but both share
            // IQSectionSubset as their binding, just as QModelFigure shares IQStackLayout.
            ModelsToBindings.Add(typeof(QModelPageHeader), typeof(IQSectionSubset));
            ModelsToBindings.Add(typeof(QModelPageFooter), typeof(IQSectionSubset));
            ModelsToBindings.Add(typeof(QModelFigure), typeof(IQStackLayout));
            ModelsToBindings.Add(typeof(QModelVideo), typeof(IQVideo));
            ModelsToBindings.Add(typeof(QModelSwitch), typeof(IQSwitch));
            ModelsToBindings.Add(typeof(QModelAxis), typeof(IQAxis));
            ModelsToBindings.Add(typeof(QModelWeb), typeof(IQWeb));
        }

        /// <summary>
        /// Discovers binding interfaces by reflection instead of listing them, so a new interface
        /// placed beside IQBindable gets an entry without further registration.
        /// </summary>
        private static void BuildBindableTable()
        {
            BindableTable = new Dictionary<Type, QBindingType>();
            // The assembly and namespace of IQBindable bound the search, so a binding interface
            // declared in another namespace or assembly is not picked up.
            TypeInfo baseType = typeof(IQBindable).GetTypeInfo();

            // The query keeps every interface, IQBindable itself included, and drops classes such
            // as the binding attributes and QBindable. It is lazy and is evaluated once, inside
            // the foreach below.
            IEnumerable<TypeInfo> allBindable = from type in baseType.Assembly.DefinedTypes
                                                where type.IsInterface && type.Namespace == baseType.Namespace
                                                select type;
            // DefinedTypes lists type definitions only, never constructed generics, so the closed
            // IQDataSeries<QPoint> has to be added here for the data series binding to get an
            // entry.
            List<TypeInfo> genericBindables = new List<TypeInfo>() { typeof(IQDataSeries<QPoint>).GetTypeInfo() };

            foreach (TypeInfo typeInfo in allBindable.Concat(genericBindables))
            {
                Type type = typeInfo.AsType();
                // Keys are runtime interface Types, so callers must look up the exact interface
                // rather than a class that implements it.
                BindableTable.Add(type, new QBindingType(type));
            }
        }
    }
}
