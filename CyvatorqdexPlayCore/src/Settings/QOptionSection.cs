/*
 * Groups option items under a section type and title; Items is not initialized here, so it stays
 * null until assigned.
 */
using System.Collections.Generic;
namespace Cyvator.qdex.Play.Core.Settings
{
    public class QOptionSection
    {
        public QOptionSectionType Type
        {
            get;
            set;
        }

        public string SectionTitle
        {
            get;
            set;
        }

        public List<QOptionItem> Items { get; set; }

    }
}
