/*
 * Finds the filter classes in the FSLib assembly and creates one instance of each. EnumFilters
 * loads the assembly by name and asks getFilterType to classify every type by the filter interface
 * it implements. It instantiates each matching public class, wraps it in a FilterItem with its
 * category, and returns the list sorted by each item's display text.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using FSLib;

namespace CSApp.BC
{
    /// <summary>
    /// Pairs a filter object with its category; the sort order comes from the text ToString builds.
    /// </summary>
    public class FilterItem : IComparable<FilterItem>
    {
        public object Instance { get; private set; }

        public FilterType FilterType { get; private set; }

        public FilterItem(FilterType ftype, object instance)
        {
            FilterType = ftype;
            Instance = instance;
        }

        public override string ToString()
        {
            string name = string.Empty;
            string desc = string.Empty;

            // The casts rely on FilterType matching the interface Instance implements, as
            // getFilterType guarantees for items from EnumFilters; a Filter2D named X with
            // description Y yields "Filter2D - X : Y".
            switch (this.FilterType)
            {
                case FilterType.Filter2D:
                    name = ((IFilter2D)Instance).FilterName;
                    desc = ((IFilter2D)Instance).Description;
                    break;
                case FilterType.Filter3D:
                    name = ((IFilter3D)Instance).FilterName;
                    desc = ((IFilter3D)Instance).Description;
                    break;
                case FilterType.Analysis:
                    name = ((IAnalysis)Instance).FilterName;
                    desc = ((IAnalysis)Instance).Description;
                    break;
                default:
                    return base.ToString();
            }

            return string.Format("{0} - {1} : {2}",
                                    this.FilterType.ToString(),
                                    name,
                                    desc);
        }

        #region IComparable<FilterItem> Members

        /// <summary>
        /// Since the text starts with the enum name, Analysis items sort first, then Filter2D, then
        /// Filter3D, each by name within its group.
        /// </summary>
        int IComparable<FilterItem>.CompareTo(FilterItem other)
        {
            return this.ToString().CompareTo(other.ToString());
        }

        #endregion
    }

    public enum FilterType
    {
        Unknown,
        Filter2D,
        Filter3D,
        Analysis
    }

    public class FilterManager
    {
        private const string FILTER_ASSEMBLY = "FSLib";

        public static List<FilterItem> EnumFilters()
        {
            List<FilterItem> filters = new List<FilterItem>();
            Assembly asm = Assembly.Load(FILTER_ASSEMBLY);

            Type[] types = asm.GetTypes();
            foreach (Type type in types)
            {
                FilterType ftype = FilterManager.getFilterType(type);
                if (ftype != FilterType.Unknown)
                {
                    // Uses the parameterless constructor; a matched type without one makes this
                    // throw and aborts the whole enumeration.
                    object instance = Activator.CreateInstance(type);
                    filters.Add(new FilterItem(ftype, instance));
                }
            }

            filters.Sort();

            return filters;
        }

        private static FilterType getFilterType(Type type)
        {
            if (!type.IsClass)
                return FilterType.Unknown;
            // IsPublic is false for nested types, so nested public classes are skipped.
            if (!type.IsPublic)
                return FilterType.Unknown;

            Type[] interfaces = type.GetInterfaces();

            // A class implementing several of these interfaces takes the category of whichever
            // appears first in the returned array.
            foreach (Type itype in interfaces)
            {
                if (itype == typeof(IFilter2D))
                    return FilterType.Filter2D;
                if (itype == typeof(IFilter3D))
                    return FilterType.Filter3D;
                if (itype == typeof(IAnalysis))
                    return FilterType.Analysis;
            }

            return FilterType.Unknown;
        }
    }
}
