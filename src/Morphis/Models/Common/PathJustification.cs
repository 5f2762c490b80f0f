namespace RalveZo.Morphis.Models.Common
{
    /// <summary>
    /// Which side of its drawn line a user path's layers lie on.
    /// </summary>
    public enum PathJustification
    {
        Left,
        Center,
        Right
    }
}
