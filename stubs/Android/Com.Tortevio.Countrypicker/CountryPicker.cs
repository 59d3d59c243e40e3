// Stands in for the Java class com.tortevio.countrypicker.CountryPicker (and its Builder) of the country
// picker library that 001 binds. It holds the countries (from .NET's region data), sorted as the builder
// asks, looks them up by ISO code, name, locale or the SIM's country, and shows them as a dialog (or a
// bottom sheet, shown the same way here) with a search field; picking a country calls the listener's
// onSelectCountry and closes the picker.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Host;
using Android.Runtime;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;

namespace Com.Tortevio.Countrypicker
{
    [JavaClass("com/tortevio/countrypicker/CountryPicker",
        "com/tortevio/countrypicker/listeners/BottomSheetInteractionListener",
        "com/tortevio/countrypicker/listeners/OnItemClickListener")]
    internal sealed class CountryPicker : JavaObject
    {
        public const int SORT_BY_NONE = 0;
        public const int SORT_BY_NAME = 1;
        public const int SORT_BY_ISO = 2;
        public const int SORT_BY_DIAL_CODE = 3;
        public const int THEME_OLD = 1;
        public const int THEME_NEW = 2;

        /// <summary>
        /// The ids of the picker's own views (its layout's R.id names).
        /// </summary>
        static readonly int RootViewId = ResourceTable.GeneratedId("rootView");
        static readonly int SearchEditTextId = ResourceTable.GeneratedId("country_code_picker_search");
        static readonly int RecyclerViewId = ResourceTable.GeneratedId("countries_recycler_view");

        readonly Context context;
        readonly int sortBy;
        readonly bool canSearch;
        readonly int theme;
        readonly int style;
        readonly JavaObject onCountryPickerListener;
        List<Country> countries;

        Dialog dialog;
        View rootView;
        EditText searchEditText;
        LinearLayout recyclerView;

        internal CountryPicker(Builder builder)
        {
            context = builder.Context;
            sortBy = builder.SortByValue;
            canSearch = builder.CanSearchValue;
            theme = builder.ThemeValue;
            style = builder.StyleValue;
            onCountryPickerListener = builder.OnCountryPickerListener;
            countries = Sort(Country.All());
        }

        #region Lookups

        [JavaMethod("getCountryFromSIM", "()Lcom/tortevio/countrypicker/Country;")]
        public Country GetCountryFromSIM()
        {
            return GetCountryByISO(Device.SimCountryIso);
        }

        [JavaMethod("getCountryByISO", "(Ljava/lang/String;)Lcom/tortevio/countrypicker/Country;")]
        public Country GetCountryByISO(string countryIsoCode)
        {
            return countries.FirstOrDefault(country => string.Equals(country.GetCode(), countryIsoCode, StringComparison.OrdinalIgnoreCase));
        }

        [JavaMethod("getCountryByName", "(Ljava/lang/String;)Lcom/tortevio/countrypicker/Country;")]
        public Country GetCountryByName(string countryName)
        {
            return countries.FirstOrDefault(country => string.Equals(country.GetName(), countryName, StringComparison.OrdinalIgnoreCase));
        }

        [JavaMethod("getCountryByLocale", "(Ljava/util/Locale;)Lcom/tortevio/countrypicker/Country;")]
        public Country GetCountryByLocale(Java.Util.Locale locale)
        {
            return GetCountryByISO(locale.Country);
        }

        [JavaMethod("setCountries", "(Ljava/util/List;)V")]
        public void SetCountries(JavaArrayList countries)
        {
            this.countries = Sort(countries.Items.Cast<Country>().ToList());
        }

        /// <summary>
        /// Sorts by name or ISO code as the builder asked. The region data has no dialling codes, so
        /// SORT_BY_DIAL_CODE, like SORT_BY_NONE, keeps the given order.
        /// </summary>
        List<Country> Sort(List<Country> list)
        {
            switch (sortBy)
            {
                case SORT_BY_NAME:
                    return list.OrderBy(country => country, new NameComparator()).ToList();
                case SORT_BY_ISO:
                    return list.OrderBy(country => country, new ISOCodeComparator()).ToList();
                default:
                    return list;
            }
        }

        #endregion

        #region Showing the picker

        [JavaMethod("showDialog", "(Landroid/app/Activity;)V")]
        public void ShowDialog(Activity activity)
        {
            Show(activity);
        }

        /// <summary>
        /// The library shows a bottom sheet fragment here; the stand-in shows the same sheet as a dialog
        /// over the activity.
        /// </summary>
        [JavaMethod("showBottomSheet", "(Landroid/support/v7/app/AppCompatActivity;)V")]
        public void ShowBottomSheet(AppCompatActivity activity)
        {
            Show(activity);
        }

        void Show(Activity activity)
        {
            View sheetView = CreateSheetView(activity);
            InitiateUi(sheetView);
            SetCustomStyle(sheetView);
            SetSearchEditText();
            SetupRecyclerView(sheetView);
            dialog = new Dialog(activity);
            dialog.SetContentView(sheetView);
            dialog.Show();
        }

