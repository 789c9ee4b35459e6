/*
 * Creates, edits, imports into and exports list database files opened through the ACE OLE DB
 * provider, each holding a case table (AskListe) and a call table (AskAppel) linked by the
 * AskInterview id. ListFactory hands out ISyvonixList instances, builds the table layout by
 * merging hard-coded default fields with an XML file in the configurable settings folder, and
 * keeps one lazily created catalogue of call states. Each public SyvonixList operation first calls
 * ConnectToInputDb, which replaces the shared _inputQuery, then runs SQL through it, reports
 * progress through FireEvent and records failures in LastException instead of throwing. CallStates
 * either loads state definitions from its own XML file or, given a Query, counts cases per last
 * telephony and web result, and CallStateItem can then break one telephony state down into sub
 * states.
 */
using ElneFen.SyvonixDAL;
using System;
using System.Collections;
using System.Data;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;
using xlsgen;

namespace ElneFen
{
    /// <summary>
    /// Factory of list
    /// </summary>
    public sealed class ListFactory
    {
        /// <summary>
        /// Obtains an empty list
        /// </summary>
        /// <returns></returns>
        public static ISyvonixList GetList()
        {
            // The returned list has no file and a null Database, so members that index Database
            // (GetRecords, Clean, IsUpToDate, the exports) need CreateNew to run first, because
            // CreateNew assigns both FileName and Database.
            return new SyvonixList();
        }

        /// <summary>
        /// Obtains a list attached to a file name
        /// </summary>
        /// <param name="fileName">File name</param>
        /// <returns></returns>
        public static ISyvonixList GetList(string fileName)
        {
            // The constructor opens the file at once and reads its real table layout into
            // Database, so the returned list reflects the columns the file has rather than the
            // default layout.
            return new SyvonixList(fileName);
        }

        /// <summary>
        /// Obtains the structure of a list, merged with the configurable structure file
        /// </summary>
        /// <returns>The database structure</returns>
        public static IDbDatabase GetListStructure()
        {
            // Stays null unless the settings file exists and parses, in which case MergeDatabases
            // returns the default layout unchanged.
            IDbDatabase customStructure = null;
            // The structure file sits in the configurable settings folder next to the call-state
            // file used by CallStates, so both can be edited without rebuilding.
            string filePath = Path.Combine(Locations.GetConfigurableSettingsFolderPath(), StructureXmlFileName);
            bool fileExists = File.Exists(filePath);
            // Existence is checked once and kept in fileExists, because the same answer later
            // decides whether the merged layout is written out as a seed file.
            if (fileExists)
            {
                XmlDocument Doc = new XmlDocument();
                // Any load or parse error is swallowed and treated as if no custom structure
                // existed, so a broken file silently leaves only the default tables and fields.
                try
                {
                    Doc.Load(filePath);
                    customStructure = DbObjectFactory.GetDatabaseStructure(Doc.DocumentElement);
                }
                catch
                {
                    customStructure = null;
                }
            }

            // Defaults are passed first; since MergeTables keeps the first table's definition on a
            // name clash, the custom file can add tables and fields but cannot change the type or
            // flags of a built-in field.
            IDbDatabase structure = MergeDatabases(GetDefaultListStructure(), customStructure);
            // The seed file is written only when no file was found, so an existing file, even one
            // that failed to parse, is never overwritten here.
            if (!fileExists)
            {
                try
                {
                    // Write errors (for example a read-only settings folder) are ignored; the
                    // merged layout is still returned and the next call will try to write the file
                    // again.
                    using (StreamWriter writer = new StreamWriter(filePath, false, Encoding.UTF8))
                    {
                        writer.Write(structure.ToXml());
                    }
                }
                catch
                {
                }
            }
            return structure;
        }

        /// <summary>
        /// Obtains the default structure of a list
        /// </summary>
        private static IDbDatabase GetDefaultListStructure()
        {
            // The default database holds exactly two tables, cases then calls, and the names given
            // to them here are the ones every query in this file refers to.
            IDbDatabase structure = DbObjectFactory.GetDatabaseStructure();
            structure.Add(GetDefaultAskList());
            structure.Add(GetDefaultAskCall());
            return structure;
        }

        /// <summary>
        /// Obtains the default table of cases
        /// </summary>
        private static IDbTable GetDefaultAskList()
        {
            // Builds the AskListe layout used as the built-in field set: CreateNew, MergeList,
            // Clean, UpgradeListFormat and ExportToList all call this again instead of keeping one
            // shared copy, and GetRecord treats any field absent from it as a user column.
            IDbFieldCollection fields = DbObjectFactory.GetFieldCollection();
            fields.Add(DbObjectFactory.GetField(FieldListId, eFieldType.Long));
            // The case id is an auto-increment primary key; FillData checks IsAutoIncrement on the
            // file's own id field and numbers rows itself when a file lacks it.
            fields[FieldListId].IsAutoIncrement = true;
            // The same index name is given to the id field when ExportToList copies a source id
            // column into a new file.
            fields[FieldListId].IndexName = "PRIMARYKEY";
            // Telephone and email are the only fields CreateNew fills directly from named source
            // columns; Clean also leaves these two (and the id) untouched.
            fields.Add(DbObjectFactory.GetField(FieldTelephone, eFieldType.Text));
            fields[FieldTelephone].Nullable = true;
            fields.Add(DbObjectFactory.GetField(FieldEmail, eFieldType.Text));
            fields[FieldEmail].Nullable = true;
            // Only the fields that get Nullable = true below are explicitly nullable; for the rest
            // the flag keeps whatever default DbObjectFactory.GetField gives.
            fields.Add(DbObjectFactory.GetField("AskExternalUniqueId", eFieldType.Long));
            fields.Add(DbObjectFactory.GetField("AskSurveyId", eFieldType.Long));
            fields["AskSurveyId"].Nullable = true;
            fields.Add(DbObjectFactory.GetField("AskSurveyPosition", eFieldType.Long));
            fields["AskSurveyPosition"].Nullable = true;
            fields.Add(DbObjectFactory.GetField(FieldSurveyInterview, eFieldType.Long));
            fields[FieldSurveyInterview].Nullable = true;
            fields.Add(DbObjectFactory.GetField(FIELD_APPOINTMENT_TIME, eFieldType.Date));
            fields.Add(DbObjectFactory.GetField(FieldAppointmentImportance, eFieldType.Long));
            fields[FieldAppointmentImportance].Nullable = true;
            fields.Add(DbObjectFactory.GetField(FieldAppointmentMessage, eFieldType.Memo));
            fields.Add(DbObjectFactory.GetField("AskAppAgentId", eFieldType.Long));
            fields["AskAppAgentId"].Nullable = true;
            fields.Add(DbObjectFactory.GetField("AskAppForAgentOnly", eFieldType.Boolean));
            fields.Add(DbObjectFactory.GetField(FieldAcknowledgeMessage, eFieldType.Memo));
            fields[FieldAcknowledgeMessage].Nullable = true;
            fields.Add(DbObjectFactory.GetField(FieldPriority, eFieldType.Double));
            fields[FieldPriority].Nullable = true;
            fields.Add(DbObjectFactory.GetField(FieldCallNow, eFieldType.Boolean));
            fields.Add(DbObjectFactory.GetField(FieldPeneo, eFieldType.Double));
            fields[FieldPeneo].Nullable = true;
            fields.Add(DbObjectFactory.GetField(FieldSkillPeneo, eFieldType.Double));
            fields[FieldSkillPeneo].Nullable = true;
            fields.Add(DbObjectFactory.GetField(FieldQuotaReached, eFieldType.Boolean));
            fields.Add(DbObjectFactory.GetField("AskOrderPriority", eFieldType.Double));
            fields.Add(DbObjectFactory.GetField("AskMode", eFieldType.Long));
            fields["AskMode"].Nullable = true;
            fields.Add(DbObjectFactory.GetField("AskInCall", eFieldType.Boolean));
            fields.Add(DbObjectFactory.GetField("AskRecover", eFieldType.Date));
            fields.Add(DbObjectFactory.GetField(FieldIsOverCallBack, eFieldType.Boolean));
            fields.Add(DbObjectFactory.GetField("AskCallCount", eFieldType.Long));
            fields["AskCallCount"].Nullable = true;
            fields.Add(DbObjectFactory.GetField("AskDerivation", eFieldType.Long));
            fields["AskDerivation"].Nullable = true;
            fields.Add(DbObjectFactory.GetField("AskTimeAvailable", eFieldType.Date));
            fields.Add(DbObjectFactory.GetField("AskLastTelephonyResponse", eFieldType.Date));
            // The last telephony and web results and the two working-priority fields are removed
            // from records by AddRecord and UpdateRecord and skipped by GetRecord when not
            // populated, so this class's insert and update paths leave them out; CreateReport and
            // GetSubStates read the result fields back.
            fields.Add(DbObjectFactory.GetField(FieldLastTelephonyResult, eFieldType.Long));
            fields.Add(DbObjectFactory.GetField(FieldLastTelephoneSubResult, eFieldType.Long));
            fields.Add(DbObjectFactory.GetField("AskLastTelephonyCoefficient", eFieldType.Long));
            fields["AskLastTelephonyCoefficient"].Nullable = true;
            fields.Add(DbObjectFactory.GetField(FieldTelephonyWorkingPriority, eFieldType.Double));
            fields.Add(DbObjectFactory.GetField("AskLastWebResponse", eFieldType.Date));
            fields.Add(DbObjectFactory.GetField(FieldLastWebResult, eFieldType.Long));
            fields.Add(DbObjectFactory.GetField("AskLastWebCoefficient", eFieldType.Long));
            fields["AskLastWebCoefficient"].Nullable = true;
            fields.Add(DbObjectFactory.GetField(FieldWebWorkingPriority, eFieldType.Double));
            return DbObjectFactory.GetTable(ListTableName, fields);
        }

        /// <summary>
        /// Obtains the default table of calls
        /// </summary>
        private static IDbTable GetDefaultAskCall()
        {
            // Builds the AskAppel layout; it is used for new files, for the temporary call table
            // during exports, and as the per-row template in AddCallsData.
            IDbFieldCollection fields = DbObjectFactory.GetFieldCollection();
            fields.Add(DbObjectFactory.GetField(FieldListId, eFieldType.Long));
            // The case id here is indexed but neither unique nor auto-incremented, because many
            // call rows point at one case; Export and AddCallsData join calls to cases through
            // this column.
            fields[FieldListId].IndexName = "INDEX1";
            fields.Add(DbObjectFactory.GetField("AskHeureAppel", eFieldType.Date));
            fields.Add(DbObjectFactory.GetField("AgentId", eFieldType.Long));
            fields.Add(DbObjectFactory.GetField("AskEtat", eFieldType.Long));
            fields.Add(DbObjectFactory.GetField("AskSubState", eFieldType.Long));
            fields.Add(DbObjectFactory.GetField("CallId", eFieldType.Long));
            fields.Add(DbObjectFactory.GetField("AskDerivation", eFieldType.Long));
            fields.Add(DbObjectFactory.GetField("AskRecover", eFieldType.Date));
            return DbObjectFactory.GetTable(CallTableName, fields);
        }

        /// <summary>
        /// Merges two database structures
        /// </summary>
        private static IDbDatabase MergeDatabases(IDbDatabase database1, IDbDatabase database2)
        {
            // When exactly one side is present it is returned as it is, with no copying; when both
            // are null the code falls through and returns a new empty database because both loops
            // below are skipped.
            if (database1 != null && database2 == null)
                return database1;
            if (database1 == null && database2 != null)
                return database2;

            IDbDatabase merged = DbObjectFactory.GetDatabaseStructure();
            if (database1 != null)
            {
                // Tables from the first database keep their order and are each merged with the
                // same-keyed table of the second; MergeTables returns a table unchanged when its
                // partner is null.
                foreach (IDbTable table in database1)
                {
                    if (table != null)
                        merged.Add(MergeTables(table, database2[table.Key]));
                }
            }
            if (database2 != null)
            {
                // Tables that exist only in the second database are appended after the first
                // database's tables; the ContainsKey check keeps a table that was already merged
                // from being added twice.
                foreach (IDbTable table in database2)
                {
                    if (table != null && !merged.ContainsKey(table.Key))
                        merged.Add(MergeTables(table, database1[table.Key]));
                }
            }
            return merged;
        }

        /// <summary>
        /// Merges two table structures
        /// </summary>
        private static IDbTable MergeTables(IDbTable table1, IDbTable table2)
        {
            // When only one table is given it is returned unchanged.
            if (table1 != null && table2 == null)
                return table1;
            if (table1 == null && table2 != null)
                return table2;
            // Tables with different names are not combined: the first one wins entirely and the
            // second is discarded.
            if (table1.TableName != table2.TableName)
                return table1;

            IDbTable merged = DbObjectFactory.GetTable(table1.TableName);
            // All of the first table's fields are copied in their order, then only the second
            // table's fields whose keys are new are appended; for example default AskTelephone
            // (Text) plus a custom AskTelephone (Long) and Region gives AskTelephone as Text
            // followed by Region.
            foreach (IDbField Field in table1.Fields)
            {
                merged.Fields.Add(Field);
            }
            foreach (IDbField Field in table2.Fields)
            {
                if (Field == null || !merged.Fields.ContainsKey(Field.Key))
                    merged.Fields.Add(Field);
            }
            return merged;
        }

        /// <summary>
        /// Obtains the call states definition of the list
        /// </summary>
        /// <returns>An ICallStates instance</returns>
        public static ICallStates GetStates()
        {
            // Created on the first call and reused after that, so the states file is read and
            // possibly rewritten by CallStates.Init only once for the lifetime of the type.
            if (_StatesInstance == null)
                _StatesInstance = new CallStates();
            return _StatesInstance;
        }

