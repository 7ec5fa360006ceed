using System;
using System.Reflection;
using System.Windows;

namespace IxvaVan.Common
{
    /// <summary>
    /// Keeps menus and drop-downs opening to the right when Windows is set for left-handed (tablet) use.
    /// </summary>
    public class MenuDropAlignment : IDisposable
    {
        private static readonly FieldInfo menuDropAlignmentField = typeof(SystemParameters).GetField("_menuDropAlignment", BindingFlags.NonPublic | BindingFlags.Static);

        public MenuDropAlignment()
        {
            ensureStandardPopupAlignment();
            SystemParameters.StaticPropertyChanged += SystemParameters_StaticPropertyChanged;
        }

        private void SystemParameters_StaticPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            ensureStandardPopupAlignment();
        }

        private static void ensureStandardPopupAlignment()
        {
            if (SystemParameters.MenuDropAlignment && menuDropAlignmentField != null)
            {
                menuDropAlignmentField.SetValue(null, false);
            }
        }

        public void Dispose()
        {
            SystemParameters.StaticPropertyChanged -= SystemParameters_StaticPropertyChanged;
        }
    }
}
