/*
 * Translates Windows Forms texts and global captions using an XML table, LanguageTable.xml, in the
 * settings folder. The first lookup loads that file once into a static dictionary. Its keys are
 * "formName#controlName", and tooltips put the "tt" prefix in front of the control name. The
 * file's captions section goes to the nested Captions class, which overlays it on built-in English
 * defaults. TranslateForm walks a form's controls, their children and MenuStrip items recursively,
 * replacing texts and tooltips wherever a key exists and is not blacklisted. When the debug flag
 * is on, the same walk also writes the current texts into ElneFenNative.xml as a template in that
 * same format.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ElneFen
{
	public sealed class Translations
	{
		#region Constructors
		/// <summary>
		/// Every member is static, so an instance carries no state.
		/// </summary>
		public Translations()
		{}
		#endregion

		#region Fields
		/// <summary>
		/// When true, every TranslateForm call also writes the form's current texts into
		/// ElneFenNative.xml as a template to translate.
		/// </summary>
		private static bool DEBUG_SYMBOL_GENERATE_TRANSLATION = false;

		/// <summary>
		/// These element and attribute names are shared by the reader and the template writer,
		/// giving both the layout &lt;lister&gt;&lt;captions&gt;&lt;caption name
		/// text/&gt;&lt;/captions&gt;&lt;form name text&gt;&lt;control name
		/// text/&gt;&lt;/form&gt;&lt;/lister&gt;.
		/// </summary>
		private const string XmlRoot		= "lister";
		private const string XmlForm		= "form";
		private const string XmlControl		= "control";
		private const string XmlCaptions	= "captions";
		private const string XmlCaption		= "caption";
		private const string XmlAttName		= "name";
		private const string XmlAttText		= "text";
		/// <summary>
		/// Put in front of a control name to make the key of its tooltip; for example, control
		/// btnOk on form frmMain gives frmMain#ttbtnOk.
		/// </summary>
		private const string TooltipPrefix = "tt";

		/// <summary>
		/// Set to true once the table is found missing, unreadable or empty; from then on
		/// GetTranslation returns null and TranslateForm returns without changing anything.
		/// </summary>
		private static bool _isNativeLanguage = false;
		/// <summary>
		/// Null until the first GetTranslation call. It is created before the file is loaded, so it
		/// stays an empty dictionary when loading fails.
		/// </summary>
		private static IDictionary<string, string> _currentTranslations;
		/// <summary>
		/// Holds formName#controlName keys whose text is never replaced and never written to the
		/// template; InitBlackList fills it on first use.
		/// </summary>
		private static readonly Hashtable BlackList = new Hashtable();
		/// <summary>
		/// Form names already appended to ElneFenNative.xml during this run, so each form is
		/// written only once.
		/// </summary>
		private static readonly Hashtable FormAlreadyTreat = new Hashtable();
		#endregion

		#region Read file
		// Get the current translation if this one exist
		// null otherwise
		private static IDictionary<string, string> GetTranslation()
		{
			// The file is loaded at most once: after a failure the native flag blocks further
			// attempts, and after success the dictionary is no longer null.
			if(_isNativeLanguage == false)
			{
				if(_currentTranslations == null)
					InitTranslations();
				return _currentTranslations;
			}
			// Null is returned in native mode, so callers must test _isNativeLanguage before using
			// the result.
			return null;
		}

		// Init the translation file.
		private static void InitTranslations()
		{
			string transFilePath = Path.Combine(Locations.GetSettingsFolderPath(),"LanguageTable.xml");
		
			// A missing file sets the flag but does not return here; the Load below then throws,
			// and the catch returns.
			if(File.Exists(transFilePath) == false)
				_isNativeLanguage = true;

            _currentTranslations = new Dictionary<string,string>();

			XmlDocument doc = new XmlDocument();
			try
			{
				doc.Load(transFilePath);
			}
			catch
			{
				_isNativeLanguage = true;
				return;
			}
			// A root element with no children leaves nothing to translate, so it is treated the
			// same as having no file.
			if (doc.DocumentElement != null && doc.DocumentElement.ChildNodes.Count == 0)
			{
				_isNativeLanguage = true;
				return;
			}
			// Foreach root
			if (doc.DocumentElement != null)
				foreach (XmlNode root in doc.DocumentElement.ChildNodes)
				{
					// Only direct children named captions or form are read, and any other element
					// is ignored.
					if (root.Name == XmlCaptions)
						Captions.InitCaptions(root);
					else
						if (root.Name == XmlForm)
							InitTranslationsForm(root);
				}
		}
		// Init the translation stored in root node
		private static void InitTranslationsForm(XmlNode root)
		{
			// no attributes ? Error
			if(root.Attributes == null)
				return;

			// No name attribute ? Error
			if(root.Attributes[XmlAttName] == null)
				return;

			// No text attribute ? Error
			if(root.Attributes[XmlAttText] == null)
				return;

			// Get the name value and test it
			string formName = root.Attributes[XmlAttName].Value;
			// A form with an empty name is skipped together with all its controls. An empty form
			// text only leaves the title untranslated, and its controls are still read.
			if(formName == string.Empty)
				return;

			// Get the form translation
			string formTranslation = root.Attributes[XmlAttText].Value;
			// Set the translation for the form
			if(formTranslation != string.Empty)
				AddTranslation(formName, formTranslation);

			// For each control, set the translation
			foreach(XmlNode node in root.ChildNodes)
			{
				// not a control node ? continue
				if(node.Name != XmlControl)
					continue;

				// No attributes ? continue
				if(node.Attributes == null)
					continue;

				// No name attribute ? continue
				if(node.Attributes[XmlAttName] == null)
					continue;

				// no text attribute ? continue
				if(node.Attributes[XmlAttText] == null)
					continue;

				// Get the name value and test it
				string controlName = node.Attributes[XmlAttName].Value;
				if(controlName == string.Empty)
					continue;

				// Get the control translation
				string controlTranslation = node.Attributes[XmlAttText].Value;
				if(controlTranslation == string.Empty)
					continue;

				// Set the control translation.
				AddTranslation(formName+"#"+controlName, controlTranslation);
			}
		}
		#endregion

		#region Set Translations
		// Add the translation to the hastable
		private static void AddTranslation(string key, string translation)
		{
			// A later entry with the same key replaces the earlier one instead of throwing. The
			// escaped backslash-r backslash-n text in an attribute becomes a real line break, so
			// Line1\r\nLine2 shows on two lines.
			if(_currentTranslations.ContainsKey(key))
				_currentTranslations[key] = translation.Replace("\\r\\n","\r\n");
			else
				_currentTranslations.Add(key, translation.Replace("\\r\\n","\r\n"));
		}
		#endregion

		#region Form & Control Translations
		/// <summary>
		/// Overload for forms without tooltips; with a null tooltip, no tooltip keys are looked up.
		/// </summary>
		public static void TranslateForm(ContainerControl form)
		{
			TranslateForm(form, null);
		}
		#endregion
		public static void TranslateForm(ContainerControl form, ToolTip toolTip)
		{
			// The template is written before translating, so it records the form's native texts.
			if (DEBUG_SYMBOL_GENERATE_TRANSLATION)
				WriteTranslation(form,toolTip);

			// get translations
			IDictionary<string, string> translation = GetTranslation();

			// This flag is only known after GetTranslation has loaded the table, which is why it
			// is checked here; in native mode the translation variable is null.
			if(_isNativeLanguage)
				return;

			// translate the form
			if(translation.ContainsKey(form.Name))
				form.Text = translation[form.Name];

			// Translate each of control
			foreach(Control control in form.Controls)
				TranslateControl(form, control, toolTip);
		}
		// Translate the control
		private static void TranslateControl(ContainerControl form, Control control, ToolTip toolTip)
		{
			// get translations
			IDictionary<string, string> translation = GetTranslation();

			// set translation
			string name = form.Name+"#"+control.Name;
			// Keys always use the top-level form's name, even for controls nested in panels, so
			// nested controls need names that are unique within the form.
			if(translation.ContainsKey(name) && IsBlackListed(form.Name, control.Name) == false)
				control.Text = translation[name];

			if (toolTip != null)
			{
				string tooltipName = form.Name + "#" + TooltipPrefix + control.Name;
				// Tooltips go through the same blacklist, using the name with the tt prefix.
				if (translation.ContainsKey(tooltipName) && IsBlackListed(form.Name, TooltipPrefix + control.Name) == false)
					toolTip.SetToolTip(control, translation[tooltipName]);
			}


			// Control container
			if(control.Controls.Count > 0)
				foreach(Control childs in control.Controls)
					TranslateControl(form, childs, toolTip);
	
			// Special Menu
			if(control.GetType().ToString() == typeof(MenuStrip).ToString())
			{
				// Compares full type names, so only an exact MenuStrip matches and a derived class
				// does not. Menu items are not in Controls, so they need their own walk.
				MenuStrip menus = (MenuStrip)control;
				TranslateMenu(form, menus.Items);
			}
		}

		// Translate Recursivly a Menu Strip
		private static void TranslateMenu(ContainerControl form, ToolStripItemCollection menus)
		{
			// get translations
			IDictionary<string, string> translation = GetTranslation();
			// Only exact ToolStripMenuItem objects are translated; separators and other item types
			// are skipped along with anything below them.
			foreach(object cur in menus)
			{
				// not a menu item, continue
				if(cur.GetType().ToString() != typeof(ToolStripMenuItem).ToString())
					continue;

				ToolStripMenuItem menu = (ToolStripMenuItem)cur;
				string name = form.Name +"#"+ menu.Name;
				// Menu items use the same form-level key, form name plus '#' plus item name,
				// whatever their depth in the menu.
				if(translation.ContainsKey(name) && IsBlackListed(form.Name, menu.Name) == false)
					menu.Text = translation[name];

				// Menu sub node
				TranslateMenu(form, menu.DropDownItems);
			}
		}
		/// <summary>
		/// For tooltips, controlName already carries the tt prefix, so a tooltip can be blacklisted
		/// apart from its control.
		/// </summary>
		private static bool IsBlackListed(string formName, string controlName)
		{
			// Called on every lookup; the fill only runs while the table is still empty.
			InitBlackList();

			return BlackList.ContainsKey(formName+"#"+controlName);
		}
		private static void InitBlackList()
		{
			// Already init
			if(BlackList.Count > 0)
				return;

			// The table counts as filled once it holds any entry, so all entries must be added in
			// this single pass.
			BlackList.Add("frmMain#mnuMain", true);

			BlackList.Add("frmList#navigator", true);
			BlackList.Add("frmList#sb", true);

			BlackList.Add("frmImports#lblPercImport", true);
			BlackList.Add("frmImports#cmbDelimit", true);
			BlackList.Add("frmImports#lblDivide", true);

			BlackList.Add("ConditionItem#lnkField", true);
		}
		// Translate the global text
		public static string t(string key)
		{
			// An unknown key gives an empty string, not the key itself.
			return Captions.GetCaption(key);
		}
		#region Captions
		/// <summary>
		///		All captions are in a separate sub class
		///		because unless my else it raise an error
		///		"load type initialize" because the Hashtable
		///		is null.
		///		By creating a new sub class, the text is
		///		initialized before the variable Hashtable.
		/// </summary>
		public sealed class Captions
		{
            #region Captions
            /// <summary>
            /// Each constant is a lookup key, not the text shown; the text is the value paired with
            /// it in InitCaptions, and the table's captions section may replace it.
            /// </summary>
            public const string FilterOpenList = "FilterOpenList";
			public const string FilterImportFile = "FilterImportFile";
			public const string MsgOpenOldList = "MsgOpenOldList";
			public const string StateInitializing = "StateInitializing";
			public const string StatePrctDone = "StatePrctDone";
			public const string ErrorDuringUpdate = "ErrDuringUpd";
			public const string StateModifiedClickToSave = "StateLstModifiedClickSave";
			public const string MsgSaveModifications = "MsgSaveModifications?";
			public const string ErrorCannotInitData = "ErrCannotInitData";
			public const string StateReady = "StateReady";
			public const string MsgReport = "MsgReport";
			public const string MsgTelephony = "MsgTelephony";
			public const string MsgWeb = "MsgWeb";
			public const string MsgSubState = "MsgSubState";
			public const string StatePrepareProcesses = "StatePrepareProcesses";
			public const string StateUpdatingRecords = "StateUpdatingRecords";
			public const string StateAddingRecords = "StateAddingRecords";
			public const string StateDeletingRecords = "StateDeletingRecords";
			public const string StateSaved = "StateSaved";
			public const string ErrorNoAskInterviewFound = "ErrNoAskIntvwFound";
			public const string MsgConfirmRemoveCalls = "MsgConfirmRemoveCalls";
			public const string StateRefreshing = "StateRefreshing";
			public const string ERROR_CNX_STRING_EMPTY = "ErrCnxStringEmpty";
			public const string TitleImportSQLDb = "TitleImportSQLDB";
			public const string TitleImportAccessDb = "TitleImportAccessDB";
			public const string TitleImportExcel = "TitleImportExcel";
			public const string TitleImportCSV = "TitleImportCsv";
			public const string MSG_FIELDS = "MsgFields";
			public const string MSG_RECORDS = "MsgRecords";
			public const string ErrorDuringImport = "ErrDuringImport";
			public const string TitleErrorDuringImport = "TitleErrDuringImport";
			public const string ErrorIncompleteInformation = "ErrIncompleteInfo";
			public const string MsgSelectAtLeastOneField = "MsgSelAtLeastOneField";
			public const string MsgSelectTelOREmailField = "MsgSelTelOrEmail";
			public const string StatePrepareImport = "StatePrepareImport";
			public const string ErrorCannotReplaceFile = "ErrCannotReplaceFile";
			public const string MsgConfirmDeleteField = "MsgConfirmDeleteField";
			public const string TitleConfirm = "TitleConfirm";
			public const string ErrorDuringFieldDeletion = "ErrDuringFieldDeletion";
			public const string ErrorDuringFieldCreation = "ErrDuringFieldCreation";
			public const string ErrorDuringFieldRenaming = "ErrDuringFieldRenaming";
			public const string ItemNeverCall = "ItemNeverCall";
			public const string ItemNoSuccess = "ItemNoSuccess";
			public const string ItemSuccess = "ItemSuccess";
			public const string MsgNameOfItem = "MsgNameOfItem";
			public const string TitleNameOfItem = "TitleNameOfItem";
			public const string TextNew = "TxtNew";
			public const string FilterExport = "FilterExport";
			public const string StatePrepareExport = "StatePrepareExport";
			public const string ItemKeepFirst = "ItemKeepFirst";
			public const string ItemKeepLast = "ItemKeepLast";
			public const string MsgConfirmDeleteItems = "MsgConfirmRemoveItems";
			public const string MsgConfirmDeleteDuplicate = "MsgConfirmRemoveDuplicate";
			public const string ItemLong = "ItemLong";
			public const string ItemDouble = "ItemDouble";
			public const string ItemText = "ItemText";
			public const string ItemMemo = "ItemMemo";
			public const string ItemBool = "ItemBool";
			public const string ItemDateTime = "ItemDateTime";
			public const string ErrorIncorrectFieldName = "ErrIncorrectFieldName";
			public const string MsgAbout = "MsgAbout";
			public const string CallStateSuccess = "callState0";
			public const string CallStateNoTone = "callState1";
			public const string CallStateBusy = "callState2";
			public const string CallStateNoAnswer = "callState3";
			public const string CallStateHangUp = "callState4";
			public const string CallStateAnswMachine = "callState5";
			public const string CallStatePersonAbsent = "callState6";
			public const string CallStateRefused = "callState7";
			public const string CallStateWrongAdd = "callState8";
			public const string CallStateApp = "callState9";
			public const string CallStateQuotaReached = "callState10";
			public const string CallStateFaxModem = "callState11";
			public const string CallStateDuplicate = "callState12";
			public const string CallStateNotInTarget = "callState13";
			public const string CallStateCannotComm = "callState14";
			public const string CallStateClientDisc = "callState15";
			public const string CallStateUnknownErr = "callState16";
			public const string CallStateUserDefined1 = "callState17";
			public const string CallStateUserDefined2 = "callState18";
			public const string CallStateUserDefined3 = "callState19";
			public const string CallStateUserDefined4 = "callState20";
			public const string CallStateUserDefined5 = "callState21";
			public const string CallStateAbanByDial = "callState22";
			public const string CallStateNuisanceCall = "callState23";
			public const string CallStateRefusedByAgents = "callState24";
			public const string CallStateAgentPhoneUnavailable = "callState25";
			public const string CallStatePhoneNetworkOutOfOrder = "callState26";
			public const string CallStatePhoneNumberChanged = "callState27";
			public const string CallStateCallRejected = "callState28";
			public const string CallStateTotal = "callState29";
			public const string CallStateStarted = "callState1000";
			public const string CallStateAbandonned = "callState1001";
			public const string CallStateQuotaFull = "callState1002";
			public const string CallStateSurveyOffline = "callState1003";
			public const string CallStateFinishedWSaving = "callState1004";
			public const string CallStateScreenedOut = "callState1005";
			public const string ItemAND = "ItemAND";
			public const string ItemOR = "ItemOR";
			public const string ItemEqualTo = "ItemEqualTo";
			public const string ItemDifferentTo = "ItemDifferentTo";
			public const string ItemGreatherThan = "ItemGreatherThan";
			public const string ItemGreatherOREqualThan = "ItemGreatherOrEqualThan";
			public const string ItemLowerThan = "ItemLowerThan";
			public const string ItemLowerOREqualThan = "ItemLowerOrEqualThan";
			public const string ItemFalse = "ItemFALSE";
			public const string ItemTrue = "ItemTRUE";
			public const string ItemNull = "ItemNULL";
			public const string MsgEnterValidNumber = "MsgEnterValidNumber";
            #endregion

            /// <summary>
            /// Maps each key to its current text; it starts with the English defaults on first use,
            /// and the table's captions section then overwrites them.
            /// </summary>
            private static Hashtable _captions;
            /// <summary>
            /// Keeps keys in the order they were added, because Hashtable enumeration order is
            /// unspecified; ToXml uses it to write captions in declaration order.
            /// </summary>
            private static ArrayList _captionsIdx;
			private static void InitCaptions()
			{
				// Every public entry point calls this first, so the defaults exist whether or not
				// a table has been loaded.
				if(_captions != null)
					return;

				_captions = new Hashtable();
				_captionsIdx = new ArrayList();
                
                Add(FilterOpenList, "Lists (*.lst)|*.lst|All Files (*.*)|*.*");
				Add(FilterImportFile, "Supported File types(*.lst;*.mdb;*.xls;*.csv)|*.lst;*.mdb;*.accdb;*.xls;*.xlsx;*.csv|All Files (*.*)|*.*");
                Add(MsgOpenOldList, "The current list appears to be out of date or missing fields. Would you like to import to the new format?");
				Add(StateInitializing, "Initializing...");
				Add(StatePrctDone, "% done");
				Add(ErrorDuringUpdate, "Error during update: ");
				Add(StateModifiedClickToSave, "Modified. Click on save to update the list.");
				Add(MsgSaveModifications, "Do you want to save the modifications?");
				Add(ErrorCannotInitData, "Error: Cannot init the data");
				Add(StateReady, "Ready.");
				Add(MsgReport, "Report");
				Add(MsgTelephony, "Telephony");
				Add(MsgWeb, "Web");
				Add(MsgSubState, "- Sub-state ");
				Add(StatePrepareProcesses, "Preparing processes...");
				Add(StateUpdatingRecords, "Updating records ...");
				Add(StateAddingRecords, "Adding records ...");
				Add(StateDeletingRecords, "Deleting records ...");
				Add(StateSaved, "Saved.");
				Add(ErrorNoAskInterviewFound, "An error occured, cannot found the 'AskInterview' field in database.\r\nPlease re-open your list");
				Add(MsgConfirmRemoveCalls, "Do you really want to remove all calls?\r\nTHIS OPERATION IS IRREVERSIBLE");
				Add(StateRefreshing, "Refreshing...");
				Add(ERROR_CNX_STRING_EMPTY, "The connection string is empty");
				Add(TitleImportSQLDb, "Import SQL Database");
				Add(TitleImportAccessDb, "Import MS Access database");
				Add(TitleImportExcel, "Import MS Excel file");
				Add(TitleImportCSV, "Import CSV file");
				Add(MSG_FIELDS, " fields.");
				Add(MSG_RECORDS, " records.");
				Add(ErrorDuringImport, "Error during the importation:\r\nThe last error message is\r\n");
				Add(TitleErrorDuringImport, "Error during the importation");
				Add(ErrorIncompleteInformation, "Incomplete information");
				Add(MsgSelectAtLeastOneField, "Please select at least one field.");
				Add(MsgSelectTelOREmailField, "Please indicates the telephone field or the email field.");
				Add(StatePrepareImport, "Preparing importation...");
				Add(ErrorCannotReplaceFile, "Cannot replace the file");
				Add(MsgConfirmDeleteField, "Do you really want to remove this field?");
				Add(TitleConfirm, "Confirmation");
				Add(ErrorDuringFieldDeletion, "An error occured during the suppression of fields\r\n");
				Add(ErrorDuringFieldCreation, "An error occured during the creation of new fields\r\n");
				Add(ErrorDuringFieldRenaming, "An error occured during the field renaming\r\n");
				Add(ItemNeverCall, "Never call");
				Add(ItemNoSuccess, "No success");
				Add(ItemSuccess, "Success");
				Add(MsgNameOfItem, "Specify the name of item");
				Add(TitleNameOfItem, "Name of item");
				Add(TextNew, "New");
				Add(FilterExport, "List (.lst)|*.lst|Access database(.mdb,.accdb)|*.mdb;*.accdb|Excel file(.xls, .xlsx)|*.xls;*.xlsx|CSV (.csv)|*.csv|All Files (.*)|*.*");
				Add(StatePrepareExport, "Preparing export...");
				Add(ItemKeepFirst, "Keep the first item");
				Add(ItemKeepLast, "Keep the last item");
				Add(MsgConfirmDeleteItems, "Do you really want to remove this item(s)?");
				Add(MsgConfirmDeleteDuplicate, "WARNING THIS OPERATION IS IRREVERSIBLE\r\nDo you really want to remove the duplicates items?");
				Add(ItemLong, "Long");
				Add(ItemDouble, "Double");
				Add(ItemText, "Text");
				Add(ItemMemo, "Memo");
				Add(ItemBool, "Boolean");
				Add(ItemDateTime, "Date-Time");
				Add(ErrorIncorrectFieldName, "Incorrect field name format.\r\nThe field name only accept letter, number and underscore _");
				Add(MsgAbout, "About");
				Add(CallStateSuccess, "Success");
				Add(CallStateNoTone, "No tone");
				Add(CallStateBusy, "Busy");
				Add(CallStateNoAnswer, "No Answer");
				Add(CallStateHangUp, "Hang up");
				Add(CallStateAnswMachine, "Answer machine");
				Add(CallStatePersonAbsent, "Person absent");
				Add(CallStateRefused, "Refused");
				Add(CallStateWrongAdd, "Wrong address");
				Add(CallStateApp, "Appointment");
				Add(CallStateQuotaReached, "Quota reached");
				Add(CallStateFaxModem, "Fax or modem");
				Add(CallStateDuplicate, "Duplicate");
				Add(CallStateNotInTarget, "Not in target");
				Add(CallStateCannotComm, "Cannot communicate");
				Add(CallStateClientDisc, "Client disconnection");
				Add(CallStateUnknownErr, "Unknown error");
				Add(CallStateUserDefined1, "User defined1");
				Add(CallStateUserDefined2, "User defined2");
				Add(CallStateUserDefined3, "User defined3");
				Add(CallStateUserDefined4, "User defined4");
				Add(CallStateUserDefined5, "User defined5");
				Add(CallStateAbanByDial, "Abandonned by dialler");
				Add(CallStateNuisanceCall, "Nuisance Call");
				Add(CallStateRefusedByAgents, "Refused by agents");
				Add(CallStateAgentPhoneUnavailable, "Agent Phone Unavailable");
				Add(CallStatePhoneNetworkOutOfOrder, "Phone Network Out Of Order");
				Add(CallStatePhoneNumberChanged, "Phone Number Changed");
				Add(CallStateCallRejected, "Call Rejected");
				Add(CallStateTotal, "Total");
				Add(CallStateStarted, "Started");
				Add(CallStateAbandonned, "Abandoned");
				Add(CallStateQuotaFull, "Quota full");
				Add(CallStateSurveyOffline, "Survey offline");
				Add(CallStateFinishedWSaving, "Finished without saving");
				Add(CallStateScreenedOut, "Screened out");
				Add(ItemAND, "AND");
				Add(ItemOR, "OR");
				Add(ItemEqualTo, "EQUAL TO");
				Add(ItemDifferentTo, "DIFFERENT TO");
				Add(ItemGreatherThan, "GREATHER THAN");
				Add(ItemGreatherOREqualThan, "GREATHER OR EQUAL THAN");
				Add(ItemLowerThan, "LOWER THAN");
				Add(ItemLowerOREqualThan, "LOWER OR EQUAL THAN");
				Add(ItemFalse, "FALSE");
				Add(ItemTrue, "TRUE");
				Add(ItemNull, "NULL");
				Add(MsgEnterValidNumber, "Please enter a valid number");
			}
            private static void Add(string Key, string Text)
            {
                // Hashtable.Add throws on a duplicate key, so each constant may be added only
                // once.
                _captions.Add(Key, Text);
                _captionsIdx.Add(Key);
            }
			/// <summary>
			/// Defaults are loaded first so that entries from the file can only replace keys the
			/// code already defines.
			/// </summary>
			public static void InitCaptions(XmlNode root)
			{
				// init the global captions
				InitCaptions();

				// no childs ? Abort
				if(root.ChildNodes == null || root.ChildNodes.Count == 0)
					return;

				// Names that are not already defined are dropped, so the file cannot add new
				// captions, and an empty text keeps the default.
				foreach(XmlNode node in root.ChildNodes)
				{
					// not a caption node ? continue
					if(node.Name != XmlCaption)
						continue;

					// no attribut ? continue
					if(node.Attributes == null)
						continue;

					// no name attribut ? continue
					if(node.Attributes[XmlAttName] == null)
						continue;

					// no text attributes ? continue
					if(node.Attributes[XmlAttText] == null)
						continue;

					string name = node.Attributes[XmlAttName].Value;
					// Stored texts get the same line-break replacement as form and control
					// translations.
					string text = node.Attributes[XmlAttText].Value;

					// no name ? continue
					if(name == string.Empty)
						continue;

					// no text ? continue
					if(text == string.Empty)
						continue;


					// the caption exist ? modify.
					if(_captions.ContainsKey(name))
						_captions[name] = text.Replace("\\r\\n","\r\n");
				}
			}
			public static string GetCaption(string key)
			{
				// Init the captions
				InitCaptions();

				// not key ? exit
				if(!_captions.ContainsKey(key))
					return string.Empty;

				// The replacement is applied again here, so default texts containing the escaped
				// sequence also show line breaks.
				return _captions[key].ToString().Replace("\\r\\n", "\r\n");
			}
			public static string ToXml()
			{
				// Init the captions.
				InitCaptions();

				// Builds the captions element as plain text with two-space indentation, matching
				// the layout WriteTranslation writes around it.
				string xml = "  <captions>\r\n";
					
				System.Collections.IEnumerator myEnumerator = _captionsIdx.GetEnumerator();
				while(myEnumerator.MoveNext())
				{
					// Both name and text pass through XmlHelper.CleanAttribute before being placed
					// in the attribute quotes.
					if(myEnumerator.Current != null)
						xml += string.Format("    <caption name=\"{0}\" text=\"{1}\" />\r\n", XmlHelper.CleanAttribute(myEnumerator.Current.ToString()),
							XmlHelper.CleanAttribute(_captions[myEnumerator.Current].ToString()));
				}
				xml += "  </captions>\r\n";
				
				return xml;
			}
		}
		#endregion

		#region Create native language file
		private static void WriteTranslation(ContainerControl form, ToolTip toolTip)
		{
			// With the Debug symbol generate the XML native file
			// that can be tranlated
			
			if(FormAlreadyTreat.ContainsKey(form.Name))
				return;

			// A form is appended by replacing the closing root tag with the form's XML followed by
			// a new closing tag, so forms are stored in the order they are first shown.
			string xmlData = string.Empty;
			
			// The final path file where we will write the native language
			string nativeLangFile = Path.Combine(Locations.GetSettingsFolderPath(),"ElneFenNative.xml");

			// The first form written in a run deletes the previous template, so the file only
			// holds forms shown in this run; File.Delete does nothing when the file is missing.
			if(FormAlreadyTreat.Count == 0)
				File.Delete(nativeLangFile);
			
			if(File.Exists(nativeLangFile))
				using(StreamReader sr = new StreamReader(nativeLangFile))
					xmlData = sr.ReadToEnd();
			
			// A new or empty file starts as a root element holding the captions section.
			if(xmlData == string.Empty)
				xmlData = "<"+XmlRoot+">\r\n"+Captions.ToXml()+"</"+XmlRoot+">";

			// get the native form and controls
			string xmlForm = GetXmlNativeForm(form, toolTip);

			// Add Close node
			xmlForm += "</"+XmlRoot+">";

			// Now replace the end of the document by the
			// new node translation
			xmlData = xmlData.Replace("</"+XmlRoot+">", xmlForm);

			// Write the complete file
			using(StreamWriter sw = new StreamWriter(nativeLangFile, false, System.Text.Encoding.UTF8))
				sw.Write(xmlData);
			
			// The form is recorded only after the write succeeds, so if the write fails it is
			// tried again on the next TranslateForm call for that form.
			FormAlreadyTreat.Add(form.Name, true);
		}
		
		// Get the xml form 
		private static string GetXmlNativeForm(ContainerControl form, ToolTip toolTip)
		{
			string name = form.Name;
			string text = form.Text;
			// A null title is written as an empty text attribute. The reader then leaves the form
			// title alone but still reads the form's controls.
			if(string.IsNullOrEmpty(text))
				text = string.Empty;
			
			// Add the form node, and the form WITHOUT close node
			string result = "  <"+XmlForm+" name=\""+XmlHelper.CleanAttribute(name)+"\" text=\""+XmlHelper.CleanAttribute(text)+"\" >\r\n";

			// For each control, set the translation
			foreach(Control control in form.Controls)
				result += GetXmlNativeControl(form, control, toolTip);

			// add close form node
			result += "  </"+XmlForm+">\r\n";

			return result;
		}

		// Get a control Xml
		private static string GetXmlNativeControl(ContainerControl form, Control control, ToolTip toolTip)
		{
			// A control gives one node, and its tooltip gives a second node named with the tt
			// prefix. Children and menu items follow as flat siblings under the form, not nested,
			// matching the form-level keys used when translating.
			string xml = GetXmlNativeControl(form, control.Name, control.Text);

			if (toolTip != null)
			{
				string ttt = toolTip.GetToolTip(control);
				if (! string.IsNullOrEmpty(ttt))
				{
					xml += GetXmlNativeControl(form, TooltipPrefix + control.Name, ttt);
				}
			}

			// Control container
			if (control.Controls.Count > 0)
				foreach (Control child in control.Controls)
					xml += GetXmlNativeControl(form, child, toolTip);

			// Special Menu
			if (control.GetType().ToString() == typeof(MenuStrip).ToString())
			{
				MenuStrip menus = (MenuStrip)control;
				// Menu items are not reached through Controls, so they are collected separately,
				// in the same flat layout.
				xml += GetXmlNativeMenu(form, menus.Items);
			}

			return xml;
		}

		// Get the xml name for a menu
		private static string GetXmlNativeMenu(ContainerControl form, ToolStripItemCollection menus)
		{
			// Walks drop-down items depth first; only exact ToolStripMenuItem objects produce
			// nodes.
			string result = string.Empty;

			// For each menu sub menu
			foreach(object cur in menus)
			{
				// not a menu items ? continue
				if(cur.GetType().ToString() != typeof(ToolStripMenuItem).ToString())
					continue;

				// Cast the menu in a valid menu
				ToolStripMenuItem menu = (ToolStripMenuItem)cur;

				// add the menu node
				result += GetXmlNativeControl(form, menu.Name, menu.Text);

				// Menu sub node
				result += GetXmlNativeMenu(form, menu.DropDownItems);
			}

			return result;
		}

		// Get the control xml node of a control
		private static string GetXmlNativeControl(ContainerControl form, string name, string text)
		{
			// Name is empty ? Abort
			if(string.IsNullOrEmpty(name))
				return string.Empty;

			// text empty ? abort
			if(string.IsNullOrEmpty(text))
				return string.Empty;

			// black listed ? abort
			if(!IsBlackListed(form.Name, name))
				return "    <"+XmlControl+" name=\""+XmlHelper.CleanAttribute(name)+"\" text=\""+XmlHelper.CleanAttribute(text)+"\" />\r\n";

			// A control with no name or no text, or with a blacklisted key, produces nothing, so
			// it does not appear in the template.
			return string.Empty;
		}
		#endregion
	}
}
