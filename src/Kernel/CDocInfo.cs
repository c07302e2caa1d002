using System;
using System.Collections;

namespace Solvorio.Kernel
{
    /// <summary>
    /// A document kind registered with the kernel, with the callback that lists its documents.
    /// </summary>
    public class CDocInfo
    {
        public delegate IList GetDocListCallback(string xStartDate, string xEndDate, int xStartNo, int xEndNo, int xDocStatus);

        public CDocInfo(Type xDocType, string xName, string xTitle, GetDocListCallback xCallback)
        {
            DocType = xDocType;
            Name = xName;
            Title = xTitle;
            Callback = xCallback;
        }

        public Type DocType { get; private set; }
        public string Name { get; private set; }
        public string Title { get; private set; }
        public GetDocListCallback Callback { get; private set; }
    }
}
