using System;
using System.Windows;
using System.Windows.Controls;

namespace TrueSuite.Wpf.Controls
{
    public static class ProjectGlobal
    {
        /// <summary>
        /// Merges the string table into the root's resources, where Mui.SetString finds it for
        /// every element under the root.
        /// </summary>
        public static void LoadStrings(FrameworkElement root)
        {
            Uri stringTable = new Uri("/TrueSuite.FPR;component/Strings.xaml", UriKind.Relative);
            root.Resources.MergedDictionaries.Add((ResourceDictionary)Application.LoadComponent(stringTable));
        }
    }

    public static class Mui
    {
        /// <summary>
        /// Puts string id of the string table into a TextBlock's Text or a button's Content.
        /// </summary>
        public static void SetString(FrameworkElement element, int id)
        {
            string text = element.TryFindResource(id.ToString()) as string;
            TextBlock textBlock = element as TextBlock;
            ContentControl contentControl = element as ContentControl;
            if (textBlock != null)
                textBlock.Text = text;
            else if (contentControl != null)
                contentControl.Content = text;
        }
    }
}
