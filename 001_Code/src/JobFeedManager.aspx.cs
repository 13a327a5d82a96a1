/*
 * Lets a signed-in user view and save the job feed filters for one SQL Server, whose id comes from
 * the "serverid" query string. On first load, InitializeServers resolves the profile, SQL server
 * and job server from the session. InitializeSettings then fills the check lists, naming list and
 * text boxes from the job server's own configuration, or from the profile default, and hides
 * panMain whenever a step finds nothing. On save, SavePreferences resolves the servers again,
 * builds a ConfigurationInfo from the controls with GetConfig, checks the controls with
 * ValidateEntry, and stores the result in the profile and the session. SavePreferences is internal
 * so that another page can call it on this page after a cross-page postback.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using mibeDex.RssReporter;

using RssReporter.Code;

public class JobFeedManager : RssPage
    {
    #region Constants
    #endregion

    #region Xml-Node-Attributes
    #endregion

    #region Fields
    #region -> Web Controls
    protected Panel panMain;
    protected CheckBoxList lstStatusType;
    protected CheckBoxList lstScheduleType;
    protected ListBox lstNamingRule;
    protected CheckBox chkIncludeStepCommand;
    protected TextBox txtNamingPattern;
    protected TextBox txtMaxHistRec;
    protected Button btnSaveChanges;
    protected ucFeeds ucFeeds;
    #endregion
    /// <summary>
    /// Both ids are read from the query string in Page_Load and are replaced by the arguments
    /// passed to SavePreferences.
    /// </summary>
    private String userId;
    private String sqlServerId;
    private mibeDex.RssReporter.UserProfile uProfile;
    private SQLServer sqlServer;
    /// <summary>
    /// Set by InitializeServers, where each field stays unset when a lookup before it failed.
    /// </summary>
    private JobServer jobServer;
    #endregion

    #region Properties
    public Profile Master
        {
        get { return (Profile)base.Master; }
        }
    #endregion

    #region Methods
    /// <summary>
    /// Resolves uProfile, sqlServer and jobServer in that order, because each lookup needs the one
    /// before it. The first null result hides panMain and stops, so the fields after it are not
    /// assigned.
    /// </summary>
    private void InitializeServers()
        {
        uProfile = SessionHelper.GetUserProfile();
        if (uProfile == null)
            {
            panMain.Visible = false;
            return;
            }

        sqlServer = uProfile.SqlServerContainer.GetElementById(sqlServerId);
        if (sqlServer == null)
            {
            panMain.Visible = false;
            return;
            }
        jobServer = uProfile.JobServerContainer.GetElementBySqlServer(sqlServer);
        if (jobServer == null)
            panMain.Visible = false;
        }

    private void InitializeSettings()
        {
        ConfigurationInfo config = null;
        InitializeServers();

        if (jobServer != null)
            {  
            //The server configuration overrides the global configuration
            if (jobServer.ServerConfiguration != null)
                config = jobServer.ServerConfiguration;
            else
                config = uProfile.DefaultConfiguration;
            }
        // config is null when the job server wasn't found, or when neither it nor the profile
        // default has a configuration; the page then shows nothing.
        if (config == null)
            {
            panMain.Visible = false;
            return;
            }

        //Initialize the list box with the job status entries
        lstStatusType.Items.Add(new ListItem("Failed", ((Byte)JobStatusType.Failed).ToString()));
        lstStatusType.Items.Add(new ListItem("Succeeded", ((Byte)JobStatusType.Succeeded).ToString()));
        lstStatusType.Items.Add(new ListItem("Have been canceled", ((Byte)JobStatusType.Canceled).ToString()));
        //Select the job status entries
        if (config.ExecutionRule != null)
            {
            // A box is selected when its status bit is set in the stored flag; the item indexes 0
            // to 2 match the order the three items were added above.
            if ((config.ExecutionRule.RuleTypeFlag & (Byte)JobStatusType.Failed) == (Byte)JobStatusType.Failed)
                lstStatusType.Items[0].Selected = true;
            if ((config.ExecutionRule.RuleTypeFlag & (Byte)JobStatusType.Succeeded) == (Byte)JobStatusType.Succeeded)
                lstStatusType.Items[1].Selected = true;
            if ((config.ExecutionRule.RuleTypeFlag & (Byte)JobStatusType.Canceled) == (Byte)JobStatusType.Canceled)
                lstStatusType.Items[2].Selected = true;
            }


        //Initialize the list box with the job schedule entries
        lstScheduleType.Items.Add(new ListItem("Daily", ((Byte)ScheduleType.Daily).ToString(), true));
        lstScheduleType.Items.Add(new ListItem("Weekly", ((Byte)ScheduleType.Weekly).ToString(), true));
        lstScheduleType.Items.Add(new ListItem("Monthly", ((Byte)ScheduleType.Monthly).ToString(), true));
        lstScheduleType.Items.Add(new ListItem("One time", ((Byte)ScheduleType.OneTime).ToString(), true));
        lstScheduleType.Items.Add(new ListItem("With no schedule", ((Byte)ScheduleType.WithNoSchedule).ToString(), true));
        //Select the job schedule entries
        if (config.ScheduleRule != null)
            {
            // The same bit test as for the statuses, across the five schedule items in the order
            // they were added.
            if ((config.ScheduleRule.RuleTypeFlag & (byte)ScheduleType.Daily) == (byte)ScheduleType.Daily)
                lstScheduleType.Items[0].Selected = true;
            if ((config.ScheduleRule.RuleTypeFlag & (byte)ScheduleType.Weekly) == (byte)ScheduleType.Weekly)
                lstScheduleType.Items[1].Selected = true;
            if ((config.ScheduleRule.RuleTypeFlag & (byte)ScheduleType.Monthly) == (byte)ScheduleType.Monthly)
                lstScheduleType.Items[2].Selected = true;
            if ((config.ScheduleRule.RuleTypeFlag & (byte)ScheduleType.OneTime) == (byte)ScheduleType.OneTime)
                lstScheduleType.Items[3].Selected = true;
            if ((config.ScheduleRule.RuleTypeFlag & (byte)ScheduleType.WithNoSchedule) == (byte)ScheduleType.WithNoSchedule)
                lstScheduleType.Items[4].Selected = true;
            }


        //Initialize the list box with the naming entries
        lstNamingRule.Items.Add(new ListItem("Any name", ((byte)NamingRuleType.None).ToString()));
        lstNamingRule.Items.Add(new ListItem("Exactly as", ((byte)NamingRuleType.Equals).ToString()));
        lstNamingRule.Items.Add(new ListItem("Similar to", ((byte)NamingRuleType.Compare).ToString()));
        lstNamingRule.Items.Add(new ListItem("SQL Server expression", ((byte)NamingRuleType.ServerExpression).ToString()));
        lstNamingRule.Items.Add(new ListItem("Matches regular expression", ((byte)NamingRuleType.RegEx).ToString()));
        
        //Select the naming entry
        txtNamingPattern.Text = "";
        if (config.NamingRule != null)
            {
            // Uses the rule type's numeric value as the item index, so this lookup depends on the
            // naming items above being added in the order of those values.
            lstNamingRule.Items[((byte)config.NamingRule.RuleType)].Selected = true;
            txtNamingPattern.Text = config.NamingRule.RulePattern;
            }

        //Set the check boxes
        chkIncludeStepCommand.Checked = config.DisplayStepCommand;
        // The limit is shown as text; ValidateEntry and GetConfig parse it back as a byte.
        txtMaxHistRec.Text = config.MaxHistoryRecords.ToString();

        // An agent server gets a read-only panel; SavePreferences also returns true for it without
        // saving anything.
        if (jobServer != null && jobServer.Server != null)
            panMain.Enabled = !jobServer.Server.IsAgentServer();
        }
    /// <summary>
    /// Combines the values of all selected items with bitwise OR, each value parsed as a byte. For
    /// example, items with values "1" and "4" give 5, and no selection gives 0, which ValidateEntry
    /// reports as missing.
    /// </summary>
    private Byte GetFlag(CheckBoxList lstItems)
        {
        Byte flag = 0;

        foreach (ListItem item in lstItems.Items)
            {
            if (item.Selected)
                flag |= Convert.ToByte(item.Value);
            }
        return flag;
        }
    /// <summary>
    /// Returns an empty string when every check passes; otherwise returns HTML error lines, each
    /// ending in a break tag, after a heading line.
    /// </summary>
    private String ValidateEntry()
        {
        String strError = "";
        Byte flag = 0;

        flag = GetFlag(lstStatusType);
        if (flag == 0)
            {
            strError += "- Missing status; at least one job status is required.<br/>";
            }

        flag = GetFlag(lstScheduleType);
        if (flag == 0)
            {
            strError += "- Missing schedule; at least one schedule type is required.<br/>";
            }

        // Index 0 is "Any name", the only naming rule that needs no pattern.
        if (lstNamingRule.SelectedIndex != 0 && txtNamingPattern.Text.Trim() == "")
            {
            strError += "- Missing the naming criteria.<br/>";
            }

        try
            {
            // Text that isn't a whole number from 0 to 255, such as "300" or "abc", makes
            // Convert.ToByte throw, and the catch adds an error line; a parsed value above 99 gets
            // the other line.
            byte numHist = Convert.ToByte(txtMaxHistRec.Text);
            if (numHist < 0 || numHist > 99)
                {
                strError += "- Invalid number of history; specify a number between 1 and 99.<br/>";
                }
            }
        catch (Exception)
            {
            strError += "- Invalid number of historical records; specify a number between 1 and 99.<br/>";
            }

        if (strError != "")
            strError = "Failed to save the job preferences due to the following reasons:<br/>" + strError;
        return strError;
        }
    /// <summary>
    /// Builds a fresh ConfigurationInfo from the current control state without validating it. The
    /// rule objects are written to directly, so the constructor has to provide them.
    /// </summary>
    private ConfigurationInfo GetConfig()
        {
        int numHist;
        ConfigurationInfo config;
        
        config = new ConfigurationInfo();
        config.ExecutionRule.RuleTypeFlag = GetFlag(lstStatusType);
        config.ScheduleRule.RuleTypeFlag = GetFlag(lstScheduleType);
        // The selected item's value holds the rule type's number, as added in InitializeSettings.
        config.NamingRule.RuleType = (mibeDex.RssReporter.NamingRuleType)Convert.ToByte(lstNamingRule.SelectedItem.Value);
        if (config.NamingRule.RuleType == NamingRuleType.None)
            config.NamingRule.RulePattern = String.Empty;
        else
            config.NamingRule.RulePattern = txtNamingPattern.Text;
        config.DisplayStepCommand = chkIncludeStepCommand.Checked;
        try
            {
            numHist = Convert.ToByte(txtMaxHistRec.Text);
            // An unparsable or out-of-range entry leaves MaxHistoryRecords at whatever the new
            // ConfigurationInfo started with.
            if (numHist >= 0 && numHist <= 99)
                config.MaxHistoryRecords = numHist;
            }
        catch (Exception)
            {
            }

        return config;
        }
    #endregion

    #region Events
    #region -> Page Events
    protected void Page_Load(object sender, EventArgs e)
        {
        userId = Request.QueryString["userid"];
        sqlServerId = Request.QueryString["serverid"];
        if (SessionHelper.GetUser() == null)
            //Without a signed-in user, InitSession sends the visitor to sign in
            SessionHelper.InitSession(userId);

        // The server id and tab 0 are stored on every request, postbacks included, so the session
        // tracks the server this page is showing.
        SessionHelper.SaveSqlServerId(sqlServerId);
        SessionHelper.SaveSelectedTabIndex(0);

        // On postback the lists keep their items from view state, so they are filled only on the
        // first load.
        if (IsPostBack)
            return;

        SessionHelper.SaveSqlServerId(sqlServerId);
        if (String.IsNullOrEmpty(sqlServerId))
            {
            panMain.Visible = false;
            return;
            }
        InitializeSettings();
        }
    #endregion

    #region -> Controls Events
    /// <summary>
    /// Saves with errors shown through the master page, then asks ucFeeds to list its feeds again.
    /// </summary>
    protected void SavePreferences_Click(object sender, EventArgs e)
        {
        SavePreferences(userId, sqlServerId, true);
        this.ucFeeds.GetFeeds();

        }
    #endregion
    #endregion

    #region Interface Methods
    /// <summary>
    /// Returns true when the server is an agent server, when the new settings equal the stored
    /// ones, or after a successful save. Returns false when the servers can't be resolved or
    /// validation fails. The equality test runs before validation, so unchanged settings are
    /// accepted even if the form would fail ValidateEntry.
    /// </summary>
    internal Boolean SavePreferences(String userId, String sqlServerId, Boolean displayErrors)
        {
        this.userId = userId;
        this.sqlServerId = sqlServerId;

        InitializeServers();

        if (sqlServer != null && sqlServer.IsAgentServer())
            return true;
        if (jobServer != null && uProfile != null)
            {
            ConfigurationInfo newConfig = GetConfig();
            if (newConfig != null && newConfig.Equals(jobServer.ServerConfiguration))
                return true;

            String strValidation = ValidateEntry();
            if (strValidation != "")
                {
                if (displayErrors)
                    Master.ProcessError = strValidation;
                return false;
                }
            jobServer.ServerConfiguration = newConfig;
            uProfile.Save();

            SessionHelper.SaveUserProfile(uProfile);
            // Clears the pattern box when "Any name" is selected, matching the empty pattern that
            // GetConfig stored.
            if (lstNamingRule.SelectedIndex == 0)
                txtNamingPattern.Text = "";

            return true;
            }
        return false;
        }
    #endregion
    }
