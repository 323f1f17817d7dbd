using System;
using System.Data.SqlClient;

namespace UserManager.Model
{
    public static partial class PseudoProcedures
    {
        // The named command on a connection, with the values of its declared parameters (null = DBNull)
        public static SqlCommand GetCommand(string name, SqlConnection connection, params (string Name, object? Value)[] values)
        {
            // An unknown name throws here instead of giving back a null command.
            SqlCommand? command = GetSqlCommand(name);
            if (command == null)
                throw new ArgumentException("Unknown procedure [" + name + "]");

            command.Connection = connection;
            // Each name must be a declared parameter, since SqlParameterCollection throws for an
            // unknown one; parameters not listed keep their current value.
            foreach (var (paramName, value) in values)
                command.Parameters[paramName].Value = value ?? DBNull.Value;

            return command;
        }
    }
}
