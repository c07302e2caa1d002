using System.Collections.Generic;
using Solvorio.Common;

namespace Solvorio.AccessControl
{
    /// <summary>
    /// The signed-in user and what the roles grant. Signing in itself is done by the host program,
    /// which sets CurrentUser.
    /// </summary>
    public class AccessMgr
    {
        static AccessMgr _instance;

        public static AccessMgr Instance()
        {
            if (_instance == null) _instance = new AccessMgr();
            return _instance;
        }

        public CBaseUser CurrentUser { get; set; }

        /// <summary>
        /// True when a role of the current user grants the action, or is the admin role of the
        /// action's system.
        /// </summary>
        public bool IsPermitted(string xActionName)
        {
            if (CurrentUser == null) return false;
            CAction action = CAction.GetByName(xActionName);
            if (action == null) return false;
            DBSession dbs = new DBSession();
            try
            {
                long count = dbs.Session.CreateQuery("select count(*) from CBaseUser u join u.Roles r where u.ID = :xUser and "
                    + "((r.IsAdmin = :xYes and r.System = :xSystem) or :xAction in (select a.ID from CRole r2 join r2.Actions a where r2.ID = r.ID))")
                    .SetInt32("xUser", CurrentUser.ID).SetBoolean("xYes", true).SetString("xSystem", action.System).SetInt32("xAction", action.ID)
                    .UniqueResult<long>();
                return count > 0;
            }
            finally
            {
                dbs.Close();
            }
        }

        /// <summary>
        /// Finds or creates the admin role of a system.
        /// </summary>
        public void CreateAdminRole(string xSystem, string xTitle)
        {
            DBSession dbs = new DBSession();
            try
            {
                IList<CRole> list = dbs.Session.CreateQuery("from CRole r where r.System = :xSystem and r.IsAdmin = :xYes")
                    .SetString("xSystem", xSystem).SetBoolean("xYes", true).List<CRole>();
                if (list.Count == 0) dbs.Save(new CRole { System = xSystem, Title = xTitle, IsAdmin = true });
                dbs.Commit();
            }
            catch
            {
                dbs.Rollback();
                throw;
            }
        }

        /// <summary>
        /// Finds the action of that name or creates it under its parent.
        /// </summary>
        public CAction CreateAction(string xSystem, string xName, string xTitle, CAction xParent, bool xIsLeaf)
        {
            CAction action = CAction.GetByName(xName);
            if (action != null) return action;
            action = new CAction { System = xSystem, Name = xName, Title = xTitle, Parent = xParent, IsLeaf = xIsLeaf };
            action.Save();
            return action;
        }
    }
}
