namespace Cyvator.qdex.Core.Models
{
    /// <summary>
    /// Immutable value holding a pan's start and current coordinates plus an IsStart flag, with a
    /// readable ToString.
    /// </summary>
    public struct QPan
    {
        /// <summary>
        /// Readonly fields cannot change after construction.
        /// </summary>
        public readonly QCoordinate Start;
        public readonly QCoordinate Current;
        public readonly bool IsStart;

        public QPan(QCoordinate start, QCoordinate current, bool isStart)
        {
            Start = start;
            Current = current;
            IsStart = isStart;
        }

        public override string ToString()
        {
            return $"Start:{Start}, Current:{Current}, IsStart:{IsStart}";
        }
    }
}