        /// <summary>
        /// List version
        /// </summary>
        public enum eListVersion
        {
            /// <summary>
            /// First version, default one
            /// </summary>
            Version520 = 520,
            /// <summary>
            /// Latest version
            /// </summary>
            LatestVersion = eListVersion.Version520
        }
        /// <summary>
        /// Table name of ask lists
        /// </summary>
        public const string ListTableName = "AskListe";
        /// <summary>
        /// Table name of ask calls
        /// </summary>
        public const string CallTableName = "AskAppel";
        /// <summary>
        /// Temporary table name of calls used into upgrade procedures
        /// </summary>
        public const string TemporaryCallTableName = "tmpAskAppel";

        #region Fields name
        /// <summary>
        /// List id field name
        /// </summary>
        public const string FieldListId = "AskInterview";
        /// <summary>
        /// Telephone field name
        /// </summary>
        public const string FieldTelephone = "AskTelephone";
        /// <summary>
        /// Email field name
        /// </summary>
        public const string FieldEmail = "AskEmail";
        /// <summary>
        /// Last telephony result (call status) field name
        /// </summary>
        public const string FieldLastTelephonyResult = "AskLastTelephonyResult";
        /// <summary>
        /// Last telephone sub result (call status detail) field name
        /// </summary>
        public const string FieldLastTelephoneSubResult = "AskLastTelephonySubResult";
        /// <summary>
        /// Last web result (web connexion status) field name
        /// </summary>
        public const string FieldLastWebResult = "AskLastWebResult";
        /// <summary>
        /// Telephone priority of case field name
        /// </summary>
        private const string FieldTelephonyWorkingPriority = "AskTelephonyWorkingPriority";
        /// <summary>
        /// Web priority of case field name
        /// </summary>
        private const string FieldWebWorkingPriority = "AskWebWorkingPriority";
        /// <summary>
        /// Priority of case field name
        /// </summary>
        private const string FieldPriority = "AskPriority";
        /// <summary>
        /// Old ask interview field name
        /// </summary>
        private const string FieldOldAskInterview = "AskOldAskInterview";
        /// <summary>
        /// Deprecated survey interview id field name
        /// </summary>
        private const string FieldDeprecatedSurveyInterview = "AskSurveyInterviewId"; //Deprecated
        /// <summary>
        /// Survey interview Id field name
        /// </summary>
        private const string FieldSurveyInterview = "AskSurveyIntvwId";
        /// <summary>
        /// Deprecated appointment time field name
        /// </summary>
        private const string FieldDeprecatedAppointmentTime = "AskDateRappel"; //Deprecated
        /// <summary>
        /// Appointment time field name
        /// </summary>
        private const string FIELD_APPOINTMENT_TIME = "AskAppTime";
        /// <summary>
        /// Deprecated appointment message field name
        /// </summary>
        private const string FieldDeprecatedAppointmentMessage = "AskMessage"; //Deprecated
        /// <summary>
        /// Appointment message field name
        /// </summary>
        private const string FieldAppointmentMessage = "AskAppMessage";
        /// <summary>
        /// Deprecated appointment importance field name
        /// </summary>
        private const string FieldDeprecatedAppointmentImportance = "AskImportance"; //Deprecated
        /// <summary>
        /// Appointment importance field name
        /// </summary>
        private const string FieldAppointmentImportance = "AskAppImportance";
        /// <summary>
        /// Old call now Id field name
        /// </summary>
        private const string FieldDeprecatedCallNow = "AskCallbackNow";
        /// <summary>
        /// Call now field name
        /// </summary>
        private const string FieldCallNow = "AskCallNow";
        /// <summary>
        /// Deprecated last telephony result
        /// </summary>
        private const string FieldDeprecatedLastTelephonyResult = "AskLastState"; //Deprecated
        /// <summary>
        /// Deprecated last telephone sub result
        /// </summary>
        private const string FieldDeprecatedLastTelephoneSubResult = "AskLastSubState"; //Deprecated        
        /// <summary>
        /// Is over call back protection
        /// </summary>
        private const string FieldIsOverCallBack = "AskIsOverCallBack";
        /// <summary>
        /// Peneo
        /// </summary>
        private const string FieldPeneo = "AskPeneo";
        /// <summary>
        /// Skill Peneo
        /// </summary>
        private const string FieldSkillPeneo = "AskSkillPeneo";
        /// <summary>
        /// Quota Reached
        /// </summary>
        private const string FieldQuotaReached = "AskQuotaReached";
        /// <summary>
        /// Acknowledge message
        /// </summary>
        private const string FieldAcknowledgeMessage = "AskCallAcknowledgementMessage";
        #endregion
        /// <summary>
        /// Cache for GetStates; it holds definitions only, while GetReport builds a separate
        /// CallStates with counts each time.
        /// </summary>
        private static ICallStates _StatesInstance = null;
        /// <summary>
        /// Translation key for a state name, built from the state code; code 7 gives the key
        /// callState7, and InitDefault and ParseRoot look up every default name this way.
        /// </summary>
        private const string TranslationKeyFormat = "callState{0}";
        /// <summary>
        /// Name of the custom structure file read and seeded by GetListStructure.
        /// </summary>
        private const string StructureXmlFileName = "ListerStructure.xml";

        /// <summary>
        /// Ask List class
        /// </summary>
        private class SyvonixList : ISyvonixList
        {

            #region "Private consts"
            /// <summary>
            /// Removes one case row; the {0} slot receives an integer id formatted with the
            /// invariant culture, from DeleteRecord(int) directly or from TryFormatId.
            /// </summary>
            private const string DeleteFormat = "DELETE FROM AskListe WHERE AskInterview={0}";
            #endregion
            #region "Private class members"
            /// <summary>
            /// Built-in AskListe fields, set from GetDefaultAskList; GetRecord uses it to tell
            /// built-in fields from user columns and ExportToList uses it as the base layout of a
            /// new file.
            /// </summary>
            private IDbFieldCollection _syvonixFields = null;
            /// <summary>
            /// Connection of the most recent operation; every ConnectToInputDb call replaces it, so
            /// after CreateNew or MergeList it points at the import source rather than at the list
            /// file.
            /// </summary>
            private Query _inputQuery;
            /// <summary>
            /// Set on failure and never cleared on success, so it is only meaningful right after a
            /// method has returned false or null.
            /// </summary>
            private Exception _lastException;
            /// <summary>
            /// Next id to hand out when the target id column is not auto-incremented; FillData
            /// seeds it from the file's current maximum and GetRecord advances it once per row.
            /// </summary>
            private int _currentUniqueId = 0;
            /// <summary>
            /// Last percentage and status sent through Progress, reused by the one-argument
            /// FireEvent overloads so a text-only update does not reset the progress bar.
            /// </summary>
            private int _lastPercentage = 0;
            private string _lastStatus = string.Empty;
            #endregion

            /// <summary>
            /// Creates new instance of Ask list
            /// </summary>
            public SyvonixList()
            {
                // FileName is set to empty rather than null because Close compares it with
                // string.Empty to decide whether to compact a file.
                Database = null;
                FileName = string.Empty;
            }
            /// <summary>
            /// Creates new instance of Ask list
            /// </summary>
            /// <param name="fileName">Filename</param>
            public SyvonixList(string fileName)
            {
                // The connection string uses the ACE OLE DB provider with the file as data source,
                // the same form used by every later operation on this list.
                this.FileName = fileName;
                string connectionString = string.Format(
                "Provider=Microsoft.ACE.OLEDB.12.0;data source={0};",
                FileName);
                Database = DbObjectFactory.GetDatabaseStructure(connectionString);

                //To deserialize the deprecated field name
                if (Database.ContainsKey(ListFactory.ListTableName) &&
                    Database[ListFactory.ListTableName].Fields.ContainsKey("AskIsOverCallback"))
                {
                    // An older spelling of the over-callback column is cloned, renamed to
                    // FieldIsOverCallBack and swapped in, so later lookups by that constant find
                    // it; only the in-memory structure changes, no SQL runs against the file.
                    IDbField oldCallbackField = Database[ListFactory.ListTableName].Fields["AskIsOverCallback"].Clone();
                    oldCallbackField.Name = FieldIsOverCallBack;
                    Database[ListFactory.ListTableName].Fields.Replace("AskIsOverCallback", oldCallbackField);
                }
            }

