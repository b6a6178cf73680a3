/*
 * Registers the two-argument SQL function REGEX(pattern, input), which returns whether the second
 * argument matches the first as a .NET regular expression.
 */
using System;
using System.Data.SQLite;
using System.Text.RegularExpressions;

namespace DORDANOR.Model.Databases.SQLiteProvider.Functions
{
	[SQLiteFunction(Name="REGEX", Arguments=2, FuncType=FunctionType.Scalar)]
	internal class SQLiteRegex : SQLiteFunction
	{
		public override object Invoke(object[] args)
		{
			return Regex.IsMatch(Convert.ToString(args[1]), Convert.ToString(args[0]));
		}
	}
}
