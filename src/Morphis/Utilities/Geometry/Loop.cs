namespace RalveZo.Morphis.Utilities.Geometry
{
    /// <summary>
    /// Base of the ordered chains of parts (such as lines) that run end to start.
    /// </summary>
    public abstract class Loop<T>
    {
    }
}
