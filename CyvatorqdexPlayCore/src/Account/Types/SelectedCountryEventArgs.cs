/*
 * Event data for a country selection, carrying a country code and display name that the
 * constructor sets but callers can still change.
 */
using System;
namespace Cyvator.qdex.Play.Core.Account.Types
{
    public class SelectedCountryEventArgs : EventArgs
    {
        public string SelectedCountryCode { get; set; }

        public string SelectedCountryName { get; set; }
          
        public SelectedCountryEventArgs(string selectedCountryCode, string selectedCountryName) : base()
        {
            SelectedCountryCode = selectedCountryCode;

            SelectedCountryName = selectedCountryName;
        }
    }
}
