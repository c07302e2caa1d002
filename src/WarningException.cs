/*
 * Exception carrying only a message, which it hands to Exception.
 */
using System;
using System.Windows.Forms;

namespace Solvorio.Flour
{
	public class WarningException:Exception
	{
		public WarningException(string xMessage):base(xMessage)
		{
		}
	}
}