            #region "Public Method - SyvonixList"
            #region "Structure information"
            /// <summary>
            /// Obtaisn the file name of the list
            /// </summary>
            public string FileName {get;private set;}
            /// <summary>
            /// Obtains the database structure of the list
            /// </summary>
            public IDbDatabase Database {get;private set;}
            #endregion      
            #region "Global action"
            /// <summary>
            /// Creates a new list
            /// </summary>
            /// <param name="outputFileName">Output list full path</param>
            /// <param name="inputConnectionString">Source connection string</param>
            /// <param name="tableName">Input table or query name</param>
            /// <param name="columnNames">List of columns to export</param>
            /// <param name="columnTypes">List of column type to export</param>
            /// <param name="telephoneColumnName">The column that contains the telephone number</param>
            /// <param name="emailColumnName">The column that contains the email</param>
            /// <param name="prefixTelWithZero"></param>
            /// <returns></returns>
            public bool CreateNew(string outputFileName,
                                  string inputConnectionString,
                                  string tableName,
                                  ArrayList columnNames,
                                  ArrayList columnTypes,
                                  string telephoneColumnName,
                                  string emailColumnName,
                                  bool prefixTelWithZero)
            {

                // Steps run in a fixed order: set the target file and layout, connect to the
                // source, add the chosen source columns and create the file, then copy rows; the
                // first failing step returns false with LastException set.
                FireEvent("Preparing the output file...");
                FileName = outputFileName;
                // Database becomes the default-plus-custom layout rather than anything read from a
                // file, and CreateDbStructure appends the imported columns to its AskListe table
                // before the file is created.
                Database = GetListStructure();
                // Only the built-in defaults go here, so fields that come from the custom
                // structure file count as user columns in GetRecord and are filled from same-named
                // source columns.
                _syvonixFields = GetDefaultAskList().Fields;

                FireEvent("Establish connection to the input data source...");
                if (ConnectToInputDb(inputConnectionString) == false)
                    return false;

                FireEvent("Creates the structure of the output file...");
                if (CreateDbStructure(tableName, columnNames, columnTypes) == false)
                    return false;

                FireEvent("Fill the output file...");
                // With no column links, GetRecord fills only non-built-in fields by name, and
                // telephone and email are copied from the two named columns inside FillData.
                if (FillData(tableName, telephoneColumnName, emailColumnName, null, prefixTelWithZero) == false)
                    return false;

                return true;
            }
            /// <summary>
            /// Merges a list
            /// </summary>
            /// <param name="connectionString">Source connection string</param>
            /// <param name="tableName">Input table or query name</param>
            /// <param name="columnLinks">List of column links ([SyvonixFieldName] >> {InputColumnName})</param>
            /// <param name="prefixTelWithZero"></param>
            /// <returns></returns>
            public bool MergeList(string connectionString, string tableName, System.Collections.Hashtable columnLinks, bool prefixTelWithZero)
            {
                // Unlike CreateNew this keeps the Database read from the existing file, so new
                // rows are shaped by the columns the file already has.
                _syvonixFields = GetDefaultAskList().Fields;
                FireEvent("Establish connection to the input data source...");
                if (ConnectToInputDb(connectionString) == false)
                    return false;

                FireEvent("Adding new records...");
                // The telephone column is the source column linked to AskTelephone, so the prefix
                // applies to it; the email is filled only through the link table.
                string telephoneColumn = (columnLinks != null && columnLinks.ContainsKey(FieldTelephone)) ? columnLinks[FieldTelephone].ToString() : string.Empty;
                // Passing the link table makes GetRecord fill every linked field, built-in or not,
                // while unlinked fields get no source value; for example links AskTelephone to
                // Phone and Region to Area fill those two, and the telephone is then rewritten
                // with the optional leading zero.
                return FillData(tableName, telephoneColumn, string.Empty, columnLinks, prefixTelWithZero);
            }
            /// <summary>
            /// Exports a list
            /// </summary>
            /// <param name="fileName">The output file name</param>
            /// <param name="fieldsName">The export structure foreach column to export</param>
            /// <param name="sqlQuery">The query to export</param>
            /// <param name="sqlQueryForCount">The query to count the number of item to export</param>
            /// <param name="addCallWhenList">True to add the dependance calls</param>
            /// <param name="prefixWithZero"></param>
            /// <returns></returns>
            public bool Export(string fileName,
                               ArrayList fieldsName,
                               string sqlQuery,
                               string sqlQueryForCount,
                               bool addCallWhenList,
                               bool prefixWithZero)
            {

                // Exports read from this list's own file, whatever connection was used last.
                FireEvent("Establish connection to the list ...");
                string ConnectionString = string.Format("Provider=Microsoft.ACE.OLEDB.12.0;data source={0};", this.FileName);
                if (ConnectToInputDb(ConnectionString) == false)
                    return false;


                // The caller's count query must return a column named CountOfRecord; the value
                // feeds the progress percentages of whichever export runs.
                IDataReader Reader = _inputQuery.GetReader(sqlQueryForCount);
                if (Reader == null)
                {
                    _lastException = new Exception("Cannot determines the count of records to export");
                    return false;
                }
                int RecordCount = 0;
                // The unboxing cast needs an Int32; any other type, like a missing column, throws
                // and is reported through the catch below, and a query that returns no row leaves
                // the count at 0.
                try
                {
                    if (Reader.Read())
                    {
                        RecordCount = (int)Reader["CountOfRecord"];
                    }
                    Reader.Close();
                }
                catch
                {
                    string msg = "Cannot determines the count of records to export.";
                    if (this._inputQuery.LastException != null)
                        msg = msg + "\r\n" + this._inputQuery.LastException.Message;

                    _lastException = new Exception(msg);
                    return false;
                }

                // The row reader is opened before the extension is checked, so the
                // unknown-extension branch closes it explicitly; the other branches hand it to an
                // exporter that closes it.
                IDataReader ListReader = _inputQuery.GetReader(sqlQuery);
                FileInfo f = new FileInfo(fileName);
                // FileInfo.Extension includes the dot and the match is case-sensitive, so a name
                // ending in .XLS goes to the default branch and fails.
                switch (f.Extension)
                {
                    case ".xls":
                        return ExportToExcel(fileName, fieldsName, ListReader, RecordCount);
                    case ".csv":
                        return ExportToCSV(fileName, fieldsName, ListReader, RecordCount);
                    case ".lst":
                        // The .lst case leaves the switch instead of returning, because list
                        // exports may also need the related calls read below.
                        break;
                    case ".mdb":
                        return ExportToAccess(fileName, fieldsName, ListReader, RecordCount);
                    default:
                        ListReader.Close();
                        _lastException = new Exception("Incorrect file extension");
                        return false;
                }

                IDataReader CallReader = null;
                int CallCount = 0;
                if (addCallWhenList)
                {
                    // The caller's query is wrapped as the derived table t and joined on
                    // AskInterview, so it must select that column; the call count only drives
                    // progress and stays 0 if the count query fails.
                    IDataReader CountReader = _inputQuery.GetReader("SELECT Count([AskAppel].AskInterview) AS CountOfCall FROM [AskAppel] INNER JOIN (" + sqlQuery + ") as t ON AskAppel.AskInterview = t.AskInterview;");
                    if (CountReader != null)
                    {
                        if (CountReader.Read())
                            CallCount = (int)CountReader["CountOfCall"];

                        CountReader.Close();
                    }
                    // Reads every call whose case is part of the export, with all AskAppel
                    // columns; AddCallsData later copies only the columns that exist in the
                    // default call layout.
                    CallReader = _inputQuery.GetReader("SELECT [AskAppel].* FROM [AskAppel] INNER JOIN (" + sqlQuery + ") as t ON AskAppel.AskInterview = t.AskInterview;");
                }

                // The same prefix flag that other callers use is passed on, so telephone numbers
                // in the new list can get a leading zero.
                return ExportToList(fileName, fieldsName, ListReader, RecordCount, addCallWhenList, CallReader, CallCount, prefixWithZero);
            }
            /// <summary>
            /// Obtains the records
            /// </summary>
            /// <returns></returns>
            public DataTable GetRecords()
            {
                // Returns null, not an empty table, when the connection cannot be made.
                FireEvent("Establish connection to the list ...");
                string ConnectionString = string.Format("Provider=Microsoft.ACE.OLEDB.12.0;data source={0};", this.FileName);
                if (!ConnectToInputDb(ConnectionString))
                    return null;

                //Construct the Select list
                string list = "";
                // Builds a bracketed column list from the in-memory layout, leaving out Binary
                // fields; with AskInterview, AskTelephone and a Binary Photo it yields SELECT
                // [AskInterview], [AskTelephone] FROM [AskListe] ORDER BY [AskInterview];.
                foreach (IDbField Field in Database[ListFactory.ListTableName].Fields)
                {
                    if (Field.Type != eFieldType.Binary)
                    {
                        if (list != "")
                            list = list + ", ";
                        list = list + "[" + Field.Name + "]";
                    }
                }
                string SQLQuery = "SELECT " + list + " FROM [" + ListFactory.ListTableName + "] ORDER BY [" + ListFactory.FieldListId + "];";
                IDataReader ListReader = _inputQuery.GetReader(SQLQuery);

                DataTable records = new DataTable();
                // DataTable.Load reads the whole result, so the reader can be closed straight
                // after.
                records.Load(ListReader);
                ListReader.Close();

                return records;
            }
            #endregion
            #region "Record action"
            /// <summary>
            /// Adds fields to the list
            /// </summary>
            /// <param name="fields"></param>
            /// <returns></returns>
            public bool AddFields(IDbFieldCollection fields)
            {
                FireEvent("Establish connection to the list ...");
                string ConnectionString = string.Format("Provider=Microsoft.ACE.OLEDB.12.0;data source={0};", this.FileName);
                if (ConnectToInputDb(ConnectionString) == false)
                    return false;

                // Each field is added by its own ALTER TABLE statement, so a failure stops the
                // loop but leaves earlier columns in the file; Database is not changed here.
                int index = 0;
                foreach (IDbField field in fields)
                {
                    string QueryText = string.Format("ALTER TABLE {0} ADD COLUMN {1}", ListTableName, field.GetFieldDefinition());
                    if (this._inputQuery.Execute(QueryText) == false)
                    {
                        this._lastException = this._inputQuery.LastException;
                        return false;
                    }

                    index++;
                    // Percentages are truncated by integer division: with three fields the updates
                    // read 33, 66 and 100.
                    FireEvent(CalculatePercentage(index, fields.Count), string.Format("Fields '{0}' added ({1}/{2})", field.Name, index, fields.Count));
                }

                return true;
            }
            /// <summary>
            /// Removes fields of the list
            /// </summary>
            /// <param name="fieldsName">Fields name</param>
            /// <returns></returns>
            public bool RemoveFields(ArrayList fieldsName)
            {
                FireEvent("Establish connection to the list ...");
                string ConnectionString = string.Format("Provider=Microsoft.ACE.OLEDB.12.0;data source={0};", this.FileName);
                if (ConnectToInputDb(ConnectionString) == false)
                    return false;

                int index = 0;
                // Columns are dropped one at a time with the same stop-at-first-failure rule as
                // AddFields; the names are inserted into the statement without brackets.
                for (int i = 0; i < fieldsName.Count; i++)
                {
                    string QueryText = string.Format("ALTER TABLE {0} DROP COLUMN {1}", ListTableName, fieldsName[i].ToString());
                    if (this._inputQuery.Execute(QueryText) == false)
                    {
                        this._lastException = this._inputQuery.LastException;
                        return false;
                    }
                    index++;
                    FireEvent(CalculatePercentage(index, fieldsName.Count), string.Format("Fields '{0}' removed ({1}/{2})", fieldsName[i], index, fieldsName.Count));
                }

                return true;
            }
            /// <summary>
            /// Renames fields of the list
            /// </summary>
            /// <param name="fieldsName">Fields name</param>
            /// <returns></returns>
            public bool RenameFields(System.Collections.Hashtable fieldsName)
            {
                FireEvent("Establish connection to the list ...");
                string ConnectionString = string.Format("Provider=Microsoft.ACE.OLEDB.12.0;data source={0};", this.FileName);
                if (ConnectToInputDb(ConnectionString) == false)
                    return false;

                // The old-to-new name table is handed to Query.Rename as a whole, so progress
                // jumps straight to 100 on success.
                if (_inputQuery.Rename(ListTableName, fieldsName) == false)
                {
                    _lastException = this._inputQuery.LastException;
                    return false;
                }

                FireEvent(100, "Fields successfully renamed");
                return true;
            }
            /// <summary>
            /// Obtains duplicated records
            /// </summary>
            /// <param name="fieldsName">Fields name list to test the duplicate</param>
            /// <returns>List of data table contains the duplicate values</returns>
            public DataTable SearchDuplicates(ArrayList fieldsName)
            {
                FireEvent("Establish connection to the list ...");
                string ConnectionString = string.Format("Provider=Microsoft.ACE.OLEDB.12.0;data source={0};", this.FileName);
                if (ConnectToInputDb(ConnectionString) == false)
                    return null;

                // Names are placed inside [ ] in the generated SQL, so a null name or one
                // containing a closing bracket is rejected before any query is built.
                if (ContainsInvalidFieldName(fieldsName))
                {
                    _lastException = new Exception("Cannot execute the query\r\nInvalid field name");
                    return null;
                }

                // Joins each row to its duplicate group on every key field; for AskTelephone and
                // AskEmail this gives (AskListe.[AskTelephone]=d.[AskTelephone]) AND
                // (AskListe.[AskEmail]=d.[AskEmail]).
                string ConditionQuery = string.Empty;
                for (int i = 0; i < fieldsName.Count; i++)
                {
                    if (ConditionQuery != string.Empty)
                        ConditionQuery += " AND ";
                    ConditionQuery += string.Format("({0}.[{1}]=d.[{1}])",
                                                    ListTableName,
                                                    fieldsName[i]);
                }
                // Every copy in a duplicate group is returned, not just the extra ones; rows with
                // a null in any key field never match, because SQL equality with null is never
                // true.
                string QueryText = string.Format("SELECT {0}.* FROM {0} INNER JOIN ({1}) AS d ON ({2});",
                                                 ListTableName,
                                                 GetDuplicateQuery(fieldsName),
                                                 ConditionQuery);
                IDataReader Reader = this._inputQuery.GetReader(QueryText);
                if (Reader == null)
                {
                    _lastException = new Exception("Cannot execute the query\r\n" + this._inputQuery.LastException.Message);
                    return null;
                }

                DataTable Duplicates = new DataTable();
                Duplicates.Load(Reader);
                Reader.Close();
                return Duplicates;
            }
            /// <summary>
            /// Removes duplicated records
            /// </summary>
            /// <param name="fieldsName">Fields name list to test the duplicate</param>
            /// <param name="rules">Rules to preserve lines</param>
            /// <returns>True on success</returns>
            public bool RemoveDuplicates(ArrayList fieldsName, eRemoveDuplicatesRules rules)
            {
                FireEvent("Establish connection to the list ...");
                string ConnectionString = string.Format("Provider=Microsoft.ACE.OLEDB.12.0;data source={0};", this.FileName);
                if (ConnectToInputDb(ConnectionString) == false)
                    return false;
 
                if (ContainsInvalidFieldName(fieldsName))
                {
                    _lastException = new Exception("Cannot remove the items\r\nInvalid field name");
                    return false;
                }

                // With RemoveFirst the keeper of each group is the smallest AskInterview,
                // otherwise the largest; ids 4, 9 and 12 sharing a telephone lose 9 and 12 under
                // Min, or 4 and 9 under Max.
                string sRules = rules == eRemoveDuplicatesRules.RemoveFirst ? "Min" : "Max";

                // Three clauses are built per key field: ConditionQuery joins rows to the
                // duplicate groups d, Field lists d columns to group by, and ConditionSelectQuery
                // joins rows to the keeper table m.
                string ConditionQuery = string.Empty;
                string Field = string.Empty;
                string ConditionSelectQuery = string.Empty;
                for (int i = 0; i < fieldsName.Count; i++)
                {
                    if (ConditionQuery != string.Empty)
                        ConditionQuery += " AND ";
                    ConditionQuery += string.Format("({0}.[{1}]=d.[{1}])", ListTableName, fieldsName[i]);

                    if (Field != string.Empty)
                        Field += ",";
                    Field += string.Format("d.[{0}]", fieldsName[i]);

                    if (ConditionSelectQuery != string.Empty)
                        ConditionSelectQuery += " AND ";
                    ConditionSelectQuery += string.Format("({0}.[{1}]=m.[{1}])", ListTableName, fieldsName[i]);
                }

                //Determines the records to preserves
                string QueryText = string.Format("SELECT {0}({2}.[{3}]) AS {0}OfId, {1} FROM {2} INNER JOIN ({4}) AS d ON {5} GROUP BY {1}", 
                                                 sRules, 
                                                 Field,
                                                 ListTableName, 
                                                 FieldListId, 
                                                 GetDuplicateQuery(fieldsName),
                                                 ConditionQuery);

                // The inner query yields one keeper id per duplicate group (aliased MinOfId or
                // MaxOfId); this outer query selects every row of those groups whose id differs
                // from the keeper, which are the rows to delete.
                string QuerySubSelect = string.Format("SELECT [{0}] FROM {1} INNER JOIN ({2}) AS m ON {3} WHERE {1}.[{0}]<>m.{4}OfId",
                                                        FieldListId,
                                                        ListTableName,
                                                        QueryText,
                                                        ConditionSelectQuery,
                                                        sRules);

                IDataReader records = this._inputQuery.GetReader(QuerySubSelect);
                if (records == null)
                {
                    string msg = "Cannot remove the items";
                    if (this._inputQuery.LastException != null)
                        msg = msg + "\r\n" + this._inputQuery.LastException.Message;

                    _lastException = new Exception(msg);
                    return false;
                }

                // All deletions are collected first and run as one QueryTransaction after the
                // reader is closed, so no row is deleted while the selecting reader is still open.
                QueryTransaction transaction = new QueryTransaction();
                while (records.Read())
                {
                    transaction.Add(string.Format("DELETE FROM {0} WHERE [{1}]={2}", ListTableName, FieldListId, records[FieldListId]));
                }
                records.Close();

                if (this._inputQuery.Execute(transaction) == false)
                {
                    string msg = "Cannot remove the items";
                    if (this._inputQuery.LastException != null)
                        msg = msg + "\r\n" + this._inputQuery.LastException.Message;

                    _lastException = new Exception(msg);
                    return false;
                }

                return true;
            }
            #region "Private record action"
            /// <summary>
            /// Indicates if a field name cannot be written between brackets
            /// </summary>
            private static bool ContainsInvalidFieldName(IList fieldsName)
            {
                // Scans the whole list; an empty list returns false.
                foreach (object name in fieldsName)
                {
                    if (name == null || name.ToString().IndexOf(']') >= 0)
                        return true;
                }
                return false;
            }
            /// <summary>
            /// Formats a record id as an invariant integer literal
            /// </summary>
            private static bool TryFormatId(object value, out string id)
            {
                // The value is turned into invariant text and parsed back as a long, so only an
                // integer reaches the WHERE clause: 42 or " 42 " gives "42", while 42.5, "abc",
                // null and DBNull fail.
                long number;
                if (value != null && value != DBNull.Value &&
                    long.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
                {
                    id = number.ToString(CultureInfo.InvariantCulture);
                    return true;
                }
                id = null;
                return false;
            }
            /// <summary>
            /// Obtains the duplicate request
            /// </summary>
            /// <param name="FieldsName">Fields name</param>
            /// <returns></returns>
            private string GetDuplicateQuery(IList FieldsName)
            {
                // Builds the grouping query shared by SearchDuplicates and RemoveDuplicates; for
                // AskTelephone it yields SELECT [AskTelephone], Count([AskTelephone]) AS
                // CountOfAskTelephone FROM AskListe GROUP BY [AskTelephone] HAVING
                // (Count([AskTelephone])>1).
                string FieldList = string.Empty;
                string FieldGroupBy = string.Empty;
                string ConditionQuery = string.Empty;
                for (int i = 0; i < FieldsName.Count; i++)
                {
                    if (FieldList != string.Empty)
                        FieldList += ",";
                    FieldList += string.Format("[{0}], Count([{0}]) AS CountOf{0}", FieldsName[i]);
                    if (FieldGroupBy != string.Empty)
                        FieldGroupBy += ",";
                    FieldGroupBy += "[" + FieldsName[i] + "]";
                    if (ConditionQuery != string.Empty)
                        ConditionQuery += " AND ";
                    // Count of a column skips nulls, so every key field must have more than one
                    // non-null value in a group, and groups of null keys drop out.
                    ConditionQuery += string.Format("(Count([{0}])>1)", FieldsName[i]);
                }
                return string.Format("SELECT {0} FROM {1} GROUP BY {2} HAVING {3}",
                                     FieldList,
                                     ListTableName,
                                     FieldGroupBy,
                                     ConditionQuery);
            }

            /// <summary>
            /// Adds a record to the list
            /// </summary>
            /// <param name="record"></param>
            /// <returns></returns>
            public bool AddRecord(IDbFieldCollection record)
            {
                FireEvent("Establish connection to the list ...");
                string ConnectionString = string.Format("Provider=Microsoft.ACE.OLEDB.12.0;data source={0};", this.FileName);
                if (ConnectToInputDb(ConnectionString) == false)
                    return false;

                // The result and working-priority fields are removed from the caller's collection
                // before the INSERT, so the record object comes back without them and inserts
                // never set them.
                record.RemoveAt(FieldLastTelephonyResult);
                record.RemoveAt(FieldLastTelephoneSubResult);
                record.RemoveAt(FieldLastWebResult);
                record.RemoveAt(FieldTelephonyWorkingPriority);
                record.RemoveAt(FieldWebWorkingPriority);

                string QueryText = Query.GetInsertQuery(ListTableName, record);
                if (this._inputQuery.Execute(QueryText) == false)
                {
                    string msg = "Cannot add record.";
                    if (this._inputQuery.LastException != null)
                        msg = msg + "\r\n" + this._inputQuery.LastException.Message;


                    _lastException = new Exception(msg);
                    return false;
                }

                return true;
            }
            /// <summary>
            /// Adds records to the list
            /// </summary>
            /// <param name="records"></param>
            /// <returns></returns>
            public bool AddRecord(ArrayList records)
            {
                FireEvent("Establish connection to the list ...");
                string ConnectionString = string.Format("Provider=Microsoft.ACE.OLEDB.12.0;data source={0};", this.FileName);
                if (ConnectToInputDb(ConnectionString) == false)
                    return false;

                // Each record is inserted with its own statement; the first failure stops the loop
                // and earlier rows stay inserted, and an item that is not an IDbFieldCollection
                // throws InvalidCastException.
                int index = 0;
                for (int i = 0; i < records.Count; i++)
                {
                    IDbFieldCollection Record = (IDbFieldCollection)records[i];
                    Record.RemoveAt(FieldLastTelephonyResult);
                    Record.RemoveAt(FieldLastTelephoneSubResult);
                    Record.RemoveAt(FieldLastWebResult);
                    Record.RemoveAt(FieldTelephonyWorkingPriority);
                    Record.RemoveAt(FieldWebWorkingPriority);

                    string QueryText = Query.GetInsertQuery(ListTableName, Record);
                    if (this._inputQuery.Execute(QueryText) == false)
                    {
                        string msg = "Cannot add the record.";
                        if (this._inputQuery.LastException != null)
                            msg = msg + "\r\n" + this._inputQuery.LastException.Message;


                        _lastException = new Exception(msg);
                        return false;
                    }

                    index++;
                    FireEvent(CalculatePercentage(index, records.Count), string.Format("The record was added ({0}/{1})", index, records.Count));
                }

                return true;
            }
            /// <summary>
            /// Updates a record to the list
            /// </summary>
            /// <param name="record"></param>
            /// <returns></returns>
            public bool UpdateRecord(IDbFieldCollection record)
            {
                FireEvent("Establish connection to the list ...");
                string ConnectionString = string.Format("Provider=Microsoft.ACE.OLEDB.12.0;data source={0};", this.FileName);
                if (ConnectToInputDb(ConnectionString) == false)
                    return false;

                // Strips the same fields as AddRecord, so an update never changes the last results
                // or working priorities.
                record.RemoveAt(FieldLastTelephonyResult);
                record.RemoveAt(FieldLastTelephoneSubResult);
                record.RemoveAt(FieldLastWebResult);
                record.RemoveAt(FieldTelephonyWorkingPriority);
                record.RemoveAt(FieldWebWorkingPriority);

                string recordId;
                // The id must be present and integer-valued; otherwise the method fails before any
                // SQL is built.
                if (!TryFormatId(record[FieldListId].Value, out recordId))
                {
                    _lastException = new Exception("Cannot update record.");
                    return false;
                }

                string QueryText = Query.GetUpdateQuery(ListTableName, record, " WHERE " + FieldListId + "=" + recordId);
                if (this._inputQuery.Execute(QueryText) == false)
                {
                    string msg = "Cannot update record.";
                    if (this._inputQuery.LastException != null)
                        msg = msg + "\r\n" + this._inputQuery.LastException.Message;

                    _lastException = new Exception(msg);
                    return false;
                }

                return true;
            }
            /// <summary>
            /// Updates records to the list
            /// </summary>
            /// <param name="records"></param>
            /// <returns></returns>
            public bool UpdateRecord(ArrayList records)
            {
                FireEvent("Establish connection to the list ...");
                string ConnectionString = string.Format("Provider=Microsoft.ACE.OLEDB.12.0;data source={0};", this.FileName);
                if (ConnectToInputDb(ConnectionString) == false)
                    return false;

                int index = 0;
                for (int i = 0; i < records.Count; i++)
                {
                    IDbFieldCollection Record = (IDbFieldCollection)records[i];
                    Record.RemoveAt(FieldLastTelephonyResult);
                    Record.RemoveAt(FieldLastTelephoneSubResult);
                    Record.RemoveAt(FieldLastWebResult);
                    Record.RemoveAt(FieldTelephonyWorkingPriority);
                    Record.RemoveAt(FieldWebWorkingPriority);

                    // Each record needs its own integer id; a bad one stops the batch after the
                    // earlier records were already updated.
                    string recordId;
                    if (!TryFormatId(Record[FieldListId].Value, out recordId))
                    {
                        _lastException = new Exception("Cannot update the record.");
                        return false;
                    }

                    string QueryText = Query.GetUpdateQuery(ListTableName, Record, " WHERE " + FieldListId + "=" + recordId);
                    if (this._inputQuery.Execute(QueryText) == false)
                    {
                        string msg = "Cannot update the record.";
                        if (this._inputQuery.LastException != null)
                            msg = msg + "\r\n" + this._inputQuery.LastException.Message;


                        _lastException = new Exception(msg);
                        return false;
                    }

                    index++;
                    FireEvent(CalculatePercentage(index, records.Count), string.Format("The record (id:{0}) was updated ({1}/{2})", Record[FieldListId].Value,index, records.Count));
                }

                return true;
            }
            /// <summary>
            /// Deletes a record and also associated calls
            /// </summary>
            /// <param name="id"></param>
            /// <returns></returns>
            public bool DeleteRecord(int id)
            {
                FireEvent("Establish connection to the list ...");
                string ConnectionString = string.Format("Provider=Microsoft.ACE.OLEDB.12.0;data source={0};", this.FileName);
                if (ConnectToInputDb(ConnectionString) == false)
                    return false;

                // Only the AskListe row is deleted by this statement; the method itself runs no
                // DELETE against AskAppel.
                string QueryText = string.Format(DeleteFormat, id.ToString(CultureInfo.InvariantCulture));
                if (this._inputQuery.Execute(QueryText) == false)
                {
                    string msg = "Cannot remove the record.";
                    if (this._inputQuery.LastException != null)
                        msg = msg + "\r\n" + this._inputQuery.LastException.Message;

                    _lastException = new Exception(msg);
                    return false;
                }

                return true;
            }
            /// <summary>
            /// Deletes records and also associated calls
            /// </summary>
            /// <param name="ids"></param>
            /// <returns></returns>
            public bool DeleteRecord(ArrayList ids)
            {
                FireEvent("Establish connection to the list ...");
                string ConnectionString = string.Format("Provider=Microsoft.ACE.OLEDB.12.0;data source={0};", this.FileName);
                if (ConnectToInputDb(ConnectionString) == false)
                    return false;

                int index = 0;
                for (int i = 0; i < ids.Count; i++)
                {
                    string recordId;
                    // Ids may be boxed numbers or numeric strings, since TryFormatId parses their
                    // invariant text; the first unparsable id stops the loop.
                    if (!TryFormatId(ids[i], out recordId))
                    {
                        _lastException = new Exception("Cannot remove the record.");
                        return false;
                    }

                    string QueryText = string.Format(DeleteFormat, recordId);
                    if (this._inputQuery.Execute(QueryText) == false)
                    {
                        string msg = "Cannot remove the record.";
                        if (this._inputQuery.LastException != null)
                            msg = msg + "\r\n" + this._inputQuery.LastException.Message;

                        _lastException = new Exception(msg);
                        return false;
                    }

                    index++;

                    FireEvent(CalculatePercentage(index, ids.Count), string.Format("The record (id:{0}) was removed ({1}/{2})", ids[i],index, ids.Count));
                }

                return true;
            }
            #endregion
            #endregion      
            #region "Other action"
            /// <summary>
            /// Obtains the report
            /// </summary>
            /// <returns></returns>
            public ICallStates GetReport()
            {
                // Builds a fresh CallStates on each call, so counts reflect the file at that
                // moment; unlike other operations no progress text is sent.
                string ConnectionString = string.Format("Provider=Microsoft.ACE.OLEDB.12.0;data source={0};", this.FileName);
                if (ConnectToInputDb(ConnectionString) == false)
                    return null;
                                
                return new CallStates(this._inputQuery);
            }
            /// <summary>
            /// Closes space of the list and removes cache query
            /// </summary>
            public void Close()
            {
                // Nothing is done if no operation has connected yet.
                if (_inputQuery == null)
                    return;
                try
                {
                    // Drops the cached connection of the last operation, then compacts this list's
                    // file when one is set; any error here is swallowed.
                    QueryFactory.RemoveCacheQuery(this._inputQuery.ConnectionString);

                    if (this.FileName != string.Empty)
                        DbFile.Compact(this.FileName);
                }
                catch
                {
                }
            }
            /// <summary>
            /// Cleans all cases and calls
            /// </summary>
            /// <returns></returns>
            public bool Clean()
            {
                FireEvent("Establish connection to the list ...");
                string ConnectionString = string.Format("Provider=Microsoft.ACE.OLEDB.12.0;data source={0};", this.FileName);
                if (ConnectToInputDb(ConnectionString) == false)
                    return false;

                // Values are SQL literal text placed straight into SET clauses: "Null" clears a
                // column, 1 and 0 are numbers, and the per-field defaults come from
                // GetValueForQuery.
                System.Collections.Hashtable DefaultSetValue = new Hashtable();
                //Clean call state
                DefaultSetValue.Add(FieldLastTelephonyResult, "Null");                
                DefaultSetValue.Add(FieldLastWebResult, "Null");
                DefaultSetValue.Add(FieldTelephonyWorkingPriority, "Null");
                DefaultSetValue.Add(FieldWebWorkingPriority, "Null");
                DefaultSetValue.Add(FieldPriority, 1);
                DefaultSetValue.Add(FieldIsOverCallBack, 0);
                DefaultSetValue.Add(FieldLastTelephoneSubResult, "Null");
                //Clean all fields except telephone numbers
                foreach (IDbField Field in GetDefaultAskList().Fields)
                {
                    // Telephone, email and id are kept, and fields given an explicit value above
                    // are not overwritten by the loop's generic defaults.
                    if (Field.Name == FieldTelephone || Field.Name == FieldEmail || Field.Name == FieldListId || DefaultSetValue.ContainsKey(Field.Name))
                        continue;
                    DefaultSetValue.Add(Field.Name, Field.GetValueForQuery());
                }

                string FieldQuery = string.Empty;
                IDbFieldCollection Fields = this.Database[ListTableName].Fields;
                // Only columns that exist in the file's AskListe are set; Hashtable order is
                // unspecified, so the SET list order varies, for example Update AskListe set
                // AskPriority=1, AskLastWebResult=Null, ....
                foreach (object KeyName in DefaultSetValue.Keys)
                {
                    if (Fields.ContainsKey(KeyName.ToString()))
                    {
                        if (FieldQuery != string.Empty)
                            FieldQuery += ", ";
                        FieldQuery += string.Format("{0}={1}", KeyName, DefaultSetValue[KeyName]);
                    }
                }

                string QueryText = string.Format("Update {0} set {1};", ListTableName, FieldQuery);
                if (this._inputQuery.Execute(QueryText) == false)
                {
                    string msg = "Cannot clean up the record in list.";
                    if (this._inputQuery.LastException != null)
                        msg = msg + "\r\n" + this._inputQuery.LastException.Message;

                    _lastException = new Exception(msg);
                    return false;
                }
                
                //Clean the deprecated field
                QueryText = string.Format("Update {0} set {1};", ListTableName, string.Format("{0}={1}", FieldDeprecatedSurveyInterview, 0));
                // The result of clearing the older survey id column is ignored, so lists that no
                // longer have that column do not fail Clean.
                this._inputQuery.Execute(QueryText);
                

                // All calls are deleted after the cases are reset; if this step fails the case
                // fields are already reset.
                QueryText = string.Format("DELETE FROM {0};", CallTableName);
                if (this._inputQuery.Execute(QueryText) == false)
                {
                    string msg = "Cannot clean up the calls.";
                    if (this._inputQuery.LastException != null)
                        msg = msg + "\r\n" + this._inputQuery.LastException.Message;

                    _lastException = new Exception(msg);
                    return false;
                }

                return true;
            }
            /// <summary>
            /// Indicates if the current list is up to date with the current version of asklister
            /// </summary>
            /// <returns>True if up to date</returns>
            public bool IsUpToDate()
            {
                // A list counts as current when the older appointment-time column is absent; that
                // column is one of the names that CreateMapForUpgrade renames.
                return Database[ListTableName].Fields.ContainsKey(FieldDeprecatedAppointmentTime) == false;
            }

            #region "Upgrade procedure"
            /// <summary>
            /// Upgrades the list format to the newer verion
            /// </summary>
            /// <returns>The new list or null on error</returns>
            public ISyvonixList UpgradeListFormat()
            {
                FireEvent("Establish connection to the list ...");
                string ConnectionString = string.Format("Provider=Microsoft.ACE.OLEDB.12.0;data source={0};", this.FileName);
                if (ConnectToInputDb(ConnectionString) == false)
                    return null;

                // A list opened from a file has not run CreateNew, so the built-in field set is
                // loaded here if missing.
                if (this._syvonixFields == null)
                    this._syvonixFields = GetDefaultAskList().Fields;


                FireEvent("Initialize the fields to export...");
                // The new file sits next to the old one: Survey.lst becomes Survey
                // (Converted).lst, and the original file is left as it is.
                string FileName = this.FileName.Replace(".lst", " (Converted).lst");

                // Only user columns are listed, those that are neither older-named fields nor
                // built-in; built-in fields are always part of the new layout and older ones are
                // reached through the rename map in ExportToList.
                ArrayList FieldsName = new ArrayList();
                foreach (IDbField fromField in Database[ListTableName].Fields)
                {
                    if (IsDeprecatedField(fromField.Name) == false &&
                        this._syvonixFields.ContainsKey(fromField.Key) == false)
                    {
                        FieldsName.Add(fromField.Name);
                    }
                }

                FireEvent("Creates readers...");
                IDataReader records = this._inputQuery.GetReader("SELECT count(AskInterview) AS CountOfItem FROM [AskListe]");
                if (records == null)
                {
                    string msg = "Cannot determines the count of record in list table";
                    if (this._inputQuery.LastException != null)
                        msg = msg + "\r\n" + this._inputQuery.LastException.Message;

                    _lastException = new Exception(msg);
                    return null;
                }
                if (records.Read() == false)
                {
                    string msg = "Cannot determines the count of record in list table";
                    if (this._inputQuery.LastException != null)
                        msg = msg + "\r\n" + this._inputQuery.LastException.Message;

                    _lastException = new Exception(msg);
                    return null;
                }

                // Row count for progress; the unboxing cast needs the count to be an Int32.
                int RecordCount = (int)records["CountOfItem"];
                records.Close();


                IDataReader listReader = this._inputQuery.GetReader("SELECT * FROM [AskListe] ORDER BY [AskInterview]");
                if (listReader == null)
                {
                    string msg = "Cannot create reader to the list table";
                    if (this._inputQuery.LastException != null)
                        msg = msg + "\r\n" + this._inputQuery.LastException.Message;

                    _lastException = new Exception(msg);
                    return null;
                }

                int callCount = 0;
                // A failing call-count query is tolerated and leaves progress based on 0, while a
                // failing call reader below aborts the upgrade.
                IDataReader reader = this._inputQuery.GetReader("SELECT Count(*) AS CountOfItem FROM [AskAppel]");
                if (reader != null)
                {
                    if (reader.Read())
                        callCount = (int)reader["CountOfItem"];

                    reader.Close();
                }

                IDataReader CallReader = this._inputQuery.GetReader("SELECT * FROM [AskAppel]");
                if (CallReader == null)
                {
                    string msg = "Cannot create reader to the call table";
                    if (this._inputQuery.LastException != null)
                        msg = msg + "\r\n" + this._inputQuery.LastException.Message;

                    _lastException = new Exception(msg);
                    // The list reader is already open, so it is closed before giving up.
                    listReader.Close();
                    return null;
                }


                // The conversion always includes calls and never adds a telephone prefix; on
                // success the caller gets a new list opened on the converted file.
                if (ExportToList(FileName, FieldsName, listReader, RecordCount, true, CallReader, callCount, false))
                    return new SyvonixList(FileName);

                return null;
            }
            #endregion
            #endregion      
            #endregion
            #region "Conversion procedure: TalviTix.SyvonixList PRIVATE SECTION"
            private bool ConnectToInputDb(string ConnectionString)
            {
                // Progress restarts at 0 for each operation, and the Query comes from
                // QueryFactory, whose entries other methods drop with RemoveCacheQuery when they
                // are done.
                _lastPercentage = 0;
                this._inputQuery = QueryFactory.GetQuery(ConnectionString);
                if (this._inputQuery == null)
                {
                    _lastException = new Exception("Cannot connect to the input data source");
                    return false;
                }
                return true;
            }
            private bool CreateDbStructure(string tableName, ArrayList columnNames, IList columnTypes)
            {
                // Source column definitions come from the input table or query, so names and types
                // match what the source reports.
                IDbFieldCollection SourceFields = this._inputQuery.GetFields(tableName);
                if (SourceFields == null)
                {
                    _lastException = new Exception("Cannot read the structure of source data");
                    return false;
                }

                // Columns are taken in the caller's order and each must exist in the source; when
                // columnTypes has an entry at the same position, it overrides the source type.
                for (int i = 0; i < columnNames.Count; i++)
                {
                    if (SourceFields.ContainsKey(columnNames[i].ToString()) == false)
                    {
                        _lastException = new Exception("Cannot found the column '" + columnNames[i].ToString() + "' into the selected database");
                        return false;
                    }
                    IDbField Field = SourceFields[columnNames[i].ToString()];
                    if (columnTypes != null && columnTypes.Count > i)
                        Field.Type = (eFieldType)columnTypes[i];
                    Database[ListFactory.ListTableName].Fields.Add(Field);
                }

                // The file is created from the whole Database, so it gets both default tables plus
                // the imported columns.
                if (Database.CreateDatabase(this.FileName) == false)
                {
                    _lastException = Database.LastException;
                    return false;
                }
                return true;
            }
            private IDbFieldCollection GetRecord(IDbFieldCollection fieldsFormat,
                                                 IDataReader record,
                                                 System.Collections.Hashtable columnLinks,
                                                 bool doManualIncrement)
            {
                // The reader's own column names are collected so a missing source column is
                // skipped instead of raising an error on lookup.
                Hashtable recordLinks = Query.GetSchemaTable(record);
                IDbFieldCollection Fields = DbObjectFactory.GetFieldCollection();
                foreach (IDbField Field in fieldsFormat)
                {
                    // Each target field is built fresh with the layout's name, type and flags, so
                    // values set for one row do not carry into the next.
                    IDbField NewField = DbObjectFactory.GetField(Field.Name, Field.Type);
                    NewField.IndexName = Field.IndexName;
                    NewField.IsAutoIncrement = Field.IsAutoIncrement;
                    NewField.Nullable = Field.Nullable;

                    // Manual numbering hands out consecutive ids from _currentUniqueId: with a
                    // starting value of 58, rows get 58, 59, 60 and so on.
                    if (NewField.Name == ListFactory.FieldListId && doManualIncrement == true)
                    {
                        NewField.Value = _currentUniqueId;
                        _currentUniqueId++;
                    }
                    else
                    {
                        bool isPopulate = false;
                        // Without links only user fields are read by their own name; with links
                        // every field is read from its mapped column, and a field with no link
                        // gets an empty name and stays unfilled.
                        if (_syvonixFields.ContainsKey(NewField.Key) == false || columnLinks != null)
                        {
                            string LinkToColumn = NewField.Name;
                            if (columnLinks != null)
                            {
                                if (columnLinks.ContainsKey(LinkToColumn))
                                    LinkToColumn = columnLinks[LinkToColumn].ToString();
                                else
                                    LinkToColumn = string.Empty;
                            }
                            // A value is copied only when the column exists in the reader and is
                            // not null, so source nulls leave the field on its default.
                            if (LinkToColumn != string.Empty &&
                                recordLinks.ContainsKey(LinkToColumn) == true &&
                                record[LinkToColumn] != System.DBNull.Value)
                            {
                                NewField.Value = record[LinkToColumn];
                                isPopulate = true;
                            }
                        }

                        // Unfilled result, priority, Peneo and acknowledgement fields are left out
                        // of the record entirely, so the INSERT does not name them; an unfilled
                        // quota flag becomes false and an unfilled priority becomes 1.
                        if (isPopulate == false)
                        {
                            if (Field.Name == FieldLastTelephonyResult ||
                                Field.Name == FieldLastTelephoneSubResult ||
                                Field.Name == FieldLastWebResult || Field.Name == FieldTelephonyWorkingPriority ||
                                Field.Name == FieldWebWorkingPriority ||
                                Field.Name == FieldPeneo ||
                                Field.Name == FieldSkillPeneo ||
                                Field.Name == FieldAcknowledgeMessage)
                            {
                                continue;
                            }
                            else if (Field.Name == FieldQuotaReached)
                            {
                                NewField.Value = false;
                            }
                            if (Field.Name == FieldPriority)
                            {
                                NewField.Value = 1;
                            }
                        }
                    }

                    Fields.Add(NewField);
                }

                return Fields;
            }
            private bool FillData(string tableName,
                                  string telephoneColumn,
                                  string emailColumn,
                                  System.Collections.Hashtable columnLinks,
                                  bool prefixTelWithZero)
            {
                // The source row count is needed up front for progress, and a count of 0 is
                // treated as failure, so an empty source table cannot be imported.
                int RecordCount = 0;
                string QueryText = "SELECT Count(*) AS CountOfRecord FROM [" + tableName + "];";
                IDataReader Reader = this._inputQuery.GetReader(QueryText);
                if (Reader == null)
                {
                    _lastException = this._inputQuery.LastException;
                    // On failure the source connection is dropped from the QueryFactory cache so a
                    // later attempt opens it afresh.
                    QueryFactory.RemoveCacheQuery(this._inputQuery.ConnectionString);
                    return false;
                }

                if (Reader.Read())
                    RecordCount = (int)Reader["CountOfRecord"];
                Reader.Close();

                if (RecordCount == 0)
                {
                    _lastException = new Exception("Cannot obtain the number of record");
                    QueryFactory.RemoveCacheQuery(this._inputQuery.ConnectionString);
                    return false;
                }

                // Rows are written through a second connection to the target file while
                // _inputQuery stays on the source.
                Query AskListQuery = QueryFactory.GetQuery(string.Format("Provider=Microsoft.ACE.OLEDB.12.0;data source={0};", this.FileName));
                if (AskListQuery == null)
                {
                    _lastException = new Exception("Cannot connect to the target list file");
                    QueryFactory.RemoveCacheQuery(this._inputQuery.ConnectionString);
                    return false;
                }

                // A Query that comes back with an exception already recorded counts as a failed
                // connection.
                if (AskListQuery.LastException != null)
                {
                    _lastException = AskListQuery.LastException;
                    QueryFactory.RemoveCacheQuery(this._inputQuery.ConnectionString);
                    QueryFactory.RemoveCacheQuery(AskListQuery.ConnectionString);
                    return false;
                }

                QueryText = "SELECT * FROM [" + tableName + "]";
                IDataReader SourceReader = this._inputQuery.GetReader(QueryText);
                IDbFieldCollection destFields = Database[ListTableName].Fields;
                bool DoManualIncrement = false;
                // The file's own id field decides numbering: when it is not auto-increment, ids
                // are assigned here from the current maximum.
                foreach (IDbField Field in destFields)
                {
                    if (Field.Name == FieldListId)
                    {
                        if (Field.IsAutoIncrement == false)
                        {
                            DoManualIncrement = true;
                            break;
                        }
                        else
                        {
                            break;
                        }
                    }
                }

                if (DoManualIncrement == true)
                {
                    this._currentUniqueId = 0;
                    // Numbering continues after the highest existing id: a maximum AskInterview of
                    // 57 makes the first imported row 58.
                    IDataReader LastIdReader = AskListQuery.GetReader("SELECT Max(AskInterview) AS LastId FROM [AskListe];");
                    if (LastIdReader == null)
                    {
                        _lastException = AskListQuery.LastException;
                        QueryFactory.RemoveCacheQuery(this._inputQuery.ConnectionString);
                        QueryFactory.RemoveCacheQuery(AskListQuery.ConnectionString);
                        return false;
                    }

                    if (LastIdReader.Read())
                    {
                        this._currentUniqueId = (int)LastIdReader["LastId"];
                        this._currentUniqueId++;
                    }
                    LastIdReader.Close();
                }

                if (this.FillData(AskListQuery, SourceReader, telephoneColumn, emailColumn, RecordCount, destFields, columnLinks, prefixTelWithZero, DoManualIncrement) == false)
                    return false;

                QueryFactory.RemoveCacheQuery(this._inputQuery.ConnectionString);
                QueryFactory.RemoveCacheQuery(AskListQuery.ConnectionString);

                // Compaction runs only after a full successful import.
                DbFile.Compact(this.FileName);

                FireEvent(100, "The importation was successfully done.");
                return true;
            }
            private bool FillData(Query Output,
                                  IDataReader Reader,
                                  string telephoneColumn,
                                  string emailColumn,
                                  int RecordCount,
                                  IDbFieldCollection fieldsFormat,
                                  System.Collections.Hashtable columnLinks,
                                  bool PrefixWithZero,
                                  bool DoManualIncrement)
            {
                int index = 0;

                FireEvent("Import data...");
                // Rows are read and inserted one at a time with no transaction, so a failed insert
                // stops the import with earlier rows kept.
                while (Reader.Read())
                {
                    IDbFieldCollection Record = GetRecord(fieldsFormat, Reader, columnLinks, DoManualIncrement);
                    if (telephoneColumn != string.Empty)
                    {
                        // DBNull gives an empty string here, so a missing telephone becomes "" or
                        // just "0" with the prefix; 612345678 becomes 0612345678.
                        string TelValue = Reader[telephoneColumn].ToString();
                        if (PrefixWithZero)
                            TelValue = TelValue.Insert(0, "0");
                        Record[FieldTelephone].Value = TelValue;
                    }

                    if (emailColumn != string.Empty)
                    {
                        // The email value is copied as it is, without conversion, and replaces
                        // whatever GetRecord filled.
                        Record[FieldEmail].Value = Reader[emailColumn];
                    }

                    index++;
                    FireEvent(CalculatePercentage(index, RecordCount), string.Format("Importing data ({0}/{1})", index, RecordCount));
                    string QueryText = Query.GetInsertQuery(ListTableName, Record);
                    if (Output.Execute(QueryText) == false)
                    {
                        _lastException = Output.LastException;
                        return false;
                    }
                }

                Reader.Close();
                return true;
            }
            private int CalculatePercentage(int Current, int Total)
            {
                // Integer arithmetic truncates, so 1 of 3 gives 33; a Total of 0 raises
                // DivideByZeroException, which is why callers pass a count read beforehand.
                return Current * 100 / Total;
            }
            #endregion      
            #region "Export procedure: TalviTix.SyvonixList PRIVATE SECTION"
            private bool ExportToExcel(string fileName, ArrayList fieldsName, IDataReader reader, int recordCount)
            {
                FireEvent("Creates the output file...");
                // The xlsgen engine creates the workbook at the given path with a single sheet
                // named after the case table.
                IXlsWorkbook xlsBook = new CoXlsEngineClass().New(fileName);
                IXlsWorksheet xlsSheet = xlsBook.AddWorksheet(ListTableName);

                FireEvent("Writes the row header...");
                //Writes header
                for (int i = 0; i < fieldsName.Count; i++)
                {
                    // Cells are 1-based: row 1 holds the header and column i+1 holds the i-th
                    // exported field.
                    xlsSheet.set_Label(1, i + 1, fieldsName[i].ToString());
                }

                int Row = 2;
                IDbFieldCollection Fields = Database[ListFactory.ListTableName].Fields;
                while (reader.Read())
                {
                    // Data starts on row 2, so Row - 1 is the number of the record being written.
                    FireEvent(CalculatePercentage(Row - 1, recordCount), string.Format("Exporting records ({0}/{1})", Row - 1, recordCount));
                    for (int i = 0; i < fieldsName.Count; i++)
                    {
                        // Each exported name must exist in the list layout, because the cell kind
                        // is chosen from the stored field type.
                        IDbField Field = Fields[fieldsName[i].ToString()];
                        switch (Field.Type)
                        {
                            case eFieldType.Long:
                                try
                                {
                                    // Numbers are written as numeric cells when the text converts
                                    // to an Int32; empty, out-of-range or non-numeric values fall
                                    // back to a text cell.
                                    xlsSheet.set_Number(Row, i + 1, Convert.ToInt32(reader[fieldsName[i].ToString()].ToString()));
                                }
                                catch
                                {
                                    xlsSheet.set_Label(Row, i + 1, reader[fieldsName[i].ToString()].ToString());
                                }
                                break;
                            case eFieldType.Double:
                                try
                                {
                                    xlsSheet.set_Float(Row, i + 1, Convert.ToDouble(reader[fieldsName[i].ToString()].ToString()));
                                }
                                catch
                                {
                                    xlsSheet.set_Label(Row, i + 1, reader[fieldsName[i].ToString()].ToString());
                                }
                                break;
                            case eFieldType.Date:
                                try
                                {
                                    // Dates are passed to xlsgen as text; if it rejects the value
                                    // the cell is written as text instead.
                                    xlsSheet.set_Date(Row, i + 1, reader[fieldsName[i].ToString()].ToString());
                                }
                                catch
                                {
                                    xlsSheet.set_Label(Row, i + 1, reader[fieldsName[i].ToString()].ToString());
                                }
                                break;
                            case eFieldType.Boolean:
                                // Booleans are written as their .NET text, True or False.
                                xlsSheet.set_Label(Row, i + 1, reader[fieldsName[i].ToString()].ToString());
                                break;
                            default:
                                xlsSheet.set_Label(Row, i + 1, reader[fieldsName[i].ToString()].ToString());
                                break;
                        }
                    }
                    Row++;
                }

                FireEvent(100, "End export, closing connections");
                reader.Close();
                xlsBook.Close();
                return true;
            }
            private bool ExportToAccess(string fileName, ArrayList fieldsName, IDataReader reader, int recordCount)
            {
                // The target holds one AskListe table with just the chosen columns and their
                // stored types, without any index or auto-increment flag.
                IDbFieldCollection fromFields = Database[ListFactory.ListTableName].Fields;
                IDbDatabase db = DbObjectFactory.GetDatabaseStructure();
                IDbTable outTable = DbObjectFactory.GetTable(ListTableName);
                for (int i = 0; i < fieldsName.Count; i++)
                {
                    IDbField fromField = fromFields[fieldsName[i].ToString()];
                    outTable.Fields.Add(DbObjectFactory.GetField(fieldsName[i].ToString(), fromField.Type));
                }

                db.Add(outTable);
                FireEvent("Creating file ...");
                db.CreateDatabase(fileName);
                // Rows are inserted through a Query opened on the newly created file.
                Query query = QueryFactory.GetQuery(string.Format("Provider=Microsoft.ACE.OLEDB.12.0;data source={0};", fileName));

                int index = 1;
                while (reader.Read())
                {
                    FireEvent(CalculatePercentage(index, recordCount), string.Format("Exporting records ({0}/{1})", index, recordCount));
                    IDbFieldCollection fields = DbObjectFactory.GetFieldCollection();
                    for (int i = 0; i < fieldsName.Count; i++)
                    {
                        String FieldName = fieldsName[i].ToString();
                        // Each value is set on the list's structure field and a clone is added, so
                        // every row is inserted with the source column's type.
                        fromFields[FieldName].Value = reader[FieldName];
                        fields.Add(fromFields[FieldName].Clone());
                    }

                    string qText = Query.GetInsertQuery(ListTableName, fields);
                    if (query.Execute(qText) == false)
                    {
                        _lastException = query.LastException;
                        query.Dispose();
                        reader.Close();
                        return false;
                    }
                    index++;
                }

                FireEvent(100, "Closing file");
                query.Dispose();
                reader.Close();
                GC.Collect();

                // Unlike the other exports, a failed compaction is reported as failure.
                if (DbFile.Compact(fileName) == false)
                {
                    _lastException = DbFile.LastException;
                    return false;
                }
                return true;
            }
            private bool ExportToList(string fileName,
                                      ArrayList fieldsName,
                                      IDataReader listReader,
                                      int recordCount,
                                      bool exportCall,
                                      IDataReader CallReader,
                                      int CallRecordCount,
                                      bool PrefixWithZero)
            {
                //Create new field format when upgrading list
                System.Collections.Hashtable FieldRename = CreateMapForUpgrade(Database[ListFactory.ListTableName].Fields);

                // Needed when ExportToList runs on a list opened from a file; the rename map
                // computed just above already maps current names to the older names present in the
                // source.
                if (this._syvonixFields == null)
                    this._syvonixFields = GetDefaultAskList().Fields;
                // Maps each destination field to the source column it is read from; for an older
                // list having AskDateRappel, the entry AskAppTime maps to AskDateRappel, so the
                // new appointment time is filled from the old column.
                System.Collections.Hashtable DestinationFields = new Hashtable();

                FireEvent("Initialize the fields to export...");
                foreach (IDbField Field in this._syvonixFields)
                {
                    string MatchNewName = Field.Name;
                    if (FieldRename.ContainsKey(Field.Name))
                        MatchNewName = FieldRename[Field.Name].ToString();

                    DestinationFields.Add(Field.Name, MatchNewName);
                }

                // When calls are exported, the source id is also copied into AskOldAskInterview so
                // AddCallsData can later link calls to the ids of the new file.
                if (exportCall)
                    DestinationFields.Add(FieldOldAskInterview, FieldListId);

                // The caller's columns are added with their own or renamed source name, guarded
                // because Hashtable.Add throws on a duplicate key.
                foreach (object exportName in fieldsName)
                {
                    if (DestinationFields.ContainsKey(exportName.ToString()) == false)
                    {
                        string MatchNewName = exportName.ToString();
                        if (FieldRename.ContainsKey(exportName.ToString()))
                            MatchNewName = FieldRename[exportName.ToString()].ToString();

                        DestinationFields.Add(exportName.ToString(), MatchNewName);
                    }
                }

                FireEvent("Creates the new output database...");
                IDbFieldCollection SourceFields = Database[ListTableName].Fields;
                IDbTable listTable = DbObjectFactory.GetTable(ListTableName);

                // The new layout starts from all built-in fields, then adds mapped source fields
                // not already present; source columns not mapped, such as the older-named ones,
                // are left out.
                foreach (IDbField Field in this._syvonixFields)
                {
                    listTable.Fields.Add(Field.Clone());
                }

                foreach (IDbField SourceField in SourceFields)
                {
                    if (DestinationFields.ContainsKey(SourceField.Key) == true && listTable.Fields.ContainsKey(SourceField.Key) == false)
                    {
                        IDbField NewField = SourceField.Clone();
                        // A copied id column is turned into an auto-increment primary key, the
                        // same flags the default layout gives it.
                        if (NewField.Name == FieldListId)
                        {
                            NewField.IsAutoIncrement = true;
                            NewField.IndexName = "PRIMARYKEY";
                        }
                        listTable.Fields.Add(NewField);
                    }
                }

                // The extra old-id column is created only with calls, and AddCallsData drops it
                // again at the end.
                if (exportCall)
                    listTable.Fields.Add(DbObjectFactory.GetField(FieldOldAskInterview, eFieldType.Long));

                IDbDatabase OutputDb = DbObjectFactory.GetDatabaseStructure();
                OutputDb.Add(listTable);
                OutputDb.Add(GetDefaultAskCall());
                // Calls first go into a temporary table with the call layout, so their case ids
                // can be rewritten before they reach AskAppel.
                if (exportCall)
                {
                    //To put temporary calls with new ask interview id to import use a temporary table
                    IDbFieldCollection callFields = GetDefaultAskCall().Fields;
                    IDbTable TemporaryCalltable = DbObjectFactory.GetTable(TemporaryCallTableName);
                    TemporaryCalltable.Fields = callFields;
                    OutputDb.Add(TemporaryCalltable);
                }

                if (OutputDb.CreateDatabase(fileName) == false)
                {
                    _lastException = new Exception("Cannot creates the output database.\r\n" + OutputDb.LastException.Message);
                    return false;
                }


                FireEvent("Fill data...");
                IDbFieldCollection destFields = OutputDb[ListFactory.ListTableName].Fields;
                Query ListOutput = QueryFactory.GetQuery(string.Format("Provider=Microsoft.ACE.OLEDB.12.0;data source={0};", fileName));
                // Rows are filled by the link map with no manual numbering; telephone and email
                // are read from the source's AskTelephone and AskEmail columns and the prefix
                // applies to the telephone.
                if (this.FillData(ListOutput, listReader, FieldTelephone, FieldEmail, recordCount, destFields, DestinationFields, PrefixWithZero, false) == false)
                    return false;
                if (exportCall)
                {
                    if (AddCallsData(ListOutput, CallReader, CallRecordCount) == false)
                        return false;
                }

                // The output connection is dropped from the cache so the file can be compacted and
                // opened again.
                QueryFactory.RemoveCacheQuery(ListOutput.ConnectionString);

                FireEvent("Compact database...");
                DbFile.Compact(fileName);

                FireEvent(100, "The exportation was successfully done.");
                return true;
            }
            private bool AddCallsData(Query Output, IDataReader Reader, int RecordCount)
            {

                FireEvent("Export the calls temporary...");

                // The default call layout is the per-row template; each row gets its own clone so
                // values do not leak between rows.
                IDbFieldCollection CallFormat = GetDefaultAskCall().Fields;
                int index = 0;
                // Only call columns that exist in the source are copied; others keep the
                // template's default.
                Hashtable SrcFields = Query.GetSchemaTable(Reader);
                while (Reader.Read())
                {
                    //Fill fields from defined types
                    IDbFieldCollection Record = CallFormat.Clone();
                    for (int i = 0; i < Record.Count; i++)
                    {
                        if (SrcFields.ContainsKey(Record[i].Name))
                        {
                            Record[i].Value = Reader[Record[i].Name];
                        }
                    }
                    //Insert to table
                    if (Output.Execute(Query.GetInsertQuery(TemporaryCallTableName, Record)) == false)
                    {
                        _lastException = new Exception("Cannot add the temporary calls.\r\n" + Output.LastException.Message);
                        Reader.Close();
                        return false;
                    }

                    index++;
                    FireEvent(CalculatePercentage(index, RecordCount), string.Format("Add temporary calls ({0}/{1})", index, RecordCount));
                }
                Reader.Close();

                FireEvent("Updating reference of temporary calls...");
                //To Update foreigns key
                string QueryText = string.Format("UPDATE {0} INNER JOIN {1} ON {0}.{2} = {1}.{3} SET {0}.{2} = [{1}]![{4}];",
                                                 TemporaryCallTableName,
                                                 ListTableName,
                                                 ListFactory.FieldListId,
                                                 FieldOldAskInterview,
                                                 FieldListId);
                if (Output.Execute(QueryText) == false)
                {
                    _lastException = new Exception("Cannot update the temporary calls with the new reference.\r\n" + Output.LastException.Message);
                    return false;
                }

                FireEvent("Import definitive calls ...");
                index = 0;
                QueryText = "SELECT * FROM tmpAskAppel";
                IDataReader TempReader = Output.GetReader(QueryText);
                // Rows are copied from the temporary table into AskAppel by field name; progress
                // reuses the source call count as its total.
                while (TempReader.Read())
                {
                    IDbFieldCollection Record = CallFormat.Clone();
                    for (int i = 0; i < Record.Count; i++)
                    {
                        Record[i].Value = TempReader[Record[i].Name];
                    }

                    // As with the temporary insert, a failing row stops the export.
                    if (Output.Execute(Query.GetInsertQuery(CallTableName, Record)) == false)
                    {
                        _lastException = new Exception("Cannot add the calls.\r\n" + Output.LastException.Message);
                        TempReader.Close();
                        return false;
                    }

                    index++;
                    FireEvent(CalculatePercentage(index, RecordCount), string.Format("Add calls ({0}/{1})", index, RecordCount));
                }
                TempReader.Close();

                FireEvent("Removes the temporary calls table...");
                // The temporary table and the old-id column are removed and their results ignored,
                // so a failure here still reports a successful export.
                QueryText = "DROP TABLE tmpAskAppel";
                Output.Execute(QueryText);

                FireEvent("Removes the old reference field...");
                QueryText = "ALTER TABLE AskListe DROP COLUMN AskOldAskInterview";
                Output.Execute(QueryText);
                return true;
            }
            private bool ExportToCSV(string FileName, ArrayList FieldsName, IDataReader Reader, int RecordCount)
            {

                FireEvent("Write export file...");
                // The file is written as ASCII, so characters outside that range are replaced by
                // question marks.
                using (StreamWriter objWriter = new StreamWriter(FileName, false, Encoding.ASCII))
                {

                    string Line = string.Empty;

                    FireEvent("Write header row...");
                    for (int i = 0; i < FieldsName.Count; i++)
                    {

                        if (Line != string.Empty)
                            Line += ",";
                        // The header row is the exported names joined by commas, without quotes.
                        Line += FieldsName[i].ToString();
                    }

                    objWriter.WriteLine(Line);

                    IDbFieldCollection Fields = Database[ListFactory.ListTableName].Fields;
                    int Row = 2;

                    while (Reader.Read())
                    {
                        Line = string.Empty;
                        FireEvent(CalculatePercentage(Row - 1, RecordCount), string.Format("Exporting records({0}/{1})", Row - 1, RecordCount));
                        for (int i = 0; i < FieldsName.Count; i++)
                        {
                            IDbField Field = Fields[FieldsName[i].ToString()];
                            if (Line != string.Empty)
                                Line += ",";

                            // Nulls become an empty value between commas, so each row keeps the
                            // same number of columns.
                            if (Reader[FieldsName[i].ToString()] == DBNull.Value)
                            {
                                Line += string.Empty;
                            }
                            else
                            {
                                // Number, date and boolean values are written with their default
                                // ToString text, while Text and Memo are wrapped in double quotes;
                                // any other field type contributes nothing but its separating
                                // comma.
                                switch (Field.Type)
                                {
                                    case eFieldType.Long:
                                        Line += Reader[FieldsName[i].ToString()].ToString();
                                        break;
                                    case eFieldType.Double:
                                        Line += Reader[FieldsName[i].ToString()].ToString();
                                        break;
                                    case eFieldType.Date:
                                        Line += Reader[FieldsName[i].ToString()].ToString();
                                        break;
                                    case eFieldType.Boolean:
                                        Line += Reader[FieldsName[i].ToString()].ToString();
                                        break;
                                    case eFieldType.Text:
                                        Line = Line + "\"" + Reader[FieldsName[i].ToString()].ToString() + "\"";
                                        break;
                                    case eFieldType.Memo:
                                        Line = Line + "\"" + Reader[FieldsName[i].ToString()].ToString() + "\"";
                                        break;
                                }
                            }
                        }
                        objWriter.WriteLine(Line);
                        Row++;
                    }
                    FireEvent(100, "End export, closing file");
                    Reader.Close();
                }
                return true;
            }
            #endregion      
            #region "Upgrade procedure: TalviTix.SyvonixList PRIVATE SECTION"
            /// <summary>
            /// Only older-named fields that exist in the given layout get an entry, keyed by the
            /// current name with the old name as value, which is the direction ExportToList needs
            /// for its source lookups.
            /// </summary>
            private Hashtable CreateMapForUpgrade(IDbFieldCollection OldFields)
            {
                //Create new field format when upgrading list
                Hashtable FieldRename = new Hashtable();
                string NewFieldName;
                foreach (IDbField Field in OldFields)
                {
                    NewFieldName = string.Empty;
                    switch (Field.Name)
                    {
                        case FieldDeprecatedSurveyInterview:
                            NewFieldName = FieldSurveyInterview;
                            break;
                        case FieldDeprecatedAppointmentImportance:
                            NewFieldName = FieldAppointmentImportance;
                            break;
                        case FieldDeprecatedAppointmentMessage:
                            NewFieldName = FieldAppointmentMessage;
                            break;
                        case FieldDeprecatedAppointmentTime:
                            NewFieldName = FIELD_APPOINTMENT_TIME;
                            break;
                        case FieldDeprecatedCallNow:
                            NewFieldName = FieldCallNow;
                            break;
                        case FieldDeprecatedLastTelephoneSubResult:
                            NewFieldName = FieldLastTelephoneSubResult;
                            break;
                        case FieldDeprecatedLastTelephonyResult:
                            NewFieldName = FieldLastTelephonyResult;
                            break;
                    }
                    if (NewFieldName != string.Empty)
                        FieldRename.Add(NewFieldName, Field.Name);
                }
                return FieldRename;
            }
            /// <summary>
            /// Lists the same seven older names that CreateMapForUpgrade renames, so
            /// UpgradeListFormat does not copy them as user columns.
            /// </summary>
            private bool IsDeprecatedField(string FieldName)
            {
                switch (FieldName)
                {
                    case FieldDeprecatedSurveyInterview:
                        return true;
                    case FieldDeprecatedAppointmentImportance:
                        return true;
                    case FieldDeprecatedAppointmentMessage:
                        return true;
                    case FieldDeprecatedAppointmentTime:
                        return true;
                    case FieldDeprecatedCallNow:
                        return true;
                    case FieldDeprecatedLastTelephoneSubResult:
                        return true;
                    case FieldDeprecatedLastTelephonyResult:
                        return true;
                }
                return false;
            }
            #endregion
            #region "IExceptionable Implementation ElneFen.SyvonixList"
            /// <summary>
            /// Obtains the last exception
            /// </summary>
            public Exception LastException
            {
                // Holds the last failure from any operation; see _lastException for when it is
                // reset.
                get
                {
                    return _lastException;
                }
            }
            #endregion
            #region "IEventProgress Implementation ElneFen.SyvonixList"
            /// <summary>
            /// Occurs when progress is on going
            /// </summary>
            public event OnProgress Progress = delegate { };
            /// <summary>
            /// Send the last text to the Progress event
            /// </summary>
            /// <param name="Text">Text event to send</param>
            public void FireEvent(string Text)
            {
                // Keeps the last percentage so a status-only update does not move the progress bar
                // back to 0.
                FireEvent(_lastPercentage, Text);
            }
            /// <summary>
            /// Send the last percentage to the Progress event
            /// </summary>
            /// <param name="Percentage">Percentage event to send</param>
            public void FireEvent(int Percentage)
            {
                // Keeps the last status text while only the percentage changes.
                FireEvent(Percentage, _lastStatus);
            }
            /// <summary>
            /// Occurs when a percentage event is fire to the Progress event
            /// </summary>
            /// <param name="Percentage">Percentage event to send</param>
            /// <param name="Text">Text event to send</param>
            public void FireEvent(int Percentage, string Text)
            {
                _lastStatus = Text;
                _lastPercentage = Percentage;
                // Progress starts with an empty delegate, so it is never null and can be raised
                // without subscribers.
                this.Progress(this, new EventProgressArgs(Percentage, Text));
            }
            #endregion
        }

