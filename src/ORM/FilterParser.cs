/*
 * Rewrites filter text written against entity properties into SQL fragments. Both
 * EnsureFilterAvailable overloads look for terms of the form Type.Property.Contains(arg) that lie
 * outside quoted literals. Each such term becomes arg [NOT] IN (subquery): the subquery SQL comes
 * from the QueryParser passed in, and any subset filter is appended as that subquery's WHERE
 * clause. ConvertPropertyToColumn turns this.Property and TypeName.Property references into column
 * identifiers and turns the operators !=, ==, && and || into their SQL forms, doing each
 * substitution through ReplaceProperties. The operator tables are filled once by the static
 * constructor and only read afterwards.
 */
using System;
using System.Collections;
using System.Reflection;

namespace Grove.ORM
{
    /// <summary>
    /// Pairs an entity type with an optional filter in property syntax; the first
    /// EnsureFilterAvailable overload converts a non-empty Filter with ConvertPropertyToColumn and
    /// adds it as the WHERE clause of that type's subquery.
    /// </summary>
    internal struct Subset
    {
        internal Type Type;
        internal string Filter;

        public Subset(Type type, string filter)
        {
            this.Type = type;
            this.Filter = filter;
        }

        /// <summary>
        /// An empty filter yields a subquery without a WHERE clause, because EnsureFilterAvailable
        /// skips null and empty filters.
        /// </summary>
        public Subset(Type type)
            : this(type, string.Empty)
        {
        }
    }

    internal class FilterParser
    {
        /// <summary>
        /// Builds two parallel arrays: ConvertPropertyToColumn replaces keywords[i] with
        /// sqlkeys[i], so both must keep the same length and matching positions, e.g. index 0 maps
        /// != to &lt;&gt;.
        /// </summary>
        static FilterParser()
        {
            keywords = new string[4];
            keywords[0] = "!=";	// NOT Equals
            keywords[1] = "==";// Equal
            keywords[2] = "&&";// AND
            keywords[3] = "||";// OR

            sqlkeys = new string[4];
            sqlkeys[0] = "<>";
            sqlkeys[1] = "=";
            sqlkeys[2] = "AND";
            sqlkeys[3] = "OR";
        }

        /// <summary>
        /// Private: the class is used only through its static members.
        /// </summary>
        private FilterParser()
        {
        }

