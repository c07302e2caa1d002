using System.Collections.Generic;
using Solvorio.Common;

namespace Solvorio.AccessControl
{
    /// <summary>
    /// A node of the tree of actions that roles grant; leaves are the grantable actions.
    /// </summary>
    public class CAction : CPersistable
    {
        public string System { get; set; }
        public string Name { get; set; }
        public string Title { get; set; }
        public CAction Parent { get; set; }
        public bool IsLeaf { get; set; }

        public static CAction GetByName(string xName)
        {
            DBSession dbs = new DBSession();
            try
            {
                IList<CAction> list = dbs.Session.CreateQuery("from CAction a where a.Name = :xName").SetString("xName", xName).List<CAction>();
                return list.Count == 0 ? null : list[0];
            }
            finally
            {
                dbs.Close();
            }
        }
    }
}
