/*
 * Writes the parameterized SQL Server text for insert, update, delete and select from the column
 * lists of a TypeInfo. Each method returns an SQLCommand holding that text and, in most cases, an
 * ArrayList of parameters. Every parameter is named "@" plus the column's property name, is typed
 * through the parallel type tables, and starts with the value DBNull. TypeInfo later strips the
 * '@' to find the property or array slot that supplies the real value. Parameters are added in the
 * same order as their placeholders appear in the text, and every table and column name goes
 * through ValidateSqlIdentifier.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlTypes;
using System.Data.SqlClient;
using System.Text;

namespace Grove.ORM
{
    /// <summary>
    /// SqlEntityParser : Generate sqlstring from sqlparameterCombination 
    /// All Sqlstring is generated Here.
    /// </summary>
    internal class SqlEntityParser
    {
        #region Private Members

        /// <summary>
        /// Types, SqlTypes and DbTypes are parallel arrays of this length. A lookup finds an index
        /// in one array and reads the same index in another; for example, typeof(ushort) is at
        /// index 15, and DbTypes[15] is SqlDbType.Int.
        /// </summary>
        private const int nTypes = 19;

        /// <summary>
        /// decimal appears at both index 6 and index 18. Array.IndexOf returns the first match, so
        /// decimal maps to SqlDbType.Decimal. Index 18 is reached only from SqlMoney, which maps to
        /// Money and back to decimal.
        /// </summary>
        private static Type[] Types = new Type[nTypes] { typeof(bool) , 
            typeof(byte) , typeof(sbyte) , typeof(byte[]) , typeof(char) , typeof(DateTime) , typeof(decimal) , typeof(double) ,
            typeof(float) , typeof(Guid) , typeof(short) , typeof(int) , typeof(long) , typeof(object) , typeof(string) ,
            typeof(ushort) , typeof(uint) , typeof(ulong) , typeof(decimal)};

        /// <summary>
        /// SqlByte sits at indexes 1, 2 and 4, so a reverse lookup of SqlByte always lands on index
        /// 1, giving byte and TinyInt. Index 13 pairs object with SqlDbType.Variant.
        /// </summary>
        private static Type[] SqlTypes = new Type[nTypes] {typeof(SqlBoolean), typeof(SqlByte), typeof(SqlByte), typeof(SqlBinary),
            typeof(SqlByte), typeof(SqlDateTime), typeof(SqlDecimal), typeof(SqlDouble), typeof(SqlSingle), typeof(SqlGuid),
            typeof(SqlInt16), typeof(SqlInt32), typeof(SqlInt64), typeof(object) , typeof(SqlString), typeof(SqlInt16),
            typeof(SqlInt32), typeof(SqlInt64), typeof(SqlMoney)} ;

        private static SqlDbType[] DbTypes = new SqlDbType[nTypes] {SqlDbType.Bit, SqlDbType.TinyInt, SqlDbType.TinyInt,
            SqlDbType.Binary, SqlDbType.Char, SqlDbType.DateTime, SqlDbType.Decimal, SqlDbType.Float, SqlDbType.Real,
            SqlDbType.UniqueIdentifier, SqlDbType.SmallInt, SqlDbType.Int, SqlDbType.BigInt, SqlDbType.Variant, SqlDbType.NVarChar,
            SqlDbType.Int, SqlDbType.BigInt, SqlDbType.BigInt, SqlDbType.Money};


        #endregion
        #region A construtor and generic constructor are unnecessary
        /// <summary>
        /// Every member is static, so no instance is ever needed.
        /// </summary>
        private SqlEntityParser()
        {

        }
        #endregion

        #region The Sqlstring part about reflection and search, deletion, etc.
        public static SQLCommand BuildInsertCommand(TypeInfo typeInfo)
        {

            ArrayList parameters = new ArrayList();
            StringBuilder sqlString = new StringBuilder();
            StringBuilder sqlValueParameter = new StringBuilder(" VALUES ");


            sqlString.AppendFormat("{0}{1}{2}{3}{4}",
                "INSERT ", " INTO ", ValidateSqlIdentifier(typeInfo.DataSource), " ", "(");

            sqlValueParameter.Append("(");

            IDataParameter sqlparameter = null;
            int i = 0;
            foreach (ColumnInfo columnInfo in typeInfo.Columns)
            {
                // Auto-identity columns are skipped, and i counts only the columns actually
                // written. That way a comma goes between entries but never in front of the first
                // one.
                if (columnInfo.AutoIdentitiy == false)
                {
                    if (i > 0)
                    {
                        sqlString.Append(",");
                        sqlValueParameter.Append(",");
                    }
                    sqlString.Append(ValidateSqlIdentifier(columnInfo.ColumnName));

                    sqlparameter = CreateParameter(columnInfo);
                    sqlValueParameter.Append(sqlparameter.ParameterName);
                    parameters.Add(sqlparameter);
                    i++;
                }

            }
            sqlValueParameter.Append(")");
            sqlString.AppendFormat("{0}{1}", ")", sqlValueParameter.ToString());
            return new SQLCommand(sqlString.ToString(), parameters);
        }

        /// <summary>
        /// SET lists the non-key columns and WHERE joins the key columns with AND. SET parameters
        /// are added before key parameters, matching their order in the text.
        /// </summary>
        public static SQLCommand BuildUpdateCommand(TypeInfo typeInfo)
        {
            ArrayList parameters = new ArrayList();
            StringBuilder sqlString = new StringBuilder();

            sqlString.AppendFormat("{0}{1}{2}", "UPDATE ", ValidateSqlIdentifier(typeInfo.DataSource), " SET ");

            StringBuilder sqlWhere = new StringBuilder(" WHERE ");
            IDataParameter sqlparameter = null;

            int i = 0;
            foreach (ColumnInfo columnInfo in typeInfo.Columns)
            {
                // ArrayList.Contains uses Equals, and ColumnInfo does not override it, so this
                // test matches by reference. It works because TypeInfo puts the same ColumnInfo
                // instance into both Columns and PKColumns.
                if (!(typeInfo.PKColumns.Contains(columnInfo)))
                {
                    if (i > 0)
                        sqlString.Append(",");
                    sqlparameter = CreateParameter(columnInfo);
                    sqlString.AppendFormat("{0}{1}{2}", ValidateSqlIdentifier(columnInfo.ColumnName), "=", sqlparameter.ParameterName);
                    parameters.Add(sqlparameter);
                    i++;
                }
            }

            sqlparameter = null;
            i = 0;
            // If PKColumns is empty, the text ends with " WHERE " and has nothing after it.
            foreach (ColumnInfo columnInfo in typeInfo.PKColumns)
            {
                if (i > 0)
                    sqlWhere.Append(" AND ");
                sqlparameter = CreateParameter(columnInfo);
                sqlWhere.AppendFormat("{0}{1}{2}", ValidateSqlIdentifier(columnInfo.ColumnName), "=", sqlparameter.ParameterName);
                parameters.Add(sqlparameter);
                i++;
            }

            sqlString.AppendFormat("{0}{1}", "", sqlWhere.ToString());

            return new SQLCommand(sqlString.ToString(), parameters);
        }

        /// <summary>
        /// Every column goes into SET, including key and auto-identity columns. The WHERE clause is
        /// left empty, so the text ends with " WHERE ".
        /// </summary>
        public static SQLCommand BuildNonClauseUpdateCommand(TypeInfo typeInfo)
        {
            ArrayList parameters = new ArrayList();
            StringBuilder sqlString = new StringBuilder();

            sqlString.AppendFormat("{0}{1}{2}", "UPDATE ", ValidateSqlIdentifier(typeInfo.DataSource), " SET ");

            StringBuilder sqlWhere = new StringBuilder(" WHERE ");
            IDataParameter sqlparameter = null;

            int i = 0;
            foreach (ColumnInfo columnInfo in typeInfo.Columns)
            {

                if (i > 0)
                    sqlString.Append(",");

                sqlparameter = CreateParameter(columnInfo);
                sqlString.AppendFormat("{0}{1}{2}", ValidateSqlIdentifier(columnInfo.ColumnName), "=", sqlparameter.ParameterName);
                parameters.Add(sqlparameter);
                i++;

            }


            sqlString.AppendFormat("{0}{1}", "", sqlWhere.ToString());


            return new SQLCommand(sqlString.ToString(), parameters);
        }

        /// <summary>
        /// Each property name is turned into column text by FilterParser.ConvertPropertyToColumn,
        /// and the results are joined by commas with none after the last. No parameters or values
        /// are attached, and the text ends with " WHERE ".
        /// </summary>
        public static SQLCommand BuildCustomUpdateCommand(TypeInfo typeInfo, string[] properties)
        {      
            StringBuilder sqlString = new StringBuilder();
            sqlString.AppendFormat("{0}{1}{2}", "UPDATE ", ValidateSqlIdentifier(typeInfo.DataSource), " SET ");

            StringBuilder sqlWhere = new StringBuilder(" WHERE ");
            
            for (int i = 0; i < properties.Length; i++)
            {
                sqlString.Append(FilterParser.ConvertPropertyToColumn(typeInfo.Type, properties[i]));
                
                if (i < properties.Length - 1)
                    sqlString.Append(",");
            }

            sqlString.AppendFormat("{0}{1}", "", sqlWhere.ToString());
            return new SQLCommand(sqlString.ToString());
        }

        /// <summary>
        /// This removes rows matching every key column, combined with AND and bound to one
        /// parameter per key.
        /// </summary>
        public static SQLCommand BuildDeleteCommand(TypeInfo typeInfo)
        {

            ArrayList parameters = new ArrayList();
            StringBuilder sqlString = new StringBuilder();


            sqlString.AppendFormat("{0}{1}{2}{3}", "DELETE ", " FROM ", ValidateSqlIdentifier(typeInfo.DataSource), " WHERE ");

            IDataParameter sqlparameter = null;

            int i = 0;
            foreach (ColumnInfo columnInfo in typeInfo.PKColumns)
            {
                if (i > 0)
                    sqlString.Append(" AND ");
                sqlparameter = CreateParameter(columnInfo);
                sqlString.AppendFormat("{0}{1}{2}", ValidateSqlIdentifier(columnInfo.ColumnName), "=", sqlparameter.ParameterName);
                parameters.Add(sqlparameter);
                i++;

            }

            return new SQLCommand(sqlString.ToString(), parameters);
        }

        /// <summary>
        /// This works like BuildDeleteCommand but matches on the foreign-key columns.
        /// </summary>
        public static SQLCommand BuildDeleteByFKCommand(TypeInfo typeInfo)
        {
            ArrayList parameters = new ArrayList();
            StringBuilder sqlString = new StringBuilder();


            sqlString.AppendFormat("{0}{1}{2}{3}", "DELETE ", " FROM ", ValidateSqlIdentifier(typeInfo.DataSource), " WHERE "); 

            IDataParameter sqlparameter = null;

            int i = 0;
            foreach (ColumnInfo columnInfo in typeInfo.FKColumns)
            {
                if (i > 0)
                    sqlString.Append(" AND ");
                sqlparameter = CreateParameter(columnInfo);
                sqlString.AppendFormat("{0}{1}{2}", ValidateSqlIdentifier(columnInfo.ColumnName), "=", sqlparameter.ParameterName);
                parameters.Add(sqlparameter);
                i++;

            }

            return new SQLCommand(sqlString.ToString(), parameters);
        }

        /// <summary>
        /// The command has no parameters, and its text ends right after " WHERE ".
        /// </summary>
        public static SQLCommand BuildNonClauseDeleteCommand(TypeInfo typeInfo)
        {
            StringBuilder sqlString = new StringBuilder();


            sqlString.AppendFormat("{0}{1}{2}{3}", "DELETE ", " FROM ", ValidateSqlIdentifier(typeInfo.DataSource), " WHERE ");
            return new SQLCommand(sqlString.ToString());
        }

        public static SQLCommand BuildSelectCommand(TypeInfo typeInfo)
        {
            ArrayList parameters = new ArrayList();
            StringBuilder sqlString = new StringBuilder("SELECT ");
            StringBuilder sqlWhere = new StringBuilder(" WHERE ");
            foreach (ColumnInfo columnInfo in typeInfo.Columns)
            {
                sqlString.AppendFormat("{0}{1}", ValidateSqlIdentifier(columnInfo.ColumnName), ",");
            }
            // This drops the comma the loop leaves after the last column.
            sqlString.Remove(sqlString.Length - 1, 1);
            sqlString.AppendFormat("{0}{1}", " FROM ", ValidateSqlIdentifier(typeInfo.DataSource));

            IDataParameter sqlparameter = null;

            int i = 0;
            foreach (ColumnInfo columnInfo in typeInfo.PKColumns)
            {
                if (i > 0)
                    sqlWhere.Append(" AND ");
                sqlparameter = CreateParameter(columnInfo);
                sqlWhere.AppendFormat("{0}{1}{2}", ValidateSqlIdentifier(columnInfo.ColumnName), "=", sqlparameter.ParameterName);
                parameters.Add(sqlparameter);
                i++;

            }


            sqlString.AppendFormat("{0}{1}", "", sqlWhere.ToString());


            return new SQLCommand(sqlString.ToString(), parameters);
        }
        /// <summary>
        /// The select list is the same as in BuildSelectCommand, but the WHERE conditions come from
        /// the foreign-key columns.
        /// </summary>
        public static SQLCommand BuildSelectByFKCommand(TypeInfo typeInfo)
        {
            ArrayList parameters = new ArrayList();
            StringBuilder sqlString = new StringBuilder("SELECT ");
            StringBuilder sqlWhere = new StringBuilder(" WHERE ");
            foreach (ColumnInfo columnInfo in typeInfo.Columns)
            {
                sqlString.AppendFormat("{0}{1}", ValidateSqlIdentifier(columnInfo.ColumnName), ",");
            }
            sqlString.Remove(sqlString.Length - 1, 1);
            sqlString.AppendFormat("{0}{1}", " FROM ", ValidateSqlIdentifier(typeInfo.DataSource));

            SqlParameter sqlparameter = null;

            int i = 0;
            foreach (ColumnInfo columnInfo in typeInfo.FKColumns)
            {
                if (i > 0)
                    sqlWhere.Append(" AND ");
                sqlparameter = CreateParameter(columnInfo);
                sqlWhere.AppendFormat("{0}{1}{2}", ValidateSqlIdentifier(columnInfo.ColumnName), "=", sqlparameter.ParameterName);
                parameters.Add(sqlparameter);
                i++;

            }


            sqlString.AppendFormat("{0}{1}", "", sqlWhere.ToString());


            return new SQLCommand(sqlString.ToString(), parameters);
        }
        #endregion
        #region common methods

        /// <summary>
        /// The parameter is named from PropertyName, not ColumnName, so TypeInfo can map it back to
        /// the property. Its value stays DBNull until the caller assigns one.
        /// </summary>
        private static SqlParameter CreateParameter(ColumnInfo columnInfo)
        {
            SqlDbType paramSqlDbType = ToSqlDbType(columnInfo.ColumnType);
            SqlParameter param = new SqlParameter("@" + ValidateSqlParameter(columnInfo.PropertyName), paramSqlDbType);
            param.Value = DBNull.Value;
            return param;
        }

        //ValidateSqlParameter must do "identifier.Replace(' ', '_');" !!
        //if not it should leads to the sql parameter error on parametercombinewhere
        internal static string ValidateSqlParameter(string identifier)
        {
            // Apostrophes are replaced as well as spaces, so "Unit Price" becomes "Unit_Price" and
            // "O'Brien" becomes "O_Brien".
            identifier = identifier.Replace(' ', '_');
            identifier = identifier.Replace('\'', '_');
            return identifier;
        }


        /// <summary>
        /// Each ']' is doubled so it cannot close the bracket early; then every dot-separated part
        /// is bracketed. For example, "dbo.Order Items" becomes "[dbo].[Order Items]" and "a]b"
        /// becomes "[a]]b]". A name with no dot gets a single pair of brackets.
        /// </summary>
        internal static string ValidateSqlIdentifier(string identifier)
        {
            identifier = identifier.Replace("]", "]]");

            int SearchPointIndex = identifier.IndexOf(".");
            if (SearchPointIndex == -1)
                return "[" + identifier + "]";
            StringBuilder result = new StringBuilder();
            // Each pass moves the text before the first dot into result as "[part]." and keeps
            // what follows. The last part is bracketed after the loop.
            for (; SearchPointIndex > -1; SearchPointIndex = identifier.IndexOf("."))
            {
                result.AppendFormat("{0}{1}{2}{3}", "[", identifier.Substring(0, SearchPointIndex), "]", ".");
                identifier = identifier.Substring(SearchPointIndex + 1, identifier.Length - SearchPointIndex - 1);
            }
            return result.ToString() + "[" + identifier + "]";
        }

        /// <summary>
        /// This maps a SqlTypes type back to its CLR type, for example SqlInt32 to int.
        /// TypeHelper.GetSqlTypeConstructor uses it, and a type not in the table throws.
        /// </summary>
        internal static Type SqlTypeToObjectType(Type type)
        {
            int index = Array.IndexOf(SqlTypes, type);
            if (index >= 0)
                return Types[index];
            else
                throw ExceptionManager.Sql_CanNotInferDbType(type.FullName);
        }

        private static SqlDbType SqlTypeToSqlDbType(Type type)
        {
            int index = Array.IndexOf(SqlTypes, type);
            if (index >= 0)
                return DbTypes[index];
            else
                throw ExceptionManager.Sql_CanNotInferDbTypeFromSqlType(type.FullName);
        }

        /// <summary>
        /// An enum is reduced to its underlying type first, so an enum backed by int gives
        /// SqlDbType.Int. Types implementing INullable are looked up in the SqlTypes table and all
        /// others in Types. An unlisted type such as TimeSpan throws.
        /// </summary>
        internal static SqlDbType ToSqlDbType(Type type)
        {
            if (type.BaseType == typeof(Enum)) //check Enum Type
                type = Enum.GetUnderlyingType(type);

            if (TypeHelper.IsSqlType(type))
                return SqlTypeToSqlDbType(type);
            return ObjectTypeToSqlDbType(type);
        }


        private static SqlDbType ObjectTypeToSqlDbType(Type type)
        {
            int index = Array.IndexOf(Types, type);
            if (index >= 0)
                return DbTypes[index];
            else
                throw ExceptionManager.Sql_CanNotInferDbTypeFromType(type.FullName);
        }
        #endregion
    }
}
