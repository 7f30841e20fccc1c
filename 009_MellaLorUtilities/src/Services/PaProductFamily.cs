/*
 * Numbers product families from Unknown at 0 to Prism at 8; the aliases share values, so DAV
 * compares equal to Orion.
 */
namespace MellaLor.Utilities.Services
{
    public enum PaProductFamily
    {
        Unknown = 0,
        Orion,
        SLWB,
        Concourse,
        FIRMCENTRAL,
        BluShield,
        Carpe,
        PracticeAdvisor,
        Prism,

        // Other spellings used by callers.
        UNKNOWN = Unknown,
        None = Unknown,
        DAV = Orion,
        WB = SLWB,
        CONCOURSE = Concourse
    }
}
