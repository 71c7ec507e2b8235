/*
 * Picks the UI culture from a saved language code or from the thread's UI culture, builds one
 * language menu item per supported entry, chooses a font by culture, and lets callers switch the
 * thread's formatting culture to invariant and back. The switch and restore methods share
 * lastCultureInfo, so each switch is meant to be followed by a restore.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace BRALADEX
{
    public class CultureInfoHelper
    {
        /// <summary>
        /// Keys are matched without regard to case; values are the names shown on the language menu
        /// items.
        /// </summary>
        public static readonly Dictionary<string, string> Supported = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            {"en","English"},
            {"zh","简体中文"},
            {"de","Deutsch"},
            {"fr","Français"},
            {"it","Italiano"},
            {"ru","Русский"},
            {"ko","한국어"},
            {"ja","日本語"},
            {"pt","Português"},
            {"ar","العربية"},
        };
        public static CultureInfo GetUserDefaultCultureInfo(string SavedText)
        {
            if (string.IsNullOrEmpty(SavedText) || !Supported.Keys.Contains(SavedText))
            {
                CultureInfo cultureInfo = Thread.CurrentThread.CurrentUICulture;
                // Walks up the parent chain to the root culture, which is its own parent; for
                // example de-AT fails, its parent de matches and is returned, and with no match at
                // all the result is English.
                while (cultureInfo != cultureInfo.Parent)
                {
                    if (Supported.Keys.Contains(cultureInfo.Name)) return cultureInfo;
                    cultureInfo = cultureInfo.Parent;
                }
                return new CultureInfo("en");
            }
            else
            {
                return new CultureInfo(SavedText);
            }
        }
        public static ToolStripMenuItem[] CreatMenuItem(Action<string> OnClick)
        {
            ToolStripMenuItem[] items = new ToolStripMenuItem[Supported.Count];
            int index = 0;
            foreach (KeyValuePair<string, string> kvp in Supported)
            {
                ToolStripMenuItem item = new ToolStripMenuItem(kvp.Value);
                // Each foreach iteration has its own kvp, so every menu item passes its own
                // language code to OnClick.
                item.Click += (sender, e) => { OnClick?.Invoke(kvp.Key); };
                items[index] = item;
                index++;
            }
            return items;
        }
        public static Font GetMainFont()
        {
            if (Thread.CurrentThread.CurrentUICulture.Name == "zh-CN")
            {
                return new Font("Microsoft YaHei UI", 9f);
            }
            return new Font("Verdana", 9f);
        }
        private static CultureInfo lastCultureInfo = new CultureInfo("en");
        public static void SetCurrentThreadCultureInfoToInvariant()
        {
            // Only a non-invariant culture is saved, so a repeated call cannot overwrite the
            // culture that the restore needs.
            if (Thread.CurrentThread.CurrentCulture != CultureInfo.InvariantCulture)
            {
                lastCultureInfo = Thread.CurrentThread.CurrentCulture;
            }
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        }
        public static void ResetLastCultureInfo()
        {
            Thread.CurrentThread.CurrentCulture = lastCultureInfo;
        }
    }
}
