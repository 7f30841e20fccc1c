/*
 * Enumerates supported locales numbered from zero, En then Ca.
 */
namespace MellaLor.Utilities.ElvoLix.Resources
{
    public enum Locale
    {
        En = 0,
        Ca,
    }
}