        /// <summary>
        /// State list
        /// </summary>
        class CallStates : BasicListBase<ICallStateItem>, ICallStates
        {
            #region "Xml report description"
            /// <summary>
            /// State definitions live in this file in the configurable settings folder, read by
            /// Init and rewritten by Save.
            /// </summary>
            private const string CallStatesFileName = "ListerCallStates.xml";
            private const string XmlRoot = "CallStates";
            private const string XmlVersion = "Version";
            private const string XmlState = "State";
            /// <summary>
            /// How the xml node that represents the state is named
            /// </summary>
            private const string XmlAttId = "Id";
            /// <summary>
            /// How the xml node that represents the state is named
            /// </summary>
            private const string XmlAttName = "Name";
            /// <summary>
            /// How the xml node that represents the state is named
            /// </summary>
            private const string XmlAttType = "Type";
            /// <summary>
            /// List of the xml version report
            /// </summary>
            private sealed class eVersion
            {
                /// <summary>
                /// Version 0 of xml report
                /// </summary>
                public const string Version520 = "520";
                /// <summary>
                /// Version 1 of xml report
                /// </summary>
                public const string Version521 = "521";
                /// <summary>
                /// Version 2 of xml report
                /// </summary>
                public const string Version522 = "522";
                /// <summary>
                /// Version 3 of xml report
                /// </summary>
                public const string Version523 = "523";
                /// <summary>
                /// Latest version
                /// </summary>
                public const string LatestVersion = eVersion.Version523;
            }
            #endregion

