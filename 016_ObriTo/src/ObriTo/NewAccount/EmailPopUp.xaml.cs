/*
 * Collects a customer's email address, validates it and posts an email invite for the connection
 * ID given to the constructor. btnSend_Click, which pressing Return in the text box also raises,
 * checks the network through the IxvaVan object and validates the address. InviteViaEmailID then
 * reads settings from RPCSettings.ini, fills and serializes an InviteViaEmailModel, and passes the
 * JSON to SendInvite. SendInvite posts it, and ParseInviteViaEmailIDResponse closes the window on
 * an OK status. When the reply's message is "success", the stored model is first handed to the
 * AccessCustomerDevice object.
 */
namespace ObriTo
{
    using System;
    using System.Text.RegularExpressions;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Threading;
    using System.Windows.Media.Animation;
    using Microsoft.Win32;
    using System.Net.NetworkInformation;
    using System.Security.Cryptography;
    using System.Runtime.InteropServices;
    using Newtonsoft.Json;
    using System.Web;

    /// <summary>
    /// Interaction logic for EmailPopUp.xaml
    /// </summary>
    public partial class EmailPopUp : Window
    {
        IxvaVan objIxvaVan;
        AccessCustomerDevice objAccessCustomerDevice;
        /// <summary>
        /// Set by InviteViaEmailID before sending, so that ParseInviteViaEmailIDResponse can pass
        /// the same model on after a successful reply.
        /// </summary>
        public InviteViaEmailModel objInviteViaEmailModelJson;
        /// <summary>
        /// Appended to the invite URL in SendInvite.
        /// </summary>
        string ConnectionID = string.Empty;

        public EmailPopUp(IxvaVan obj, AccessCustomerDevice acdobj, string connectionID)
        {
            InitializeComponent();
            objIxvaVan = obj;
            objAccessCustomerDevice = acdobj;
            ConnectionID = connectionID;
        }

