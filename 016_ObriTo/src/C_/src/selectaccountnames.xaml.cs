/*
 * Dialog that lists account names taken from a space-separated string and records the one the user
 * picks. The constructor fills the list. The OK-style handlers store the selected item and close
 * the window. After it closes, the caller reads the choice through GetSelectedAccName, which gives
 * an empty string when nothing was chosen or the dialog was cancelled.
 */
using System;
using System.Windows;
using System.Windows.Shell;
using System.Windows.Threading;
using System.Xml.XPath;
using Microsoft.Win32;
using System.Security.Cryptography;

namespace ObriTo {
    public partial class SelectAccountNames : Window {

        /// <summary>
        /// Stays "" unless an OK handler runs while an item is selected.
        /// </summary>
        private string m_selectedAccName = "";

        private void rpcMsgOk_Click(object sender, RoutedEventArgs e) {

            // With nothing selected a message is shown, but the window still closes and the name
            // stays empty.
            if (userNamesListView.SelectedIndex == -1)
                ObriTo.Common.CommonUtilityFunctions.ShowMsgBox(this, "Please select an account name, with which you want to login", 1, "");
            else {
                m_selectedAccName = userNamesListView.SelectedItem.ToString();
            }
            this.Close();
        }

        private void rpcMsgCancel_Click(object sender, RoutedEventArgs e) {
            this.Close();
        }

        /// <summary>
        /// Copies the stored name into the caller's variable; read it after the dialog has closed.
        /// </summary>
        public void GetSelectedAccName(ref string selAccName) {
            selAccName = m_selectedAccName;
        }


        public SelectAccountNames(string userNames)
        {
            InitializeComponent();
            PopulateUserNames(userNames);
        }

        public void PopulateUserNames(string usernames) {
            // Splitting on single spaces yields an empty token wherever spaces repeat or trail.
            string[] userNameArr = usernames.Split(' ');
            if (userNameArr.Length != 0) {
                // Stops one token before the end: "a b " splits into a, b and an empty token, and
                // only a and b are inserted.
                for (int a = 0; a < (userNameArr.Length - 1); a++) {
                    userNamesListView.Items.Insert(a, userNameArr[a]);
                }
            }
        }

        private void unSelectBtn_Click(object sender, System.EventArgs e)
        {
            if (userNamesListView.SelectedIndex == -1)
                ObriTo.Common.CommonUtilityFunctions.ShowMsgBox(this, "Please select an account name, with which you want to login", 1, "");
            else
            {
                // Same logic as rpcMsgOk_Click: stores the selection if there is one, then closes
                // either way.
                m_selectedAccName = userNamesListView.SelectedItem.ToString();
            }
            this.Close();
        }

        private void unSelectCancel_Click(object sender, System.EventArgs e)
        {
            this.Close();
        }

        private void xToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            this.Close();
        }
    }
}
