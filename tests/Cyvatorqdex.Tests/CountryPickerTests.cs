/*
 * Runs the country picker on a started AppCompatActivity. It looks countries up by ISO code and by
 * name, opens the picker dialog and reads the listed names by walking the dialog's view tree, then
 * types a search and taps a result. The picked country arrives through the listener lambda, which
 * stores it in a local variable that the last asserts read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Host;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using Com.Tortevio.CountryPickerLib;
using Com.Tortevio.CountryPickerLib.Listeners;
using Xunit;

namespace Cyvatorqdex.Tests
{
    /// <summary>
    /// The country picker library as the app uses it: built with its builder, asked for countries, and
    /// shown on an activity, where the user searches and picks one.
    /// </summary>
    public class CountryPickerTests
    {
        [Fact]
        public void LooksUpCountriesAndReportsThePickedOne()
        {
            Country picked = null;
            Activity activity = Device.Start(typeof(AppCompatActivity));
            CountryPicker picker = new CountryPicker.Builder()
                .With(activity)
                .Listener(new CountryPickerListener(country => picked = country))
                .SortBy(CountryPicker.SortByName)
                .Build();

            Assert.Equal("Germany", picker.GetCountryByISO("de").Name);
            Assert.Equal("FR", picker.GetCountryByName("France").Code);
            // An unknown name gives null rather than throwing.
            Assert.Null(picker.GetCountryByName("Atlantis"));

            picker.ShowDialog(activity);
            Dialog dialog = Device.ShownDialogs.Last();
            // EditText derives from TextView, so filtering it out leaves the search field aside
            // and keeps only the country rows.
            List<string> names = Views(dialog.Window.DecorView).OfType<TextView>().Where(view => !(view is EditText)).Select(view => view.Text).ToList();
            Assert.Contains("Japan", names);
            // SortByName shows up as the ordinal order of the listed names.
            Assert.Equal(names.OrderBy(name => name, StringComparer.Ordinal), names);

            Device.TypeText(Views(dialog.Window.DecorView).OfType<EditText>().Single(), "japa");
            // Single fails unless the search leaves exactly one view that reads Japan.
            TextView japan = Views(dialog.Window.DecorView).OfType<TextView>().Single(view => view.Text == "Japan");
            Assert.True(Device.Tap(japan));

            Assert.Equal("JP", picked.Code);
            // Picking a country also closes the dialog.
            Assert.False(dialog.IsShowing);
        }

        /// <summary>
        /// Walks the tree depth-first with the root first, then each child's subtree in child
        /// order; a view that is not a ViewGroup yields only itself.
        /// </summary>
        static IEnumerable<View> Views(View root)
        {
            yield return root;
            ViewGroup group = root as ViewGroup;
            for (int i = 0; group != null && i < group.ChildCount; i++)
            {
                foreach (View view in Views(group.GetChildAt(i)))
                {
                    yield return view;
                }
            }
        }
    }
}
