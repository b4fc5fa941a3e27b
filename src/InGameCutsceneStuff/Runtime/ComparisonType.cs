/*
 * Ways a yarn variable is compared with a Variable's stored value.
 */
namespace InGameCutsceneStuff.Runtime {
    public enum ComparisonType {
        IsEqualTo,
        IsNotEqualTo,
        IsGreaterThan,
        IsLessThan,
    }
}
