/*
 * Builds the SQL Server Agent feed for one server: either one item per job with its last outcome,
 * or up to a set number of past runs per job. ReadItems takes the server's configuration or the
 * profile default and loads schedules from msdb into memory. When switched on it also loads step
 * commands and, for the history feed, run history. It then walks the jobs in name order and keeps
 * those whose schedule mask and name pass the configuration. AddRun applies the status mask and
 * formats a run, serving both modes by reading columns from a different start index.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text.RegularExpressions;
using System.Web;
using mibeDex.RssReporter.Utils;

namespace mibeDex.RssReporter
    {
    //The jobs feed (current status) or the job history feed of a SQL Server
    public class JobFeed : RssFeed
        {
        #region Constants
        /// <summary>
        /// LEFT JOIN keeps jobs that have no sysjobservers row; their outcome columns come back as
        /// DBNull. Columns 3 to 7 are read by AddRun from index 3.
        /// </summary>
        private const String SqlJobs = "SELECT j.job_id, j.name, j.description, s.last_run_outcome, s.last_run_date, s.last_run_time, s.last_run_duration, s.last_outcome_message FROM msdb.dbo.sysjobs j LEFT JOIN msdb.dbo.sysjobservers s ON s.job_id = j.job_id";
        /// <summary>
        /// One row per schedule, so a job with several schedules appears several times.
        /// </summary>
        private const String SqlSchedules = "SELECT js.job_id, sc.freq_type FROM msdb.dbo.sysjobschedules js INNER JOIN msdb.dbo.sysschedules sc ON sc.schedule_id = js.schedule_id";
        private const String SqlSteps = "SELECT job_id, step_id, step_name, command FROM msdb.dbo.sysjobsteps ORDER BY step_id";
        /// <summary>
        /// Only step_id 0 rows, the job outcome rows, are read. They come newest first, so the
        /// per-job cap keeps the latest runs. Columns 1 to 5 match AddRun from index 1.
        /// </summary>
        private const String SqlHistory = "SELECT job_id, run_status, run_date, run_time, run_duration, message FROM msdb.dbo.sysjobhistory WHERE step_id = 0 ORDER BY run_date DESC, run_time DESC";
        #endregion

        #region Fields
        private readonly JobServer jobServer;
        private readonly Boolean history;
        #endregion

        #region Properties
        public override String Name
            {
            get { return history ? "SQL Server Agent job history" : "SQL Server Agent jobs"; }
            }

        public override String Description
            {
            get { return (history ? "Current and historical status of the jobs on " : "Current status of the jobs on ") + server.InstanceName; }
            }

        public override FeedCategory Category
            {
            get { return history ? FeedCategory.JobHistory : FeedCategory.Jobs; }
            }

        protected override String UrlParameters
            {
            get { return history ? "&feed=history" : "&feed=jobs"; }
            }
        #endregion

        #region Methods
        internal JobFeed(UserProfile profile, JobServer jobServer, Boolean history) : base(profile, jobServer.Server)
            {
            this.jobServer = jobServer;
            this.history = history;
            }

        private static Byte StatusFlag(Object outcome)
            {
            // DBNull becomes -1, which falls to the default and gives 0.
            switch (outcome is DBNull ? -1 : Convert.ToInt32(outcome))
                {
                case 0: return (Byte)JobStatusType.Failed;
                case 1: return (Byte)JobStatusType.Succeeded;
                case 3: return (Byte)JobStatusType.Canceled;
                // 0 shares no bit with any status mask, so such a job or run is never shown.
                default: return 0;
                }
            }

        private static Byte ScheduleFlag(Int32 frequency)
            {
            switch (frequency)
                {
                case 1: return (Byte)ScheduleType.OneTime;
                case 4: return (Byte)ScheduleType.Daily;
                case 8: return (Byte)ScheduleType.Weekly;
                case 16:
                case 32: return (Byte)ScheduleType.Monthly;
                // Other frequency codes give 0. A job whose schedules all map to 0 has mask 0 and
                // matches no schedule rule.
                default: return 0;
                }
            }

        private static Boolean NameMatches(NamingRule rule, String name)
            {
            switch (rule.RuleType)
                {
                case NamingRuleType.Equals: return CompareHelper.Compare(name, rule.RulePattern) == 0;
                // Compare means a case-insensitive substring test.
                case NamingRuleType.Compare: return name.IndexOf(rule.RulePattern, StringComparison.OrdinalIgnoreCase) >= 0;
                case NamingRuleType.RegEx: return Regex.IsMatch(name, rule.RulePattern);
                // None and ServerExpression accept every name here; ServerExpression is already
                // applied in SQL through LIKE.
                default: return true;
                }
            }

        private static Int32 ToInt32(Object value)
            {
            // DBNull becomes 0, so a job that never ran has date 0 and gets no run date.
            return value is DBNull ? 0 : Convert.ToInt32(value);
            }

        //Adds the item of one run (status, date yyyymmdd, time hhmmss, duration hhmmss, message from index) when its status is selected
        private Boolean AddRun(List<RssItem> items, ConfigurationInfo config, String jobId, String name, Object[] row, Int32 index, String steps)
            {
            // The return value tells whether an item was added, so the history loop counts only
            // runs it actually shows.
            Byte status = StatusFlag(row[index]);
            if ((status & config.ExecutionRule.RuleTypeFlag) == 0)
                return false;
            Int32 date = ToInt32(row[index + 1]), time = ToInt32(row[index + 2]), duration = ToInt32(row[index + 3]);
            DateTime? runDate = null;
            if (date > 0)
                runDate = new DateTime(date / 10000, date / 100 % 100, date % 100, time / 10000, time / 100 % 100, time % 100);
            String description = "Last run: " + (runDate.HasValue ? runDate.Value.ToString("yyyy-MM-dd HH:mm:ss") : "never")
                + "<br/>Duration: " + String.Format("{0:00}:{1:00}:{2:00}", duration / 10000, duration / 100 % 100, duration % 100)
                + "<br/>Message: " + HttpUtility.HtmlEncode(Convert.ToString(row[index + 4])) + steps;
            // The title shows the enum name of the status. The key jobId-date-time keeps one run's
            // guid distinct from another's.
            items.Add(NewItem(name + ": " + (JobStatusType)status, description, runDate, jobId + "-" + date + "-" + time));
            return true;
            }

        internal override void ReadItems(List<RssItem> items)
            {
            ConfigurationInfo config = jobServer.ServerConfiguration ?? profile.DefaultConfiguration;
            Boolean serverExpression = config.NamingRule.RuleType == NamingRuleType.ServerExpression;
            // A null database uses the connection's default; the msdb tables are named in full, so
            // they are reached either way.
            using (SqlConnection connection = Connect(null))
                {
                Dictionary<String, Byte> schedules = new Dictionary<String, Byte>();
                foreach (Object[] row in Read(connection, SqlSchedules, null, null))
                    {
                    Byte flag;
                    // TryGetValue leaves flag at 0 for a new job, and the OR merges all of a job's
                    // schedules: daily plus weekly gives 3.
                    schedules.TryGetValue(row[0].ToString(), out flag);
                    schedules[row[0].ToString()] = (Byte)(flag | ScheduleFlag(ToInt32(row[1])));
                    }
                Dictionary<String, String> steps = new Dictionary<String, String>();
                if (config.DisplayStepCommand)
                    {
                    foreach (Object[] row in Read(connection, SqlSteps, null, null))
                        {
                        String text;
                        // text is null for the first step, and concatenating null gives empty, so
                        // each step line starts with "<br/>" in step_id order.
                        steps.TryGetValue(row[0].ToString(), out text);
                        steps[row[0].ToString()] = text + "<br/>Step " + row[1] + " " + HttpUtility.HtmlEncode(row[2] + ": " + row[3]);
                        }
                    }
                // History is read once and scanned for every job, instead of once per job.
                List<Object[]> runs = history ? Read(connection, SqlHistory, null, null) : null;
                // With ServerExpression the pattern goes to LIKE as a parameter; otherwise the
                // statement has no parameter and returns all jobs.
                foreach (Object[] job in Read(connection, SqlJobs + (serverExpression ? " WHERE j.name LIKE @pattern" : "") + " ORDER BY j.name",
                    serverExpression ? "@pattern" : null, config.NamingRule.RulePattern))
                    {
                    String jobId = job[0].ToString(), name = job[1].ToString(), stepText;
                    Byte schedule;
                    // A job with no schedule rows gets the WithNoSchedule flag, so a rule can
                    // select or drop unscheduled jobs.
                    if (!schedules.TryGetValue(jobId, out schedule))
                        schedule = (Byte)ScheduleType.WithNoSchedule;
                    // With the default mask 31 every scheduled or unscheduled job passes; a mask
                    // of 2 keeps only weekly jobs.
                    if ((schedule & config.ScheduleRule.RuleTypeFlag) == 0 || !NameMatches(config.NamingRule, name))
                        continue;
                    steps.TryGetValue(jobId, out stepText);
                    if (!history)
                        {
                        AddRun(items, config, jobId, name, job, 3, stepText);
                        continue;
                        }
                    Int32 count = 0;
                    foreach (Object[] run in runs)
                        {
                        // The cap is checked first, and count rises only when AddRun added an
                        // item, so runs dropped for their status don't use up the quota. Since
                        // runs are newest first, a job shows its latest MaxHistoryRecords matching
                        // runs.
                        if (count < config.MaxHistoryRecords && run[0].ToString() == jobId && AddRun(items, config, jobId, name, run, 1, stepText))
                            count++;
                        }
                    }
                }
            }
        #endregion
        }
    }
