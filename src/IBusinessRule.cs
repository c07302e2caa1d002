/*
 * Contract for weighing-side rules: find or create a weighing by truck number, type and main flag;
 * list weighings for a new wheat receipt; create or fill a receipt from a weighing; and return
 * truck numbers as text-value lists, by search or by main flag.
 */
using System;
using System.Collections.Generic;

using Solvorio.Common;
using Solvorio.Customer;
using Solvorio.Person;
using Solvorio.Inventory;
using Solvorio.Sale;
using Solvorio.Good;
using Solvorio.Tree;
using Solvorio.Kernel;
using NHibernate.Criterion;
using System.Collections;
using Solvorio.WheatSupplier; 
using Solvorio.SaleGood;
using Iesi.Collections.Generic;
using Solvorio.SaleCommon;
using Solvorio.AccessControl;
using NHibernate;

namespace Solvorio.Flour
{
    public interface IBusinessRule
    {
        CWeighing FindOrNewWeighing(String xTruckNumber, CTruckType xTruckType, bool xIsMain);
        IList<CWeighing> GetWeighingForNewWheatRcv();
        CWheatRcvDoc NewWheatRcv(CWeighing xWeighing);
        TextValueList SearchTruckNumberForWeighing(String xTruckNumber);
        TextValueList GetTruckNumbersForWeighing(bool xIsMain);
        /// <summary>
        /// Fills an existing receipt from a weighing, where NewWheatRcv returns a new one.
        /// </summary>
        void PopulateWheatRcv(CWheatRcvDoc xWheatRcv, CWeighing xWeighing);
    }
}
