/*
 * Holds a form name paired with an XML string, both starting empty, as a persistable record
 * derived from CPersistable.
 */
using Solvorio.Common;
using Solvorio.Inventory;
using Solvorio.Good;

namespace Solvorio.Flour
{
	public class CPrintConfig : CPersistable
	{
		public CPrintConfig()
		{
		}
		private string formName="";
		public string FormName
		{
			get { return formName; }
			set { formName = value; }
		}

		private string xmlValue="";
		public string XmlValue
		{
			get { return xmlValue; }
			set { xmlValue = value; }
		}


	}
}
