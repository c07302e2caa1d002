using System;
using System.Collections.Generic;
using Solvorio.Common;

namespace Solvorio.Inventory
{
    /// <summary>
    /// A stock (warehouse) and the goods it holds.
    /// </summary>
    public class CStock : CPersistable
    {
        private ISet<IInvGood> goods = new HashSet<IInvGood>();

        public string Name { get; set; }

        public ISet<IInvGood> Goods
        {
            get { return goods; }
            protected set { goods = value; }
        }
    }
}
