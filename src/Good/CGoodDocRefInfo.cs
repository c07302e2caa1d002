using System;
using System.Collections;

namespace Solvorio.Good
{
    /// <summary>
    /// A kind of document that refers to goods, with the callback that lists its documents
    /// between two Shamsi dates.
    /// </summary>
    public class CGoodDocRefInfo
    {
        public delegate IList GetDocListCallback(string xStartDate, string xEndDate);

        public CGoodDocRefInfo(Type xDocType, string xName, string xTitle, GetDocListCallback xCallback)
        {
            DocType = xDocType;
            Name = xName;
            Title = xTitle;
            Callback = xCallback;
        }

        public Type DocType { get; }
        public string Name { get; }
        public string Title { get; }
        public GetDocListCallback Callback { get; }
    }
}
