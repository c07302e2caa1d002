using System;

namespace Solvorio.Common
{
    /// <summary>
    /// A validation error shown to the user beside the field it names.
    /// </summary>
    public class UIValidateException : Exception
    {
        public UIValidateException(string xFieldName, string xMessage) : base(xMessage)
        {
            FieldName = xFieldName;
        }

        public string FieldName { get; private set; }
    }
}
