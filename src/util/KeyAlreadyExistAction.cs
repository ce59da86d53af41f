/*
 * Chooses whether an existing key's value is replaced or kept.
 */
namespace weltator.util
{
    public enum KeyAlreadyExistAction
    {
        REPLACE,
        IGNORE
    }
}
