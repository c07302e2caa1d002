namespace Solvorio.Common
{
    /// <summary>
    /// One stored setting of Param.
    /// </summary>
    public class CParam : CPersistable
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
