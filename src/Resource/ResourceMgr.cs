using System;

namespace Solvorio.Resource
{
    /// <summary>
    /// User texts by key; with no resource files a key is its own text.
    /// </summary>
    public class ResourceMgr
    {
        static ResourceMgr _instance;

        protected ResourceMgr()
        {
        }

        public static ResourceMgr Instance()
        {
            if (_instance == null) _instance = new ResourceMgr();
            return _instance;
        }

        public string GetString(string xKey)
        {
            return xKey;
        }
    }
}
