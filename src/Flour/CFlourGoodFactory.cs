using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Solvorio.Common;
using Solvorio.Good;

namespace Solvorio.Flour
{
    /// <summary>
    /// The flour module's goods and goods tree, as the sale framework asks for them.
    /// Conditions use {0} for the alias of the good (or of the tree node in GetTreeList's first one).
    /// </summary>
    public class CFlourGoodFactory : IFlourGoodFactory
    {
        public Type BizType
        {
            get { return typeof(CFlourGood); }
        }

        public IList<IGood> GetBizList(string xCondition)
        {
            return CPersistable.GetList<CFlourGood>(xCondition).Cast<IGood>().ToList();
        }

        /// <summary>
        /// The first good matching the condition, or null.
        /// </summary>
        public object GetBiz(string xCondition)
        {
            return CPersistable.Get<CFlourGood>(xCondition);
        }

        /// <summary>
        /// A flat goods tree: the leaves matching xNodeCondition ({0} = node) whose good matches
        /// xGoodCondition ({0} = good), in the goods' order, then the nodes above them.
        /// </summary>
        public object GetTreeList(string xNodeCondition, string xGoodCondition)
        {
            DBSession dbs = new DBSession();
            try
            {
                List<CFlourGoodNode> result = new List<CFlourGoodNode>();
                HashSet<int> added = new HashSet<int>();
                IList<CFlourGoodLeaf> leaves = CPersistable.GetList<CFlourGoodLeaf>(dbs, xNodeCondition);
                foreach (CFlourGood good in CPersistable.GetList<CFlourGood>(dbs, xGoodCondition))
                    foreach (CFlourGoodLeaf leaf in leaves)
                        if (leaf.BizRef != null && leaf.BizRef.ID == good.ID && added.Add(leaf.ID))
                            result.Add(leaf);
                int leafCount = result.Count;
                for (int i = 0; i < leafCount; i++)
                    for (CFlourGoodNode p = result[i].Parent; p != null; p = p.Parent)
                        if (added.Add(p.ID)) result.Add(p);
                return new ArrayList(result);
            }
            finally
            {
                dbs.Close();
            }
        }

        public IList GetGoodTreeForSpicificType(int xGoodTypes)
        {
            return CFlourMgr.Instance().GetGoodTreeForSpicificType(xGoodTypes);
        }
    }
}
