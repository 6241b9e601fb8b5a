/*
 * Merges localized string dictionaries for a culture into the current application's resources, in
 * two independent stages. First it loads a packaged dictionary by trying the full culture name,
 * then the two-letter language, then "en", and stops at the first that loads. Then it tries a
 * loose file through Application.GetRemoteStream, first by culture name, then by language. Both
 * stages can merge a dictionary, and in WPF a later merged dictionary wins key lookups, so the
 * remote file's strings override the packaged ones. Every failure is swallowed, so missing files
 * leave the resources as they were.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Resources;
using System.Windows.Markup;
using System.Globalization;

namespace MivoNo.UserControls.WPF.PrintUserControl.Classes
{
    class StringResourceLoader
    {
        #region Strings

        internal static void LoadStringDictionaries(CultureInfo culture)
        {
            // If there is no current Application, each use of app below throws inside a try, and
            // the call does nothing.
            Application app = Application.Current;

            string lang = "en";
            string country = "us";
            String langCountry = "en-us";
            string format = @"\Resources\Print\Resources\Localization Strings\{0}.xaml";
            string fileformat = @"res/{0}.xaml";
            
            // The out parameters replace the defaults above; for the culture "fr-CA", langCountry
            // becomes "fr-ca", lang "fr" and country "ca".
            langCountry = GetLanguageCountryInfo(out lang, out country, culture);

            try
            {
                ResourceDictionary rd = new ResourceDictionary();
                System.Text.StringBuilder builder = new System.Text.StringBuilder();
                builder.AppendFormat(format, langCountry);
                // Setting Source loads the dictionary at once and throws if it is missing or
                // invalid, which is what moves control to the next fallback.
                rd.Source = new Uri(builder.ToString(), UriKind.RelativeOrAbsolute);
                app.Resources.MergedDictionaries.Add(rd);
            }
            catch
            {
                try
                {
                    ResourceDictionary rd = new ResourceDictionary();
                    System.Text.StringBuilder builder = new System.Text.StringBuilder();
                    builder.AppendFormat(format, lang);
                    rd.Source = new Uri(builder.ToString(), UriKind.RelativeOrAbsolute);
                    app.Resources.MergedDictionaries.Add(rd);
                }
                catch
                {
                    try
                    {
                        ResourceDictionary rd = new ResourceDictionary();
                        System.Text.StringBuilder builder = new System.Text.StringBuilder();
                        // This is the last packaged fallback; if English also fails, no packaged
                        // dictionary is merged.
                        builder.AppendFormat(format, "en");
                        rd.Source = new Uri(builder.ToString(), UriKind.RelativeOrAbsolute);
                        app.Resources.MergedDictionaries.Add(rd);
                    }
                    catch
                    {
                        // No-op
                    }
                }
            }

            try
            {
                System.Text.StringBuilder builder = new System.Text.StringBuilder();
                builder.AppendFormat(fileformat, langCountry);
                bool success = false;
                
                StreamResourceInfo sri = null;

                // gets the Resource File from Application Remote Source.
                XamlReader reader = new XamlReader();

                try
                {
                    var uriRemote = new Uri(builder.ToString(), UriKind.RelativeOrAbsolute);
                    sri = Application.GetRemoteStream(uriRemote);
                    // A missing file gives null rather than throwing; the language-only file is
                    // tried then.
                    if (sri == null)
                    {
                        throw new System.IO.FileNotFoundException(uriRemote.ToString());
                    }
                    success = true;
                }
                catch
                {
                    //try default language (without country info)
                    builder = new System.Text.StringBuilder();
                    builder.AppendFormat(fileformat, lang);

                    try
                    {
                        var uriRemote = new Uri(builder.ToString(), UriKind.RelativeOrAbsolute);
                        sri = Application.GetRemoteStream(uriRemote);
                        // A null stream only clears success; unlike the packaged stage, this stage
                        // has no English fallback.
                        success = sri != null;
                    }
                    catch
                    {
                        success = false;
                    }
                }

                if (success == true)
                {
                    try
                    {
                        if (sri != null)
                        {
                            // A root that is not a ResourceDictionary throws InvalidCastException
                            // here, and that error is ignored.
                            var rd = (ResourceDictionary)reader.LoadAsync(sri.Stream);
                            app.Resources.MergedDictionaries.Add(rd);
                        }
                    }
                    catch
                    {
                        //ignore remote exceptions
                    }
                }
            }
            catch
            {
                //ignore - means non-application exceptions
            }
        }

        /// <summary>
        /// Gets the language and country info from the provided culture.
        /// </summary>
        /// <param name="lang">The language.</param>
        /// <param name="country">The country.</param>
        /// <param name="culture">The culture.</param>
        /// <returns> Null or Empty if culture non-standard.</returns>
        private static string GetLanguageCountryInfo(out string lang, out string country, CultureInfo culture)
        {
            // Lowercasing makes the names match the file names, so "en-US" becomes "en-us". An
            // empty culture name leaves langCountry empty and country empty.
            string langCountry = GetLanguageInfo(out lang, culture).ToLowerInvariant();
            country = string.Empty;
            if (!string.IsNullOrEmpty(langCountry))
            {
                string[] splits = langCountry.Split('-');
                // Only a name with exactly two parts yields a country; "zh-Hant-TW" has three
                // parts, so country stays empty.
                if (splits.Length == 2)
                {
                    country = splits[1];
                }
            }
            return langCountry;
        }

        /// <summary>
        /// Gets the language for the provided uiculture.
        /// </summary>
        /// <param name="uiCulture">The ui culture.</param>
        /// <param name="lang">The language.</param>
        /// <returns>Null or empty.</returns>
        private static string GetLanguageInfo(out string lang, CultureInfo uiCulture)
        {
            try
            {
                // A null culture means the thread's current UI culture is used.
                if (uiCulture == null)
                {
                    uiCulture = System.Globalization.CultureInfo.CurrentUICulture;
                }
                lang = uiCulture.TwoLetterISOLanguageName;
                return uiCulture.Name;
            }
            catch
            {
                // These fallbacks are uppercase; langCountry is lowercased by the caller, but lang
                // stays "EN".
                lang = "EN";
                return "EN-US";
            }
        }
        #endregion
    }
}
