/*
 * Wires the flour module into the wider system and serves its settings and lookups from one lazily
 * created instance. Creating the instance registers two document-list callbacks with the good and
 * kernel managers and installs flour-specific good and doc-type factories on the sale manager;
 * FlourGoodFactory later reads that factory back from the sale manager. Sale documents carry a
 * document status and a delivery status, and the mixed-status pair folds them into one value and
 * splits it back. Query helpers open a short-lived DBSession, run an HQL query and close the
 * session before returning. UpdateSchema builds the access-control action tree, backfills null
 * columns with SQL and seeds customer work types, and most other members read or write named
 * system parameters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Solvorio.Common;
using Solvorio.AccessControl;
using Solvorio.Kernel;
using Solvorio.Sale;
using Solvorio.SaleGood;
using Solvorio.Person;
using Solvorio.Tree;
using Solvorio.Good;
using Solvorio.Resource;
using Solvorio.Customer;


namespace Solvorio.Flour {
	public class CFlourMgr {
		/// <summary>
		/// The single manager built by Instance(); it stays null until the first call.
		/// </summary>
		static  CFlourMgr _instance;
		/// <summary>
		/// Set by Instance() right after construction, so it is still null while the constructor
		/// runs.
		/// </summary>
		private IBusinessRule _businessRule = null;

		/// <summary>
		/// Protected so callers go through Instance(). Each construction registers the callbacks
		/// again and replaces the sale manager's factories.
		/// </summary>
		protected  CFlourMgr() {
			// The callback is bound to this instance's GetUnGovWheatDoc, so the good manager keeps
			// a reference to this object.
			CGoodMgr.Instance().RegisterDocInfo(new CGoodDocRefInfo(typeof(CWheatDoc), "UnGovWheatDoc", " حواله ورود در سيستم آسياباني ", new CGoodDocRefInfo.GetDocListCallback(GetUnGovWheatDoc)));
			CKernelMgr.Instance().RegisterDocInfo(new CDocInfo(typeof(CWheatRcvDoc), "WheatRcvDoc", " خريد گندم", new CDocInfo.GetDocListCallback(GetWheatRcvDocs)));
			// FlourGoodFactory casts this factory back, so replacing GoodFactory elsewhere with a
			// type that is not IFlourGoodFactory makes that property throw InvalidCastException.
			CSaleMgr.Instance().GoodFactory = new CFlourGoodFactory();
			CSaleMgr.Instance().DocTypeFactory = new CSaleDocTypeFactory();
		
		}

		/// <summary>
		/// The first call constructs the manager and then attaches a CProfessionalBizRule; every
		/// later call returns the same object and rule.
		/// </summary>
		public static CFlourMgr Instance() {
			if (_instance == null) {
				_instance = new CFlourMgr();
				_instance._businessRule = new CProfessionalBizRule();
			}
			return _instance;
		}
		public IBusinessRule BusinessRule {
			get{return _businessRule;}
		}
		public IFlourGoodFactory FlourGoodFactory{		
			get{return (IFlourGoodFactory)CSaleMgr.Instance().GoodFactory;}
		}	
		/// <summary>
		/// Builds a new factory on every read; callers do not share one instance.
		/// </summary>
		public IFlourCustomerFactory CustomerFactory{
			get{return new CFlourCustomerFactory();}
		}

		#region Mixxed statuss handling
		/// <summary>
		/// Splits a mixed status into DocStatus and DeliveryStatus. A new CFlourInvoice that refers
		/// to another sale doc is always set to Approved and Delivered, whatever value is passed.
		/// Otherwise the mapping is crosswise: Approved gives DocStatus Confirmed, and Confirm
		/// gives DocStatus Approved with delivery New. Observed and Approved leave DeliveryStatus
		/// unchanged. The document must be a CAbstractSaleDoc, or the as-cast yields null and the
		/// assignment throws.
		/// </summary>
		public static void SetSaleDocMixedStatus(EMixedStatus value, IFlourSaleDoc saledoc) {
			if (saledoc.IsNew && saledoc is CFlourInvoice && (saledoc as CAbstractSaleDoc).RefSaleDoc != null ) {
				saledoc.DeliveryStatus = EDeliveryStatus.Delivered ;
				(saledoc as CAbstractSaleDoc).DocStatus = EDocStatus.Approved;
			}
			else
				if (value == EMixedStatus.Observed) (saledoc as CAbstractSaleDoc).DocStatus = EDocStatus.Observed;
				else
					if (value == EMixedStatus.Approved) (saledoc as CAbstractSaleDoc).DocStatus = EDocStatus.Confirmed;
					else
						if (value == EMixedStatus.Confirm) {
							(saledoc as CAbstractSaleDoc).DocStatus = EDocStatus.Approved;
							saledoc.DeliveryStatus = EDeliveryStatus.New;
						}
						else
							if (value == EMixedStatus.Draft) {
								(saledoc as CAbstractSaleDoc).DocStatus = EDocStatus.Draft;
								saledoc.DeliveryStatus = EDeliveryStatus.New;
							}
							else {
								(saledoc as CAbstractSaleDoc).DocStatus = EDocStatus.Approved;
								// Any value not handled above still makes DocStatus Approved. Only
								// Deliverable, Delivered and Suspend then change DeliveryStatus;
								// any other value keeps the old one.
								if (value == EMixedStatus.Deliverable) saledoc.DeliveryStatus = EDeliveryStatus.Deliverable;
								else
									if (value == EMixedStatus.Delivered) saledoc.DeliveryStatus = EDeliveryStatus.Delivered;
									else
										if (value == EMixedStatus.Suspend) saledoc.DeliveryStatus = EDeliveryStatus.Suspend;
							}
		}

		/// <summary>
		/// Reverses SetSaleDocMixedStatus. DocStatus is checked first, and DeliveryStatus decides
		/// only when the document is in neither Draft, Confirmed nor Observed. For example, a doc
		/// set with Confirm holds Approved/New and reads back as Confirm. A doc set with Approved
		/// holds Confirmed and reads back as Approved. Any delivery status other than New,
		/// Deliverable or Delivered reads as Suspend.
		/// </summary>
		public static EMixedStatus GetSaleDocMixedStatus(IFlourSaleDoc saledoc) {
			if ((saledoc as CAbstractSaleDoc).DocStatus == EDocStatus.Draft) return EMixedStatus.Draft;
			else
				if ((saledoc as CAbstractSaleDoc).DocStatus == EDocStatus.Confirmed) return EMixedStatus.Approved;
				else
					if ((saledoc as CAbstractSaleDoc).DocStatus == EDocStatus.Observed) return EMixedStatus.Observed;
					else
						if (saledoc.DeliveryStatus == EDeliveryStatus.New) return EMixedStatus.Confirm;
						else
							if (saledoc.DeliveryStatus == EDeliveryStatus.Deliverable) return EMixedStatus.Deliverable;
							else
								if (saledoc.DeliveryStatus == EDeliveryStatus.Delivered) return EMixedStatus.Delivered;
								else return EMixedStatus.Suspend;
		}	
		#endregion

		/// <summary>
		/// Lists CWheatDoc rows whose generic document date lies in the inclusive Between range.
		/// The dates are bound as strings, and the session is closed before the list is returned.
		/// </summary>
		public IList GetUnGovWheatDoc( string xStartDate, string xEndDate) {
			DBSession dbs = new DBSession();
			IList res = dbs.Session.CreateQuery("From CWheatDoc d Where  d.GenericDoc.DocDate Between :xStartDate And :xEndDate")
				.SetString("xStartDate", xStartDate)
				.SetString("xEndDate", xEndDate)
				.List();
			dbs.Close();
			return res;
		}

		/// <summary>
		/// Works like GetUnGovWheatDoc, but lists CPortContract rows.
		/// </summary>
		public IList GetUnGovPortContract( string xStartDate, string xEndDate) {
			DBSession dbs = new DBSession();
			IList res = dbs.Session.CreateQuery("From CPortContract p Where p.GenericDoc.DocDate  Between :xStartDate And :xEndDate")
				.SetString("xStartDate", xStartDate)
				.SetString("xEndDate", xEndDate)
				.List();
			dbs.Close();
			return res;
		}
		/// <summary>
		/// Static so the constructor can register it as a kernel list callback. It builds an HQL
		/// filter from the parameters and returns the GenericDoc of each CWheatRcvDoc, not the
		/// receipt itself, newest date first. A zero start or end number leaves that side of the
		/// number range open.
		/// </summary>
		public static IList GetWheatRcvDocs(string xStartDate, string xEndDate, int xStartNo, int xEndNo, int xDocStatus) {
			String condition = "";
			condition = "";
			condition = Condition.Merge(condition, Condition.Make("j.GenericDoc.DocDate", xStartDate, xEndDate));
			if (xStartNo != 0) condition = Condition.Merge(condition, "j.GenericDoc.DocNo>=" + xStartNo.ToString());
			if (xEndNo != 0) condition = Condition.Merge(condition, "j.GenericDoc.DocNo<=" + xEndNo.ToString());
			// Treats xDocStatus as a bit mask: a doc matches when its status shares any bit with
			// it. For example, 6 matches statuses 2 and 4 but not 1. Zero or negative adds no
			// status filter.
			if (xDocStatus > 0) condition = Condition.Merge(condition, "j.GenericDoc.DocStatus & " + xDocStatus.ToString() + "<>0" );
			// Adds the Where keyword only when some filter text was merged in. With no filters,
			// the query lists every receipt.
			if (condition != "") condition = " Where " + condition;
			DBSession dbs = new DBSession();
			IList res = dbs.GetList("Select j.GenericDoc from CWheatRcvDoc j " + condition + " Order By j.GenericDoc.DocDate Desc");
			dbs.Close();
			return res;
		}
		/// <summary>
		/// Has an empty body, so calling it has no effect.
		/// </summary>
		public  void PreUpdateSchema() {
			
		}

		/// <summary>
		/// Runs the action definitions first, then backfills, then seeding. The backfills touch
		/// only rows that are still null, so a rerun leaves updated rows alone.
		/// </summary>
		public  void UpdateSchema() {
			DefineActions();
			// A weighing with no cargo id gets its own id as the cargo id.
			DBOpr.DoNonQuerySQL(HBFactory.Instance().Database, "update weighing set cargoid=id where cargoid is null");
			DBOpr.DoNonQuerySQL(HBFactory.Instance().Database, "update WheatDoc set WheatDocKind=1 where WheatDocKind is null");
			// Copies the kind from the linked WheatDoc. It runs after the line above so that
			// receipts whose WheatDoc kind was null pick up the kind 1 just written.
			DBOpr.DoNonQuerySQL(HBFactory.Instance().Database, "update wr set wr.WheatRcvDocKind=w.WheatDocKind from WheatRcvDoc wr inner join WheatDoc w on wr.WheatDocID=w.ID where wr.WheatRcvDocKind is null");
			
			DBSession dbs = new DBSession();
			try {
				// Seeds the two work types with codes 1 and 2 only when the table is empty, so a
				// rerun adds no duplicates.
				IList aa = dbs.Session.CreateQuery("from CCustomerWorkType").List();
				if (aa.Count == 0) {
					CCustomerWorkType b = new CCustomerWorkType();
					b.Name = "مصارف خبازي";
					b.Code = 1;
					dbs.Save(b);
					CCustomerWorkType c = new CCustomerWorkType();
					c.Name = "مصارف صنف و صنعت";
					c.Code = 2;
					dbs.Save(c);
				}
				dbs.Commit();
			}
			catch (Exception) {
				dbs.Rollback();
				throw;
			}
		}
		
		/// <summary>
		/// Builds the access-action tree under two admin roles. A null parent makes a root, and
		/// each CreateAction result becomes the parent of the actions after it. The last argument
		/// is false on every action used as a parent here and true on the rest.
		/// </summary>
		private  void DefineActions() {
			AccessMgr mgr = AccessMgr.Instance();

			mgr.CreateAdminRole("FLOUR", "مدير آسيا");
			CAction xFlour = mgr.CreateAction("FLOUR", "FLOUR", "آسياباني", null, false);
			CAction xFlourSettings = mgr.CreateAction("FLOUR", "FLOURSETTINGS", "تنظيمات", xFlour, false);
			mgr.CreateAction("FLOUR", "DEFINE_FLOURSETTINGS", "تنظيمات سيستم آسيا", xFlourSettings, true);
			CAction xFlour_BaseInfo = mgr.CreateAction("FLOUR", "FLOUR_BASEINFO", "اطلاعات پايه", xFlour, false);
			mgr.CreateAction("FLOUR", "DEF_TRUCKTYPE", "تعريف انواع خودروها", xFlour_BaseInfo, true);
			mgr.CreateAction("FLOUR", "DEF_CARRIER", "پيمانكار حمل ", xFlour_BaseInfo, true);
			mgr.CreateAction("FLOUR", "DEF_PORTSOURCE", "تعريف مبدا بارگيري ", xFlour_BaseInfo, true);
			mgr.CreateAction("FLOUR", "DEF_DEPO", "تعريف محل تخليه ", xFlour_BaseInfo, true);
			
			CAction xFlour_Opration = mgr.CreateAction("FLOUR", "FLOUR_Opration", "عمليات", xFlour, false);
			mgr.CreateAction("FLOUR", "BAG_INVDOC", "رسيد مقداري كيسه", xFlour_Opration, true);
			CAction xFlour_Opr_WheatDoc = mgr.CreateAction("FLOUR", "FLOUR_Opr_WHEATDOC", "حواله گندم", xFlour_Opration, false);
			mgr.CreateAction("FLOUR", "VIEW_WHEATDOC", "مشاهده حواله گندم", xFlour_Opr_WheatDoc, true);
			mgr.CreateAction("FLOUR", "CREATE_WHEATDOC", "صدور حواله گندم", xFlour_Opr_WheatDoc, true);
			mgr.CreateAction("FLOUR", "EDIT_WHEATDOC", " اصلاح حواله گندم", xFlour_Opr_WheatDoc, true);
			mgr.CreateAction("FLOUR", "DEL_WHEATDOC", "حذف حواله گندم", xFlour_Opr_WheatDoc, true);
			mgr.CreateAction("FLOUR", "VIEW_FLOURKIND2", "مشاهده حواله و رسيد گندم نوع 2", xFlour_Opr_WheatDoc, true);
			CAction xFlour_Opr_WheatRcvDoc = mgr.CreateAction("FLOUR", "FLOUR_Opr_WHEATRCVDOC", "رسيد گندم", xFlour_Opration, false);
			mgr.CreateAction("FLOUR", "VIEW_WHEATRCVDOC", "مشاهده رسيد گندم", xFlour_Opr_WheatRcvDoc, true);
			mgr.CreateAction("FLOUR", "CREATE_WHEATRCVDOC", "صدور رسيد گندم", xFlour_Opr_WheatRcvDoc, true);
			mgr.CreateAction("FLOUR", "EDIT_WHEATRCVDOC", " اصلاح رسيد گندم", xFlour_Opr_WheatRcvDoc, true);
			mgr.CreateAction("FLOUR", "DEL_WHEATRCVDOC", "حذف رسيد گندم", xFlour_Opr_WheatRcvDoc, true);
			
			CAction xFlour_Opr_TICKETING = mgr.CreateAction("FLOUR", "FLOUR_Opr_TICKETING", "نوبت دهي", xFlour_Opration, false);
			mgr.CreateAction("FLOUR", "VIEW_TICKETING", "مشاهده نگهباني", xFlour_Opr_TICKETING, true);
			mgr.CreateAction("FLOUR", "CREATE_TICKETING", "صدورنوبت دهي", xFlour_Opr_TICKETING, true);
			mgr.CreateAction("FLOUR", "EDIT_TICKETING", "ويرايش نوبت دهي", xFlour_Opr_TICKETING, true);
			mgr.CreateAction("FLOUR", "DEL_TICKETING", "حذف نوبت دهي", xFlour_Opr_TICKETING, true);
			CAction xFlour_Production = mgr.CreateAction("FLOUR", "FlOUR_PRODUCTION", "توليد", xFlour, false);
			mgr.CreateAction("FLOUR", "VIEW_WHEATCONSUMED", "گزارش گندم مصرفي", xFlour_Production, true);
			mgr.CreateAction("FLOUR", "VIEW_FLOURPRODUCTION", "گزارش آرد توليدي", xFlour_Production, true);
			CAction xSetDepoPlace =mgr.CreateAction("FLOUR", "SET_DEPO_PLACE", "تعيين محل تخليه", xFlour, true);

			CAction xFlour_Opr_WEIGH = mgr.CreateAction("FLOUR", "FLOUR_Opr_WEIGH", "توزين", xFlour_Opration, false);
			mgr.CreateAction("FLOUR", "VIEW_WEIGH", "مشاهده توزين", xFlour_Opr_WEIGH, true);
			mgr.CreateAction("FLOUR", "CREATE_WEIGH", "صدورتوزين", xFlour_Opr_WEIGH, true);
			mgr.CreateAction("FLOUR", "EDIT_WEIGH", "ويرايش توزين", xFlour_Opr_WEIGH, true);
			mgr.CreateAction("FLOUR", "DEL_WEIGH", "حذف توزين", xFlour_Opr_WEIGH, true);
			mgr.CreateAction("FLOUR", "PLUSMINUS_WEIGH", "توزين + , - ", xFlour_Opr_WEIGH, true);
			mgr.CreateAction("FLOUR", "MANUAL_WEIGH", "توزين دستي", xFlour_Opr_WEIGH, true);
			CAction xFlour_Opr_PORTPERMT = mgr.CreateAction("FLOUR", "FLOUR_Opr_PORTPERMT", "مجوز بارگيري", xFlour_Opration, false);
			mgr.CreateAction("FLOUR", "VIEW_PORTPERMIT", "مشاهده  مجوز بارگيري", xFlour_Opr_PORTPERMT, true);
			mgr.CreateAction("FLOUR", "CREATE_PORTPERMIT", "صدور  مجوز بارگيري", xFlour_Opr_PORTPERMT, true);
			mgr.CreateAction("FLOUR", "EDIT_PORTPERMIT", " اصلاح  مجوز بارگيري", xFlour_Opr_PORTPERMT, true);
			mgr.CreateAction("FLOUR", "DEL_PORTPERMIT", "حذف  مجوز بارگيري", xFlour_Opr_PORTPERMT, true);
			CAction xFlour_Opr_PORTDOC = mgr.CreateAction("FLOUR", "FLOUR_Opr_PORTDOC", "پروانه خروج", xFlour_Opration, false);
			mgr.CreateAction("FLOUR", "VIEW_PORTDOC", "مشاهده پروانه خروج ", xFlour_Opr_PORTDOC, true);
			mgr.CreateAction("FLOUR", "CREATE_PORTDOC", "صدور پروانه خروج ", xFlour_Opr_PORTDOC, true);
			mgr.CreateAction("FLOUR", "EDIT_PORTDOC", "اصلاح پروانه خروج", xFlour_Opr_PORTDOC, true);
			mgr.CreateAction("FLOUR", "DEL_PORTDOC", "حذف پروانه خروج", xFlour_Opr_PORTDOC, true);
		

			CAction xFlour_Opr_FACTOR = mgr.CreateAction("FLOUR", "FLOUR_Opr_FACTOR", "فاكتور", xFlour_Opration, false);
			mgr.CreateAction("FLOUR", "VIEW_FACTOR", "مشاهده فاكتور فروش", xFlour_Opr_FACTOR, true);
			mgr.CreateAction("FLOUR", "CREATE_FACTOR", "صدورفاكتور فروش", xFlour_Opr_FACTOR, true);
			mgr.CreateAction("FLOUR", "DEL_FACTOR", "حذف فاكتور فروش", xFlour_Opr_FACTOR, true);
			// Hangs this action under the sale module's SALEOPERATION action, found by name, so it
			// depends on that action existing when this runs.
			mgr.CreateAction("FLOUR", "CHANGED_SALEDOCITEM_PRICEORQTY", "تغيير قيمت و مقدار سفارش و فاكتور هاي تاييد شده", CAction.GetByName("SALEOPERATION"), true);

			CAction xFlour_report = mgr.CreateAction("FLOUR", "FLOUR_REPORT", "گزارشات", xFlour, false);
			mgr.CreateAction("FLOUR", "RPT_WEIGH", " توزين", xFlour_report, true);
			mgr.CreateAction("FLOUR", "RPT_PORTDOC", " پروانه خروج", xFlour_report, true);
			mgr.CreateAction("FLOUR", "RPT_CONTRACT", " حواله ها", xFlour_report, true);
			mgr.CreateAction("FLOUR", "RPT_WHEATRCVDOC", "رسيد", xFlour_report, true);
			mgr.CreateAction("FLOUR", "RPT_SALEDOC", "فاكتور و سفارش", xFlour_report, true);
			mgr.CreateAction("FLOUR", "RPT_SALEDOC", "فاكتور و سفارش", xFlour_report, true);
			mgr.CreateAction("FLOUR", "RPT_SALEDOC", "فاكتور و سفارش", xFlour_report, true);


			#region  آزمايشگاه
			// A second admin role with its own root action, separate from the FLOUR tree above.
			mgr.CreateAdminRole("CUSTOM1", "مدير آزمايشگاه");
			CAction xLab = mgr.CreateAction("CUSTOM1", "CUSTOM1", "آزمايشگاه", null, false);
			CAction xLab_BaseInfo = mgr.CreateAction("CUSTOM1", "CUSTOM1_BASEINFO", "اطلاعات پايه", xLab, false);
			mgr.CreateAction("CUSTOM1", "DEF_LAB_PARAMS", "تعريف پارامترهاي آزمايشگاه ", xLab_BaseInfo, true);

			CAction xLab_Opration = mgr.CreateAction("CUSTOM1", "CUSTOM1_Opration", "عمليات", xLab, false);
			
			CAction xLab_LAB = mgr.CreateAction("CUSTOM1", "CUSTOM1_LAB", "آزمايشگاه گندم ورودي", xLab_Opration, false);
			mgr.CreateAction("CUSTOM1", "VIEW_WHEAT_ANLS", "مشاهده آزمايش", xLab_LAB, true);
			mgr.CreateAction("CUSTOM1", "CREATE_WHEAT_ANLS", "ثبت آزمايش", xLab_LAB, true);
			mgr.CreateAction("CUSTOM1", "EDIT_WHEAT_ANLS", "ويرايش آزمايش", xLab_LAB, true);
			
			 // The variable is reused for each lab group; the three actions after each assignment
			 // hang under the group just created.
			 xLab_LAB = mgr.CreateAction("CUSTOM1", "WHEATWALS_LAB", "آزمايشگاه گندم والس", xLab_Opration, false);
			mgr.CreateAction("CUSTOM1", "VIEW_WHEATWALS_ANLS", "مشاهده آزمايش", xLab_LAB, true);
			mgr.CreateAction("CUSTOM1", "CREATE_WHEATWALS_ANLS", "ثبت آزمايش", xLab_LAB, true);
			mgr.CreateAction("CUSTOM1", "EDIT_WHEATWALS_ANLS", "ويرايش آزمايش", xLab_LAB, true);

			xLab_LAB = mgr.CreateAction("CUSTOM1", "SALE_LAB", "آزمايش محصول خروجي", xLab_Opration, false);
			mgr.CreateAction("CUSTOM1", "VIEW_SALE_ANLS", "مشاهده آزمايش", xLab_LAB, true);
			mgr.CreateAction("CUSTOM1", "CREATE_SALE_ANLS", "ثبت آزمايش", xLab_LAB, true);
			mgr.CreateAction("CUSTOM1", "EDIT_SALE_ANLS", "ويرايش آزمايش", xLab_LAB, true);

			xLab_LAB = mgr.CreateAction("CUSTOM1", "PRODUCT_LAB", "آزمايش محصول توليدي", xLab_Opration, false);
			mgr.CreateAction("CUSTOM1", "VIEW_PRODUCT_ANLS", "مشاهده آزمايش", xLab_LAB, true);
			mgr.CreateAction("CUSTOM1", "CREATE_PRODUCT_ANLS", "ثبت آزمايش", xLab_LAB, true);
			mgr.CreateAction("CUSTOM1", "EDIT_PRODUCT_ANLS", "ويرايش آزمايش", xLab_LAB, true);

			xLab_LAB = mgr.CreateAction("CUSTOM1", "QUALITY_CONTROL", "كنترل كيفيت", xLab_Opration, true);
			#endregion
		}
		/// <summary>
		/// Every failure inside the try, including a missing parameter, a parse error or a value of
		/// zero or less, reaches the caller as this one message. The original exception is dropped.
		/// </summary>
		public int GetWheatInvDocKindID() {
			try {
				int aa = Param.GetIntParam("WheatINInvDocKindID");
				if (aa <= 0) throw new Exception("شناسه نوع رسيد انبار جهت  رسيد گندم  در پارامترهاي سيستم مشخص نشده است!");

				return aa;
			} catch(Exception) {
				throw new Exception("شناسه نوع رسيد انبار جهت  رسيد گندم  در پارامترهاي سيستم مشخص نشده است!");
			}
		}
		public int GetWheatOUTInvDocKindID() {
			try {
				int aa = Param.GetIntParam("WheatOUTInvDocKindID");
				if (aa <= 0) throw new Exception("شناسه نوع حواله انبار جهت  حواله گندم  در پارامترهاي سيستم مشخص نشده است!");
				return aa;
			} catch(Exception) {

				throw new Exception("شناسه نوع حواله انبار جهت  حواله گندم  در پارامترهاي سيستم مشخص نشده است!");
			}
		}
		public int GetFlourINInvDocKindID() {
			try {
				int aa = Param.GetIntParam("FlourINInvDocKindID");
				if (aa <= 0) throw new Exception("شناسه نوع حواله انبار جهت  حواله آرد  در پارامترهاي سيستم مشخص نشده است!");
				return aa;
			} catch(Exception) {
				throw new Exception("شناسه نوع حواله انبار جهت  حواله آرد  در پارامترهاي سيستم مشخص نشده است!");
			}

		}
		/// <summary>
		/// There is no try here, so exceptions from GetIntParam reach the caller unchanged, unlike
		/// the three getters above. Only a non-positive value gets this message.
		/// </summary>
		public int GetPortDocInvDocKindID() {
			int aa = Param.GetIntParam("FlourPortDocInvDocKindID");
			if (aa <= 0) throw new Exception("شناسه نوع حواله انبار جهت  پروانه در پارامترهاي سيستم مشخص نشده است!");
			return aa;
		}
		public int GetBagInInvDocKindID() {
			int aa = Param.GetIntParam("FlourBagInInvDocKindID");
			if (aa <= 0) throw new Exception("شناسه نوع رسيد انبار براي ورود كيسه در پارامترهاي سيستم مشخص نشده است!");
			return aa;
		}
		public int GetBagOutInvDocKindID() {
			int aa = Param.GetIntParam("FlourBagOutInvDocKindID");
			if (aa <= 0) throw new Exception("شناسه نوع حواله انبار براي خروج در پارامترهاي سيستم مشخص نشده است!");
			return aa;
		}
		/// <summary>
		/// Holds only the raw string from the last call, and each call overwrites it.
		/// </summary>
		private string AllowedDiffWeighParamFlour = null;	
		public double GetAllowedDiffWeighForFlour() {
			AllowedDiffWeighParamFlour = Param.GetParam("FlourAllowedDiffWeigh");
			if(BehOther.Empty(AllowedDiffWeighParamFlour)) AllowedDiffWeighParamFlour = "0";
			return Convert.ToDouble(AllowedDiffWeighParamFlour);
		}

		private string AllowedDiffWeighParamWheat = null;
		/// <summary>
		/// Works like the flour version, but reads the WheatAllowedDiffWeigh parameter.
		/// </summary>
		public double GetAllowedDiffWeighFourWheat() {
			AllowedDiffWeighParamWheat = Param.GetParam("WheatAllowedDiffWeigh");
			if(BehOther.Empty(AllowedDiffWeighParamWheat)) AllowedDiffWeighParamWheat = "0";
			return Convert.ToDouble(AllowedDiffWeighParamWheat);
		}
		/// <summary>
		/// The print count is never below 1. For example, a parameter of 0 or -2 gives 1, and 3
		/// gives 3. The four getters after it use the same rule.
		/// </summary>
		public short GetWeigh1PrintNo() {
			return (short)Math.Max(1, Param.GetIntParam("FlourWeigh1PrintNo"));
		}
		public short GetWeigh2PrintNo() {
			return (short)Math.Max(1, Param.GetIntParam("FlourWeigh2PrintNo"));
		}
		public short GetPortDocPrintNo() {
			return (short)Math.Max(1, Param.GetIntParam("FlourPortDocPrintNo"));
		}
		
		public short GetPortPermitPrintNo() {
			return (short)Math.Max(1, Param.GetIntParam("FlourPortPermitPrintNo"));
		}
		public short GetWheatRcvDocPrintNo() {
			return (short)Math.Max(1, Param.GetIntParam("FlourWheatRcvDocPrintNo"));
		}
		public string OwnerName {
			get {return Param.GetParam("OwnerName");}
			set {Param.SetParam("OwnerName", value);}
		}
		public string OwnerAddress {
			get { return Param.GetParam("OwnerAddress"); }
			set { Param.SetParam("OwnerAddress", value); }
		}

		/// <summary>
		/// Stored as the enum's integer in text form. The getter casts whatever integer is stored,
		/// with no range check.
		/// </summary>
		public AutoPrintOption Weighing1AutoPrint {
			get {return (AutoPrintOption)Param.GetIntParam( "Weighing1AutoPrint");}
			set{ Param.SetParam("Weighing1AutoPrint", ((int)value).ToString()) ;}
		}
		public AutoPrintOption Weighing2AutoPrint {
			get {return (AutoPrintOption)Param.GetIntParam( "Weighing2AutoPrint");}
			set { Param.SetParam("Weighing2AutoPrint", ((int)value).ToString()); }
		}
		public AutoPrintOption PortPermitAutoPrint {
			get {return (AutoPrintOption)Param.GetIntParam( "PortPermitAutoPrint");}
			set{ Param.SetParam("PortPermitAutoPrint", ((int)value).ToString()) ;}
		}
		public AutoPrintOption PortDocAutoPrint {
			get {return (AutoPrintOption)Param.GetIntParam( "PortDocAutoPrint");}
			set{ Param.SetParam("PortDocAutoPrint", ((int)value).ToString()) ;}
		}
		/// <summary>
		/// Reads and writes the parameter key RcvWcAutoPrint.
		/// </summary>
		public AutoPrintOption RcvWdAutoPrint {
			get {return (AutoPrintOption)Param.GetIntParam( "RcvWcAutoPrint");}
			set{ Param.SetParam("RcvWcAutoPrint", ((int)value).ToString()) ;}
		}

		/// <summary>
		/// Holds the last loaded account so repeated reads skip the database while the configured
		/// id stays the same.
		/// </summary>
		CAccount _flourAccountWheatAmount = null;
		/// <summary>
		/// Returns null when the parameter is empty. If the cached account's ID equals the
		/// parameter, the cached object is returned; otherwise it is loaded and cached. For
		/// example, with "15" and a cached ID of 15 no load happens, and after a change to "20"
		/// account 20 is fetched. int.Parse throws on non-numeric text.
		/// </summary>
		public CAccount GetFlourAccountWheatAmount {
			get {
				String id=Param.GetParam("FlourAccountWheatAmount");
				if (id=="") return null;				
				if (_flourAccountWheatAmount!=null && _flourAccountWheatAmount.ID==int.Parse(id)) return _flourAccountWheatAmount;
				_flourAccountWheatAmount = (CAccount)CAccount.Get(typeof(CAccount),int.Parse(id));
				return _flourAccountWheatAmount;
			}
		}
		CAccount _flourAccountCarrierDebt = null;
		/// <summary>
		/// Uses the same empty-id, cache and reload rule as GetFlourAccountWheatAmount, for the
		/// FlourAccountCarrierDebt parameter.
		/// </summary>
		public CAccount GetFlourAccountCarrierDebt {
			get {
				String id=Param.GetParam("FlourAccountCarrierDebt");
				if (id=="") return null;				
				if (_flourAccountCarrierDebt!=null && _flourAccountCarrierDebt.ID==int.Parse(id)) return _flourAccountCarrierDebt;
				_flourAccountCarrierDebt = (CAccount)CAccount.Get(typeof(CAccount),int.Parse(id));
				return _flourAccountCarrierDebt;
			}
		}
		CAccount _flourAccountCredit = null;
		/// <summary>
		/// Uses the same caching rule for the FlourAccountCredit parameter.
		/// </summary>
		public CAccount GetFlourAccountCredit {
			get {
				String id=Param.GetParam("FlourAccountCredit");
				if (id=="") return null;				
				if (_flourAccountCredit!=null && _flourAccountCredit.ID==int.Parse(id)) return _flourAccountCredit;
				_flourAccountCredit = (CAccount)CAccount.Get(typeof(CAccount),int.Parse(id));
				return _flourAccountCredit;
			}
		}
		CAccount _flourAccountPrePayAmount = null;
		/// <summary>
		/// Uses the same caching rule for the FlourAccountPrePayAmount parameter.
		/// </summary>
		public CAccount GetFlourAccountPrePayAmount {
			get {
				String id=Param.GetParam("FlourAccountPrePayAmount");
				if (id=="") return null;				
				if (_flourAccountPrePayAmount!=null && _flourAccountPrePayAmount.ID==int.Parse(id)) return _flourAccountPrePayAmount;
				_flourAccountPrePayAmount = (CAccount)CAccount.Get(typeof(CAccount),int.Parse(id));
				return _flourAccountPrePayAmount;
			}
		}
		/// <summary>
		/// Selects goods whose GoodType equals the given type, through a subquery on the factory's
		/// business type. {0} is left for the factory to fill with the query alias. The typed
		/// result is copied into an ArrayList ordered by Code.
		/// </summary>
		public IList GetGoodByType(EGoodType xGoodType) {
			IList<IGood> Templist = FlourGoodFactory.GetBizList("{0}.ID in (select good.ID from "
						+ FlourGoodFactory.BizType.ToString() + "  good where good.GoodType=" + (int)xGoodType + ") order by {0}.Code ");
			return new ArrayList((ICollection)Templist);
		}
		/// <summary>
		/// Returns the first sale-good leaf whose BizRef is this good, or null when there is none.
		/// If several match, list order decides.
		/// </summary>
		public ISaleGoodNode GetGoodNodeFor(IGood good) {
			IList temp = CSaleGoodFactory.Instance().GetAllLeafList("{0}.BizRef.ID=" + good.ID);
			if (temp.Count > 0) return (ISaleGoodNode)temp[0];
			return null;

		}
		/// <summary>
		/// Treats xGoodTypes as a bit mask, so 3 matches goods with GoodType bit 1 or 2. The local
		/// string named Condition is passed empty as the first filter and hides the Condition class
		/// inside this method.
		/// </summary>
		public IList GetGoodTreeForSpicificType(int xGoodTypes) {
			String Condition = "";
			return (IList)FlourGoodFactory.GetTreeList(Condition, "{0}.ID in (select ID from "
						+ FlourGoodFactory.BizType.ToString() + "  where GoodType & " + xGoodTypes + " <>0 ) order by {0}.Code");
		}
		
		/// <summary>
		/// Returns the Persian label for a wheat analysis stage; unknown values give an empty
		/// string.
		/// </summary>
		public static String  GetFarsiWheatAnalysisStage(int i) {
			switch ((EWheatAnalysisStage)i) {
				case EWheatAnalysisStage.GandomKhoshk: return "گندم خشك";
				case EWheatAnalysisStage.Khab1: return "خواب 1";
				case EWheatAnalysisStage.Khab2: return "خواب 2";
				case EWheatAnalysisStage.SareWals: return "سر والس";
			}
			return "";					
		}
		/// <summary>
		/// Chooses the enum by the type argument, then the label by the value. An unknown type, or
		/// a value with no case, falls through to the empty string at the end.
		/// </summary>
		public static  String GetFarsiTitle(Type type, int i) {
			if (type.Equals(typeof(EWheatType1))) {
				switch ((EWheatType1)i) {
			     	case EWheatType1.DAKHELI: return "گندم داخلي";
					case EWheatType1.KHAREJI: return "گندم خارجي";
					case EWheatType1.UnKnown: return "گندم";
			  }
			}

			else
			  if (type.Equals(typeof(EWheatType2))) {
				switch ((EWheatType2)i) {
					case EWheatType2.DEROUM: return " دوروم";
					case EWheatType2.NARM: return " نرم";
					case EWheatType2.SAKHT: return " سخت";
				}
			}
			else
			  if (type.Equals(typeof(EWheatType3))) {
				switch ((EWheatType3)i) {
					case EWheatType3.ARDI: return " آردي";
					case EWheatType3.SHISHEIE: return "شيشه اي";
				}
			}
			else
			  if (type.Equals(typeof(EWheatType4))) 
				switch ((EWheatType4)i) {
					case EWheatType4.GHERMEZ: return "قرمز";
					case EWheatType4.SEFID: return "سفيد";
			}
			else
			  if (type.Equals(typeof(EWheatType5))) 
				switch ((EWheatType5)i) {
					case EWheatType5.BAHAREH: return "بهاره";
					case EWheatType5.PAEEZEH: return "پاييزه";
			}
			else
			  if (type.Equals(typeof(EWheatType6)))
				switch ((EWheatType6)i) {
					case EWheatType6.ABI: return " ابي";
					case EWheatType6.DEYM: return "ديمي";
			}
			else
			  if (type.Equals(typeof(EMixedWheatType)))
				switch ((EMixedWheatType)i) {
					case EMixedWheatType.Derum: return " دوروم";
					case EMixedWheatType.Ghermez: return "قرمز";
					case EMixedWheatType.Sefid: return "سفيد";
					case EMixedWheatType.UnKnown: return "-";
			}
			else
			  if (type.Equals(typeof(ECargoStatus)))
				switch ((ECargoStatus)i) {
					case ECargoStatus.Queue: return "درصف";
					case ECargoStatus.Entered: return "داخل";
					case ECargoStatus.Reject: return "مردود";
					case ECargoStatus.Exit: return "خروج";
			}
			else
			  if (type.Equals(typeof(ECargoMgntStatus)))
				switch ((ECargoMgntStatus)i) {
					case ECargoMgntStatus.NONE: return "در حال آزمايش";	
					case ECargoMgntStatus.ACCEPT: return "قبول";
					case ECargoMgntStatus.PENDING: return " معلق";
					case ECargoMgntStatus.REJECT: return "مردود";
					case ECargoMgntStatus.TOLERATE: return "ارفاق";
			} 
			return "";
		}
		/// <summary>
		/// This flag and the two after it count as set only when the parameter is greater than
		/// zero.
		/// </summary>
		public bool PrintPortDocInDiffrentPage() {
			return Param.GetIntParam("FlourPrintPortDocInDiffrentPage")>0;
		}
		public bool PrintFactoryName() {
            return Param.GetIntParam("FlourPrintFactoryName") > 0;
		}
		public bool HasLabAndTicketing() {
			return Param.GetIntParam("FlourHasLabAndTicketing")>0;
		}

		/// <summary>
		/// Checking whether the specified sale doc has a valid port permit or not.
		/// </summary>
		/// <param name="xID">Database ID of the sale doc </param>
		public bool HasValidPortPermit(int xID) {
			// Opens its own session for the check and closes it in finally, even when the query
			// throws.
			DBSession dbs = new DBSession();
			try {
				return HasValidPortPermit(xID, dbs);
			}
			finally {
				dbs.Close();
			}
		}
		/// <summary>
		/// Checking whether the specified sale doc has a valid port permit or not.
		/// </summary>
		/// <param name="xID">Database ID of the sale doc </param>
		/// <param name="xdbs">Database session</param>
		public bool HasValidPortPermit(int xID, DBSession xdbs) {
			// Joins each permit item to a sale-doc item through its order item, or its invoice
			// item when there is no order item. Only permits marked Valid count, and any matching
			// row makes the result true.
			IList lst = xdbs.Session.CreateQuery(@"from CPortPermit pp inner join pp.Items ppi, CSaleDocItem sdi where
                    (case when ppi.OrderItem is not null then ppi.OrderItem else ppi.InvoiceItem end) = sdi and 
                    pp.Validation=:xValid   and 
                    sdi.SaleDoc.ID = :xID
                    ")
					   .SetInt32("xValid", (int)EValidation.Valid)
					   .SetInt32("xID", xID)
					   .List();
			if (lst.Count > 0) return true;
			return false;
		}
		/// <summary>
		/// Checking whether the specified sale doc has a valid port permit or not.
		/// </summary>
		/// <param name="xID">Database ID of the sale doc</param>
		/// <param name="xdbs">Database session</param>
		public bool HasPortPermit(int xID, DBSession xdbs) {
			// Applies the same test with isnull in place of the case expression: the order item
			// when present, otherwise the invoice item, and only Valid permits.
			IList lst = xdbs.Session.CreateQuery(@"from CPortPermitItem ppi , CSaleDocItem sdi 
                    where ppi.PortPermit.Validation=:xValid and isnull(ppi.OrderItem,ppi.InvoiceItem) = sdi and sdi.SaleDoc.ID = :xID")
					   .SetInt32("xValid", (int)EValidation.Valid)
					   .SetInt32("xID", xID)
					   .List();
			if (lst.Count > 0) return true;
			return false;
		}		
		#region Flours common basic information
		/// <summary>
		/// Read through CPersistable's cache, ordered by name; the cached depot, carrier and
		/// truck-type lists below work the same way.
		/// </summary>
		public IList<CPortSource>  GetCachedPortSources() {
			return CPersistable.GetCachedList<CPortSource>("order by {0}.Name");
		}
		public IList<CWheatDepo> GetCachedWheatDepos() {
			return CPersistable.GetCachedList<CWheatDepo>("order by {0}.Name");
		}
		/// <summary>
		/// Turns the cached depots into text/value pairs for lists. With includeEmptyItem, a blank
		/// entry with value 0 comes first, so two depots give three items.
		/// </summary>
		public IList<TextValue> GetCachedWheatDeposAsTextValueList(bool includeEmptyItem = false) {
			List<TextValue> list = new List<TextValue>();

			if (includeEmptyItem) {
				list.Add(new TextValue { Text = "", Value = 0});
			}

			foreach (CWheatDepo depo in GetCachedWheatDepos()) {
				list.Add(new TextValue { Text = depo.Name, Value = depo.ID });
			}
			return list;
		}
		/// <summary>
		/// Carriers are ordered by SubSb.Name, not by a name on the carrier itself.
		/// </summary>
		public IList<CCarrier> GetCachedCarriers(){
			return CPersistable.GetCachedList<CCarrier>("order by {0}.SubSb.Name");
		}
		public IList<CTruckType> GetCachedTruckTypes() {
			return CPersistable.GetCachedList<CTruckType>("order by {0}.Name");
		}
		#endregion
	}
}
