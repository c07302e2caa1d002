/*
 * Models a parent sales order for one good and one customer, whose total quantity is split into
 * quota items, each backed by its own flour sale order. NewItem builds an item and its sale
 * document from this order's date, number, good, packing and fee, then adds the item to both
 * collections. Save checks the header and then every item, saves each item's sale document, and
 * saves the order last, all within one session. The sum properties total the item quantities, both
 * to check that the order covers its items and to report what is still unexported. The static
 * loaders and New open and close their own sessions.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Solvorio.Common;
using Iesi.Collections.Generic;
using Solvorio.Person;
using Solvorio.Customer;
using Solvorio.Sale;
using Solvorio.Kernel;
using Solvorio.Resource;
using NHibernate.Transform;
using Solvorio.Good;

namespace Solvorio.Flour
{
    public class CMotherOrder : CFinDoc, ILoggable
    {
        private IGood good;
        private ICustomer customer;
        /// <summary>
        /// Quota items of this order; each item also sits in its own sale document's Items.
        /// </summary>
        private ISet<CMotherOrderItem> items;
        private double qty;
        private double fee;
        private CPacking packing;
        private CGoodUnit unit;
        private string comments;


        public IGood Good
        {
            get { return good; }
            set { good = value; }
        }

        public string GoodName
        {
            get { return Good != null ?  good.Name : "";}
        }

        public ICustomer Customer
        {
            get { return customer; }
            set { customer = value; }
        }

        public string CustomerName
        {
            get { return Customer != null ? Customer.Name : ""; }
        }

        public ISet<CMotherOrderItem> Items
        {
            // Created on first read, so Items never returns null unless a null was assigned
            // through the setter.
            get { return items ?? (items = new BindingSet<CMotherOrderItem>()); }
            set { items = value; }
        }

        public double Qty
        {
            get { return qty; }
            set { qty = value; }
        }

        public virtual double Fee
        {
            get { return fee; }
            set { fee = value; }
        }

        public CPacking Packing
        {
            get { return packing; }
            set { packing = value; }
        }

        public int PackingID
        {
            get { return (Packing == null ? 0 : Packing.ID); }
            set { Packing = (CPacking)CPersistable.Get(typeof(CPacking), value); }
        }

        public string PackingName
        {
            get { return Packing == null ? "" : Packing.Name; }
        }

        public CGoodUnit Unit
        {
            get { return unit; }
            set { unit = value; }
        }

        public int UnitID
        {
            get { return (Unit == null ? 0 : Unit.ID); }
            set { Unit = (CGoodUnit)CPersistable.Get(typeof(CGoodUnit), value); }
        }

        public string UnitName
        {
            get { return Unit == null ? "" : Unit.Name; }
        }


        public string Comments
        {
            get { return comments; }
            set { comments = value; }
        }

        /// <summary>
        /// Reads the packing ID first, then the unit ID, then 0. The setter looks up the same ID
        /// number in both the packing and the unit tables.
        /// </summary>
        public int UnitOrPackingID
        {
            get { return (packing != null ? Packing.ID : (unit != null ? unit.ID : 0)); }
            set
            {
                Packing = (CPacking)CPersistable.Get(typeof(CPacking), value);
                Unit = (CGoodUnit)CPersistable.Get(typeof(CGoodUnit), value);
            }
        }

        public double ItemsSumWeight
        {
            get
            {
                double weight = 0;
                foreach (CMotherOrderItem p in Items)
                    weight += p.InputQty;
                return weight;
            }
        }

        public double ItemsSumExportedWeight
        {
            get
            {
                double weight = 0;
                foreach (CMotherOrderItem p in Items)
                    weight += p.ExportedQty;
                return weight;
            }
        }
        public double ItemsSumRemainedWeight
        {
            get
            {
                double weight = 0;
                foreach (CMotherOrderItem p in Items)
                    weight += p.RemainedQty;
                return weight;
            }
        }

        /// <summary>
        /// Ordered quantity not yet exported; for example, Qty 1000 with items that exported 300
        /// and 150 gives 550.
        /// </summary>
        public double RemainMotherOrder
        {
            get
            {
                return qty - ItemsSumExportedWeight;
            }
        }

        /// <summary>
        /// Validation runs in a fixed order and stops at the first failure. Qty must be at least
        /// the sum of the items' InputQty, and both Items and that sum must be non-zero.
        /// </summary>
        public override void Save(DBSession dbs)
        {
            base.Validate(dbs);
            if (DocNo == 0)
                
            throw new UIValidateException("DocNo", "لطفا شماره  را وارد کنيد");

            
            if (Good == null)
                throw new UIValidateException("Good", "لطفا جنس سفارش مادر را وارد کنيد");

            if (Customer == null)
                throw new UIValidateException("Customer", "لطفا مشتري  را وارد کنيد");


            if (Qty == 0)
                throw new UIValidateException("Qty", "لطفا مقدار سفارش  را وارد کنيد");


            if (DocDate == null)
                throw new UIValidateException("DocDate", "لطفا تاريخ  را وارد کنيد");

            if (Fee == 0)
                throw new UIValidateException("Fee", "لطفا قيمت  را وارد کنيد");

            if (Qty < ItemsSumWeight)
                throw new UIValidateException("Qty", "مقدار كل سفارش مادر از مجموع وزن اقلام كمتر است ");

            if (Items.Count == 0)
                throw new UIValidateException("", "لطفا سهميه ها  را وارد کنيد");

            if (ItemsSumWeight == 0)
                throw new UIValidateException("", "مجموع وزن سهميه هانمي تواند صفر باشد");



                // The order is marked Confirmed before its items are validated; if any item fails,
                // the exception leaves the status already changed in memory.
                DocStatus = EDocStatus.Confirmed;
                foreach (CMotherOrderItem i in Items)
                {
                    try
                    {
                        // An item that fails its check stops the save with the item's error.
                        i.Validate(dbs);
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                }

                try
                {
                    // Each item's back-reference is cleared while its sale document is saved and
                    // restored before the order's own save, so the order is persisted with its
                    // items linked to it.
                    foreach (CMotherOrderItem i in Items)
                        i.MotherOrder = null;
                    foreach (CMotherOrderItem i in Items)
                        i.SaleDoc.Save(dbs);
                    foreach (CMotherOrderItem i in Items)
                        i.MotherOrder = this;
                    base.Save(dbs);
                    
                }
                catch (Exception xe)
                {
                    throw xe;
                }

        }

        /// <summary>
        /// Opens its own session and commits only after the whole save succeeds; a failure rolls
        /// back.
        /// </summary>
        public override void Save()
        {
            DBSession dbs = new DBSession();
            try
            {
                Save(dbs);
                dbs.Commit();
            }
            catch
            {
                dbs.Rollback();
                throw;
            }
        }

        public CMotherOrderItem NewItem()
        {
            CMotherOrderItem i = new CMotherOrderItem();
            i.MotherOrder = this;
            // Each quota gets a fresh flour order, confirmed and released on this order's date,
            // whose hint carries this order's DocNo.
            CAbstractSaleDoc d = CAbstractSaleDoc.NewSaleDoc(typeof(CFlourOrder));
                i.SaleDoc = d;
                d.DocDate = DocDate;
                d.DocStatus = EDocStatus.Confirmed;
                ((CFlourOrder)d).MixedStatus = Solvorio.Flour.EMixedStatus.Confirm;
                ((CFlourOrder)d).ReleaseDate = DocDate;
                d.Hint = "متعلق به سفارش مادر شماره : " + DocNo;                
                
                i.Good = Good;

                // With packing, the fee is applied through CalcUnitAmount; without packing, the
                // fee is set as the unit amount directly. In both cases the unit comes from the
                // good.
                if (Packing != null)
                {
                    i.Packing = Packing;
                    if (good != null)
                        i.Unit = Good.Unit;
                    i.UnitAmount = Fee;
                    i.CalcUnitAmount();
                }
                if (Packing == null)
                {
                    i.Packing = null;
                    i.UnitAmount = Fee;
                    if (good != null)
                        i.Unit = Good.Unit;
                }

                // Raises the new item's DocNo, which is stored on its sale document, until no
                // existing item shares it. For example, a start value of 5 against existing items
                // 5 and 6 ends at 7. The new item is not yet in Items, so it cannot match itself.
                bool isUnique = false;
                do
                {
                    isUnique = true;
                    foreach (CMotherOrderItem xi in Items)
                        if (xi.DocNo == i.DocNo)
                        {
                            i.DocNo++;
                            isUnique = false;
                            break;
                        }
                } while (!isUnique);

                
                d.Items.Add(i);
                Items.Add(i);

                return i;
        }

        public virtual void RemoveItem(CMotherOrderItem xItem)
        {
            // An item whose sale document has a valid port permit cannot be removed.
            if(!CFlourMgr.Instance().HasValidPortPermit(xItem.SaleDoc.ID))
                Items.Remove(xItem);
            else
                throw new Exception(ResourceMgr.Instance().GetString("اين سهميه  شامل پروانه يا مجوز معتبر است لذا قابل حذف نمي باشد"));
        }

        public static CMotherOrder GetX(int xID)
        {
            DBSession dbs = new DBSession();
            CMotherOrder p = (CMotherOrder)dbs.Session.Get(typeof(CMotherOrder), xID);
            if (p != null)
            {
                // Reading the counts loads these collections and each item's sale-document items
                // while the session is still open, so they can be read after Close.
                int tmp = p.GenLdItems.Count;
                foreach (CMotherOrderItem i in p.Items)
                    tmp = i.SaleDoc.Items.Count;
            }
            dbs.Close();
            return p;
        }

        private static CMotherOrder GetX(int xID, DBSession xDbs)
        {
            CMotherOrder p = (CMotherOrder)xDbs.Get(typeof(CMotherOrder), xID);
            int tmp = p.Items.Count;
            return p;
        }

        public static CMotherOrder New(DBSession dbs)
        {
            CMotherOrder p = new CMotherOrder();
            p.DocNo = GenerateLastNo(dbs);
            p.DocStatus = EDocStatus.Confirmed;
            return p;
        }
        public static CMotherOrder New()
        {
            DBSession dbs = new DBSession();
            CMotherOrder p = New(dbs);
            dbs.Close();
            return p;
        }

        /// <summary>
        /// Takes the year from the first four characters of the converted current server date. It
        /// returns one more than the highest DocNo dated within that year, or 1 when there is none;
        /// for example, a maximum of 41 gives 42.
        /// </summary>
        public static int GenerateLastNo(DBSession dbs)
        {
            int yearDoc = int.Parse(BehDateTime.M2S(HBFactory.Instance().GetSQLDateTime().Year, HBFactory.Instance().GetSQLDateTime().Month, HBFactory.Instance().GetSQLDateTime().Day).Substring(0, 4));
            object maxval = dbs.Session.CreateQuery("select max(pc.GenericDoc.DocNo) from CMotherOrder pc " +
                " where  " +
                " pc.GenericDoc.DocDate between :xdate1  And  :xdate2").SetString("xdate1", yearDoc + "/01/01").SetString("xdate2", yearDoc + "/12/30").UniqueResult();
            if (maxval == null)
                return 1;
            else
                return int.Parse(maxval.ToString()) + 1;
        }


        #region ILoggable Members

        public string LogDescription
        {
            get { return ""; }
        }

        public string LogDocDate
        {
            get { return DocDate; }
        }

        public int LogDocNo
        {
            get { return DocNo; }
        }

        public string LogDocTitle
        {
            get { return "سفارش مادر"; }
        }

        public string LogSystem
        {
            get { return "FLOUR"; }
        }

        #endregion
    }
}
