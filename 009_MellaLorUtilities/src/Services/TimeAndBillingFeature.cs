/*
 * Answers Time and Billing permission and preference questions from the user, firm and feature
 * access item lists passed to the base class; permission checks log an Info line when denied,
 * while preference checks scan the lists by item name.
 */
using System;
using System.Collections.Generic;
using MellaLor.Utilities.ElvoLix.FeaturesArea;

namespace MellaLor.Utilities.Services
{
    /// <summary>
    /// A container for all Time and Billings related properties.
    /// </summary>
    public class TimeAndBillingFeature : BaseFeature
    {
        private TimeAndBillingFeature()
        {
        }

        public TimeAndBillingFeature(List<FeatureItem> userPrefs, List<FeatureItem> firmPrefs, List<FeatureItem> featureAccess)
            : base(userPrefs, firmPrefs, featureAccess)
        {
        }

        public override FeatureType Type()
        {
            return FeatureType.TimeAndBilling;
        }

        public bool AdminAccessAllowed()
        {
            // The result comes from IsPermissioned with the "AdminAccessAllowed" key; the two
            // other permission methods follow the same pattern with their own keys and messages.
            bool hasPermission = IsPermissioned("AdminAccessAllowed");
            if (!hasPermission)
            {
                Context.Current.Logger.Info("TnB: User does not have permission to create Admin session.");
            }
            return hasPermission;
        }

        public bool QuickBooksAccessAllowed()
        {
            bool hasPermission = IsPermissioned("QuickBooksAccess");
            if (!hasPermission)
            {
                Context.Current.Logger.Info("TnB: User does not have permission to access Quickbooks.");
            }
            return hasPermission;
        }

        public bool CanCreate()
        {
            bool hasPermission = IsPermissioned("TimeCreateAllowed");
            if (!hasPermission)
            {
                Context.Current.Logger.Info("TnB: User does not have permission to create timers.");
            }
            return hasPermission;
        }

        public bool AllowActivityCodes()
        {
            foreach (FeatureItem x in FirmPrefs)
            {
                // The name must match exactly but the value is compared case-insensitively, so
                // "TRUE" counts; any matching item set to true wins, even after an earlier false
                // one.
                if (x.Name.Equals("AllowActivityCodes") && x.Value.ToLower().Equals("true"))
                {
                    return true;
                }
            }
            return false;
        }

        public bool AllowPhaseTaskCodes()
        {
            foreach (FeatureItem x in FirmPrefs)
            {
                if (x.Name.Equals("AllowPhaseTaskCodes") && x.Value.ToLower().Equals("true"))
                {
                    return true;
                }
            }
            return false;
        }

        public bool TimerPreferenceChronological()
        {
            foreach (FeatureItem x in UserPrefs)
            {
                // Both name and value are case-sensitive here, so "chronologicalbased" does not
                // count as chronological.
                if (x.Name.Equals("TimeEntryPreference") && x.Value.Equals("ChronologicalBased"))
                {
                    return true;
                }
            }
            return false;
        }

        public int TimerInterval()
        {
            foreach (FeatureItem x in FirmPrefs)
            {
                // The first item with this name decides the result, even when its value does not
                // parse.
                if (x.Name.Equals("TimerInterval"))
                {
                    try
                    {
                        int interval;
                        // On text that is not a number TryParse leaves interval at 0, so "abc"
                        // returns 0 while "15" returns 15.
                        int.TryParse(x.Value, out interval);
                        return interval;
                    }
                    catch
                    {
                    }
                }
            }
            // -1 only when the firm preferences hold no TimerInterval item.
            return -1;
        }
    }
}
