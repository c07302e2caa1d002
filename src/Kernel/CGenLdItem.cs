using System;
using Solvorio.Common;

namespace Solvorio.Kernel
{
    /// <summary>
    /// One ledger row of a document: an amount on the debit or credit side of an account.
    /// </summary>
    public class CGenLdItem : CPersistable
    {
        public int RowNo { get; set; }
        public string ItemDate { get; set; }
        public CGenLd GenLd { get; set; }
        public string Dsc { get; set; }
        public CAccount Account { get; set; }
        public double Debit { get; set; }
        public double Credit { get; set; }
        public CPlace Place { get; set; }
        public object Center { get; set; }
        public object DocRefNo { get; set; }
        public CSubSb SubSb { get; set; }
        public CGenericDoc GenericDoc { get; set; }

        public bool IsDebit
        {
            get { return Debit != 0; }
        }
    }
}
