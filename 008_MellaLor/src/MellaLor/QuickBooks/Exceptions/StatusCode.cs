namespace MellaLor.QuickBooks.Exceptions
{
    /// <summary>
    /// The statusCode of a QuickBooks response that means success; the others are in ErrorCodes.
    /// </summary>
    public enum StatusCode
    {
        StatusOK = 0
    }
}
