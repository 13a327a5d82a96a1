/*
 * Holds the filters that decide which job runs a job feed shows, and stores them as one XML
 * element. The status and schedule rules are bit masks of the two flag enums. Each is tested with
 * a bitwise AND against the flag of a job or run. The naming rule picks one of several name tests.
 * FromXml starts from a default instance and then reads back the same six attributes that ToXml
 * writes.
 */
using System;
using System.Xml;

namespace mibeDex.RssReporter
    {
    /// <summary>
    /// Each member is its own bit, so a mask can select any mix of outcomes; 1|2|4 = 7 selects all
    /// three.
    /// </summary>
    [Flags]
    public enum JobStatusType : byte { Failed = 1, Succeeded = 2, Canceled = 4 }

    [Flags]
    public enum ScheduleType : byte { Daily = 1, Weekly = 2, Monthly = 4, OneTime = 8, WithNoSchedule = 16 }

    /// <summary>
    /// Saved as its byte value in the namingRule attribute, so changing a member's number changes
    /// how saved files are read.
    /// </summary>
    public enum NamingRuleType : byte { None = 0, Equals = 1, Compare = 2, ServerExpression = 3, RegEx = 4 }

    public class FlagRule
        {
        /// <summary>
        /// A bit mask of JobStatusType or ScheduleType values, depending on which rule holds it.
        /// </summary>
        public Byte RuleTypeFlag { get; set; }
        }

    public class NamingRule
        {
        public NamingRuleType RuleType { get; set; }
        public String RulePattern { get; set; }
        }

    public class ConfigurationInfo
        {
        #region Xml-Node-Attributes
        internal const String NodeConfiguration = "Configuration";
        private const String AttrStatus = "status";
        private const String AttrSchedule = "schedule";
        private const String AttrNamingRule = "namingRule";
        private const String AttrNamingPattern = "namingPattern";
        private const String AttrStepCommand = "stepCommand";
        private const String AttrMaxHistory = "maxHistory";
        #endregion

        #region Properties
        public FlagRule ExecutionRule { get; private set; }
        public FlagRule ScheduleRule { get; private set; }
        public NamingRule NamingRule { get; private set; }
        public Boolean DisplayStepCommand { get; set; }
        public Int32 MaxHistoryRecords { get; set; }
        #endregion

        #region Methods
        public ConfigurationInfo()
            {
            ExecutionRule = new FlagRule { RuleTypeFlag = (Byte)(JobStatusType.Failed | JobStatusType.Succeeded | JobStatusType.Canceled) };
            // 31 = 1|2|4|8|16, every ScheduleType flag, so by default no job is dropped for its
            // schedule.
            ScheduleRule = new FlagRule { RuleTypeFlag = 31 };
            NamingRule = new NamingRule { RuleType = NamingRuleType.None, RulePattern = "" };
            // Caps how many past runs each job shows in the history feed.
            MaxHistoryRecords = 10;
            }

        public override Boolean Equals(Object obj)
            {
            ConfigurationInfo other = obj as ConfigurationInfo;
            // Compares member values rather than references, so two configurations loaded
            // separately with the same settings are equal.
            return other != null && other.ExecutionRule.RuleTypeFlag == ExecutionRule.RuleTypeFlag
                && other.ScheduleRule.RuleTypeFlag == ScheduleRule.RuleTypeFlag
                && other.NamingRule.RuleType == NamingRule.RuleType && other.NamingRule.RulePattern == NamingRule.RulePattern
                && other.DisplayStepCommand == DisplayStepCommand && other.MaxHistoryRecords == MaxHistoryRecords;
            }

        public override Int32 GetHashCode()
            {
            // Puts the two masks and the history cap in separate bit lanes and leaves the rest
            // out, which still keeps equal objects hashing alike. Example: status 7, schedule 31,
            // max 10 gives 7 ^ 7936 ^ 655360 = 663303.
            return ExecutionRule.RuleTypeFlag ^ (ScheduleRule.RuleTypeFlag << 8) ^ (MaxHistoryRecords << 16);
            }

        internal XmlElement ToXml(XmlDocument doc)
            {
            XmlElement node = doc.CreateElement(NodeConfiguration);
            node.SetAttribute(AttrStatus, ExecutionRule.RuleTypeFlag.ToString());
            node.SetAttribute(AttrSchedule, ScheduleRule.RuleTypeFlag.ToString());
            node.SetAttribute(AttrNamingRule, ((Byte)NamingRule.RuleType).ToString());
            node.SetAttribute(AttrNamingPattern, NamingRule.RulePattern);
            // Booleans are written as "True" or "False", which Boolean.Parse in FromXml reads
            // back.
            node.SetAttribute(AttrStepCommand, DisplayStepCommand.ToString());
            node.SetAttribute(AttrMaxHistory, MaxHistoryRecords.ToString());
            return node;
            }

        internal static ConfigurationInfo FromXml(XmlElement node)
            {
            // Gives null rather than a default instance, so the caller can choose its own
            // fallback.
            if (node == null)
                return null;
            ConfigurationInfo config = new ConfigurationInfo();
            // Byte.Parse throws on an attribute that is missing or not a number, so every
            // attribute that ToXml writes must be present.
            config.ExecutionRule.RuleTypeFlag = Byte.Parse(node.GetAttribute(AttrStatus));
            config.ScheduleRule.RuleTypeFlag = Byte.Parse(node.GetAttribute(AttrSchedule));
            config.NamingRule.RuleType = (NamingRuleType)Byte.Parse(node.GetAttribute(AttrNamingRule));
            config.NamingRule.RulePattern = node.GetAttribute(AttrNamingPattern);
            config.DisplayStepCommand = Boolean.Parse(node.GetAttribute(AttrStepCommand));
            config.MaxHistoryRecords = Int32.Parse(node.GetAttribute(AttrMaxHistory));
            return config;
            }
        #endregion
        }
    }
