/*
 * Adapts a .NET Action to IOnCountryPickerListener: a country selection coming from Java calls the
 * action with that Country, and a null action makes selections do nothing.
 */
using System;

namespace Com.Tortevio.CountryPickerLib.Listeners
{
    public sealed class CountryPickerListener : Java.Lang.Object, IOnCountryPickerListener
    {
        private readonly Action<Country> _actionOnSelectCountry;

        public CountryPickerListener(Action<Country> actionOnSelectCountry)
        {
            _actionOnSelectCountry = actionOnSelectCountry;
        }

        public void OnSelectCountry(Country country) => _actionOnSelectCountry?.Invoke(country);
    }
}
