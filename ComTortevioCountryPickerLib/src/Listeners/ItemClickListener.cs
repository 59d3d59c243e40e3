/*
 * Adapts a .NET Action to IOnItemClickListener: a clicked Country is passed to the action, or
 * ignored when the action is null.
 */
using System;

namespace Com.Tortevio.CountryPickerLib.Listeners
{
    public sealed class ItemClickListener : Java.Lang.Object, IOnItemClickListener
    {
        private readonly Action<Country> _actionOnItemClicked;

        public ItemClickListener(Action<Country> actionOnItemClicked)
        {
            _actionOnItemClicked = actionOnItemClicked;
        }

        public void OnItemClicked(Country country) => _actionOnItemClicked?.Invoke(country);
    }
}
