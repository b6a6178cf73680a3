/*
 * Registers the SQL function FROM_DAYS. It parses the first argument's text as an integer day
 * count and returns DateInDays.FromDays of it, or 0 when the argument is missing or unparsable.
 */
using System.Data.SQLite;

using DORDANOR.Utils.Converters;

namespace DORDANOR.Model.Databases.SQLiteProvider.Functions
{
	[SQLiteFunction(Name = "FROM_DAYS", FuncType = FunctionType.Scalar)]
	public class SQLiteDateFromDaysScalar : SQLiteFunction
	{
		public override object Invoke(object[] args)
		{
			if (args == null || args.Length == 0) {
				return 0;
			}
			
			var days = 0;
			if (int.TryParse(args[0].ToString(), out days)) {
				return DateInDays.FromDays(days);
			} else {
				return 0;
			}
		}
	}
}
