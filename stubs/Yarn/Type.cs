// Stand-in for the Yarn Spinner dialogue runtime: the kinds of value a Yarn variable holds.
namespace Yarn
{
    public enum Type
    {
        Undefined,
        Number,
        String,
        Bool,
    }
}
