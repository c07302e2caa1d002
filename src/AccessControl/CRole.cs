using System.Collections.Generic;
using Solvorio.Common;

namespace Solvorio.AccessControl
{
    /// <summary>
    /// A set of granted actions of one system; an admin role grants every action of its system.
    /// </summary>
    public class CRole : CPersistable
    {
        private ISet<CAction> actions = new HashSet<CAction>();

        public string System { get; set; }
        public string Title { get; set; }
        public bool IsAdmin { get; set; }

        public ISet<CAction> Actions
        {
            get { return actions; }
            set { actions = value; }
        }
    }
}
