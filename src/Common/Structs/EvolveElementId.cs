namespace RalveZo.Common.Structs
{
    /// <summary>
    /// An element id held as its integer value, free of the Revit API.
    /// </summary>
    public struct EvolveElementId
    {
        public int Id { get; }

        public EvolveElementId(int id)
        {
            Id = id;
        }
    }
}