        /// <summary>
        /// Click event for closing email window
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Send button click event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSend_Click(object sender, RoutedEventArgs e)
        {
            // A false result stops the send: the window is reactivated, and focus returns to the
            // box only when it is blank.
            if (!objIxvaVan.ShowNetWorkErrorWindow())
            {
                Activate();
                if (string.IsNullOrWhiteSpace(txtCustomerEmail.Text))
                {
                    txtCustomerEmail.Focus();
                }
                return;
            }

            // Hides any earlier error before the checks run again.
            lblEmailAddErrorMsg.Visibility = Visibility.Hidden;
            try
            {
                string match = @"\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\Z";
                if (String.IsNullOrWhiteSpace(txtCustomerEmail.Text))
                {
                    lblEmailAddErrorMsg.Content = "Email address cannot be blank";
                    txtCustomerEmail.Focus();
                    lblEmailAddErrorMsg.Visibility = Visibility.Visible;
                    DisableControlAfterFewSecs(lblEmailAddErrorMsg);
                    return;
                }

                // Both checks use the trimmed text, so surrounding spaces are accepted, but a
                // trimmed address of 81 characters is rejected even when it matches.
                if (!Regex.IsMatch(txtCustomerEmail.Text.Trim(), match, RegexOptions.IgnoreCase) || txtCustomerEmail.Text.Trim().Length > 80)
                {
                    txtCustomerEmail.Focus();
                    lblEmailAddErrorMsg.Content = "Enter a valid email address";
                    lblEmailAddErrorMsg.Visibility = Visibility.Visible;
                    DisableControlAfterFewSecs(lblEmailAddErrorMsg);
                    return;
                }

                InviteViaEmailID();
                // Runs after InviteViaEmailID returns, whether or not the invite succeeded,
                // because that method catches its own exceptions. Clearing the box also fires
                // TextChanged, which hides the label.
                txtCustomerEmail.Text = string.Empty;
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// DisableControlAfterFewSecs method used to disable control  for sorry message after few seconds
        /// </summary>
        public void DisableControlAfterFewSecs(FrameworkElement fe)
        {
            ((Storyboard)this.Resources["sbFadeAnimation"]).Begin(fe);
        }

        /// <summary>
        /// Customer email text box text changed event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtCustomerEmail_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Any edit hides the error and resets its text to the blank-address message.
            lblEmailAddErrorMsg.Content = "Email address cannot be blank";
            lblEmailAddErrorMsg.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// This method used to Invite Via EmailID
        /// </summary>
        private void InviteViaEmailID()
        {
            try
            {
                // The wait cursor is cleared on both the normal path and the exception path.
                Mouse.OverrideCursor = Cursors.Wait;
                IniFile MyIni = new IniFile("RPCSettings.ini");
                string ViewerAT = MyIni.Read("ViewerAT", "AT");
                string username = MyIni.Read("Username", "DesktopIconClick");
                // The value read for username is itself used as the key in this read.
                string proxy_topic = MyIni.Read(username, "AT");
                string remote_type = "0";
                // The email address goes into the model trimmed but not URL-encoded, unlike the
                // other four fields.
                string customer_email = txtCustomerEmail.Text.Trim().ToString();

                objInviteViaEmailModelJson = new InviteViaEmailModel();
                objInviteViaEmailModelJson.token = HttpUtility.UrlEncode(ViewerAT);
                objInviteViaEmailModelJson.proxy_topic = HttpUtility.UrlEncode(proxy_topic);
                objInviteViaEmailModelJson.remote_type = HttpUtility.UrlEncode(remote_type);
                objInviteViaEmailModelJson.customer_email = customer_email;
                objInviteViaEmailModelJson.inviteType = HttpUtility.UrlEncode("email");

                string json = JsonConvert.SerializeObject(objInviteViaEmailModelJson);

                // Runs synchronously, so the wait cursor stays until the post and response
                // handling finish.
                SendInvite(ConnectionID, json);
                Mouse.OverrideCursor = null;
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = null;
                RPCSuiteLog.WriteLogFile("Exception in CreateNewConnectionID  [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Method used to send the email invite for the given connectionID
        /// </summary>
        /// <param name="connectionID"></param>
        /// <param name="json"></param>
        public void SendInvite(string connectionID, string json)
        {
            // The connection ID is appended to the path as given, without encoding.
            string strUrl = "https://web1.helpdesk.example/helpdesk-api/api/accesscomputer/user/invite/" + connectionID;

            string result = string.Empty;
            // The bool result decides the outcome. When it is false, nothing else happens and the
            // window stays open.
            if (objIxvaVan.ExecutePostURL(strUrl, json, ref result))
            {
                ParseInviteViaEmailIDResponse(result);
            }
        }

        /// <summary>
        /// This method used to ParseInviteViaEmailIDResponse
        /// </summary>
        /// <param name="result"></param>
        private void ParseInviteViaEmailIDResponse(string result)
        {
            try
            {
                // A reply with status OK but no message object throws on the next check. The
                // exception is caught and logged, and the window stays open.
                EmailResponse EmailResponseRPC = JsonConvert.DeserializeObject<EmailResponse>(result);
                if (EmailResponseRPC.status == "OK")
                {
                    if (EmailResponseRPC.message.message.Equals("success"))
                    {
                        objAccessCustomerDevice.DisplayEmailResponse(objInviteViaEmailModelJson,false);
                    }
                    // Any OK status closes the window, including when the message is not
                    // "success".
                    this.Close();
                }
                
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception in ParseCreateConnectionIDResponse  [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// EmailPopUp window Loaded event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ucEmailPopUp_Loaded(object sender, RoutedEventArgs e)
        {
            txtCustomerEmail.Focus();
            // Focus is requested both through the element and through Keyboard.Focus, so the box
            // holds keyboard focus once the window loads.
            Keyboard.Focus(txtCustomerEmail);            
        }

        /// <summary>
        /// Mouse enter
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Control_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Mouse.OverrideCursor is application-wide, so it stays a hand until MouseLeave clears
            // it.
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
        }

        /// <summary>
        /// Mouse Leave
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Control_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// KeyUp event of txtCustomerEmail
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtCustomerEmail_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Marks the release of Return as handled, matching the KeyDown handler that acts
                // on the press.
                e.Handled = true;
            }
        }

        /// <summary>
        /// KeyDown event of txtCustomerEmail
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtCustomerEmail_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Raising Click here sends Return down the same network check, validation and send
                // path as the button.
                btnSend.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
                e.Handled = true;
            }
        }

        /// <summary>
        /// Mouse Enter event for textbox
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtCustomerEmail_MouseEnter(object sender, MouseEventArgs e)
        {
            // Sets the application-wide cursor to the text beam over the box, and MouseLeave
            // clears it.
            Mouse.OverrideCursor = Cursors.IBeam;
        }

        /// <summary>
        /// Mouse Leave event for textbox
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtCustomerEmail_MouseLeave(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = null;
        }
    }
}
