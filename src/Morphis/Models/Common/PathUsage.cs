namespace RalveZo.Morphis.Models.Common
{
    /// <summary>
    /// Where a path comes from: the surface perimeter, the inner array rows, a user drawing, or a
    /// picked Revit line (UserDrawnLinked).
    /// </summary>
    public enum PathUsage
    {
        Default,
        Perimeter,
        AreaArray,
        UserDrawn,
        UserDrawnLinked
    }
}
