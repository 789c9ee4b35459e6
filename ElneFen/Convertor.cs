/*
 * Maps a .NET type to an OLE DB parameter type and reads loose string or object values as
 * booleans.
 */
using System;
using System.Data.OleDb;

namespace ElneFen
{
	/// <summary>
	/// Define method to convert some variable to usable type by Xsl
	/// </summary>
	public sealed class Convertor
	{
		public Convertor()
		{
		}

		public static OleDbType GetOleDbType(Type Type)
		{
			if (Type == Type.GetType("System.String"))
				return OleDbType.VarChar;
			if (Type == Type.GetType("System.DateTime"))
				return OleDbType.Date;
			if (Type == Type.GetType("System.Double"))
				return OleDbType.Double;
			// Any type other than String, DateTime or Double, for example Int32, falls back to
			// VarChar.
			return OleDbType.VarChar;
		}

		public static bool ToBoolean(string Value)
		{
			if (Value == null)
				return false;
			if (Value == string.Empty)
				return false;
			if (Value.ToLower()=="false")
				return false;
			// Only null, empty, any casing of "false" and "0" give false, so "no" or "off" give
			// true.
			if (Value=="0")
				return false;
			
			return true;
		}

		public static bool ToBoolean(object Value)
		{
			if (Value == null)
				return false;
			
			return Convert.ToBoolean(Value); 
		}
	}
}