        /// <summary>
        /// The picker's layout: a search field above the list of countries.
        /// </summary>
        static View CreateSheetView(Context context)
        {
            LinearLayout root = new LinearLayout(context);
            root.Id = RootViewId;
            root.Orientation = Android.Widget.Orientation.Vertical;
            EditText search = new EditText(context);
            search.Id = SearchEditTextId;
            search.Hint = "Search";
            root.AddView(search);
            LinearLayout list = new LinearLayout(context);
            list.Id = RecyclerViewId;
            list.Orientation = Android.Widget.Orientation.Vertical;
            root.AddView(list);
            return root;
        }

        [JavaMethod("initiateUi", "(Landroid/view/View;)V")]
        public void InitiateUi(View sheetView)
        {
            rootView = sheetView.FindViewById(RootViewId);
            searchEditText = sheetView.FindViewById<EditText>(SearchEditTextId);
            recyclerView = sheetView.FindViewById<LinearLayout>(RecyclerViewId);
        }

        /// <summary>
        /// Colours the sheet for the theme: light for THEME_NEW, dark for THEME_OLD. On a device a style
        /// given to the builder (an app style resource) would recolour it; the stand-in keeps the style
        /// id but reads no style resources.
        /// </summary>
        [JavaMethod("setCustomStyle", "(Landroid/view/View;)V")]
        public void SetCustomStyle(View sheetView)
        {
            bool dark = theme == THEME_OLD;
            rootView.SetBackgroundColor(dark ? Color.ParseColor("#FF303030") : Color.White);
            searchEditText.SetTextColor(dark ? Color.White : Color.Black);
        }

        [JavaMethod("setSearchEditText", "()V")]
        public void SetSearchEditText()
        {
            if (!canSearch)
            {
                searchEditText.Visibility = ViewStates.Gone;
                return;
            }
            searchEditText.TextChanged += (sender, e) => Search(e.Text.ToString());
        }

        [JavaMethod("setupRecyclerView", "(Landroid/view/View;)V")]
        public void SetupRecyclerView(View sheetView)
        {
            ShowCountries(countries);
        }

        /// <summary>
        /// Lists the countries whose name holds the query, ignoring case.
        /// </summary>
        void Search(string query)
        {
            string lowered = query.ToLowerInvariant();
            ShowCountries(countries.Where(country => country.GetName().ToLowerInvariant().Contains(lowered)).ToList());
        }

        /// <summary>
        /// One row per country, showing its name; tapping a row picks it.
        /// </summary>
        void ShowCountries(List<Country> shown)
        {
            recyclerView.RemoveAllViews();
            foreach (Country country in shown)
            {
                TextView row = new TextView(recyclerView.Context);
                row.Text = country.GetName();
                row.SetTextColor(theme == THEME_OLD ? Color.White : Color.Black);
                Country picked = country;
                row.Click += (sender, e) => OnItemClicked(picked);
                recyclerView.AddView(row);
            }
        }

        /// <summary>
        /// A country was picked: the listener hears of it and the picker closes.
        /// </summary>
        [JavaMethod("onItemClicked", "(Lcom/tortevio/countrypicker/Country;)V")]
        public void OnItemClicked(Country country)
        {
            if (onCountryPickerListener != null)
            {
                JavaHeap.Invoke(onCountryPickerListener, "onSelectCountry", "(Lcom/tortevio/countrypicker/Country;)V", country);
            }
            if (dialog != null)
            {
                dialog.Dismiss();
            }
        }

        #endregion

        [JavaClass("com/tortevio/countrypicker/CountryPicker$Builder")]
        internal sealed class Builder : JavaObject
        {
            public Builder()
            {
                CanSearchValue = true;
                ThemeValue = THEME_NEW;
                SortByValue = SORT_BY_NONE;
            }

            internal Context Context { get; private set; }

            internal JavaObject OnCountryPickerListener { get; private set; }

            internal int SortByValue { get; private set; }

            internal bool CanSearchValue { get; private set; }

            internal int ThemeValue { get; private set; }

            internal int StyleValue { get; private set; }

            [JavaMethod("with", "(Landroid/content/Context;)Lcom/tortevio/countrypicker/CountryPicker$Builder;")]
            public Builder With(Context context)
            {
                Context = context;
                return this;
            }

            [JavaMethod("listener", "(Lcom/tortevio/countrypicker/listeners/OnCountryPickerListener;)Lcom/tortevio/countrypicker/CountryPicker$Builder;")]
            public Builder Listener(JavaObject onCountryPickerListener)
            {
                OnCountryPickerListener = onCountryPickerListener;
                return this;
            }

            [JavaMethod("sortBy", "(I)Lcom/tortevio/countrypicker/CountryPicker$Builder;")]
            public Builder SortBy(int sortBy)
            {
                SortByValue = sortBy;
                return this;
            }

            [JavaMethod("canSearch", "(Z)Lcom/tortevio/countrypicker/CountryPicker$Builder;")]
            public Builder CanSearch(bool canSearch)
            {
                CanSearchValue = canSearch;
                return this;
            }

            [JavaMethod("theme", "(I)Lcom/tortevio/countrypicker/CountryPicker$Builder;")]
            public Builder Theme(int theme)
            {
                ThemeValue = theme;
                return this;
            }

            [JavaMethod("style", "(I)Lcom/tortevio/countrypicker/CountryPicker$Builder;")]
            public Builder Style(int style)
            {
                StyleValue = style;
                return this;
            }

            [JavaMethod("build", "()Lcom/tortevio/countrypicker/CountryPicker;")]
            public CountryPicker Build()
            {
                return new CountryPicker(this);
            }
        }
    }
}
