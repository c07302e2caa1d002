/*
 * Workflow and delivery states, each a distinct bit from 1 to 64.
 */
using System;
using Solvorio.Common;

namespace Solvorio.Flour
{
    [Flags]
    public enum EMixedStatus
    {
        Draft = 1, Confirm = 2, Observed = 4, Approved = 8,
        Deliverable = 16, Delivered = 32, Suspend = 64    }
}
