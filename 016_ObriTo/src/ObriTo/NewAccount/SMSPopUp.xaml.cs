using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Newtonsoft.Json;

namespace ObriTo
{
    /// <summary>
    /// Invites the customer of an access-customer-device session by text message: country calling code and number,
    /// posted to accesscomputer/user/invite/&lt;connectionID&gt; like the e-mail invitation of EmailPopUp.
    /// </summary>
    public partial class SMSPopUp : Window
    {
        IxvaVan objIxvaVan;
        AccessCustomerDevice objAccessCustomerDevice;
        public InviteViaSMSModel objInviteViaSMSModelJson;
        string ConnectionID = string.Empty;

        public SMSPopUp(IxvaVan obj, AccessCustomerDevice acdobj, string connectionID)
        {
            InitializeComponent();
            objIxvaVan = obj;
            objAccessCustomerDevice = acdobj;
            ConnectionID = connectionID;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (objIxvaVan.CountryCodesList.Count == 0)
                objIxvaVan.GetCountries();
            cmbCountryCode.ItemsSource = objIxvaVan.CountryCodesList;
            cmbCountryCode.SelectedIndex = 0;
            txtPhoneNumber.Focus();
        }

        private void txtPhoneNumber_TextChanged(object sender, TextChangedEventArgs e)
        {
            lblPhoneErrorMsg.Visibility = Visibility.Hidden;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnSend_Click(object sender, RoutedEventArgs e)
        {
            if (!objIxvaVan.ShowNetWorkErrorWindow())
                return;
            string number = txtPhoneNumber.Text.Trim();
            if (number.Length < 5 || number.Length > 15 || !number.All(char.IsDigit))
            {
                lblPhoneErrorMsg.Content = "Enter a valid mobile number";
                lblPhoneErrorMsg.Visibility = Visibility.Visible;
                txtPhoneNumber.Focus();
                return;
            }
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                IniFile MyIni = new IniFile("RPCSettings.ini");
                string username = MyIni.Read("Username", "DesktopIconClick");
                objInviteViaSMSModelJson = new InviteViaSMSModel();
                objInviteViaSMSModelJson.token = HttpUtility.UrlEncode(MyIni.Read("ViewerAT", "AT"));
                objInviteViaSMSModelJson.proxy_topic = HttpUtility.UrlEncode(MyIni.Read(username, "AT"));
                objInviteViaSMSModelJson.remote_type = "0";
                objInviteViaSMSModelJson.inviteType = "sms";
                objInviteViaSMSModelJson.country_code = cmbCountryCode.SelectedItem == null ? "+1" : ((KeyValuePair<string, string>)cmbCountryCode.SelectedItem).Value;
                objInviteViaSMSModelJson.ph_num = number;

                string result = string.Empty;
                string url = "https://web1.helpdesk.example/helpdesk-api/api/accesscomputer/user/invite/" + ConnectionID;
                if (objIxvaVan.ExecutePostURL(url, JsonConvert.SerializeObject(objInviteViaSMSModelJson), ref result))
                {
                    EmailResponse response = JsonConvert.DeserializeObject<EmailResponse>(result);
                    if (response.status == "OK")
                    {
                        if (response.message.message.Equals("success"))
                            objAccessCustomerDevice.DisplaySMSResponse(objInviteViaSMSModelJson, false);
                        Close();
                    }
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception in SMSPopUp send [" + ex.ToString() + "]");
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }
    }
}
