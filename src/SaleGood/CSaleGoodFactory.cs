using System.Collections;
using Solvorio.Common;
using Solvorio.Flour;

namespace Solvorio.SaleGood
{
    /// <summary>
    /// Reads the sale goods tree.
    /// </summary>
    public class CSaleGoodFactory
    {
        static CSaleGoodFactory _instance;

        protected CSaleGoodFactory()
        {
        }

        public static CSaleGoodFactory Instance()
        {
            if (_instance == null) _instance = new CSaleGoodFactory();
            return _instance;
        }

        /// <summary>
        /// The leaves of the goods tree that match the condition ({0} = the leaf, e.g. "{0}.BizRef.ID=5").
        /// </summary>
        public IList GetAllLeafList(string xCondition)
        {
            return new ArrayList((ICollection)CPersistable.GetList<CFlourGoodLeaf>(xCondition));
        }
    }
}