            #region "Local members"
            /// <summary>
            /// Connection to the list
            /// </summary>
            private readonly Query _myQuery;
            #endregion

            /// <summary>
            /// Builds the catalogue of state definitions from the settings file, falling back to
            /// built-in defaults.
            /// </summary>
            public CallStates()
            {
                Init();
            }

            /// <summary>
            /// Builds a report instead of definitions: the file is not read, and CreateReport adds
            /// one counted item per telephony and web result found in the list.
            /// </summary>
            public CallStates(Query listQuery)
            {
                this._myQuery = listQuery;

                CreateReport();
            }

            private void Init()
            {
                // Parse errors are swallowed, so states read before the failing node stay in the
                // list.
                String FileName = System.IO.Path.Combine(Locations.GetConfigurableSettingsFolderPath(), CallStatesFileName);
                if (File.Exists(FileName))
                {
                    XmlDocument Doc = new XmlDocument();
                    try
                    {
                        Doc.Load(FileName);
                        ParseRoot(Doc.DocumentElement);
                    }
                    catch
                    {
                    }
                }

                // A file that gave at least one state is kept; otherwise defaults are created and
                // saved, replacing a missing, empty or unreadable file.
                if (Count != 0)
                    return;

                this.InitDefault();
                // Save is not wrapped here, so an unwritable settings folder raises an exception
                // from this constructor.
                Save(FileName);
            }
            private void InitDefault()
            {
                //Telephony call state
                for (int i = 0; i < 30; i++)
                {
                    // Defaults are telephony codes 0 to 29 plus web codes 0 and 1000 to 1005, 37
                    // states in all, each named by its translation key.
                    Add(i, eStateType.Telephony, Translations.t(string.Format(TranslationKeyFormat, i)));
                }
                Add(0, eStateType.Web, Translations.t(string.Format(TranslationKeyFormat, 0)));
                for (int i = 1000; i < 1006; i++)
                {
                    Add(i, eStateType.Web, Translations.t(string.Format(TranslationKeyFormat, i)));
                }
            }

