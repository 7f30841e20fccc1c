namespace MellaLor.QuickBooks.Conflicts
{
    /// <summary>
    /// An enum for the different return codes from different Save and Continue methods on Forms.
    /// These are used in Individual Conflict Controls and their parent Forms.
    /// </summary>
    public enum ReturnCodes
    {
        /// <summary>Used if the form clicks OK and is changing values.</summary>
        SaveAndContinue,
        /// <summary>Used if the form clicks next and is not changing anything.</summary>
        Next,
        /// <summary>Used if the item is to be skipped for another time.</summary>
        Skip,
        /// <summary>Used if the form clicks cancel.</summary>
        Cancel,
        /// <summary>The name the conflict workflow uses for SaveAndContinue.</summary>
        Alive = SaveAndContinue
    }
}
