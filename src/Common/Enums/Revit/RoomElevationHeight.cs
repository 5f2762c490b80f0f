namespace RalveZo.Common.Enums.Revit
{
    /// <summary>
    /// Where the top of a room elevation's crop box goes.
    /// </summary>
    public enum RoomElevationHeight
    {
        RoomHeight,
        BottomOfFloorOrRoof,
        TopOfWall
    }
}
