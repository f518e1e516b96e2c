/*
 * Reflection helpers for the ORM. They read and write entity properties, find types and members by
 * name, and create empty or SQL-null values. They also classify member types as collections,
 * SqlTypes or plain values, and turn join and compare enums into SQL keywords. All member lookups
 * share the binding flags in bf, set once in the static constructor. The SqlTypes helpers depend
 * on SqlEntityParser's type tables.
 */
namespace Grove.ORM
{
    using System;
    using System.Collections;
    using System.Data;
    using System.Data.SqlTypes;
    using System.Reflection;
    using System.Reflection.Emit;

    /// <summary>
    /// Internal Helper class contain all helper methods for type and sqltype 
    /// also contains Sql command type (join type or condition type )convert to Real sql string
    /// </summary>
    internal class TypeHelper
    {
        /// <summary>
        /// This covers public and non-public instance members, so private fields and properties are
        /// found but static members are not.
        /// </summary>
        private static BindingFlags bf;
        static TypeHelper()
        {
            bf = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
        }

        private TypeHelper()
        {

        }


        /// <summary>
        /// Only properties are looked up, not fields. TypeInfo calls this with a parameter name
        /// minus its '@'.
        /// </summary>
        public static object GetPropertyValue(object o, string propertyName)
        {
            PropertyInfo info = GetPropertyInfo(o.GetType(), propertyName);

            return info.GetValue(o, null);
        }

        public static void SetPropertyValue(object o, string propertyName, object value)
        {
            PropertyInfo info = GetPropertyInfo(o.GetType(), propertyName);
            // DBNull is skipped, so the property keeps its current value. Any other value is
            // converted to the property type, so for example a long 5 from a reader becomes an int
            // 5.
            if (value != DBNull.Value)
            {
                info.SetValue(o, Convert.ChangeType(value, info.PropertyType), null);
            }
        }

        /// <summary>
        /// Matching ignores case, so "red" matches a member named Red. Any failure is rethrown
        /// through ExceptionManager with the text "TypeName,value".
        /// </summary>
        public static object EnumParse(Type type, string stringToParse)
        {
            try
            {
                return Enum.Parse(type, stringToParse, true);
            }
            catch (Exception)
            {
                throw ExceptionManager.TypeHelper_CanNotParseValue(type.Name + "," + stringToParse);
            }
        }


        /// <summary>
        /// The search order is: the entry assembly by full name, then each loaded assembly by full
        /// name, then, inside that assembly, any abstract type whose simple Name equals typeName.
        /// The first hit stops both loops, and null is returned if nothing matches.
        /// </summary>
        public static Type FindTypeInCurrentDomain(string typeName)
        {
            Type entryType = null;

            if (Assembly.GetEntryAssembly() != null)
            {
                entryType = Assembly.GetEntryAssembly().GetType(typeName);
                if (entryType != null)
                    return entryType;
            }
            AppDomain current = AppDomain.CurrentDomain;
            Assembly[] assemblies = current.GetAssemblies();
            for (int i = 0; i < assemblies.Length && entryType == null; i++)
            {
                entryType = assemblies[i].GetType(typeName);
                if (entryType == null)
                { // try find entity 
                    Type[] types = assemblies[i].GetTypes();// maybe error
                    for (int j = 0; j < types.Length && entryType == null; j++)
                    {
                        if (types[j].IsAbstract && types[j].Name == typeName)
                            entryType = types[j];
                    }
                }
            }

            return entryType;
        }

        /// <summary>
        /// A field is preferred over a property of the same name. Unlike GetMemberInfo, this
        /// returns null when neither exists.
        /// </summary>
        public static MemberInfo GetAliasMemberInfo(Type type, string alias)
        {
            FieldInfo fieldInfo = type.GetField(alias, bf);
            if (fieldInfo != null)
                return fieldInfo;

            PropertyInfo propertyInfo = type.GetProperty(alias, bf);
            return propertyInfo;
        }


        /// <summary>
        /// string has no parameterless constructor, so an empty string is returned for it. Other
        /// types go through Activator with nonPublic set to true, so a private parameterless
        /// constructor is accepted.
        /// </summary>
        public static object GetEmptyObject(Type type)
        {
            if (type == typeof(string))
                return String.Empty;
            else
                return Activator.CreateInstance(type, true);
        }

        public static MemberInfo GetMemberInfo(Type type, string memberName)
        {
            FieldInfo fieldInfo = type.GetField(memberName, bf);
            if (fieldInfo != null)
                return fieldInfo;
            PropertyInfo propertyInfo = type.GetProperty(memberName, bf);
            if (propertyInfo != null)
                return propertyInfo;
            throw ExceptionManager.TypeHelper_CanNotFindProperty(type.Name + "," + memberName);
        }

