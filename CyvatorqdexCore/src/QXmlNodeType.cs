/*
 * Lists XML node kinds, pairing elements, attributes, text and CDATA with content variants, and
 * ends with Error.
 */
namespace Cyvator.qdex.Core
{
    public enum QXmlNodeType
    {
        None,
        EndElement,
        Element,
        ElementContent,
        Attribute,
        AttributeContent,
        AttributeValue,
        Text,
        TextContent,
        CData,
        CDataContent,
        Error
    }
}
