/*
 * Extends a sale-document proxy with a delivery status and combines that with the document status
 * into one mixed status and a display caption. Idle documents show a separate caption.
 */
using System;
using Solvorio.Sale;
using Solvorio.Kernel;
using Solvorio.Common;

namespace Solvorio.Flour
{
    public class FlourSaleDocProxy : SaleDocProxy
    {

        private int deliveryStatus;

        public int DeliveryStatus
        {
            get { return deliveryStatus; }
            set { deliveryStatus = value; }
        }

        public string DeliveryStatusText
        {
            get
            {
                if (this.IsIdle)
                    return "باطل شده";
                string[] statusCaptions = new string[] { "پيش نويس", "تاييد", "رسيدگي", "قطعي", "قابل تحويل ", "تحويل شده", "مسدود" };
                // Picks the caption at index ceil(log2(status value)): a value of 1 gives 0, 2
                // gives 1, 4 gives 2, and 3 also gives 2.
                return statusCaptions[(int)Math.Ceiling(Math.Log((int)MixedStatus,2))];
            }
        }

        

        public EMixedStatus MixedStatus
        {
            get
            {
                // Draft and Final map directly. Confirmed splits by delivery status, and any other
                // delivery value maps to Suspend; any other document status maps to Observed.
                if (DocStatus == (int)EDocStatus.Draft)
                    return EMixedStatus.Draft;
                else if(DocStatus == (int)EDocStatus.Confirmed)
                {
                    if (DeliveryStatus == (int)EDeliveryStatus.New)
                        return EMixedStatus.Confirm;
                    else if (DeliveryStatus == (int)EDeliveryStatus.Deliverable)
                        return EMixedStatus.Deliverable;
                    else if (DeliveryStatus == (int)EDeliveryStatus.Delivered)
                        return EMixedStatus.Delivered;
                    else
                        return EMixedStatus.Suspend;
                }
                else if (DocStatus == (int)EDocStatus.Final)
                    return EMixedStatus.Approved;
                else
                    return EMixedStatus.Observed;
            }
        }
    }
}
