/*
 * Reads the mapping attributes of one entity type in its constructor, producing the table name and
 * the lists of all, key and foreign-key columns. The command methods call SqlEntityParser for SQL
 * text and DBNull parameters, then fill each parameter's value. Those values come from the
 * entity's properties or from positional key arrays. The same ColumnInfo instances are shared
 * across Columns, PKColumns and FKColumns, and SqlEntityParser's membership tests depend on that
 * sharing.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Data;
using System.Data.SqlClient;
namespace Grove.ORM
{
    //Cacheing TypeInfoFuctionCall >> SqlParameter combination
    internal class TypeInfo
    {
        /// <summary>
        /// columns holds every mapped property. pkColumns and fkColumns hold subsets that reference
        /// the same ColumnInfo objects.
        /// </summary>
        private ArrayList columns;
        private ArrayList pkColumns;
        private ArrayList fkColumns;
        private Type objectType;
        private string dataSource;

        #region Constructor Method
        public TypeInfo(Type objType)
        {
            // objectType must be assigned before BuildColumns runs, because BuildColumns reads it
            // through the Type property.
            this.objectType = objType;
            this.BuildColumns();
        }

        private void BuildColumns()
        {
            columns = new ArrayList();
            pkColumns = new ArrayList();
            fkColumns = new ArrayList();

            object[] attributesResult;
            object[] relationAttributesResult;

            attributesResult = Type.GetCustomAttributes(typeof(DataTableAttribute), true);
            relationAttributesResult = Type.GetCustomAttributes(typeof(RelationTableAttribute), true);

            // When both attributes are present, DataTableAttribute wins. A type with neither
            // attribute throws.
            if (attributesResult.Length > 0)// obj with DataTableAttribute 
            {
                dataSource = ((DataTableAttribute)attributesResult[0]).TableName;
                PropertyInfo[] propertyInfos = Type.GetProperties(BindingFlags.Public | BindingFlags.Instance);

                for (int i = 0; i < propertyInfos.Length; i++) // in propertyinfo ,only the public properties which contains DataColumn will insert in Column collection
                {
                    object[] columnAttributes = propertyInfos[i].GetCustomAttributes(typeof(BaseFieldAttribute), true);
                    object[] keyAttributes = propertyInfos[i].GetCustomAttributes(typeof(KeyFieldAttribute), true);
                    object[] foreignKeyAttributes = propertyInfos[i].GetCustomAttributes(typeof(ForeignKeyFieldAttribute), true);
                    if (columnAttributes.Length > 0)
                    {
                        // Only the first attribute of each kind is read. The attribute's TableName
                        // becomes the alias, and the property's own name becomes PropertyName so
                        // parameters can be mapped back to it later.
                        ColumnInfo column = new ColumnInfo(((BaseFieldAttribute)columnAttributes[0]).ColumnName, ((BaseFieldAttribute)columnAttributes[0]).TableName, propertyInfos[i].PropertyType, propertyInfos[i].Name);
                        if (keyAttributes.Length > 0)
                        {
                            // A Simple key is flagged as auto-identity, which keeps it out of
                            // INSERT. It still goes into PKColumns, so it is used in the WHERE
                            // clauses of update, delete and select.
                            if (((KeyFieldAttribute)keyAttributes[0]).KeyType == KeyType.Simple)
                                column.AutoIdentitiy = true;
                            pkColumns.Add(column);
                        }
                        // A property can be both a key and a foreign key, and it is then listed in
                        // both subsets.
                        if (foreignKeyAttributes.Length > 0)
                        {
                            fkColumns.Add(column);
                        }
                        Columns.Add(column);
                    }
                }
            }
            else if (relationAttributesResult.Length > 0)// Relation table or view 
            {

                // This branch records no keys, so PKColumns and FKColumns stay empty for relation
                // types.
                dataSource = ((RelationTableAttribute)relationAttributesResult[0]).ResultTableName;
                PropertyInfo[] propertyInfos = Type.GetProperties(BindingFlags.Public | BindingFlags.Instance);
                for (int i = 0; i < propertyInfos.Length; i++)
                {
                    object[] columnAttributes = propertyInfos[i].GetCustomAttributes(typeof(BaseFieldAttribute), true);
                    if (columnAttributes.Length > 0)
                    {
                        ColumnInfo column = new ColumnInfo(((BaseFieldAttribute)columnAttributes[0]).ColumnName, ((BaseFieldAttribute)columnAttributes[0]).TableName, propertyInfos[i].PropertyType, propertyInfos[i].Name);
                        Columns.Add(column);
                    }
                }
            }
            else
                throw ExceptionManager.Entity_UndefineTableAttribute("entity[" + Type.ToString() + "] undefined DataTable or RelationTable Attribute");

        }
        #endregion

        #region  BuildCommand method for make sql command

        public SQLCommand BuildInsertCommand(object o)
        {
            SQLCommand cmd = SqlEntityParser.BuildInsertCommand(this);
            
            ArrayList parameterList = cmd.Parameters;
            object parameterValue;
            foreach (IDataParameter parameter in parameterList)
            {
                // C# property names contain no spaces or apostrophes, so ValidateSqlParameter left
                // them unchanged and the name minus '@' is the property name. A null value is
                // skipped, and the parameter keeps the DBNull set by CreateParameter.
                parameterValue = TypeHelper.GetPropertyValue(o, parameter.ParameterName.Substring(1));
                if (parameterValue != null)
                    parameter.Value = parameterValue;
            }

            return cmd;
        }

        public SQLCommand BuildUpdateCommand(object o)
        {
            SQLCommand cmd = SqlEntityParser.BuildUpdateCommand(this);

            ArrayList paramterList = cmd.Parameters;

            // The SET values and the WHERE key values are both read from the same object.
            foreach (IDataParameter parameter in paramterList)
            {
                // As in insert, a null property value is sent as DBNull.
                parameter.Value = TypeHelper.GetPropertyValue(o, parameter.ParameterName.Substring(1)) ?? DBNull.Value;
            }

            return cmd;
        }

        public SQLCommand BuildNonClauseUpdateCommand(object o)
        {
            SQLCommand cmd = SqlEntityParser.BuildNonClauseUpdateCommand(this);

            ArrayList paramterList = cmd.Parameters;

            foreach (IDataParameter parameter in paramterList)
            {
                parameter.Value = TypeHelper.GetPropertyValue(o, parameter.ParameterName.Substring(1)) ?? DBNull.Value;
            }

            return cmd;
        }

        /// <summary>
        /// The command has no parameters, so nothing here needs filling.
        /// </summary>
        public SQLCommand BuildCustomUpdateCommand(string[] properties)
        {
            SQLCommand cmd = SqlEntityParser.BuildCustomUpdateCommand(this, properties);

            return cmd;
        }


        public SQLCommand BuildDeleteCommand(object o)
        {
            SQLCommand cmd = SqlEntityParser.BuildDeleteCommand(this);

            ArrayList paramterList = cmd.Parameters;

            foreach (IDataParameter parameter in paramterList)
            {
                parameter.Value = TypeHelper.GetPropertyValue(o, parameter.ParameterName.Substring(1)) ?? DBNull.Value;
            }

            return cmd;
        }
        /// <summary>
        /// Values are assigned by position, in the order BuildColumns added the foreign-key
        /// columns. The array needs at least one entry per column; extra entries are ignored, and
        /// too few raise IndexOutOfRangeException.
        /// </summary>
        public SQLCommand BuildDeleteByFKCommand(object[] foreignKeyValues)
        {
            SQLCommand cmd = SqlEntityParser.BuildDeleteByFKCommand(this);

            ArrayList paramterList = cmd.Parameters;
            int i = 0;
            foreach (IDataParameter parameter in paramterList)
            {
                parameter.Value = foreignKeyValues[i];
                i++;
            }

            return cmd;
        }
        /// <summary>
        /// The text is built from this instance's DataSource alone, and the command has no
        /// parameters.
        /// </summary>
        public SQLCommand BuildNonClauseDeleteCommand(Type objType)
        {
            SQLCommand cmd = SqlEntityParser.BuildNonClauseDeleteCommand(this);

            return cmd;
        }

        /// <summary>
        /// keyValues follows the same positional rule, one entry per key column in PKColumns order.
        /// </summary>
        public SQLCommand BuildSelectCommand(object[] keyValues)
        {
            SQLCommand cmd = SqlEntityParser.BuildSelectCommand(this);

            ArrayList paramterList = cmd.Parameters;
            int i = 0;
            foreach (IDataParameter parameter in paramterList)
            {
                parameter.Value = keyValues[i];
                i++;
            }

            return cmd;
        }

        public SQLCommand BuildSelectByFKCommand(object[] foreignKeyValues)
        {
            SQLCommand cmd = SqlEntityParser.BuildSelectByFKCommand(this);

            ArrayList paramterList = cmd.Parameters;
            int i = 0;
            foreach (IDataParameter parameter in paramterList)
            {
                parameter.Value = foreignKeyValues[i];
                i++;
            }

            return cmd;
        }
        #endregion

        #region Property
        /// <summary>
        /// The setters replace whole lists, and later builds read the new lists. BuildUpdateCommand
        /// matches key columns by reference, so a replacement PKColumns must hold the same
        /// instances as Columns.
        /// </summary>
        public ArrayList Columns
        {
            get
            {
                return columns;
            }
            set
            {
                columns = value;
            }
        }
        public ArrayList PKColumns
        {
            get
            {
                return pkColumns;
            }
            set
            {
                pkColumns = value;
            }
        }
        public ArrayList FKColumns
        {
            get
            {
                return fkColumns;
            }
            set
            {
                fkColumns = value;
            }
        }
        /// <summary>
        /// This is assigned only in the constructor, and it is what BuildColumns and the custom
        /// update reflect over.
        /// </summary>
        public Type Type
        {
            get
            {
                return objectType;
            }
        }
        public string DataSource
        {
            get
            {
                return dataSource;
            }
        }

        #endregion
    }
}
