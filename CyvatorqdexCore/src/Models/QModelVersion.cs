/*
 * Model node holding a System.Version in a public mutable field.
 */
using System;

namespace Cyvator.qdex.Core.Models
{
    public class QModelVersion : QModel
    {
        public Version Version;

        public QModelVersion(IQModel parent) : base(parent)
        {
        }
    }
}
