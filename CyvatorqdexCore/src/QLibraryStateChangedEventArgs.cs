/*
 * Carries a module together with its library state before and after a change. The values are
 * stored exactly as given and all three stay settable.
 */
using Cyvator.qdex.Core.Library;

namespace Cyvator.qdex.Core
{
    public class QLibraryStateChangedEventArgs
    {
        public QLearningModule Module { get; set; }
        public QLibraryState OldLibraryState { get; set; }
        public QLibraryState NewLibraryState { get; set; }
        
        public QLibraryStateChangedEventArgs(QLearningModule module, QLibraryState oldLibraryState, QLibraryState newLibraryState)
        {
            Module = module;
            OldLibraryState = oldLibraryState;
            NewLibraryState = newLibraryState;
        }
    }
}
