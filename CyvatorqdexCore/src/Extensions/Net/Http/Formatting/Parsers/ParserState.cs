namespace Cyvator.qdex.Core.Extensions.Net.Http.Formatting.Parsers
{
    // Defines a state in a parser
    internal enum ParserState
    {
        /// The state machine needs more data.
        NeedMoreData,

        /// The state machine was done.
        Done,

        /// The state machine encountered bad data.
        Invalid,

        /// The state machine has enough data to make a decision, but the request is currently too big.
        DataTooBig
    }
}
