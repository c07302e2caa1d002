/*
 * Contracts for flour goods: the good itself carries a type, bran percent, miller price, moisture
 * and two drop values. Tree nodes and leaves add the type, with nodes carrying a purchase account
 * and leaves a reference to the good. The factory can list the tree for chosen types.
 */
using System.Collections.Generic;
using Solvorio.Good;
using Solvorio.Common;
using Solvorio.Kernel;
using Solvorio.Sale;
using NHibernate.Classic;

namespace Solvorio.Flour
{
    public interface IFlourGood : IGood, IAttachmentMaster, ILifecycle
    {
        EGoodType GoodType { get; set; }
        double BranPercent { get; set; }
        double MillerPrice { get; set; }
        double Moisture { get; set; }

        double EffectiveDrop { get; set; }
        double InEffectiveDrop { get; set; }
    }
    
    public interface IFlourGoodNode : ISaleGoodNode , IGoodNode
    {
        CAccount PurchaseAccount { get; set; }
        EGoodType GoodType { get; set; }
    }

    public interface IFlourGoodLeaf : ISaleGoodLeaf , IGoodLeaf
    {
        EGoodType GoodType { get; set; }
        IGood BizRef { get; set; }    
    }

    public interface IFlourGoodFactory : ISaleGoodFactory 
    {
        /// <summary>
        /// The types are passed as an int rather than EGoodType, so EGoodType values must be cast.
        /// </summary>
        System.Collections.IList GetGoodTreeForSpicificType(int xGoodTypes);
    }

}
