/*
 * An Exception subtype that carries only a message.
 */
using System;

namespace Solvorio.Common
{
    public class CException : Exception
    {
        public CException(string xMessage) : base(xMessage)
        {
        }
    }
}
