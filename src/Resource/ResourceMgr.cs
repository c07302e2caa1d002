using System;
using System.Collections.Generic;

namespace Solvorio.Resource
{
    /// <summary>
    /// User texts by key; an unknown key is its own text.
    /// </summary>
    public class ResourceMgr
    {
        static ResourceMgr _instance;

        private readonly Dictionary<string, string> strings = new Dictionary<string, string>
        {
            { "مرجع: ", "مرجع: " },
            { "فاكتور خرده فروشي ميباشد و شامل پروانه يا مجوز معتبر است لذا قابل ابطال نمي باشد", "فاكتور داراي پروانه يا مجوز معتبر است و قابل ابطال نيست" },
            { "فاكتور خرده فروشي ميباشد و شامل پروانه يا مجوز  است لذا قابل حذف نمي باشد", "فاكتور داراي پروانه يا مجوز است و قابل حذف نيست" },
            { "اين سهميه  شامل پروانه يا مجوز معتبر است لذا قابل حذف نمي باشد", "سهميه داراي پروانه يا مجوز معتبر است و قابل حذف نيست" },
            { "سفارش  شامل پروانه يا مجوز معتبر است لذا قابل ابطال نمي باشد", "سفارش داراي پروانه يا مجوز معتبر است و قابل ابطال نيست" },
            { "سفارش  شامل پروانه يا مجوز  است لذا قابل حذف نمي باشد", "سفارش داراي پروانه يا مجوز است و قابل حذف نيست" }
        };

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
            if (xKey == null) return null;
            string text;
            return strings.TryGetValue(xKey, out text) ? text : xKey;
        }
    }
}
