/*
 * QTE kinds: none, mash or press, with the lowercase member names kept as declared.
 */
namespace QTE
{
    public enum Type {
        none, mash, press
    };
}