            private void ParseRoot(XmlNode root)
            {
                //Read states
                foreach (XmlNode Node in root.ChildNodes)
                {
                    // States are read before the version is checked, so the additions below extend
                    // what the file already holds.
                    ParseNode(Node);
                }

                //Determines the version of the file
                string Version = eVersion.Version520;
                // A file without a Version attribute is treated as the oldest format.
                if (root.Attributes != null && (root.Attributes[XmlVersion] != null))
                    Version = root.Attributes[XmlVersion].Value;

                // An up-to-date file is left as it is and not rewritten.
                if (Version == eVersion.Version523)
                    return;

                // Upgrades fall through in order: a file at 520 gains telephony 22 to 29 and web
                // 1005, while one at 521 gains only 25 to 29 and web 1005.
                if (Version == eVersion.Version520)
                {
                    //Telephony call state                    
                    Add(22, eStateType.Telephony, Translations.t(string.Format(TranslationKeyFormat, 22)));
                    Add(23, eStateType.Telephony, Translations.t(string.Format(TranslationKeyFormat, 23)));
                    Add(24, eStateType.Telephony, Translations.t(string.Format(TranslationKeyFormat, 24)));
                    Version = eVersion.Version521;
                }
                if (Version == eVersion.Version521)
                {
                    Add(25, eStateType.Telephony, Translations.t(string.Format(TranslationKeyFormat, 25)));
                    Add(26, eStateType.Telephony, Translations.t(string.Format(TranslationKeyFormat, 26)));
                    Add(27, eStateType.Telephony, Translations.t(string.Format(TranslationKeyFormat, 27)));
                    Add(28, eStateType.Telephony, Translations.t(string.Format(TranslationKeyFormat, 28)));
                    Version = eVersion.Version522;
                }

                if (Version == eVersion.Version522)
                {
                    Add(29, eStateType.Telephony, Translations.t(string.Format(TranslationKeyFormat, 29)));
                    // Code 1005 is a web state, as in InitDefault.
                    Add(1005, eStateType.Web, Translations.t(string.Format(TranslationKeyFormat, 1005)));
                    
                    //Have to modify the file
                    Version = eVersion.Version523;
                }

                // Runs for any version other than the latest, even an unrecognised one, and
                // rewrites the file with the latest version number.
                Save(System.IO.Path.Combine(Locations.GetConfigurableSettingsFolderPath(), CallStatesFileName));
            }

