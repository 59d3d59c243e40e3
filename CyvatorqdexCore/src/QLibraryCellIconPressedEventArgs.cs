/*
 * Carries the module and the cell, typed only as IDisposable, for an icon press in a library cell;
 * both stay settable.
 */
using System;
using Cyvator.qdex.Core.Library;

namespace Cyvator.qdex.Core
{
    public class QLibraryCellIconPressedEventArgs
    {
        public QLearningModule Module { get; set; }
        public IDisposable Cell { get; set; }

        public QLibraryCellIconPressedEventArgs(QLearningModule module, IDisposable cell)
        {
            Module = module;
            Cell = cell;
        }
    }
}
