using Solvorio.Common;

namespace Solvorio.Good
{
    /// <summary>
    /// Unit of measure of a good (kilogram, bag...).
    /// </summary>
    public class CGoodUnit : CPersistable
    {
        public string Name { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
