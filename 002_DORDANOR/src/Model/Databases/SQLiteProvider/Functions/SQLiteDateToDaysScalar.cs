/*
 * Registers the SQL function TO_DAYS. It parses the first argument's text as a DateTime and
 * returns DateInDays.ToDays of it. It returns 0 when parsing fails and an empty string when no
 * argument is passed.
 */
using System;
using System.Data.SQLite;

using DORDANOR.Utils.Converters;

namespace DORDANOR.Model.Databases.SQLiteProvider.Functions
{
	[SQLiteFunction(Name = "TO_DAYS", FuncType = FunctionType.Scalar)]
	public class SQLiteDateToDaysScalar : SQLiteFunction
	{
		public override object Invoke(object[] args)
		{
			if (args == null || args.Length == 0) {
				return string.Empty;
			}
			
			var date = DateInDays.ZeroDate;
			if (DateTime.TryParse(args[0].ToString(), out date)) {
				return DateInDays.ToDays(date);
			} else {
				return 0;
			}
		}
	}
}
