namespace MellaLor.ExplorerIntegration.Presenters
{
    // Return values to be returned for columns, in GetColumnValueEx plus property identifiers
    #region Metadata Columns
    public enum ColumnIdentifiers
    {
        /// <summary>
        /// These values are matched against ShellColumn.PropertyIdentifier, so renumbering changes
        /// which column each entry answers.
        /// </summary>
        ItemTypeText = 4,
        Size = 12,
        ItemNameDisplay = 10,
        FileAttributes = 13,
        DateModified = 14,
        DateCreated = 15
    }
    #endregion

}