        /// <summary>
        /// Only fields and properties are handled. Any other member kind throws with
        /// "DeclaringType,Name".
        /// </summary>
        public static Type GetMemberType(MemberInfo mi)
        {
            switch (mi.MemberType)
            {
                case MemberTypes.Field:
                    return ((FieldInfo)mi).FieldType;
                case MemberTypes.Property:
                    return ((PropertyInfo)mi).PropertyType;
            }
            throw ExceptionManager.TypeHelper_CanNotInferTypeOfProperty(mi.DeclaringType.Name + "," + mi.Name);
        }

        public static Type GetMemberType(Type type, string memberName)
        {
            MemberInfo memberInfo = TypeHelper.GetMemberInfo(type, memberName);
            return GetMemberType(memberInfo);
        }
   
        /// <summary>
        /// The SourceColumn comparison is exact and case-sensitive. The method returns null, not an
        /// empty array, when no parameter matches.
        /// </summary>
        public static IDataParameter[] GetParametersWithSource(IDataParameterCollection parameters, string sourceColumn)
        {
            ArrayList list = new ArrayList();
            IDataParameter[] iDataParameters = null;
            foreach (IDataParameter parameter in parameters)
            {
                if (!parameter.SourceColumn.Equals(sourceColumn))
                    continue;
                list.Add(parameter);
            }
            if (list.Count <= 0)
                return iDataParameters;
            iDataParameters = new IDataParameter[list.Count];
            list.CopyTo(iDataParameters);
            return iDataParameters;
        }

        public static PropertyInfo GetPropertyInfo(Type type, string propertyName)
        {
            return type.GetProperty(propertyName, bf);
        }

        /// <summary>
        /// This reads the static Null field of a SqlTypes struct, for example SqlInt32.Null.
        /// </summary>
        public static object GetSqlNull(Type sqlType)
        {
            return sqlType.GetField("Null").GetValue(null);
        }

        /// <summary>
        /// For example, SqlInt32 maps through the table to int, so this returns the SqlInt32(int)
        /// constructor. SqlByte always resolves to byte.
        /// </summary>
        public static ConstructorInfo GetSqlTypeConstructor(Type sqlType)
        {

            return sqlType.GetConstructor(new Type[] { SqlEntityParser.SqlTypeToObjectType(sqlType) });
        }

        /// <summary>
        /// This is true for arrays, ArrayList and any other type implementing ICollection.
        /// </summary>
        public static bool IsCollection(MemberInfo minfo)
        {
            return typeof(ICollection).IsAssignableFrom(GetMemberType(minfo));
        }

        /// <summary>
        /// The SqlTypes structs implement INullable. This overload tests an instance, while the
        /// Type overload tests whether the type can be assigned.
        /// </summary>
        public static bool IsSqlType(object value)
        {
            return value is INullable;
        }


        public static bool IsSqlType(MemberInfo minfo)
        {
            return IsSqlType(GetMemberType(minfo));
        }

        public static bool IsSqlType(Type type)
        {
            return typeof(INullable).IsAssignableFrom(type);
        
        }
        /// <summary>
        /// This is true only for value types or string that do not implement INullable. int,
        /// DateTime, enums and string give true; SqlInt32 and classes other than string give false.
        /// </summary>
        public static bool IsUDT(MemberInfo mInfo)
        {
            Type type = GetMemberType(mInfo);
            if (!(type.IsValueType || type == typeof(string)))
                return false;
            return !IsSqlType(type);
        }
        /// <summary>
        /// A value not listed in the switch gives an empty string.
        /// </summary>
        public static string TableJOINTypeToString(TableJOINType joinType)
        {
            string sqlJoinOpt = "";
            switch (joinType)
            {
                case TableJOINType.INNERJOIN:
                    sqlJoinOpt = "INNER JOIN";
                    break;
                case TableJOINType.LEFTOUTERJOIN:
                    sqlJoinOpt = "LEFT JOIN";
                    break;
                case TableJOINType.RIGHTOUTERJOIN:
                    sqlJoinOpt = "RIGHT JOIN";
                    break;
                case TableJOINType.FULLOUTERJOIN:
                    sqlJoinOpt = "FULL JOIN";
                    break;
            }
            return sqlJoinOpt;
        }

        /// <summary>
        /// The similar options become LIKE and NOT LIKE. A value not listed gives an empty string.
        /// </summary>
        public static string CompareOptionToString(CompareOption compare)
        {
            string compareOptionString = "";

            switch (compare)
            {
                case CompareOption.IsEqual:
                    compareOptionString = "=";
                    break;
                case CompareOption.IsLessThan:
                    compareOptionString = "<";
                    break;
                case CompareOption.IsLessThanOrEqual:
                    compareOptionString = "<=";
                    break;
                case CompareOption.IsMoreThan:
                    compareOptionString = ">";
                    break;
                case CompareOption.IsMoreThanOrEqual:
                    compareOptionString = ">=";
                    break;
                case CompareOption.IsNotEqual:
                    compareOptionString = "<>";
                    break;
                case CompareOption.IsNotSimilarThan:
                    compareOptionString = "not like";
                    break;
                case CompareOption.IsSimilarThan:
                    compareOptionString = "like";
                    break;
            }
            return compareOptionString;

        }
    }
}
