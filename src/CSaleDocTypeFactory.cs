/*
 * Tells the sale framework to use the flour-specific invoice, order and reject-invoice types
 * wherever it creates those documents.
 */
using System;
using Solvorio.Sale;
using Solvorio.Kernel;
using Solvorio.Common;

namespace Solvorio.Flour
{
    public class CSaleDocTypeFactory : Solvorio.Sale.CSaleDocTypeFactory
    {
        public override Type InvoiceType
        {
            get
            {
                return typeof(CFlourInvoice); 
            }
        }


        public override Type SaleOrderType
        {
            get
            {
                return typeof(CFlourOrder);
            }
        }

        public override Type RejectInvoiceType
        {
            get
            {
                return typeof(CFlourRejectInvoice);
            }
        }
    }
}
