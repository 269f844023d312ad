/*
 * Named characters, with NONE meaning no character.
 */
namespace Thecablepost.assets.common
{

    public enum Characters {
        NONE,
        ANTEN,
        TERU,
        Sarah
    }
}
