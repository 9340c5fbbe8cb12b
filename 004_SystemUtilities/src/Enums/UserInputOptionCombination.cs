/*
 * Sets of answer options offered together, from Accept alone to Yes, No and Cancel.
 */
namespace SystemUtilities.Enums
{
    public enum UserInputOptionCombination
    {
        Accept,
        YesNo,
        YesNoCancel,
        AcceptCancel
    }
}
