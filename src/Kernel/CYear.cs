using System;

namespace Solvorio.Kernel
{
    /// <summary>
    /// A fiscal year given by its first and last Shamsi dates.
    /// </summary>
    public class CYear
    {
        public CYear(string xStartDate, string xEndDate)
        {
            StartDate = xStartDate;
            EndDate = xEndDate;
        }

        public string StartDate { get; private set; }
        public string EndDate { get; private set; }
    }
}
