/*
 * Builds SELECT statements for entity types mapped by DataTable or RelationTable attributes and
 * caches them. The constructor fixes whether the parser's own type is a relation query and
 * collects its mapped columns. GetSingleBaseSQLString produces a select list and FROM clause for
 * one table; GetRelationBaseSQLString adds JOIN clauses assembled from per-property relation
 * attributes. GetSingleQueryString and GetRelationQueryString wrap these with a static cache
 * shared by all instances. Its key combines candidate expressions, candidate and coll counts,
 * Distinction, the type and the property. When Candidates is filled and no property is named, it
 * replaces the default column list after ConvertCandidateString turns aggregate suffixes into SQL
 * functions.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using System.Text;

namespace Grove.ORM
{
    /// <summary>
    /// this class provides methods to parse valid sql-command-string. 
    /// </summary>
    internal class QueryParser
    {
        #region Property

        private Type _objType;
        private ArrayList _columns;
        /// <summary>
        /// Fixed in the constructor from the parser's own type; GetBaseQueryString and
        /// GetQueryString dispatch on it rather than on their objType argument.
        /// </summary>
        private bool _isRelationQuery;

        public ArrayList Columns
        {
            get { return _columns; }
        }

        /// <summary>
        /// get the TableType map to database
        /// </summary>
        public Type ObjectType
        {
            get { return _objType; }
        }

        /// <summary>
        /// if the query in the relation table,then true,else false
        /// </summary>
        public bool IsRelationQuery
        {
            get { return _isRelationQuery; }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// initial a new instance of QueryParser
        /// </summary>
        /// <param name="objType">the type mapping the database table</param>
        public QueryParser(Type objType)
        {
            // ValidateIsRelationQuery throws when objType has neither table attribute, so no
            // parser is built for an unmapped type.
            _objType = objType;
            _columns = new ArrayList();

            // if the is relation query
            _isRelationQuery = ValidateIsRelationQuery(objType);

            //next to get all column
            BuildColumns();
        }

        /// <summary>
        /// validat the type is relation query or not
        /// </summary>
        /// <param name="objType">the type mapping the database table</param>
        public bool ValidateIsRelationQuery(Type objType)
        {
            // Returns false for a DataTable attribute even if RelationTable is also present, true
            // for RelationTable alone, and throws otherwise; inherited attributes count.
            DataTableAttribute[] tableAttr = (DataTableAttribute[])objType.GetCustomAttributes(typeof(DataTableAttribute), true);
            RelationTableAttribute[] relaAttr = (RelationTableAttribute[])objType.GetCustomAttributes(typeof(RelationTableAttribute), true);
            if (tableAttr.Length > 0)
                return false;
            else if (relaAttr.Length > 0)
                return true;
            else
                throw ExceptionManager.Entity_UndefineTableAttribute("entity[" + objType.ToString() + "] undefined DataTable or RelationTable Attribute");
        }

        /// <summary>
        /// build the column collection
        /// </summary>
        private void BuildColumns()
        {
            // Adds one ColumnInfo per public instance property that has a BaseFieldAttribute,
            // using only the first such attribute.
            if (IsRelationQuery)
            {
                PropertyInfo[] propertyInfos = ObjectType.GetProperties(BindingFlags.Instance | BindingFlags.Public);
                for (int i = 0; i < propertyInfos.Length; i++)
                {
                    BaseFieldAttribute[] fieldAttr = (BaseFieldAttribute[])propertyInfos[i].GetCustomAttributes(typeof(BaseFieldAttribute), true);

                    if (fieldAttr.Length > 0)
                        Columns.Add(new ColumnInfo(fieldAttr[0].ColumnName, fieldAttr[0].TableName, propertyInfos[i].PropertyType, propertyInfos[i].Name));
                }
            }
            else
            {
                PropertyInfo[] propertyInfos = ObjectType.GetProperties(BindingFlags.Instance | BindingFlags.Public);
                for (int i = 0; i < propertyInfos.Length; i++)
                {
                    BaseFieldAttribute[] fieldAttr = (BaseFieldAttribute[])propertyInfos[i].GetCustomAttributes(typeof(BaseFieldAttribute), true);

                    if (fieldAttr.Length > 0)
                        Columns.Add(new ColumnInfo(fieldAttr[0].ColumnName, fieldAttr[0].TableName, propertyInfos[i].PropertyType, propertyInfos[i].Name));
                }
            }
        }

        #endregion

        #region Public Property

        /// <summary>
        /// Only its Count is read here, as part of each cache key.
        /// </summary>
        public ArrayList Coll
        {
            get { return _coll; }
        }

        /// <summary>
        /// Select expressions in property syntax; when non-empty and no property is asked for, they
        /// replace the default column list.
        /// </summary>
        public ArrayList Candidates
        {
            get { return _candidates; }
        }

        /// <summary>
        /// Adds DISTINCT to generated SQL and is part of the cache key, so toggling it yields a
        /// separate cache entry.
        /// </summary>
        public bool Distinction
        {
            get { return _distinction; }
            set { _distinction = value; }
        }

        /// <summary>
        /// Static and synchronized, so every QueryParser instance reads and writes the same table.
        /// </summary>
        public Hashtable QueryCache
        {
            get { return _queryCache; }
        }

        #endregion

        #region Public Method

        public static Hashtable GetQueryCache()
        {
            return _queryCache;
        }

        /// <summary>
        /// Rewrites each candidate ending in .size(), .sum(), .max(), .min() or .avg(), matched
        /// case-insensitively, into COUNT, SUM, MAX, MIN or AVG around the remaining text,
        /// replacing the entry in Candidates. Only the first suffix found in that order is
        /// converted, and a suffix at index 0 is not.
        /// </summary>
        protected void ConvertCandidateString()
        {
            for (int i = 0; i < this.Candidates.Count; i++)
            {
                string str = this.Candidates[i].ToString();

                int start = str.ToLower().IndexOf(".size()");
                if (start > 0)
                {
                    // Example: this.Id.Size() lowered finds .size() at 7; removing 7 characters
                    // there leaves this.Id, giving COUNT(this.Id).
                    str = "COUNT(" + str.Remove(start, 7) + ")";
                    this.Candidates[i] = str;
                    continue;
                }

                start = str.ToLower().IndexOf(".sum()");
                if (start > 0)
                {
                    str = "SUM(" + str.Remove(start, 6) + ")";
                    this.Candidates[i] = str;
                    continue;
                }

                start = str.ToLower().IndexOf(".max()");
                if (start > 0)
                {
                    str = "MAX(" + str.Remove(start, 6) + ")";
                    this.Candidates[i] = str;
                    continue;
                }

                start = str.ToLower().IndexOf(".min()");
                if (start > 0)
                {
                    str = "MIN(" + str.Remove(start, 6) + ")";
                    this.Candidates[i] = str;
                    continue;
                }

                start = str.ToLower().IndexOf(".avg()");
                if (start > 0)
                {
                    str = "AVG(" + str.Remove(start, 6) + ")";
                    this.Candidates[i] = str;
                    continue;
                }
            }
        }

        /// <summary>
        /// Candidates joined with a trailing comma, e.g. a,b, computed on first use and then kept
        /// even if Candidates later changes. With no candidates it stays null and adds nothing to a
        /// key.
        /// </summary>
        protected string CandidateKeys
        {
            get
            {
                if (_candidateKeys == null)
                {
                    for (int i = 0; i < this.Candidates.Count; i++)
                        _candidateKeys += this.Candidates[i].ToString() + ",";
                }
                return _candidateKeys;
            }
        }

        /// <summary>
        /// Builds SELECT [DISTINCT] columns FROM [table] for a DataTable type. With candidates and
        /// a null property, the converted candidates form the list. With a non-empty property, only
        /// that property's column is selected. Otherwise every mapped column is listed, aliased to
        /// the property name when the names differ.
        /// </summary>
        public string GetSingleBaseSQLString(Type objType, string property)
        {
            DataTableAttribute[] tableAttr = (DataTableAttribute[])objType.GetCustomAttributes(typeof(DataTableAttribute), true);
            PropertyInfo[] propertyInfos = objType.GetProperties(BindingFlags.Instance | BindingFlags.Public);

            StringBuilder builder = new StringBuilder("SELECT ");
            if (Distinction)
                builder.Append("DISTINCT ");

            // An empty-string property falls through to the all-columns branch, as does a null
            // property with no candidates.
            if (Candidates.Count >= 1 && property == null)
            {
                ConvertCandidateString();
                string filter = "";
                for (int i = 0; i < this.Candidates.Count; i++) filter += this.Candidates[i].ToString() + ",";
                filter = FilterParser.ConvertPropertyToColumn(objType, filter);
                builder.Append(filter);
                // Drops the trailing comma left by the join loop.
                builder.Remove(builder.Length - 1, 1);
            }
            else
            {
                for (int i = 0; i < propertyInfos.Length; i++)
                {
                    BaseFieldAttribute[] fieldAttr = (BaseFieldAttribute[])propertyInfos[i].GetCustomAttributes(typeof(BaseFieldAttribute), true);

                    if (fieldAttr.Length > 0)
                        if (property != null && property != "")
                        {
                            if (propertyInfos[i].Name == property)
                            {
                                builder.Append("[");
                                builder.Append(fieldAttr[0].ColumnName);//property
                                builder.Append("],");
                                break;
                            }
                        }
                        else
                        {
                            // Example: properties Id mapped to ID and Name mapped to Name give
                            // [ID] AS [Id],[Name], and the final comma is removed below.
                            builder.Append("[" + fieldAttr[0].ColumnName + "]");
                            if (propertyInfos[i].Name != fieldAttr[0].ColumnName)
                                builder.Append(" AS [" + propertyInfos[i].Name + "]");
                            builder.Append(",");
                        }
                }
                builder.Remove(builder.Length - 1, 1);
            }
            builder.Append(" FROM [");
            // Reads the first DataTable attribute; a type without one fails here with an index
            // error.
            builder.Append(tableAttr[0].TableName);//table name
            builder.Append("] ");
            return builder.ToString();
        }

        /// <summary>
        /// Builds the SELECT for a RelationTable type. The select list comes from DataField
        /// attributes qualified as [table].[column], and FROM names the attribute's start table. It
        /// adds one JOIN per distinct pair of table alias and source alias found in RelationReflect
        /// attributes.
        /// </summary>
        public string GetRelationBaseSQLString(Type objType, string property)
        {
            RelationTableAttribute[] relaAttr = (RelationTableAttribute[])objType.GetCustomAttributes(typeof(RelationTableAttribute), true);
            // Aliases already placed in FROM or a JOIN; decides which side of each relation still
            // needs joining.
            ArrayList tables = new ArrayList();
            tables.Add(relaAttr[0].BeginWithTableAlias);
            StringBuilder builder = new StringBuilder("SELECT ");
            if (Distinction)
                builder.Append("DISTINCT ");
            StringBuilder relation = new StringBuilder();
            PropertyInfo[] propertyInfos = objType.GetProperties(BindingFlags.Instance | BindingFlags.Public);

            ArrayList relations = new ArrayList();
            // Stays true while more columns may be added. It turns false after the candidate list
            // is written on the first pass, or once the requested property is found, but relation
            // attributes keep being read for every property.
            bool isAll = true;

            for (int i = 0; i < propertyInfos.Length; i++)
            {
                if (isAll)
                    if (Candidates.Count >= 1 && property == null)
                    {
                        ConvertCandidateString();
                        string filter = "";
                        for (int j = 0; j < this.Candidates.Count; j++) filter += this.Candidates[j].ToString() + ",";
                        filter = FilterParser.ConvertPropertyToColumn(objType, filter);
                        builder.Append(filter);
                        isAll = false;
                    }
                    else
                    {

                        // Only DataField attributes declared directly on the property are read
                        // here, and the column is qualified by its table name.
                        DataFieldAttribute[] dataAttr = (DataFieldAttribute[])propertyInfos[i].GetCustomAttributes(typeof(DataFieldAttribute), false);
                        if (dataAttr.Length > 0)
                            if (property != null && property != "")
                            {
                                if (property == propertyInfos[i].Name)
                                {
                                    builder.Append("[" + dataAttr[0].TableName + "].[" + dataAttr[0].ColumnName + "],");
                                    isAll = false;
                                }
                            }
                            else
                            {
                                builder.Append("[" + dataAttr[0].TableName + "].[" + dataAttr[0].ColumnName + "]");
                                if (propertyInfos[i].Name != dataAttr[0].ColumnName)
                                    builder.Append(" AS [" + propertyInfos[i].Name + "]");
                                builder.Append(",");
                            }
                    }
                //atts
                RelationReflectAttribute[] relationAttr = (RelationReflectAttribute[])propertyInfos[i].GetCustomAttributes(typeof(RelationReflectAttribute), false);
                RelationFieldAttribute[] fieldAttr = (RelationFieldAttribute[])propertyInfos[i].GetCustomAttributes(typeof(RelationFieldAttribute), false);
                // A property contributes to a join only with both a RelationReflect and a
                // RelationField attribute; properties sharing the same table alias and source
                // alias add conditions to one RelationDef instead of a new join.
                if (relationAttr.Length > 0 && fieldAttr.Length > 0)
                {
                    RelationDef def = null;
                    for (int l = 0; l < relations.Count; l++)
                    {
                        def = (RelationDef)relations[l];
                        if (def.TabelAlias == relationAttr[0].TableAlias && def.SourceTableAlias == relationAttr[0].SourceTableAlias)
                            break;
                        def = null;
                    }
                    if (def == null)
                    {
                        def = new RelationDef(relationAttr[0].TableName, relationAttr[0].SourceTableName);
                        def.TabelAlias = relationAttr[0].TableAlias;
                        def.SourceTableAlias = relationAttr[0].SourceTableAlias;
                        def.JoinType = TypeHelper.TableJOINTypeToString(relationAttr[0].JoinType);
                        relations.Add(def);
                    }
                    RelationDetail detail = new RelationDetail(fieldAttr[0].FieldName, fieldAttr[0].SourceFieldName);
                    detail.Compare = fieldAttr[0].Compare;
                    def.RelationDetails.Add(detail);
                }

            }
            // Removes the trailing comma of the select list.
            builder.Remove(builder.Length - 1, 1);
            // A missing start-table alias is set to the table name on the attribute object, and
            // FROM then omits the alias.
            if (relaAttr[0].BeginWithTableAlias == null)
                relaAttr[0].BeginWithTableAlias = relaAttr[0].BeginWithTable;
            if (relaAttr[0].BeginWithTable != relaAttr[0].BeginWithTableAlias)
                builder.Append(" FROM [" + relaAttr[0].BeginWithTable + "] [" + relaAttr[0].BeginWithTableAlias + "]");
            else
                builder.Append(" FROM [" + relaAttr[0].BeginWithTable + "]");
            tables.Add(relaAttr[0].BeginWithTableAlias);
            for (int k = 0; k < relations.Count; k++)
            {
                RelationDef def = (RelationDef)relations[k];
                relation.Append(" " + def.JoinType);
                // Joins the relation's table when its alias is new; when it is already present,
                // the source table is joined instead and its alias recorded.
                if (!tables.Contains(def.TabelAlias))
                {
                    relation.Append(" [" + def.TabelName + "]");
                    if (def.TabelName != def.TabelAlias)
                        relation.Append(" [" + def.TabelAlias + "]");
                    tables.Add(def.TabelAlias);//save tablealias
                }
                else
                {
                    relation.Append(" [" + def.SourceTableName + "]");
                    if (def.SourceTableName != def.SourceTableAlias)
                        relation.Append(" [" + def.SourceTableAlias + "]");
                    tables.Add(def.SourceTableAlias);//save sourcetablealias
                }
                // Each detail renders as [alias].[field] op [sourceAlias].[sourceField], with op
                // from TypeHelper; the conditions are joined by AND, and the five characters of
                // the final AND separator are cut.
                if (def.RelationDetails.Count > 0)
                {
                    relation.Append(" ON ");
                    for (int j = 0; j < def.RelationDetails.Count; j++)
                    {
                        RelationDetail detail = (RelationDetail)def.RelationDetails[j];
                        relation.Append("[" + def.TabelAlias + "].[" + detail.FieldName + "] ");
                        relation.Append(TypeHelper.CompareOptionToString(detail.Compare));
                        relation.Append(" [" + def.SourceTableAlias + "].[" + detail.SourceFieldName + "]");
                        relation.Append(" AND ");
                    }
                    relation.Remove(relation.Length - 5, 5);
                }
            }
            builder.Append(relation.ToString());
            return builder.ToString();
        }

        /// <summary>
        /// Dispatches on this parser's own type kind, not on objType, and bypasses the cache.
        /// </summary>
        public string GetBaseQueryString(Type objType, string property)
        {
            if (IsRelationQuery)
                return GetRelationBaseSQLString(objType, property);
            else
                return GetSingleBaseSQLString(objType, property);
        }

        /// <summary>
        /// Returns the relation SELECT for objType and property from the shared cache, building it
        /// on a miss. The property part is name-length, or 0-null for null, so null and an empty
        /// string get different keys.
        /// </summary>
        public string GetRelationQueryString(Type objType, string property)
        {
            string queryString = "";
            string key;
            string p;
            if (property != null)
                p = property + "-" + property.Length.ToString();
            else
                p = "0-null";
            // Example: no candidates, empty Coll, Distinction false, type Ns.Order and property Id
            // give RelationTableQuery:0:0:False:Ns.Order:(Id-2). Parsers whose key parts match
            // share one entry, whatever else differs.
            key = "RelationTableQuery:" + CandidateKeys + Candidates.Count + ":" + Coll.Count + ":" + Distinction + ":" + objType + ":(" + p + ")";
            if (!QueryCache.ContainsKey(key))
                QueryCache[key] = GetRelationBaseSQLString(objType, property);
            queryString = (string)QueryCache[key];

            return queryString;
        }

        /// <summary>
        /// Same as GetRelationQueryString for single-table types, under a DataTableQuery prefix, so
        /// the two kinds never share a key.
        /// </summary>
        public string GetSingleQueryString(Type objType, string property)
        {
            string queryString = "";
            string key;
            string p;
            if (property != null)
                p = property + "-" + property.Length.ToString();
            else
                p = "0-null";
            key = "DataTableQuery:" + CandidateKeys + Candidates.Count + ":" + Coll.Count + ":" + Distinction + ":" + objType + ":(" + p + ")";
            if (!QueryCache.ContainsKey(key))
                QueryCache[key] = GetSingleBaseSQLString(objType, property);
            queryString = (string)QueryCache[key];

            return queryString;
        }

        /// <summary>
        /// Chooses the cached builder by this parser's own type kind.
        /// </summary>
        public string GetQueryString(Type objType, string property)
        {
            if (IsRelationQuery)
                return GetRelationQueryString(objType, property);
            else
                return GetSingleQueryString(objType, property);
        }

        /// <summary>
        /// Static, so one table serves every parser and its entries outlive each instance.
        /// </summary>
        private static Hashtable _queryCache = Hashtable.Synchronized(new Hashtable());
        private ArrayList _candidates = new ArrayList();
        private ArrayList _coll = new ArrayList();
        private bool _distinction = false;
        /// <summary>
        /// Null until CandidateKeys first finds candidates.
        /// </summary>
        private string _candidateKeys = null;

        #endregion
    }
}
