using System.Collections.Generic;
using Solvorio.Common;

namespace Solvorio.AccessControl
{
    /// <summary>
    /// A user of the system, with the roles that grant its actions.
    /// </summary>
    public class CBaseUser : CPersistable
    {
        private ISet<CRole> roles = new HashSet<CRole>();

        public string Name { get; set; }

        public ISet<CRole> Roles
        {
            get { return roles; }
            set { roles = value; }
        }
    }
}
