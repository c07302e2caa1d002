using System;
using System.Collections.Generic;
using Solvorio.Good;

namespace Solvorio.Sale
{
    /// <summary>Gives the sale module the goods of the business module ({0} in a condition is the alias).</summary>
    public interface ISaleGoodFactory
    {
        Type BizType { get; }
        IList<IGood> GetBizList(string xCondition);
        object GetBiz(string xCondition);
        object GetTreeList(string xNodeCondition, string xGoodCondition);
    }
}
