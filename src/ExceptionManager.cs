/*
 * Factories that choose the exception type for each library failure and return it unthrown, so the
 * throw stays at the failing site. Each maps to a standard .NET exception type; the operator one
 * wraps the provider's exception in DataException.
 */
using System;
using System.Data;

namespace Grove
{
    /// <summary>
    /// Builds the exceptions that the library throws; callers throw what comes back.
    /// </summary>
    internal class ExceptionManager
    {
        /// <summary>
        /// Private, so the class only serves its static members.
        /// </summary>
        private ExceptionManager()
        {
        }

        public static Exception Entity_UndefineTableAttribute(string message)
        {
            return new InvalidOperationException(message);
        }

        public static Exception TypeHelper_CanNotParseValue(string message)
        {
            return new FormatException(message);
        }

        public static Exception TypeHelper_CanNotFindProperty(string message)
        {
            return new MissingMemberException(message);
        }

        public static Exception TypeHelper_CanNotInferTypeOfProperty(string message)
        {
            return new NotSupportedException(message);
        }

        /// <summary>
        /// These three, TypeHelper_CanNotInferTypeOfProperty and
        /// DbParameterCache_NotSupportedCmdTextBuild all return NotSupportedException, so only the
        /// message tells them apart.
        /// </summary>
        public static Exception Sql_CanNotInferDbType(string message)
        {
            return new NotSupportedException(message);
        }

        public static Exception Sql_CanNotInferDbTypeFromSqlType(string message)
        {
            return new NotSupportedException(message);
        }

        public static Exception Sql_CanNotInferDbTypeFromType(string message)
        {
            return new NotSupportedException(message);
        }

        public static Exception DbParameterCache_ParameterValuesOutOfRange(string message)
        {
            // Names "values" as the bad argument, matching the values parameter of
            // IDbParameterCache.GetParameters.
            return new ArgumentOutOfRangeException("values", message);
        }

        public static Exception DbParameterCache_NotSupportedCmdTextBuild(string message)
        {
            return new NotSupportedException(message);
        }

        /// <summary>
        /// The command text goes into the message and the provider's exception inside.
        /// </summary>
        public static Exception DbOperator_CannotAvailablyExecute(Exception exp, string cmdText)
        {
            // Tests find OdbcException, SqlException or PlatformNotSupportedException as
            // InnerException, depending on the provider, so callers can catch DataException alone
            // and still inspect the cause.
            return new DataException("can not execute command: " + cmdText, exp);
        }
    }
}