            private void ParseNode(XmlNode node)
            {
                // Text and comment nodes have no attributes, and elements missing Id, Name or Type
                // are skipped rather than failing the load.
                if (node.Attributes == null)
                    return;

                if (node.Attributes[XmlAttId] == null)
                    return;
                if (node.Attributes[XmlAttName] == null)
                    return;
                if (node.Attributes[XmlAttType] == null)
                    return;


                // A non-numeric Id or Type throws here; Init's catch then stops parsing, and
                // states read before it are kept.
                int stateCode = System.Convert.ToInt32(node.Attributes[XmlAttId].Value);
                string Name = node.Attributes[XmlAttName].Value;
                eStateType Type = (eStateType)System.Convert.ToInt32(node.Attributes[XmlAttType].Value);

                Add(stateCode, Type, Name);
            }

            private void Save(string filePath)
            {
                // Builds the XML by hand; the root always carries the latest version so ParseRoot
                // will not upgrade the file again.
                StringBuilder Builder = new StringBuilder();
                Builder.Append("<CallStates Version=\"" + eVersion.LatestVersion + "\" >");

                System.Collections.Generic.IEnumerator<ICallStateItem> i = this.GetEnumerator();
                while (i.MoveNext())
                {
                    if (i.Current == null)
                        continue;

                    Builder.Append("<State ");
                    Builder.Append("Id=\"" + i.Current.StateCode.ToString(CultureInfo.InvariantCulture) + "\" ");
                    Builder.Append("Type=\"" + ((int)i.Current.Type).ToString(CultureInfo.InvariantCulture) + "\" ");
                    // Names are escaped for XML while code and type use invariant digits, so the
                    // file reads back the same on any culture.
                    Builder.Append("Name=\"" + System.Security.SecurityElement.Escape(i.Current.Name) + "\" ");
                    Builder.Append("/>");
                }

                Builder.Append("</CallStates>");

                using (System.IO.StreamWriter write = new StreamWriter(filePath, false, Encoding.UTF8))
                {
                    write.Write(Builder.ToString());
                }
            }
                       
