using System;
using Solvorio.AccessControl;

namespace Solvorio.Sale
{
    /// <summary>Sale module singleton: the goods factory and the sale document types installed by the business module.</summary>
    public class CSaleMgr
    {
        private static CSaleMgr instance;
        private CSaleDocTypeFactory docTypeFactory = new CSaleDocTypeFactory();
        private double taxPercent = 9;

        protected CSaleMgr()
        {
        }

        public static CSaleMgr Instance()
        {
            if (instance == null)
                instance = new CSaleMgr();
            return instance;
        }

        public ISaleGoodFactory GoodFactory { get; set; }

        public CSaleDocTypeFactory DocTypeFactory
        {
            get { return docTypeFactory; }
            set { docTypeFactory = value; }
        }

        /// <summary>Tax (VAT) percent added to documents with HasTax.</summary>
        public double TaxPercent
        {
            get { return taxPercent; }
        }

        /// <summary>Finds or creates the sale module's admin role and its actions.</summary>
        public void UpdateSchema()
        {
            AccessMgr mgr = AccessMgr.Instance();
            mgr.CreateAdminRole("SALE", "مدير فروش");
            CAction xSaleOperation = mgr.CreateAction("SALE", "SALEOPERATION", "عمليات فروش", null, false);
            mgr.CreateAction("SALE", "VIEW_KIND2", "مشاهده فاكتور عمده فروشي", xSaleOperation, true);
        }
    }
}
