using System.Collections.Generic;

namespace Solvorio.Good
{
    /// <summary>
    /// Goods manager: keeps the document kinds that modules register as referring to goods.
    /// </summary>
    public class CGoodMgr
    {
        static CGoodMgr _instance;
        private readonly Dictionary<string, CGoodDocRefInfo> docInfos = new Dictionary<string, CGoodDocRefInfo>();

        protected CGoodMgr()
        {
        }

        public static CGoodMgr Instance()
        {
            if (_instance == null) _instance = new CGoodMgr();
            return _instance;
        }

        /// <summary>
        /// Registering a name again replaces the earlier registration.
        /// </summary>
        public void RegisterDocInfo(CGoodDocRefInfo xDocInfo)
        {
            lock (docInfos) docInfos[xDocInfo.Name] = xDocInfo;
        }

        /// <summary>
        /// The registration under this name, or null.
        /// </summary>
        public CGoodDocRefInfo GetDocInfo(string xName)
        {
            CGoodDocRefInfo info;
            lock (docInfos) return docInfos.TryGetValue(xName, out info) ? info : null;
        }
    }
}
