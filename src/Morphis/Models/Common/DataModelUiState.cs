namespace RalveZo.Morphis.Models.Common
{
    /// <summary>
    /// How a line-based model shows in edit mode: plain, under the cursor, or selected.
    /// </summary>
    public enum DataModelUiState
    {
        none,
        highlighted,
        selected
    }
}
