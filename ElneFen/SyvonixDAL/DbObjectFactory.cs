/*
 * Builds an in-memory schema of an Access database, made of tables holding typed fields. It can be
 * read from a live database through Query, loaded from XML or written back to it, and replayed as
 * CREATE TABLE and CREATE INDEX statements to produce a new database file. The concrete classes
 * are private, so callers get them only as interfaces through the factory's static Get methods.
 * The XML nests Database with a Version attribute, then Table with Name, then Fields, then Field
 * with Name, Type, AutoIncrement and IndexName. DbField also renders its value as a SQL literal.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Xml;
using System.Text;
using System.Reflection;
using System.IO;
using System.Globalization;
using System.Security;

namespace ElneFen.SyvonixDAL
{
	/// <summary>
	/// Summary description for DbObjectFactory.
	/// </summary>
	public sealed class DbObjectFactory
	{
		/// <summary>
		/// A hash list of tables; each table supplies its TableName as its Key.
		/// </summary>
		private class DbDatabase : HashListGeneric<IDbTable>, IDbDatabase
		{
			private const string XmlRoot="Database";
			private const string XmlVersion="Version";
		
			#region Constructors
			public DbDatabase()
			{
				LastException=null;
			}
			/// <summary>
			/// Uses the Query that QueryFactory caches for this connection string. It lists the
			/// table names, then reads the fields of each table one by one.
			/// </summary>
			public DbDatabase(string connectionString)
			{
				LastException=null;
				Query query=QueryFactory.GetQuery(connectionString);
				string[] tablesName=query.GetTables();
				for (int s=0; s<tablesName.Length; s++)
				{
					IDbTable table = new DbTable(tablesName[s], query.GetFields(tablesName[s]));
					this.Add(table);
				}
			}
			public DbDatabase(XmlNode root)
			{
				LastException=null;
				// A root not named Database, or one lacking a Version attribute, leaves the
				// database empty. The version's value is never compared, and children other than
				// Table are skipped.
				if (root.Name!=DbDatabase.XmlRoot)
					return;
				if (root.Attributes!=null && root.Attributes[DbDatabase.XmlVersion]==null)
					return;

				for (int s=0; s<root.ChildNodes.Count; s++)
				{
					XmlNode node = root.ChildNodes[s];
					if (node.Name!=DbTable.XmlRoot)
						continue;
					this.Add(new DbTable(node));
				}
			}

			#endregion

			#region IXmlSerializable Membres
			public string ToXml()
			{
				StringBuilder output = new StringBuilder();
				output.Append("<"+DbDatabase.XmlRoot);
				// The Version written is the integer of ListFactory.eListVersion.LatestVersion in
				// invariant culture.
				output.Append(" "+DbDatabase.XmlVersion+"=\""+((int)ListFactory.eListVersion.LatestVersion).ToString(CultureInfo.InvariantCulture)+"\">");

				IEnumerator<IDbTable> enumerator = this.GetEnumerator();
				while (enumerator.MoveNext())
				{
					if (enumerator.Current==null)
						continue;
					output.Append(enumerator.Current.ToXml());
				}
				output.Append("</"+DbDatabase.XmlRoot+">");
				return output.ToString();
			}

			#endregion
		
			#region IDbDatabase Membres
			public System.Exception LastException
			{
				get;
				private set;
			}

			/// <summary>
			/// QueryFactory.CreateDatabase first deletes any existing file at filePath. Each table
			/// then gets its CREATE TABLE and, if one exists, its CREATE INDEX statement, in
			/// enumeration order. On the first failed statement the query's exception is copied,
			/// the new file is deleted with errors ignored, and false is returned.
			/// </summary>
			public bool CreateDatabase(string filePath)
			{
				if (!QueryFactory.CreateDatabase(filePath))
				{
					this.LastException=new Exception("Cannot create database");
					return false;
				}

				// The ACE provider string must match the one QueryFactory.CreateDatabase uses, so
				// both refer to the same file.
				string connectionString=String.Format("Provider=Microsoft.ACE.OLEDB.12.0;data source={0};", filePath);
				Query query = QueryFactory.GetQuery(connectionString);
				IEnumerator<IDbTable> enumerator = this.GetEnumerator();
				while(enumerator.MoveNext())
				{
					if (enumerator.Current!=null)
					{
						if (query.Execute(enumerator.Current.GetCreateQuery())==false)
						{
							LastException = query.LastException;
							
							try{File.Delete(filePath);}catch{}
							return false;
						}
						if (enumerator.Current!=null)
						{
							string createIndexQuery = enumerator.Current.GetCreateIndexQuery();
							if (createIndexQuery!=String.Empty)
							{
								if (query.Execute(createIndexQuery)==false)
								{
									LastException = query.LastException;
									try{File.Delete(filePath);}catch{}
									return false;
								}
							}
						}
					}
				}
				return true;
			}
			#endregion
		}
		private class DbTable : IDbTable
		{
			#region Constructors
			/// <summary>
			/// Starts with an empty field collection.
			/// </summary>
			public DbTable(string tableName)
			{
				LastException=null;
				this.Fields = new DbFieldCollection();
				this.TableName=tableName;
			}
			/// <summary>
			/// Leaves the name empty and the fields empty if the element is not "Table" or has no
			/// Name attribute. The fields are read from the nested "Fields" element that ToXml
			/// writes.
			/// </summary>
			public DbTable(XmlNode node)
			{
				LastException=null;
				this.Fields = new DbFieldCollection();
				this.TableName=string.Empty;
				if (node.Name!=DbTable.XmlRoot)
					return;
				// A node without attributes keeps an empty name but still reads its fields. If
				// several Fields children exist, the last one wins.
				if (node.Attributes!=null && node.Attributes[DbTable.XmlName]==null)
					return;
				if (node.Attributes!=null)
					this.TableName=node.Attributes[DbTable.XmlName].Value;
				for (int s=0; s<node.ChildNodes.Count; s++)
				{
					XmlNode child = node.ChildNodes[s];
					if (child.Name!=DbFieldCollection.XmlRoot)
						continue;
					this.Fields = new DbFieldCollection(child);
				}
			}

			public DbTable(string tableName, IDbFieldCollection fields)
			{
				LastException=null;
				this.TableName=tableName;
				// The collection is stored by reference, so later changes through the caller's
				// reference show up in this table.
				this.Fields=fields;
			}

			#endregion
		
			#region IDbTable Membres
			public string TableName
			{
				get;
				private set;
			}

			public IDbFieldCollection Fields
			{
				get;
				set;
			}

			/// <summary>
			/// For fields Id (auto-increment) and Name (Text), the query is CREATE TABLE [T]([Id]
			/// AUTOINCREMENT ,[Name] TEXT(255)); with null fields skipped.
			/// </summary>
			public string GetCreateQuery()
			{
				StringBuilder columns=new StringBuilder();
				IEnumerator<IDbField> enumerator = this.Fields.GetEnumerator();
				String columnSeparator=string.Empty;
				while(enumerator.MoveNext())
				{
					if (enumerator.Current!=null)
					{
						columns.Append(columnSeparator+enumerator.Current.GetFieldDefinition());
						columnSeparator=" ,";
					}
				}
				return String.Format("CREATE TABLE [{0}]({1});", this.TableName, columns);
			}

			/// <summary>
			/// Only the first field with a non-empty IndexName produces an index, e.g. CREATE INDEX
			/// [IX] ON [T](Name). The column is not bracketed and no semicolon is added; an empty
			/// string means no index.
			/// </summary>
			public string GetCreateIndexQuery()
			{
				IEnumerator<IDbField> enumerator = this.Fields.GetEnumerator();
				while(enumerator.MoveNext())
				{
					if (enumerator.Current!=null)
					{
						if (enumerator.Current.IndexName!=String.Empty)
							return string.Format("CREATE INDEX [{0}] ON [{1}]({2})", enumerator.Current.IndexName, this.TableName, enumerator.Current.Name);
					}
				}
				return String.Empty;
			}

			public string GetDropQuery()
			{
				return String.Format("DROP TABLE [{0}];", this.TableName);
			}

			#endregion
		
			#region IExceptionable Membres
			public Exception LastException
			{
				get;
				private set;
			}
			#endregion
		
			#region IXmlSerializable Membres
			public const string XmlRoot="Table";
			private const string XmlName="Name";
			public string ToXml()
			{
				StringBuilder output = new StringBuilder();
				output.Append("<"+DbTable.XmlRoot);
				// The table name is escaped for the XML attribute.
				output.AppendFormat(" {0}=\"{1}\"", DbTable.XmlName, SecurityElement.Escape(this.TableName));
				output.Append(">");
				// Fields are nested inside the Table element, which is where the XML constructor
				// looks for them.
				output.Append(this.Fields.ToXml());
				output.Append("</"+DbTable.XmlRoot+">");
				return output.ToString();
			}
			#endregion
		
			#region IHashListItem Membres
			/// <summary>
			/// The table name is the lookup key within the database's hash list.
			/// </summary>
			public string Key
			{
				get
				{
					return this.TableName;
				}
			}
			#endregion
		}
		/// <summary>
		/// A hash list of fields keyed by field Name.
		/// </summary>
		private class DbFieldCollection : HashListGeneric<IDbField>, IDbFieldCollection
		{
			public DbFieldCollection()
			{
			}
		
			public DbFieldCollection(XmlNode node)
			{
				// Any element other than Fields gives an empty collection, and children other than
				// Field are skipped.
				if (node.Name!=DbFieldCollection.XmlRoot)
					return;
				for (int s=0; s<node.ChildNodes.Count; s++)
				{
					if (node.ChildNodes[s].Name!=DbField.XmlRoot)
						continue;
					this.Add(new DbField(node.ChildNodes[s]));
				}
			}
		
			#region IDbFieldCollection Membres
			public string ToXml()
			{
				StringBuilder output = new StringBuilder();
				output.Append("<"+DbFieldCollection.XmlRoot+">");
				IEnumerator<IDbField> enumerator = this.GetEnumerator();
				while (enumerator.MoveNext())
				{
					if (enumerator.Current==null)
						continue;
					output.Append(enumerator.Current.ToXml());				
				}
				output.Append("</"+DbFieldCollection.XmlRoot+">");
				return output.ToString();
			}

			/// <summary>
			/// Each field is cloned into a new collection, but the Value objects are shared with
			/// the originals.
			/// </summary>
			public IDbFieldCollection Clone()
			{
				IDbFieldCollection output = new DbFieldCollection();
				IEnumerator<IDbField> enumerator = this.GetEnumerator();
				while (enumerator.MoveNext())
				{
					if (enumerator.Current==null)
						continue;
					output.Add(enumerator.Current.Clone());
				}
				return output;
			}

			#endregion

			#region IXmlSerializable Membres
			public const string XmlRoot="Fields";
			#endregion
		}
		private class DbField : IDbField
		{
			#region Constructors
			/// <summary>
			/// Used only by Clone, which then overwrites every property.
			/// </summary>
			private DbField()
			{
				IsAutoIncrement=false;
				Value=null;
				Type=eFieldType.Long;
				IndexName=string.Empty;
				Name=string.Empty;
				Nullable=false;
			}
			public DbField(string name, eFieldType type)
			{
				IsAutoIncrement = false;
				Value=null;
				IndexName=string.Empty;
				Nullable=false;
				Name=name;
				Type=type;
			}
			public DbField(XmlNode node)
			{
				IsAutoIncrement=false;
				Value=null;
				Type=eFieldType.Long;
				IndexName=string.Empty;
				Name=string.Empty;
				Nullable=false;
				// Defaults are kept whenever the element is not Field or lacks a Name or Type
				// attribute. Nullable stays false because the XML does not carry it.
				if (node.Name!=DbField.XmlRoot)
					return;
				XmlAttributeCollection attributes = node.Attributes;
				if (attributes==null)
					return;
				if (attributes[DbField.XmlName]==null)
					return;
				if (attributes[DbField.XmlType]==null)
					return;
				Name=attributes[DbField.XmlName].Value;
				// Type is stored as the enum's integer, so any non-numeric text makes
				// Convert.ToInt32 throw.
				Type=(eFieldType)Convert.ToInt32(attributes[DbField.XmlType].Value);
				if (attributes[DbField.XmlAutoIncrement]!=null)
					this.IsAutoIncrement=Convertor.ToBoolean(attributes[DbField.XmlAutoIncrement].Value);
				if (attributes[DbField.XmlIndexName]!=null)
					this.IndexName = attributes[DbField.XmlIndexName].Value;
			}

			#endregion
		
			#region IDbField Membres
			public string Name
			{
				get;
				set;
			}

			public string IndexName
			{
				get;
				set;
			}

			public eFieldType Type
			{
				get;
				set;
			}

			public object Value
			{
				get;
				set;
			}

			/// <summary>
			/// All the typed setters store the raw value; conversion happens only when a getter
			/// reads it.
			/// </summary>
			public int ValueAsInt
			{
				get
				{
					return Convert.ToInt32(this.Value);
				}
				set 
				{
					this.Value=value;
				}
			}

			public double ValueAsDouble
			{
				get
				{
					// The value is round-tripped through text and parsed in the current culture.
					return Convert.ToDouble(Value.ToString());
				}
				set 
				{
					this.Value=value;
				}
			}

			public string ValueAsString
			{
				get
				{
					// Requires a non-null Value, which CorrectValue ensures only for non-nullable,
					// non-Date fields.
					return Value.ToString();
				}
				set
				{
					this.Value=value;
				}
			}

			public string ValueAsGUID
			{
				get
				{
					return Value.ToString();
				}
				set
				{
					this.Value=value;
				}
			}

			public bool ValueAsBool
			{
				get
				{
					return Convert.ToBoolean(Value);
				}
				set
				{
					this.Value=value;
				}
			}
			public bool IsAutoIncrement
			{
				get;
				set;
			}

			/// <summary>
			/// CorrectValue may first replace a null Value with a default, so this call can change
			/// the field. A null still present afterwards gives null. Text "abc" gives 'abc' after
			/// Query.FormatString, Boolean "True" gives -1, and an empty Date gives null.
			/// </summary>
			public string GetValueForQuery()
			{
				CorrectValue();

				if (Value==null)
					return "null";

				string correctValue = Value.ToString();
				switch (Type)
				{
					case eFieldType.Date:
					case eFieldType.Memo:
					case eFieldType.Text:
						if (Type==eFieldType.Date && correctValue==string.Empty)
							return "null";
						correctValue=Query.FormatString(correctValue);
						correctValue="'"+correctValue+"'";
						return correctValue;
					case eFieldType.Long:
					case eFieldType.Double:
						if (correctValue==string.Empty)
							correctValue="0";
						// Parsing uses the current culture and output uses invariant culture.
						// Value 12 gives 12, and an empty value gives 0.
						double current = Convert.ToDouble(correctValue);
						return current.ToString(CultureInfo.InvariantCulture).Replace(",", ".");
					case eFieldType.Boolean:
						correctValue=Convertor.ToBoolean(correctValue)?TrueAsString:FalseAsString;
						return correctValue;
					// A non-empty GUID is wrapped in braces, and an empty one becomes null.
					case eFieldType.GUID:
						if (correctValue==String.Empty)
							return "null";
						if (correctValue=="0")
							correctValue="00000000-0000-0000-0000-000000000000";
						correctValue="{"+correctValue+"}";
						return correctValue;
				}			
				return correctValue;
			}
		
			/// <summary>
			/// A field whose type has no SQL mapping yields an empty definition.
			/// </summary>
			public string GetFieldDefinition()
			{
				string type = this.GetFieldType();
				if (type==String.Empty)
					return String.Empty;
				return String.Format("[{0}] {1}", Name, type);
			}

			private string GetFieldType()
			{
				// Auto-increment takes precedence over the declared Type.
				if (IsAutoIncrement==true)
					return "AUTOINCREMENT";
				switch (Type)
				{
					case eFieldType.Boolean:
						return "BIT";
					case eFieldType.Date:
						return "DATE";
					case eFieldType.Double:
						return "DOUBLE";
					case eFieldType.Long:
						return "LONG";
					case eFieldType.Memo:
						return "MEMO";
					case eFieldType.Text:
						return "TEXT(255)";
					case eFieldType.GUID:
						return "GUID";
				}
				return String.Empty;
			}
		
			/// <summary>
			/// Only non-nullable, non-Date fields with a null Value are changed. Text and Memo get
			/// an empty string; Long, Double, Boolean and GUID get 0.
			/// </summary>
			private void CorrectValue()
			{
				if (Nullable==true || Type==eFieldType.Date)
					return;
				if (Value!=null)
					return;
				switch (Type)
				{
					case eFieldType.Date:
					case eFieldType.Memo:
					case eFieldType.Text:
						Value=string.Empty;
						break;
					case eFieldType.Long:
					case eFieldType.Double:
					case eFieldType.Boolean:
						Value=0;
						break;
					case eFieldType.GUID:
						Value=0;
						break;
				}			
			}
			public bool Nullable
			{
				get;
				set;
			}
		
			#endregion
		
			#region IHashListItem Membres
			public string Key
			{
				get
				{
					return Name;
				}
			}
			#endregion

			#region IXmlSerializable Membres
			public const string XmlRoot="Field";
			private const string XmlName="Name";
			private const string XmlType="Type";
			private const string XmlAutoIncrement="AutoIncrement";
			private const string XmlIndexName="IndexName";
			
			/// <summary>
			/// For example, &lt;Field Name="Id" Type="n" AutoIncrement="1"/&gt;, where n is the
			/// enum's integer. AutoIncrement and IndexName are written only when set.
			/// </summary>
			public string ToXml()
			{
				StringBuilder output = new StringBuilder();
				output.Append("<"+DbField.XmlRoot);
				// Name and index name are escaped for the XML attributes. Nullable and Value are not
				// written to XML.
				output.AppendFormat(" {0}=\"{1}\"", DbField.XmlName, SecurityElement.Escape(this.Name));
				output.AppendFormat(" {0}=\"{1}\"", DbField.XmlType, ((int)this.Type).ToString(CultureInfo.InvariantCulture));
				if (this.IsAutoIncrement)
					output.AppendFormat(" {0}=\"{1}\"", DbField.XmlAutoIncrement, 1);
				if (this.IndexName.Length>0)
					output.AppendFormat(" {0}=\"{1}\"", DbField.XmlIndexName, SecurityElement.Escape(this.IndexName));
				output.Append("/>");
				return output.ToString();
			}

			/// <summary>
			/// Boolean literals use -1 for true and 0 for false.
			/// </summary>
			private const string TrueAsString="-1";
			private const string FalseAsString="0";
			#endregion

			#region ICloneable<IDbField> Membres
			/// <summary>
			/// Copies every property, but the Value object reference is shared.
			/// </summary>
			public IDbField Clone()
			{
				IDbField output = new DbField();
				output.IsAutoIncrement=this.IsAutoIncrement;
				output.Nullable=this.Nullable;
				output.Type=this.Type;
				output.Value=this.Value;
				output.IndexName=this.IndexName;
				output.Name=this.Name;
				return output;
			}

			#endregion
		}

		#region GetDatabaseStructure
		/// <summary>
		/// Reads the live structure of the database behind the connection string.
		/// </summary>
		public static IDbDatabase GetDatabaseStructure(string connectionString)
		{
			return new DbDatabase(connectionString);
		}
		public static IDbDatabase GetDatabaseStructure()
		{
			return new DbDatabase();
		}
		public static IDbDatabase GetDatabaseStructure(XmlNode root)
		{
			return new DbDatabase(root);
		}
		#endregion
		#region GetTable
		public static IDbTable GetTable(string tableName, IDbFieldCollection fields)
		{
			return new DbTable(tableName, fields);
		}
		public static IDbTable GetTable(string tableName)
		{
			return new DbTable(tableName);
		}
		#endregion
		#region GetFieldCollection
		public static IDbFieldCollection GetFieldCollection()
		{
			return new DbFieldCollection();
		}
		public static IDbFieldCollection GetFieldCollection(XmlNode node)
		{
			return new DbFieldCollection(node);
		}
		#endregion
		#region GetField
		public static IDbField GetField(string name, eFieldType type)
		{
			return new DbField(name, type);
		}

		#endregion
	}
}
