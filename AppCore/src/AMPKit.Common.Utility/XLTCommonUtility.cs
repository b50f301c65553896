using System.Collections.Generic;
using Common.Helper;
using Windows.ApplicationModel.Resources.Core;

namespace AMPKit.Common.Utility
{
    public static class XLTCommonUtility
    {
        /// <summary>The app's string for key in the UI language, else in English, with values filled in; the key when none is found.</summary>
        public static string GetXLTCommonValue(string key, params string[] values)
        {
            try
            {
                var context = new ResourceContext { Languages = new List<string> { CultureUtility.GetCurrentUICultureCode(), "en" } };
                var text = ResourceManager.Current.MainResourceMap.GetSubtree("LINE.Locale/Resources").GetValue(key, context).ValueAsString;
                return values == null || values.Length == 0 ? text : string.Format(text, values);
            }
            catch (KeyNotFoundException)
            {
                return key;
            }
        }
    }
}
