/*
 * Supplies a FontFamily by name from XAML, looked up in a static table that is filled once from
 * the fonts packaged in a component's Fonts folder. A null or unknown key yields Wingdings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Markup;
using System.Windows.Media;

namespace Zenbera.Views
{
    public class Fonts : MarkupExtension
    {
        /// <summary>
        /// The table is keyed by each font's first family name, and Dictionary.Add throws during
        /// static initialization if two fonts share that name.
        /// </summary>
        private static readonly Dictionary<string, FontFamily> cachedFonts;
        private static FontFamily wingdings = new FontFamily("Wingdings");

        static Fonts()
        {
            cachedFonts = new Dictionary<string, FontFamily>();

            ICollection<FontFamily> fonts = System.Windows.Media.Fonts.GetFontFamilies(new Uri("pack://application:,,,/Da.Views;component/"), "./Fonts/");

            foreach (var ff in fonts)
                cachedFonts.Add(ff.FamilyNames.First().Value, ff);
        }

        private readonly string key;

        public Fonts(string key)
        {
            this.key = key;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (key != null && cachedFonts.TryGetValue(key, out FontFamily fontFamily))
                return fontFamily;
            else
                return wingdings;
        }
    }
}
