/*
 * Describes a user-defined SQL query that DynamicQueryFeed runs and renders. Also keeps the list
 * of such queries, with lookups by server and by id, matched through CompareHelper.Compare.
 */
using System;
using System.Collections.Generic;
using mibeDex.RssReporter.Utils;

namespace mibeDex.RssReporter
    {
    public class DynamicQuery
        {
        #region Properties
        public String QueryId { get; internal set; }
        public String Name { get; set; }
        public String Description { get; set; }
        public String Definition { get; set; }
        public SQLDatabase Database { get; set; }
        public Int32 MaxRecords { get; set; }
        public Int32 DisplayFlag { get; set; }
        public String TitleField { get; set; }
        public String TitleLinkField { get; set; }
        public Boolean IncludeFieldNames { get; set; }
        #endregion

        #region Methods
        public DynamicQuery(SQLDatabase database, String definition)
            {
            // Each new instance gets a fresh GUID, which the feed URL carries as queryid and
            // GetElementById looks up.
            QueryId = Guid.NewGuid().ToString();
            Database = database;
            Definition = definition;
            // -1 means no row limit.
            MaxRecords = -1;
            // DynamicQueryFeed divides by this to place line breaks, so it must stay above zero; 1
            // puts one column per line.
            DisplayFlag = 1;
            IncludeFieldNames = true;
            }
        #endregion
        }

    public class QueryContainer
        {
        #region Properties
        public List<DynamicQuery> Queries { get; private set; } = new List<DynamicQuery>();
        #endregion

        #region Methods
        public List<DynamicQuery> GetQueries(String serverId)
            {
            // Keeps the queries whose database belongs to the given server; gives an empty list
            // when none does.
            return Queries.FindAll(query => CompareHelper.Compare(query.Database.Server.ServerId, serverId) == 0);
            }

        public DynamicQuery GetElementById(String queryId)
            {
            // Gives the first query with this id, or null.
            return Queries.Find(query => CompareHelper.Compare(query.QueryId, queryId) == 0);
            }

        public Boolean Remove(DynamicQuery query)
            {
            return Queries.Remove(query);
            }
        #endregion
        }
    }
