/*
 * Lists the two grant types for an access token request, Password and RefreshToken.
 */
namespace Cyvator.qdex.Core
{
    public enum QAccessTokenGrantType
    {
        Password,
        RefreshToken
    }
}
