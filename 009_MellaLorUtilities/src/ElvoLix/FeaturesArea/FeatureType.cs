/*
 * Enumerates feature areas; TIME_AND_BILLING is an alias with TimeAndBilling's value.
 */
namespace MellaLor.Utilities.ElvoLix.FeaturesArea
{
    public enum FeatureType
    {
        Base = 0,
        TimeAndBilling = 1,
        TIME_AND_BILLING = TimeAndBilling,
        DesktopSettings = 2,
        WebdavConfiguration = 3,
    }
}
