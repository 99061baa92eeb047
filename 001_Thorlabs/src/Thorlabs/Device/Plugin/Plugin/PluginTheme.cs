/*
 * Merges the plugin's WPF resource dictionaries into the application's resources, so
 * Application.Current must exist before LoadTelerikResource runs. Telerik Material theme files
 * named in the list are added only when no merged dictionary has the same Source. Then the
 * plugin's PluginStyles and Dictionary files are merged, and in hosted mode SetColorStyle runs
 * last.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace Thorlabs.Device.Plugin.Plugin
{
    public class PluginTheme
    {
        public static void LoadTelerikResource(bool isStandAlone)
        {
            List<string> lstTelerikResource = new List<string>();
            ResourceDictionary dict;
            foreach (string themeFile in lstTelerikResource)
            {
                // Pack-style path into the theme assembly; "X.xaml" becomes
                // "/Telerik.Windows.Themes.Material;component/Themes/X.xaml".
                String uri = "/Telerik.Windows.Themes.Material;component/Themes/" + themeFile;
                ResourceDictionary themeDictionary = new ResourceDictionary
                {
                    Source = new System.Uri(uri, UriKind.RelativeOrAbsolute),
                };
                if (IsNewResourceDictionary(themeDictionary))
                {
                    Application.Current.Resources.MergedDictionaries.Add(themeDictionary);
                }
            }

            String strStyleURI = @"/Thorlabs.SC30.Plugin;component/Styles/PluginStyles.xaml";
            dict = new ResourceDictionary
            {
                Source = new System.Uri(strStyleURI, UriKind.RelativeOrAbsolute),
            };
            Application.Current.Resources.MergedDictionaries.Add(dict);

            strStyleURI = "/Thorlabs.SC30.Plugin;component/Styles/Dictionary.xaml";
            dict = new ResourceDictionary
            {
                Source = new System.Uri(strStyleURI, UriKind.RelativeOrAbsolute),
            };
            Application.Current.Resources.MergedDictionaries.Add(dict);

            if (!isStandAlone)
            {
                SetColorStyle();
            }
        }

        //执行位置不同，资源文件夹地址不同，判断是否有重复，以防切换页面重复加载资源文件夹
        private static bool IsNewResourceDictionary(ResourceDictionary dict)
        {
            // Checks only top-level merged dictionaries, not ones nested inside them; an empty
            // collection yields true.
            for (int i = 0; i < Application.Current.Resources.MergedDictionaries.Count; i++)
            {
                if (Application.Current.Resources.MergedDictionaries[i].Source == dict.Source)
                    return false;
            }
            return true;
        }

        public static void SetColorStyle()
        {
        }
    }
}
