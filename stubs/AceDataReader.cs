// Part of the Access engine stand-in (AccessEngine.cs): gives SQLite's results as Access does.
// Integers come back as Int32 (Access LONG, counts and Max); a DATE holding the text the
// project wrote (current culture) comes back as a DateTime.
using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Globalization;

namespace Stubs
{
	public sealed class AceDataReader : DbDataReader
	{
		private readonly DbDataReader _inner;

		internal AceDataReader(DbDataReader inner)
		{
			_inner = inner;
		}

		public override object GetValue(int ordinal)
		{
			if (_inner.IsDBNull(ordinal))
				return DBNull.Value;
			object value;
			try
			{
				value = _inner.GetValue(ordinal);
			}
			catch (FormatException)
			{
				string text = _inner.GetString(ordinal);
				if (_inner.GetFieldType(ordinal) != typeof(DateTime))
					return text;
				value = DateTime.Parse(text, CultureInfo.CurrentCulture);
			}
			return value is long ? (object)Convert.ToInt32(value) : value;
		}

		public override Type GetFieldType(int ordinal)
		{
			Type type = _inner.GetFieldType(ordinal);
			return type == typeof(long) ? typeof(int) : type;
		}

		public override DataTable GetSchemaTable()
		{
			DataTable schema = _inner.GetSchemaTable();
			foreach (DataRow row in schema.Rows)
			{
				if (typeof(long).Equals(row["DataType"]))
					row["DataType"] = typeof(int);
			}
			return schema;
		}

		public override int GetValues(object[] values)
		{
			int count = Math.Min(values.Length, FieldCount);
			for (int i = 0; i < count; i++)
				values[i] = GetValue(i);
			return count;
		}

		public override object this[int ordinal] { get { return GetValue(ordinal); } }

		public override object this[string name] { get { return GetValue(GetOrdinal(name)); } }

		public override int Depth { get { return _inner.Depth; } }

		public override int FieldCount { get { return _inner.FieldCount; } }

		public override bool HasRows { get { return _inner.HasRows; } }

		public override bool IsClosed { get { return _inner.IsClosed; } }

		public override int RecordsAffected { get { return _inner.RecordsAffected; } }

		public override bool Read()
		{
			return _inner.Read();
		}

		public override bool NextResult()
		{
			return _inner.NextResult();
		}

		public override void Close()
		{
			_inner.Close();
		}

		public override string GetName(int ordinal)
		{
			return _inner.GetName(ordinal);
		}

		public override int GetOrdinal(string name)
		{
			return _inner.GetOrdinal(name);
		}

		public override string GetDataTypeName(int ordinal)
		{
			return _inner.GetDataTypeName(ordinal);
		}

		public override IEnumerator GetEnumerator()
		{
			return new DbEnumerator(this);
		}

		public override bool IsDBNull(int ordinal)
		{
			return _inner.IsDBNull(ordinal);
		}

		/// <summary>
		/// The typed getters convert whatever GetValue returns with Convert. GetString on a number
		/// or GetInt32 on a double therefore succeeds here, unlike OleDbDataReader, which throws
		/// InvalidCastException when the column holds another type.
		/// </summary>
		public override bool GetBoolean(int ordinal) { return Convert.ToBoolean(GetValue(ordinal)); }

		public override byte GetByte(int ordinal) { return Convert.ToByte(GetValue(ordinal)); }

		public override char GetChar(int ordinal) { return Convert.ToChar(GetValue(ordinal)); }

		public override DateTime GetDateTime(int ordinal) { return Convert.ToDateTime(GetValue(ordinal)); }

		public override decimal GetDecimal(int ordinal) { return Convert.ToDecimal(GetValue(ordinal)); }

		public override double GetDouble(int ordinal) { return Convert.ToDouble(GetValue(ordinal)); }

		public override float GetFloat(int ordinal) { return Convert.ToSingle(GetValue(ordinal)); }

		public override Guid GetGuid(int ordinal) { return _inner.GetGuid(ordinal); }

		public override short GetInt16(int ordinal) { return Convert.ToInt16(GetValue(ordinal)); }

		public override int GetInt32(int ordinal) { return Convert.ToInt32(GetValue(ordinal)); }

		public override long GetInt64(int ordinal) { return Convert.ToInt64(GetValue(ordinal)); }

		public override string GetString(int ordinal) { return Convert.ToString(GetValue(ordinal)); }

		public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length)
		{
			return _inner.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length);
		}

		public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length)
		{
			return _inner.GetChars(ordinal, dataOffset, buffer, bufferOffset, length);
		}
	}
}
