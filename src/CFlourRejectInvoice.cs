/*
 * Reject invoice that detaches port permit lines from its own lines with a bulk HQL update that
 * clears RejectInvoiceItem. The update runs before deletion, and before saving when the invoice is
 * idle; after it the base class carries on.
 */
using Solvorio.Common;
using Solvorio.Sale;

namespace Solvorio.Flour
{
    public class CFlourRejectInvoice : CRejectInvoice
    {
        public override int Delete(DBSession xdbs)
        {
            // Runs before base.Delete so that no permit row still points at lines about to be
            // removed.
            xdbs.Session.CreateQuery("update CPortPermitItem set RejectInvoiceItem=null where  RejectInvoiceItem in (select sdi.ID from CSaleDocItem sdi where sdi.SaleDoc="
                + ID + ")"
                ).ExecuteUpdate();
            return base.Delete(xdbs);

        }
        public override void Save(DBSession xDbs)
        {
            if (IsIdle)
            {

                xDbs.Session.CreateQuery("update CPortPermitItem set RejectInvoiceItem=null where  RejectInvoiceItem in (select sdi.ID from CSaleDocItem sdi where sdi.SaleDoc="
                    + ID + ")"
                    ).ExecuteUpdate();
            }
            base.Save(xDbs);
        }

    }
}
