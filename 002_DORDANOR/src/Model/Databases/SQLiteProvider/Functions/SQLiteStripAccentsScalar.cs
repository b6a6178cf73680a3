/*
 * Registers the SQL function StripAccents. It lowercases a text argument and removes its accents,
 * and returns an empty string for a missing or non-string argument such as an integer or NULL.
 */
using System;
using System.Data.SQLite;

using DORDANOR.Utils.ExtensionMethods;

namespace DORDANOR.Model.Databases.SQLiteProvider.Functions
{
	[SQLiteFunction(Name = "StripAccents", FuncType = FunctionType.Scalar)]
	public class SQLiteStripAccentsScalar: SQLiteFunction
	{
		public override object Invoke(object[] args)
		{
			if (args.Length < 1) {
				return string.Empty;
			}
			
			var str = args[0] as string;
			if (str == null) {
				return string.Empty;
			}
			
			return str.ToLower().ExRemoveAccents();
		}
	}
}
