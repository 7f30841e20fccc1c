/*
 * Names the kinds of conflict an item can have, or none.
 */
namespace MellaLor.QuickBooks.Workflow
{
    public enum ResolutionType
    {
        NoConflict,
        NameConflict,
        InvalidCharacterConflict,
        FieldLengthConflict
    }
}
