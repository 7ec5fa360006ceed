/*
 * Plain data classes that hold server responses, plus a few view-side shapes. Most responses share
 * one envelope of status, code and message. Only the type of message changes: a connection record,
 * a favorites page, a plain string, a list of groups or a list of history entries. The host list
 * comes in two wrappers that differ only in the element type of host_details. FavoritesHostList
 * and GroupComboboxData are shaped for the UI: star visibility flags, and groups collected under
 * one display name.
 */
using ObriTo.Properties;
using System;
using System.Collections.Generic;
using System.Windows;

namespace ObriTo
{
    /// <summary>
    /// The payload carried in CIDResponse.message. remote_type is numeric, while the connection and
    /// share identifiers are kept as strings.
    /// </summary>
    public class CreateCIDResponse
    {
        public int remote_type { get; set; }
        public string connectionID { get; set; }
        public string shareID { get; set; }
        public string message { get; set; }
        public string con_link { get; set; }
    }

    /// <summary>
    /// The envelope for a connection request. Unlike SaveFavoritiesResopnse, message is a
    /// structured object, so reading it needs the nested type rather than a string.
    /// </summary>
    public class CIDResponse
    {
        public string status { get; set; }
        public int code { get; set; }
        public CreateCIDResponse message { get; set; }
    }

    /// <summary>
    /// One favorite as it arrives inside FavoritesMessage.favoriteList. The date is kept as a
    /// string, so nothing here parses or checks its format.
    /// </summary>
    public class FavoriteList
    {
        public string last_con_date_time { get; set; }
        public string customer_email { get; set; }
        public int status { get; set; }
  
    }

    /// <summary>
    /// The display form of a favorite. Both star visibilities start Collapsed, so neither star
    /// shows until a caller sets one of them to Visible.
    /// </summary>
    public class FavoritesHostList
    {
        public string LastConDateTime { get; set; }
        public string CustomerEmail { get; set; }
        public Visibility StarON { get; set; } = Visibility.Collapsed;
        public Visibility StarOFF { get; set; } = Visibility.Collapsed;

    }


    /// <summary>
    /// total_count is a separate field, and nothing here ties it to favoriteList.Count.
    /// </summary>
    public class FavoritesMessage
    {
        public List<FavoriteList> favoriteList { get; set; }
        public int total_count { get; set; }
    }

    public class FavoritesResponse
    {
        public string status { get; set; }
        public int code { get; set; }
        public FavoritesMessage message { get; set; }
    }

    /// <summary>
    /// The reply to a save, whose message is plain text rather than a nested object.
    /// </summary>
    public class SaveFavoritiesResopnse
    {
        public string status { get; set; }
        public int code { get; set; }
        public string message { get; set; }
    }

   
    /// <summary>
    /// Many members are typed object, so they accept whatever value shape is assigned, and callers
    /// must check or cast before using them. The dates are nullable and may be absent.
    /// </summary>
    public class GroupsModel
    {
        public string team_id { get; set; }
        public string team_name { get; set; }
        public string team_creator_id { get; set; }
        public int team_owner_id { get; set; }
        public DateTime? create_date { get; set; }
        public DateTime? modified_date { get; set; }
        public object listTeamUsers { get; set; }
        public object teamIds { get; set; }
        public object userIds { get; set; }
        public int team_user { get; set; }
        public int team_computer { get; set; }
        public object move_Invite_Users_ToGroup { get; set; }
        public object move_users_list { get; set; }
        public object insert_Users_ToGroup { get; set; }
        public object move_userIds_to_group { get; set; }
        public object groupName { get; set; }
        public object old_GroupName { get; set; }
        public object old_GroupID { get; set; }
        public object grp_ID { get; set; }
        public object remove_Users_FromGroup { get; set; }
        public object deleteUserIds { get; set; }
        public object subUser_TopicIds { get; set; }
    }
    public class GroupsResponse
    {
        public string status { get; set; }
        public int code { get; set; }
        public List<GroupsModel> message { get; set; }
    }

    /// <summary>
    /// Describes one change to a group. op and type are free strings, so their allowed values are
    /// not enforced by this class.
    /// </summary>
    public class GroupUpdateModel
    {
        public string op { get; set; }
        public int team_user { get; set; }
        public string team_id { get; set; }
        public string type { get; set; }
        public string team_name { get; set; }
    }

    /// <summary>
    /// GroupDetails starts as an empty list, so items can be added without a null check unless the
    /// list is replaced.
    /// </summary>
    public class GroupComboboxData
    {
        public string Group_name { get; set; }
        public List<GroupsModel> GroupDetails { get; set; } = new List<GroupsModel>();
    }

    /// <summary>
    /// Dates and duration are strings and are not parsed here. fav marks whether the session is a
    /// favorite.
    /// </summary>
    public class HistoryMessgae
    {
        public string connection_id { get; set; }
        public string customer_name { get; set; }
        public string customer_email { get; set; }
        public string creation_date { get; set; }
        public string resolved_date { get; set; }
        public int remoteType { get; set; }
        public bool fav { get; set; }
        public string duration { get; set; }
        public string assigneedGroupName { get; set; }
        public string assigneedUsername { get; set; }
    }

    public class HistoryResponse
    {
        public string status { get; set; }
        public int code { get; set; }
        public List<HistoryMessgae> message { get; set; }
    }

    /// <summary>
    /// Every host attribute, including the flags, status and IP fields, is stored as a string, so
    /// numeric or boolean meaning must be parsed by the user.
    /// </summary>
    public class HostListProperties
    {
        public string host_register_time { get; set; }
        public string group_info { get; set; }
        public string flag5 { get; set; }
        public string flag4 { get; set; }
        public string flag3 { get; set; }
        public string flag2 { get; set; }
        public string created_at { get; set; }
        public string flag1 { get; set; }
        public string title { get; set; }
        public string scheduled_date { get; set; }
        public string viewer_last_session_time { get; set; }
        public string host_type { get; set; }
        public string viewer_session_close_time { get; set; }
        public string reconnect_flag { get; set; }
        public string wol { get; set; }
        public string host_os_version { get; set; }
        public string remotedata_status { get; set; }
        public string created_username_str { get; set; }
        public string block { get; set; }
        public string assignee_username_str { get; set; }
        public string host_ip { get; set; }
        public string comments { get; set; }
        public string viewer_ip { get; set; }
        public string host_os { get; set; }
        public string group_info_str { get; set; }
        public string machine_id { get; set; }
        public string host_status { get; set; }
        public string version { get; set; }
        public string proxy { get; set; }
        public string created_username { get; set; }
        public string customer_email { get; set; }
        public string customer_name { get; set; }
        public string assignee_username { get; set; }
        public string host_name { get; set; }
        public string viewer_username { get; set; }
        public string username { get; set; }
    }

    /// <summary>
    /// Same wrapper as HostListModelNew, but with HostListProperties elements.
    /// </summary>
    public class HostListModel
    {
        public List<HostListProperties> host_details { get; set; }
        public string type { get; set; }
    }
    /// <summary>
    /// Same as HostListModel except that host_details holds HostListData items.
    /// </summary>
    public class HostListModelNew
    {
        public List<HostListData> host_details { get; set; }
        public string type { get; set; }
    }
}
