namespace RalveZo.Common.Enums.Revit
{
    /// <summary>
    /// How a parameter stores its value; (ParameterStorageType)(-1) stands for none.
    /// </summary>
    public enum ParameterStorageType
    {
        Integer,
        Double,
        String,
        ElementId
    }
}
