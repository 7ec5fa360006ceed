using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ObriTo
{
    /// <summary>
    /// Schedules a session, or edits a scheduled one (isEdit with its row): customer, topic, description, date and time,
    /// posted to the connection/schedule call of the web API. Back returns to the dashboard.
    /// </summary>
    public partial class ScheduleSession : UserControl
    {
        private IxvaVan objIxvaVan;
        private HostListData editItem;
        private bool isEdit;

        public ScheduleSession(IxvaVan obj, HostListData item, string emailAddress, bool edit)
        {
            InitializeComponent();
            objIxvaVan = obj;
            editItem = item;
            isEdit = edit;
            txtEmail.Text = emailAddress;
            dpScheduledDate.SelectedDate = DateTime.Today;
            txtScheduledTime.Text = DateTime.Now.AddHours(1).ToString("HH:00");
            if (isEdit && item != null)
            {
                txtHeader.Text = "Edit scheduled session";
                btnSave.Content = "Save";
                txtEmail.Text = string.IsNullOrEmpty(item.customer_email) ? item.customer_name : item.customer_email;
                txtTopic.Text = item.title;
                DateTime scheduled;
                if (DateTime.TryParse(item.scheduled_date, CultureInfo.InvariantCulture, DateTimeStyles.None, out scheduled))
                {
                    dpScheduledDate.SelectedDate = scheduled.Date;
                    txtScheduledTime.Text = scheduled.ToString("HH:mm");
                }
            }
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            objIxvaVan.LoadDynamicUserControl.Content = null;
            objIxvaVan.LoggedInGridNewAccounts.Visibility = Visibility.Visible;
            objIxvaVan.VisibleorCollapseGroupsCombobox(Visibility.Visible);
            objIxvaVan.RetainTabSelection();
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            lblError.Visibility = Visibility.Collapsed;
            TimeSpan time;
            string email = txtEmail.Text.Trim();
            if (!Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$"))
            {
                ShowError(ObriTo.Properties.strings.Enter_Valid_EmailAdd);
                return;
            }
            if (dpScheduledDate.SelectedDate == null || !TimeSpan.TryParseExact(txtScheduledTime.Text.Trim(), "hh\\:mm", CultureInfo.InvariantCulture, out time))
            {
                ShowError("Enter the date and a time as HH:mm");
                return;
            }
            DateTime scheduled = dpScheduledDate.SelectedDate.Value.Date + time;
            if (scheduled <= DateTime.Now)
            {
                ShowError("Choose a time in the future");
                return;
            }
            if (!objIxvaVan.ShowNetWorkErrorWindow())
                return;

            IniFile ini = new IniFile("RPCSettings.ini");
            JObject body = new JObject();
            body["proxy_topic"] = ini.Read(ini.Read("Username", "DesktopIconClick"), "AT");
            body["token"] = ini.Read("ViewerAT", "AT");
            body["customer_email"] = email;
            body["title"] = txtTopic.Text.Trim();
            body["description"] = txtDescription.Text.Trim();
            body["scheduled_date"] = scheduled.ToString("yyyy-MM-dd");
            body["scheduled_time"] = scheduled.ToString("HH:mm");
            body["time_zone"] = TimeZoneInfo.Local.Id;
            if (isEdit && editItem != null)
                body["connection_id"] = (editItem.SessionID ?? string.Empty).Replace("#", "").Replace("-", "");

            string result = string.Empty;
            if (objIxvaVan.ExecutePostURL(APIURLS.HelpdeskAPI + "connection/schedule", body.ToString(Formatting.None), ref result))
            {
                CreateScheduleResponse response = JsonConvert.DeserializeObject<CreateScheduleResponse>(result);
                if (response != null && response.status == "OK")
                {
                    btnBack_Click(sender, e);
                    return;
                }
            }
            ShowError(ObriTo.Properties.strings.Error_Occurred_TryAgain);
        }

        private void ShowError(string text)
        {
            lblError.Text = text;
            lblError.Visibility = Visibility.Visible;
        }
    }
}