        /// <summary>
        /// Walks every subset type and every column of its TypeInfo, finds
        /// TypeName.Property.Contains in the filter and rewrites each unquoted hit into an IN
        /// subquery. The subquery is taken from GetRelationQueryString or GetSingleQueryString,
        /// depending on the subset type's table attribute. The rewritten filter is returned.
        /// </summary>
        public static string EnsureFilterAvailable(string filter, ArrayList subsets, QueryParser parser)
        {
            foreach (Subset subset in subsets)
            {
                string subsetProperty = "";
                TypeInfo typeInfo = new TypeInfo(subset.Type);
                foreach (ColumnInfo ci in typeInfo.Columns)
                {
                    Type objType = subset.Type;
                    // Reset for each column, so every column starts from the raw subset filter;
                    // within one column the converted text is reused by later matches.
                    string originalSubsetFilter = subset.Filter;

                    subsetProperty = objType.Name + "." + ci.PropertyName;

                    int start = 0;
                    while (start >= 0 && start < filter.Length)
                    {
                        string findstr = subsetProperty + ".Contains";

                        start = filter.IndexOf(findstr, start);
                        if (start < 0)
                            break;
                        start += findstr.Length;

                        // Counts single quotes from the end of the match to the end of the filter;
                        // an odd count means the match sits inside a quoted literal and is left
                        // alone. In Name == 'Order.Id.Contains(x)' one quote follows the match, so
                        // nothing is rewritten.
                        int s = start;
                        int count = 0;
                        while (s >= 0 && s < filter.Length)
                        {
                            s = filter.IndexOf("'", s);
                            if (s < 0)
                                break;

                            s++;
                            count++;
                        }

                        if (count % 2 == 0)
                        {
                            string cmdText = "";
                            if (parser.ValidateIsRelationQuery(objType))
                                cmdText = parser.GetRelationQueryString(objType, ci.PropertyName);
                            else
                                cmdText = parser.GetSingleQueryString(objType, ci.PropertyName);

                            // haveNot is true when the term is not negated. A preceding ! is
                            // overwritten with a space instead of removed, so the offsets held in
                            // start stay valid.
                            bool haveNot = true;

                            if ((start - findstr.Length) > 0 && filter.Substring(start - findstr.Length - 1, 1) == "!")
                            {
                                haveNot = false;
                                filter = filter.Remove(start - findstr.Length - 1, 1);
                                filter = filter.Insert(start - findstr.Length - 1, " ");
                            }

                            // Only a term followed directly by ( is rewritten; the argument runs
                            // to the first ) after it.
                            if (filter.Substring(start, 1) == "(")
                            {
                                int end = filter.IndexOf(")", start + 1);
                                if (end >= 0)
                                {
                                    string sql = filter.Substring(start + 1, end - start - 1);
                                    // Removes from the first character of the type name through
                                    // the closing ), so the whole Contains term disappears.
                                    filter = filter.Remove(start - findstr.Length, end - (start - findstr.Length) + 1);
                                    cmdText = " IN (" + cmdText + ")";
                                    if (!haveNot)
                                        cmdText = cmdText.Insert(0, " NOT");
                                    //assemble filter 
                                    if (originalSubsetFilter != null && originalSubsetFilter != "")
                                    {
                                        originalSubsetFilter = ConvertPropertyToColumn(objType, originalSubsetFilter);
                                        // Inserted just before the final ) so the WHERE clause
                                        // belongs to the subquery: IN (SELECT ... WHERE cond).
                                        cmdText = cmdText.Insert(cmdText.Length - 1, " WHERE " + originalSubsetFilter);
                                    }
                                    // Example: for !Order.Id.Contains(this.OrderId), with a
                                    // single-table Order whose Id column is ID and Distinction
                                    // off, the filter becomes a space followed by this.OrderId NOT
                                    // IN (SELECT [ID] FROM [table] ).
                                    filter = filter.Insert(start - findstr.Length, sql + cmdText);
                                }
                            }
                        }
                    }
                }
            }

            return filter;
        }

        /// <summary>
        /// Works like the subset overload. Here each coll entry is text of the form Type.Property
        /// or Type.Property,filter, and collTypes holds that entry's type at the same index.
        /// </summary>
        public static string EnsureFilterAvailable(string filter, ArrayList coll, ArrayList collTypes, QueryParser parser)
        {
            for (int k = 0; k < coll.Count; k++)
            {
                string str = coll[k].ToString();
                int index = str.IndexOf(",");
                string subsetFilter = null;
                // A comma counts as the filter separator only at index 3 or later; otherwise the
                // whole entry, comma included, is the search text.
                if (index >= 3)
                {
                    subsetFilter = str.Substring(index + 1);
                    str = str.Substring(0, index);
                }
                Type objType = (Type)collTypes[k];
                // splits[1] is everything after the first dot; an entry without a dot leaves one
                // element, and reading splits[1] throws.
                string[] splits = str.Split(new char[] { '.' }, 2);

                int start = 0;
                while (start >= 0 && start < filter.Length)
                {
                    string findstr = str + ".Contains";

                    start = filter.IndexOf(findstr, start);
                    if (start < 0)
                        break;
                    string sql = "";
                    if (parser.ValidateIsRelationQuery(objType))
                        sql = parser.GetRelationQueryString(objType, splits[1]);
                    else
                        sql = parser.GetSingleQueryString(objType, splits[1]);
                    start += findstr.Length;

                    int s = start;
                    int count = 0;
                    while (s >= 0 && s < filter.Length)
                    {
                        s = filter.IndexOf("'", s);
                        if (s < 0)
                            break;

                        s++;
                        count++;
                    }

                    if (count % 2 == 0)
                    {
                        bool haveNot = true;

                        if ((start - findstr.Length) > 0 && filter.Substring(start - findstr.Length - 1, 1) == "!")
                        {
                            haveNot = false;
                            filter = filter.Remove(start - findstr.Length - 1, 1);
                            filter = filter.Insert(start - findstr.Length - 1, " ");
                        }

                        if (filter.Substring(start, 1) == "(")
                        {
                            int end = filter.IndexOf(")", start + 1);
                            if (end >= 0)
                            {
                                string key = filter.Substring(start + 1, end - start - 1);
                                filter = filter.Remove(start - findstr.Length, end - (start - findstr.Length) + 1);
                                sql = " IN (" + sql + ")";
                                if (!haveNot)
                                    sql = sql.Insert(0, " NOT");
                                //assemble filter 
                                if (subsetFilter != null && subsetFilter != "")
                                {
                                    // The converted text replaces subsetFilter, so later hits for
                                    // this entry reuse it.
                                    subsetFilter = ConvertPropertyToColumn(objType, subsetFilter);
                                    sql = sql.Insert(sql.Length - 1, " WHERE " + subsetFilter);
                                }
                                filter = filter.Insert(start - findstr.Length, key + sql);
                            }
                        }
                    }
                }
            }
            return filter;
        }

