/*
 * Runs the settings window, where a language is chosen from radio buttons named lang1, lang2 and
 * so on. The constructor checks the button for a zero-based language index, and Window_Loaded
 * labels the buttons and headings with text from RegionManager. Checking a language button stores
 * that index in App.m_AppData, updates the font, relabels the headings and saves the choice under
 * the current user's registry.
 */
using System;
using System.Runtime;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using Microsoft.Win32;

namespace VelraNex
{
    /// <summary>
    /// setting.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class setting : Window
    {
        /// <summary>
        /// Index is zero-based, but the button names start at lang1, so an index of 0 selects
        /// lang1.
        /// </summary>
        public setting(int index)
        {
            InitializeComponent();

            string name = "lang" + (++index);

            RadioButton uiElement = FindName(name) as RadioButton;
            uiElement.IsChecked = true;
        }

        void setButtonText(string _name , string _str)
        {
            RadioButton uiElement = FindName(_name) as RadioButton;
            
            // The label sits inside the button's control template, so it is looked up through
            // Template.FindName, with the button as the templated parent, instead of through the
            // window's FindName.
            var buttonText = uiElement.Template.FindName("buttonText", uiElement) as Label;

            buttonText.Content = _str;
        }

        private void Window_Loaded(object sender , RoutedEventArgs e)
        {
            InitString();

            List<LocaleData> vec = RegionManager.LocaleList;
            // Locale i is shown on button lang(i+1), which matches the one-based names used by the
            // constructor and Checked_btnLang.
            for(int i=0; i<vec.Count; ++i)
            {
                LocaleData def = vec[i];
                setButtonText("lang"+ (i+1), def.StrUI);
            }
            setButtonText("btnDirectX", RegionManager.GetString(22));
            setButtonText("btnOpengl", RegionManager.GetString(23));

        }

        private void Checked_btnLang(object sender, RoutedEventArgs e)
        {
            RadioButton elementButton = sender as RadioButton;
            // Digits after the lang prefix give the one-based number, so lang3 parses to 3 and is
            // stored as language 2.
            int chLang = int.Parse(elementButton.Name.Substring("lang".Length));
            App.m_AppData.lang = --chLang;
            RegionManager.UpdateFontFamily(chLang);       
            InitString();

            string setPath = "SOFTWARE\\VALVOTO\\VelraNex";

            // The key is opened for writing but not created, so if it is missing the choice lasts
            // only in App.m_AppData for this run.
            RegistryKey key = Registry.CurrentUser.OpenSubKey(setPath, true);
            if (key != null)
            {
                key.SetValue("LANG", chLang);
                key.Close();
            }
        }

        private void Checked_btnGraphic(object sender, RoutedEventArgs e)
        {
            RadioButton elementButton = sender as RadioButton;
            if (elementButton.Name.CompareTo("DirectX") == 0)
            {
                return;
            }
            else
            {
                return;
            }
        }
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        /// <summary>
        /// Refreshes the four heading labels from RegionManager string ids, so calling it after a
        /// language change relabels them.
        /// </summary>
        public void InitString()
        {
            settingTitle.Content = RegionManager.GetString(20);
            selectLang.Content = RegionManager.GetString(19);
            option.Content = RegionManager.GetString(18);
            setGraphic.Content = RegionManager.GetString(21);
        }
    }
}