            /// <summary>
            /// Creates the report
            /// </summary>
            private void CreateReport()
            {
                //Map defined call state
                Hashtable definedTelephonyStates = new Hashtable();
                // Definitions are keyed by code alone and the first one wins, so where a telephony
                // and a web state share a code, as code 0 does in the defaults, the first
                // enumerated supplies the name.
                foreach (ICallStateItem item in GetStates())
                {
                    if (definedTelephonyStates.ContainsKey(item.StateCode) == false)
                        definedTelephonyStates.Add(item.StateCode, item);
                }

                //Telephony call state
                string QueryText = "SELECT " + ListFactory.FieldLastTelephonyResult + ", Count(" + ListFactory.FieldListId + ") AS CountOfStateTel " +
                                    " FROM AskListe GROUP BY " + ListFactory.FieldLastTelephonyResult + " ORDER BY " + ListFactory.FieldLastTelephonyResult;
                // One row per distinct last telephony result with the number of cases holding it,
                // in code order; if the query fails the telephony part of the report is empty.
                IDataReader records = this._myQuery.GetReader(QueryText);
                if (records != null)
                {
                    while (records.Read())
                    {
                        ICallStateItem SourceStateItem = null;
                        if (records[ListFactory.FieldLastTelephonyResult] == System.DBNull.Value)
                        {
                            // Cases never called have a null result and are reported under code
                            // -1.
                            SourceStateItem = new CallStateItem(-1, eStateType.Telephony, "Never call");
                        }
                        else
                        {
                            // The boxed value from the reader is looked up by value; a code with
                            // no definition yields null and is reported as an unknown state with
                            // its own code.
                            SourceStateItem = (ICallStateItem)definedTelephonyStates[records[ListFactory.FieldLastTelephonyResult]];
                        }
                        
                        Add(SourceStateItem != null ? new CallStateItem(SourceStateItem.StateCode,
                                                   eStateType.Telephony,
                                                   SourceStateItem.Name,
                                                   (int)records["CountOfStateTel"],
                                                   this._myQuery)
                                                   : new CallStateItem((int)records[ListFactory.FieldLastTelephonyResult],
                                                   eStateType.Telephony,
                                                   "Unknown state",
                                                   (int)records["CountOfStateTel"],
                                                   this._myQuery));
                    }
                    records.Close();
                }

                //Web call state
                QueryText = "SELECT " + ListFactory.FieldLastWebResult + ", Count(" + ListFactory.FieldListId + ") AS CountOfStateWeb " +
                                    " FROM AskListe GROUP BY " + ListFactory.FieldLastWebResult + " ORDER BY " + ListFactory.FieldLastWebResult;
                // Same grouping for the last web result, with null reported as never connected,
                // and codes are matched against the same definition map.
                records = this._myQuery.GetReader(QueryText);
                if (records != null)
                {
                    while (records.Read())
                    {
                        ICallStateItem SourceStateItem = null;
                        if (records[ListFactory.FieldLastWebResult] == System.DBNull.Value)
                        {
                            SourceStateItem = new CallStateItem(-1, eStateType.Web, "Never connected");
                        }
                        else
                        {
                            SourceStateItem = (ICallStateItem)definedTelephonyStates[records[ListFactory.FieldLastWebResult]];
                        }

                        Add(SourceStateItem != null ? new CallStateItem(SourceStateItem.StateCode,
                                                   eStateType.Web,
                                                   SourceStateItem.Name,
                                                   (int)records["CountOfStateWeb"],
                                                   this._myQuery)
                                                   : new CallStateItem((int)records[ListFactory.FieldLastWebResult],
                                                   eStateType.Web,
                                                   "Unknown state",
                                                   (int)records["CountOfStateWeb"],
                                                   this._myQuery));
                    }
                    records.Close();
                }
            }

            #region "ICallStates Implementation ListFactory.CallStates"
            /// <summary>
            /// Adds a state to the list
            /// </summary>
            /// <param name="stateCode">State code</param>
            /// <param name="type">State type</param>
            /// <param name="name">State name</param>
            public void Add(int stateCode, eStateType type, string name)
            {
                // Definitions added here carry no count and no Query, so only items from
                // CreateReport can report sub states.
                Add(new CallStateItem(stateCode, type, name));
            }
            #endregion
        }

        /// <summary>
        /// Extends of ICallStateItem
        /// </summary>
        class CallStateItem : ICallStateItem
        {
            /// <summary>
            /// Set only by the report constructor; it is the connection GetSubStates queries.
            /// </summary>
            private Query _MyQuery = null;
            private int _nStateCode;
            private eStateType _nType = eStateType.Telephony;
            private string _strName = string.Empty;
            /// <summary>
            /// Number of cases with this state in a report; 0 for plain definitions.
            /// </summary>
            private int _ReportCount = 0;
            public CallStateItem(int StateCode, eStateType Type, string Name)
            {
                this._nStateCode = StateCode;
                this._nType = Type;
                
                _strName = Name;
            }

            public CallStateItem(int StateCode, eStateType Type, string Name, int ReportCount, Query ListQuery)
            {
                this._nStateCode = StateCode;
                this._nType = Type;
                
                _strName = Name;
                this._ReportCount = ReportCount;
                this._MyQuery = ListQuery;
            }
            /// <summary>
            /// State code
            /// </summary>
            public int StateCode
            {
                get
                {
                    return this._nStateCode;
                }
            }
            /// <summary>
            /// Obtains the type
            /// </summary>
            public eStateType Type
            {
                get
                {
                    return this._nType;
                }
            }
            /// <summary>
            /// Description of the state
            /// </summary>
            public string Name
            {
                get
                {
                    return _strName;
                }

            }
            /// <summary>
            /// Reports count
            /// </summary>
            public int ReportCount
            {
                get
                {
                    return this._ReportCount;
                }
            }
            #region "Sub State report"
            /// <summary>
            /// Gets the detail of the state
            /// </summary>
            /// <returns>The detail of the state</returns>
            public ICallSubStates GetSubStates()
            {
                // Only telephony states have sub states; web items return null.
                if (this._nType != eStateType.Telephony)
                    return null;
                string QueryText = string.Empty;
                if (this._nType == eStateType.Telephony)
                {
                    // For code 5 this yields SELECT
                    // AskLastTelephonyResult,AskLastTelephonySubResult,
                    // Count(AskLastTelephonySubResult) AS CountOfSub FROM AskListe GROUP BY
                    // AskLastTelephonyResult, AskLastTelephonySubResult HAVING
                    // (AskLastTelephonyResult=5) ORDER BY AskLastTelephonyResult,
                    // AskLastTelephonySubResult; the -1 never-called item matches no rows.
                    QueryText = string.Format("SELECT {0},{1}, Count({1}) AS CountOfSub FROM {2} GROUP BY {0}, {1} HAVING ({0}={3}) ORDER BY {0}, {1};",
                                              ListFactory.FieldLastTelephonyResult,
                                              ListFactory.FieldLastTelephoneSubResult,
                                              ListFactory.ListTableName,
                                              this._nStateCode);
                }

                if (QueryText == string.Empty)
                    return null;

                // Needs the Query given by the report constructor; a failed query returns null.
                IDataReader records = this._MyQuery.GetReader(QueryText);
                if (records == null)
                    return null;

                ICallSubStates objState = new CallSubStates();
                while (records.Read())
                {
                    // Cases with no sub result are not listed.
                    if (records[ListFactory.FieldLastTelephoneSubResult] != System.DBNull.Value)
                        objState.Add(new CallSubStateItem((int)records[ListFactory.FieldLastTelephoneSubResult], (int)records["CountOfSub"]));
                }
                records.Close();


                // A single sub state adds nothing to the parent count, so a breakdown is returned
                // only when there are at least two.
                if (objState.Count <= 1)
                    return null;
                return objState;
            }

            /// <summary>
            /// Obtains the name of the state
            /// </summary>
            /// <returns>The name of the state</returns>
            public override string ToString()
            {
                // Formats as code, dot, space and name; code 5 named Busy gives 5. Busy.
                return this._nStateCode.ToString() + ". " + this._strName;
            }
            #endregion
        }


        /// <summary>
        /// Call sub state collection
        /// </summary>
        class CallSubStates : BasicListBase<ICallSubStateItem>, ICallSubStates
        {

        }

        /// <summary>
        /// Sub states item of call state
        /// </summary>
        class CallSubStateItem : ICallSubStateItem
        {
            /// <summary>
            /// Sub result code as read from the list's sub result column.
            /// </summary>
            private int _nCode;
            /// <summary>
            /// Number of cases with this sub result under its parent state.
            /// </summary>
            private int _nReportCount = 0;

            /// <summary>
            /// Values come from one grouped row in GetSubStates and are read-only after that.
            /// </summary>
            public CallSubStateItem(int SubStateCode, int ReportCount)
            {
                this._nCode = SubStateCode;
                this._nReportCount = ReportCount;
            }

            #region "Members"
            /// <summary>
            /// Sub states
            /// </summary>
            public int SubStateCode
            {
                get
                {
                    return this._nCode;
                }
            }

            /// <summary>
            /// Report count
            /// </summary>
            public int ReportCount
            {
                get
                {
                    return this._nReportCount;
                }
            }
            #endregion
        }
    }
}