        /// <summary>
        /// Replaces this.Prop and TypeName.Prop, for each public instance property carrying a
        /// BaseFieldAttribute, with the identifier SqlEntityParser.ValidateSqlIdentifier returns,
        /// then swaps the operators. Example: this.Age &gt;= 18 &amp;&amp; this.Name != 'x' becomes
        /// col &gt;= 18 AND col2 &lt;&gt; 'x'.
        /// </summary>
        public static string ConvertPropertyToColumn(Type objType, string filter)
        {
            PropertyInfo[] infos = objType.GetProperties(BindingFlags.Instance | BindingFlags.Public);
            for (int j = 0; j < infos.Length; j++)
            {
                BaseFieldAttribute[] attr = (BaseFieldAttribute[])infos[j].GetCustomAttributes(typeof(BaseFieldAttribute), true);
                if (attr.Length > 0)
                {
                    string prop = "this." + infos[j].Name;
                    string prop2 = objType.Name + "." + infos[j].Name;
                    string col = "";
                    // With a TableName the identifier is built from Table.Column; otherwise it is
                    // built from the column alone.
                    if (attr[0].TableName != null)
                        col = SqlEntityParser.ValidateSqlIdentifier(attr[0].TableName + "." + attr[0].ColumnName);
                    else
                        col = SqlEntityParser.ValidateSqlIdentifier(attr[0].ColumnName);
                    // A null or empty identifier leaves that property's text unchanged.
                    if (col != null && col != "")
                    {
                        filter = ReplaceProperties(filter, prop, col);
                        filter = ReplaceProperties(filter, prop2, col);
                    }
                }
            }

            for (int i = 0; i < keywords.Length; i++)
                filter = ReplaceProperties(filter, keywords[i], sqlkeys[i]);

            return filter;
        }

        /// <summary>
        /// Replaces every occurrence of propertyName that lies outside quoted literals, judged by
        /// the same odd/even quote count used above, and is not followed by a name character.
        /// </summary>
        private static string ReplaceProperties(string filter, string propertyName, string fieldName)
        {
            int start = 0;
            while (start >= 0 && start < filter.Length)
            {
                start = filter.IndexOf(propertyName, start);
                if (start < 0)
                    break;
                start += propertyName.Length;

                int s = start;
                int count = 0;
                while (s >= 0 && s < filter.Length)
                {
                    s = filter.IndexOf("'", s);
                    if (s < 0)
                        break;

                    s++;
                    count++;
                }

                // A match followed by a letter, digit or underscore is the start of a longer name.
                if (count % 2 == 0 && !(start < filter.Length && IsNamePart(propertyName[propertyName.Length - 1]) && IsNamePart(filter[start])))
                {
                    // Example: replacing this.Name skips this.NameFull because F follows the
                    // match; only the character after the match is tested. Operators end in
                    // non-name characters, so they are replaced wherever they are unquoted.
                    filter = filter.Remove(start - propertyName.Length, propertyName.Length);
                    filter = filter.Insert(start - propertyName.Length, fieldName);
                }
            }
            return filter;
        }

        private static bool IsNamePart(char c)
        {
            return char.IsLetterOrDigit(c) || c == '_';
        }

        /// <summary>
        /// Parallel operator tables filled by the static constructor; index i of one maps to index
        /// i of the other.
        /// </summary>
        private static string[] keywords;
        private static string[] sqlkeys;
    }
}
