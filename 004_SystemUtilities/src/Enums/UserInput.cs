/*
 * Answers a user can give; Yes is the default zero value.
 */
namespace SystemUtilities.Enums
{
    public enum UserInput
    {
        Yes,
        No,
        Accept,
        Cancel
    }
}
